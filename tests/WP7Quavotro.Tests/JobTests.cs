/*
 * Drives the app with a script of input lines per test through PhoneSession.Run, then checks the
 * returned screens: index 0 is the start screen and index i is the screen after the i-th line.
 * Shown reads one element's text from a screen, and Rows reads the indented rows under a list.
 * Most assertions carry text from one screen to a later one, such as a tapped row's song name
 * compared with the player's textBlock4. Each test starts a new session from the home page.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static WP7Quavotro.Tests.PhoneSession;

namespace WP7Quavotro.Tests
{
    /// <summary>
    /// One test a job of shared/DESIGN.md, each from the home page of a fresh start.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsTheSevenEntryHomeMenu()
        {
            // With no input lines, Run returns only the start screen.
            string start = Run()[0];
            Assert.StartsWith("== MainPage", start);
            string[] pics = { "quavotro.png", "icon_top.png", "icon_am.png", "icon_fm.png", "icon_serach.png", "player_mode_rd_active.png", "torvora.jpg" };
            // Each menu row reads "image | …", so the part before " | " is the image path; the
            // order fixes which entry "tap menu 0" to "tap menu 6" reach in the other tests.
            Assert.Equal(pics.Select(p => "/WP7Quavotro;component/Images/" + p), Rows(start, "menu").Select(r => r.Split(" | ")[0]));
        }

        [Fact]
        public void FirstMenuEntryOpensTheWebSite()
        {
            // Screen 1 is the one after tapping entry 0.
            Assert.Contains("browser: http://www.quavotro.com", Run("tap menu 0")[1]);
        }

        [Fact]
        public void ChartSongPlaysWithTheChartAsPlaylist()
        {
            // s[1] lists the charts, s[2] lists the first chart's songs, s[3] is the player on
            // song 2, and s[4] is after pressing next.
            List<string> s = Run("tap menu 1", "tap dlistbox1 0", "tap deferredLoadListBox1 2", "tap rect_next");
            List<string> songs = Rows(s[2], "deferredLoadListBox1");
            // The song page's title is the text of the tapped chart row.
            Assert.Equal(Rows(s[1], "dlistbox1")[0], Shown(s[2], "PageTitle"));
            Assert.Equal(Song(songs[2]), Shown(s[3], "textBlock4"));
            Assert.Contains("player: Playing", s[3]);
            // Next goes from row 2 to row 3 of the same list, which shows that the chart became
            // the playlist.
            Assert.Equal(Song(songs[3]), Shown(s[4], "textBlock4"));
        }

        [Fact]
        public void CollectionTabsLoadWhenShownAndASongPlays()
        {
            // s[1] is the first tab, s[2] and s[3] are the tabs after each pivot, s[4] is the song
            // list of the third tab's first row, and s[5] is the player.
            List<string> s = Run("tap menu 2", "pivot 1", "pivot 2", "tap dlistbox3 0", "tap deferredLoadListBox1 1");
            Assert.Equal(10, Rows(s[1], "dlistbox1").Count);
            Assert.Equal(10, Rows(s[2], "dlistbox2").Count);
            // Different rows on each tab show that each tab loads its own data when it is shown.
            Assert.NotEqual(Rows(s[1], "dlistbox1"), Rows(s[2], "dlistbox2"));
            Assert.NotEqual(Rows(s[2], "dlistbox2"), Rows(s[3], "dlistbox3"));
            Assert.Equal(Rows(s[3], "dlistbox3")[0], Shown(s[4], "PageTitle"));
            Assert.Equal(Song(Rows(s[4], "deferredLoadListBox1")[1]), Shown(s[5], "textBlock4"));
        }

        [Fact]
        public void RadioListsHotStationsAndPlaysOne()
        {
            List<string> s = Run("tap menu 3", "pivot 1", "tap dlistbox2 0");
            Assert.Equal(10, Rows(s[1], "dlistbox1").Count);
            Assert.Equal(10, Rows(s[2], "dlistbox2").Count);
            Assert.NotEqual(Rows(s[1], "dlistbox1"), Rows(s[2], "dlistbox2"));
            Assert.NotNull(Shown(s[3], "textBlock4"));
            Assert.Contains("player: Playing", s[3]);
        }

        [Fact]
        public void SearchListsMatchesAndASecondPageSongPlays()
        {
            // The scroll loads a second page, and only that page holds row 11.
            List<string> s = Run("tap menu 4", "type tbkey 林一", "scroll deferredLoadListBox1", "tap deferredLoadListBox1 11");
            List<string> rows = Rows(s[3], "deferredLoadListBox1");
            // Twelve rows after one scroll: the first page followed by the second.
            Assert.Equal(12, rows.Count);
            // Each row reads "name | artist", and every artist is the typed key.
            Assert.All(rows, r => Assert.EndsWith(" | 林一", r));
            Assert.Equal(Song(rows[11]), Shown(s[4], "textBlock4"));
        }

        [Fact]
        public void RandomPlayListsAMixAndASongPlays()
        {
            List<string> s = Run("tap menu 5", "tap deferredLoadListBox1 3");
            Assert.Equal("随便听听", Shown(s[1], "PageTitle"));
            Assert.Equal(10, Rows(s[1], "deferredLoadListBox1").Count);
            Assert.Equal(Song(Rows(s[1], "deferredLoadListBox1")[3]), Shown(s[2], "textBlock4"));
        }

        [Fact]
        public void AboutPageLinksOpenTheBrowser()
        {
            List<string> s = Run("tap menu 6", "tap textBlock5", "tap textBlock9");
            Assert.Contains("== AboutMe", s[1]);
            Assert.Contains("browser: http://weibo.com/example_author", s[2]);
            Assert.Contains("browser: http://www.partner-site.example/default.aspx?fromwp7", s[3]);
        }

        [Fact]
        public void NowPlayingOpensThePlayerOrSaysThePlaylistIsEmpty()
        {
            // On a new start, appbar 0 finds an empty playlist and stays home. Three backs leave
            // the player, the song list and the chart list, then appbar 0 reopens the player.
            List<string> s = Run("appbar 0", "tap menu 1", "tap dlistbox1 0", "tap deferredLoadListBox1 4", "back", "back", "back", "appbar 0");
            Assert.Contains("message: 当前播放列表暂无歌曲!", s[1]);
            Assert.Contains("== MainPage", s[1]);
            Assert.Contains("== QuavotroPlayer", s[8]);
            // The reopened player in s[8] shows the song started in s[4].
            Assert.Equal(Shown(s[4], "textBlock4"), Shown(s[8], "textBlock4"));
        }

        [Fact]
        public void PlayerPausesAndShowsTimeProgressVolumeAndBuffering()
        {
            // The first rect_play pauses and the second resumes. "at 0 200" sets position 0 of a
            // 200-second song, next is pressed, then "at 50 200" moves to 50 seconds.
            List<string> s = Run("tap menu 1", "tap dlistbox1 0", "tap deferredLoadListBox1 0", "tap rect_play", "tap rect_play",
                "at 0 200", "tap rect_next", "at 50 200", "slide slider1 40", "buffer 0.456", "buffer 1");
            Assert.Contains("player: Paused", s[4]);
            Assert.EndsWith("player_btn_play_active.png", Shown(s[4], "rect_play"));
            Assert.Contains("player: Playing", s[5]);
            Assert.EndsWith("player_btn_pause_active.png", Shown(s[5], "rect_play"));
            // 200 seconds shows as 03:20 in textBlock2.
            Assert.Equal("03:20", Shown(s[7], "textBlock2"));
            Assert.Equal("00:50", Shown(s[8], "textBlock1"));
            // 50 of 200 seconds is a quarter, shown as 25 of 100.
            Assert.Equal("25 of 100", Shown(s[8], "progressBar1"));
            Assert.Contains("volume 0.4", s[9]);
            // A buffer level of 0.456 shows as 45.6%.
            Assert.Equal("音乐缓冲中...(45.6%)", Shown(s[10], "textBlock6"));
            // At full buffer the buffering text leaves the screen.
            Assert.Null(Shown(s[11], "textBlock6"));
        }

        [Fact]
        public void EndedSongIsFollowedByTheNextAndAFailedOneIsSkipped()
        {
            // end moves from row 2 to row 3, then fail skips on to row 4.
            List<string> s = Run("tap menu 1", "tap dlistbox1 0", "tap deferredLoadListBox1 2", "end", "fail");
            List<string> songs = Rows(s[2], "deferredLoadListBox1");
            Assert.Equal(Song(songs[3]), Shown(s[4], "textBlock4"));
            Assert.Equal(Song(songs[4]), Shown(s[5], "textBlock4"));
            Assert.Contains("player: Playing", s[5]);
        }

        [Fact]
        public void AdSlotsOfPlayerAndSearchFallBackToSmaato()
        {
            // s[3] and s[4] are player screens, and s[8] is the search page reached after three
            // backs.
            List<string> s = Run("tap menu 1", "tap dlistbox1 0", "tap deferredLoadListBox1 0", "tap rect_next", "back", "back", "back", "tap menu 4");
            foreach (string screen in new[] { s[3], s[4], s[8] })
            {
                Assert.Equal("Smaato banner", Shown(screen, "SomaAdViewer"));
                // No "g" element is on any of these screens.
                Assert.Null(Shown(screen, "g"));
            }
        }

        [Fact]
        public void BackOnTheHomePageAsksToQuitAndCancelStays()
        {
            // back raises the quit prompt and cancel keeps the home page; the second back followed
            // by ok closes the app.
            List<string> s = Run("back", "cancel", "back", "ok", "tap menu 0");
            Assert.Contains("message: 确定要退出程序吗 ? [ok/cancel]", s[1]);
            Assert.Contains("== MainPage", s[2]);
            Assert.Contains("the app has closed", s[4]);
            // Five screens for five lines means the last line, sent after the app closed, produced
            // no screen.
            Assert.Equal(5, s.Count);
        }

        [Fact]
        public void ResumeRestoresThePlaylistAndItsPosition()
        {
            // next moves from row 4 to row 5 before the app goes to the background and comes back;
            // end on s[7] reaching row 6 shows that both the playlist and its position survived.
            List<string> s = Run("tap menu 1", "tap dlistbox1 0", "tap deferredLoadListBox1 4", "tap rect_next", "deactivate", "activate", "end");
            List<string> songs = Rows(s[2], "deferredLoadListBox1");
            Assert.Contains("(the app is in the background)", s[5]);
            Assert.Equal(Song(songs[5]), Shown(s[6], "textBlock4"));
            Assert.Contains("player: Playing", s[6]);
            Assert.Equal(Song(songs[6]), Shown(s[7], "textBlock4"));
        }
    }
}
