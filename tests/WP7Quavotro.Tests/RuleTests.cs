/*
 * Checks the rules the job tests rest on: charts grouped by tag, playlist wrap-around, radio batch
 * refill, paging to the end, unmatched and blank searches, and saved volume. Each test runs an
 * input script through PhoneSession and reads screens with Shown, Rows and Song. The volume test
 * also reads MyCache directly, and its second session shows that the saved value outlives one
 * session.
 */
using System.Collections.Generic;
using System.Linq;
using WP7Quavotro.Core;
using Xunit;
using static WP7Quavotro.Tests.PhoneSession;

namespace WP7Quavotro.Tests
{
    /// <summary>
    /// The rules the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ChartsAreSplitByTheirCategoryTag()
        {
            List<string> s = Run("tap menu 1", "pivot 1", "pivot 2");
            // Each tab holds exactly two charts of its own category.
            Assert.Equal(new[] { "华语新歌榜", "华语热歌榜" }, Rows(s[1], "dlistbox1"));
            Assert.Equal(new[] { "欧美新歌榜", "欧美热歌榜" }, Rows(s[2], "dlistbox2"));
            Assert.Equal(new[] { "日韩新歌榜", "日韩热歌榜" }, Rows(s[3], "dlistbox3"));
        }

        [Fact]
        public void NormalPlaylistWrapsAtBothEnds()
        {
            // Row 7 is the last of eight. end wraps to row 0, rect_pre from row 0 wraps back to
            // row 7, and rect_next wraps forward to row 0.
            List<string> s = Run("tap menu 1", "tap dlistbox1 0", "tap deferredLoadListBox1 7", "end", "tap rect_pre", "tap rect_next");
            List<string> songs = Rows(s[2], "deferredLoadListBox1");
            Assert.Equal(8, songs.Count);
            Assert.Equal(Song(songs[0]), Shown(s[4], "textBlock4"));
            Assert.Equal(Song(songs[7]), Shown(s[5], "textBlock4"));
            Assert.Equal(Song(songs[0]), Shown(s[6], "textBlock4"));
        }

        /// <summary>
        /// The stand-in service's station batches hold five songs, so the sixth comes from a new batch:
        /// at a song's end (App), by the next button of a player opened from the station, and by the
        /// next button of a player opened from the home page's app bar.
        /// </summary>
        [Theory]
        [InlineData("tap dlistbox1 0", "end")]
        [InlineData("tap dlistbox1 0", "tap rect_next")]
        [InlineData("tap dlistbox1 0\nback\nback\nappbar 0", "tap rect_next")]
        public void RadioFetchesANewBatchPastTheEndOfOne(string open, string next)
        {
            // The opening script is split on newlines. The next step is then repeated five times,
            // so six songs are shown in all, counting the first.
            List<string> s = Run(new[] { "tap menu 3" }.Concat(open.Split('\n')).Concat(Enumerable.Repeat(next, 5)).ToArray());
            // The last six screens are the one where the first song plays and the five after each
            // next step.
            List<string> played = s.Skip(s.Count - 6).Select(screen => Shown(screen, "textBlock4")).ToList();
            Assert.All(played, Assert.NotNull);
            // The first five songs are distinct, and the sixth is none of them, so it came from a
            // new batch.
            Assert.Equal(5, played.Take(5).Distinct().Count());
            Assert.DoesNotContain(played[5], played.Take(5));
            Assert.Contains("player: Playing", s.Last());
        }

        [Theory]
        [InlineData("tap menu 2", "dlistbox1", 25)]
        [InlineData("tap menu 2\npivot 1", "dlistbox2", 25)]
        [InlineData("tap menu 2\npivot 2", "dlistbox3", 25)]
        [InlineData("tap menu 3", "dlistbox1", 12)]
        [InlineData("tap menu 4\ntype tbkey 林一", "deferredLoadListBox1", 12)]
        public void PagingAppendsEachPageAndStopsAtTheEmptyOne(string open, string list, int total)
        {
            // Four scrolls ask for more pages than there are; the rows must stop at the total
            // without repeats.
            List<string> s = Run(open.Split('\n').Concat(Enumerable.Repeat("scroll " + list, 4)).ToArray());
            List<string> rows = Rows(s.Last(), list);
            Assert.Equal(total, rows.Count);
            Assert.Equal(total, rows.Distinct().Count());
            // No list is still marked busy after the last scroll.
            Assert.DoesNotContain(": busy", s.Last());
        }

        [Fact]
        public void SearchWithNoMatchSaysSorryButABlankKeyDoesNothing()
        {
            // "type tbkey" with no text enters a blank key.
            List<string> s = Run("tap menu 4", "type tbkey zzz", "type tbkey");
            Assert.Contains("message: 很遗憾,没有找到符合条件的歌曲!", s[2]);
            Assert.DoesNotContain("message:", s[3]);
            Assert.Empty(Rows(s[3], "deferredLoadListBox1"));
            // A blank key starts no load, so no progress bar appears.
            Assert.Null(Shown(s[3], "progressBar1"));
        }

        [Fact]
        public void VolumeFromTheSliderIsSavedAndReadAtLaunchAndByThePlayer()
        {
            Run("tap menu 1", "tap dlistbox1 0", "tap deferredLoadListBox1 0", "slide slider1 35");
            // A slider value of 35 is saved under "__V" as 0.35.
            Assert.Equal(0.35, double.Parse(MyCache.Get("__V")));
            List<string> s = Run("tap menu 1", "tap dlistbox1 0", "tap deferredLoadListBox1 0");
            // The next session's start screen already applies 0.35, and its player shows the
            // slider at 35.
            Assert.Contains("volume 0.35", s[0]);
            Assert.Equal("35", Shown(s[3], "slider1"));
        }
    }
}
