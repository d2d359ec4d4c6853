using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace WP7Quavotro.Core
{
    /// <summary>
    /// Asks the music service over HTTP. Each Try... starts one request; when it returns, its event is
    /// raised on the thread the answer came on, with the parsed list as sender (empty when it failed).
    /// </summary>
    public class QuavotroService
    {
        /// <summary>
        /// Rows a page of collections, stations or search results holds.
        /// </summary>
        private const int PageSize = 10;

        private readonly string root;

        public QuavotroService()
        {
            this.root = (Environment.GetEnvironmentVariable("QUAVOTRO_API") ?? "http://api.quavotro.com/").TrimEnd('/') + "/";
        }

        public event EventHandler OnGetRinkingListsFinished;
        public event EventHandler OnGetRinkingListDetailFin;
        public event EventHandler OnGetCollectFin;
        public event EventHandler OnGetCollectHotFin;
        public event EventHandler OnGetCollectNewFin;
        public event EventHandler OnGetCollectDetailFin;
        public event EventHandler OnRndFin;
        public event EventHandler OnGetFMFin;
        public event EventHandler OnGetFMHotFin;
        public event EventHandler OnGetFmDetail;
        public event EventHandler OnSearchFin;

        public void TryGetRinkingLists()
        {
            this.GetPlaylists("charts", () => this.OnGetRinkingListsFinished);
        }

        public void TryGetRinkingListDetails(string pid)
        {
            this.GetSongs("charts/" + Uri.EscapeDataString(pid), 0, () => this.OnGetRinkingListDetailFin);
        }

        /// <summary>
        /// Type 1 is recommended, 2 hot, 3 new; each answers through its own event.
        /// </summary>
        public void TryGetCollect(int type, int page)
        {
            this.GetPlaylists("collects?type=" + type + "&page=" + page, () => type == 1 ? this.OnGetCollectFin : type == 2 ? this.OnGetCollectHotFin : this.OnGetCollectNewFin);
        }

        public void TryGetCollectDetails(string pid)
        {
            this.GetSongs("collects/" + Uri.EscapeDataString(pid), 0, () => this.OnGetCollectDetailFin);
        }

        public void TryRndSongs()
        {
            this.GetSongs("random", 0, () => this.OnRndFin);
        }

        /// <summary>
        /// Type 1 is all stations, 2 the hot ones.
        /// </summary>
        public void TryGetFM(int type, int page)
        {
            this.GetPlaylists("stations?type=" + type + "&page=" + page, () => type == 1 ? this.OnGetFMFin : this.OnGetFMHotFin);
        }

        /// <summary>
        /// A new batch of songs for the station.
        /// </summary>
        public void TryGetFMDetails(string fmid)
        {
            this.GetSongs("stations/" + Uri.EscapeDataString(fmid), 0, () => this.OnGetFmDetail);
        }

        public void TrySearch(string key, int page)
        {
            this.GetSongs("search?key=" + Uri.EscapeDataString(key) + "&page=" + page, (page - 1) * PageSize, () => this.OnSearchFin);
        }

        private void GetPlaylists(string path, Func<EventHandler> finished)
        {
            this.Get(path, finished, answer => answer.Elements("playlist").Select(e => new PlaylistEntity
            {
                PlaylistID = (string)e.Attribute("id"),
                PlaylistName = (string)e.Attribute("name"),
                PlaylistPic = (string)e.Attribute("pic"),
                Tag = (string)e.Attribute("category")
            }).ToList());
        }

        /// <summary>
        /// The first song of the answer gets Index firstIndex, the next one more, and so on.
        /// </summary>
        private void GetSongs(string path, int firstIndex, Func<EventHandler> finished)
        {
            this.Get(path, finished, answer => answer.Elements("song").Select((e, i) => new SongEntity
            {
                SongName = (string)e.Attribute("name"),
                SongArtist = (string)e.Attribute("artist"),
                SongPic = (string)e.Attribute("pic"),
                SongUrl = (string)e.Attribute("url"),
                Index = firstIndex + i
            }).ToList());
        }

        private void Get<T>(string path, Func<EventHandler> finished, Func<XElement, List<T>> parse)
        {
            WebClient client = new WebClient();
            client.DownloadStringCompleted += (sender, e) =>
            {
                List<T> result = e.Error == null ? parse(XElement.Parse(e.Result)) : new List<T>();
                EventHandler handler = finished();
                if (handler != null)
                {
                    handler(result, EventArgs.Empty);
                }
            };
            client.DownloadStringAsync(new Uri(this.root + path));
        }
    }
}
