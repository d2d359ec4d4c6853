// Stand-in for the online music service that WP7Quavotro.Core.QuavotroService asks: a small HTTP
// server that computes each answer from its catalog file, catalog.xml.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace QuavotroServer
{
    public class MusicServer
    {
        private const int PageSize = 10;

        /// <summary>
        /// Songs in one batch of a radio station.
        /// </summary>
        private const int BatchSize = 5;

        private readonly HttpListener listener = new HttpListener();
        private readonly XElement catalog = XElement.Load(Path.Combine(AppContext.BaseDirectory, "catalog.xml"));
        private readonly Dictionary<string, int> batchesServed = new Dictionary<string, int>();
        private readonly Random random = new Random();
        private readonly string root;

        /// <param name="prefix">The server's own address, such as http://127.0.0.1:5080/</param>
        public MusicServer(string prefix)
        {
            this.root = prefix.TrimEnd('/') + "/";
            this.listener.Prefixes.Add(this.root);
        }

        public static void Main(string[] args)
        {
            MusicServer server = new MusicServer(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
            server.Start();
            Console.WriteLine("music service at " + server.root);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            this.listener.Start();
            Task.Run(() =>
            {
                while (this.listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = this.listener.GetContext();
                    }
                    catch (Exception) when (!this.listener.IsListening)
                    {
                        return;
                    }
                    this.Answer(context);
                }
            });
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            XElement answer = this.Compute(context.Request.Url.AbsolutePath.Trim('/').Split('/'), context.Request.QueryString);
            byte[] body = Encoding.UTF8.GetBytes(answer == null ? string.Empty : answer.ToString());
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Answers charts[/id], collects[/id]?type&amp;page, stations[/id]?type&amp;page, random and
        /// search?key&amp;page; null for anything else.
        /// </summary>
        private XElement Compute(string[] path, NameValueCollection query)
        {
            string id = path.Length > 1 ? path[1] : null;
            int type = int.Parse(query["type"] ?? "1");
            int page = int.Parse(query["page"] ?? "1");
            switch (path[0])
            {
                case "charts":
                    return id == null ? this.Playlists(this.catalog.Elements("chart"), "chart") : this.SongsOf(this.Find("chart", id));
                case "collects":
                    if (id != null)
                    {
                        return this.SongsOf(this.Find("collect", id));
                    }
                    IEnumerable<XElement> collects = this.catalog.Elements("collect");
                    if (type == 2)
                    {
                        collects = collects.OrderByDescending(c => (int)c.Attribute("plays"));
                    }
                    else if (type == 3)
                    {
                        collects = collects.OrderByDescending(c => (DateTime)c.Attribute("date"));
                    }
                    return this.Playlists(PageOf(collects, page), "collect");
                case "stations":
                    if (id != null)
                    {
                        return this.Batch(this.Find("station", id));
                    }
                    IEnumerable<XElement> stations = this.catalog.Elements("station");
                    if (type == 2)
                    {
                        stations = stations.OrderByDescending(s => (int)s.Attribute("listeners"));
                    }
                    return this.Playlists(PageOf(stations, page), "station");
                case "random":
                    return this.Songs(this.catalog.Elements("song").OrderBy(s => this.random.Next()).Take(PageSize));
                case "search":
                    string key = query["key"] ?? string.Empty;
                    return this.Songs(PageOf(this.catalog.Elements("song").Where(s => Holds(s, "name", key) || Holds(s, "artist", key)), page));
            }
            return null;
        }

        private static IEnumerable<XElement> PageOf(IEnumerable<XElement> rows, int page)
        {
            return rows.Skip((page - 1) * PageSize).Take(PageSize);
        }

        private static bool Holds(XElement song, string attribute, string key)
        {
            return ((string)song.Attribute(attribute)).IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private XElement Find(string kind, string id)
        {
            return this.catalog.Elements(kind).FirstOrDefault(e => (string)e.Attribute("id") == id);
        }

        /// <summary>
        /// A chart's or collection's songs, in the order it lists them.
        /// </summary>
        private XElement SongsOf(XElement list)
        {
            if (list == null)
            {
                return null;
            }
            return this.Songs(((string)list.Attribute("songs")).Split(' ').Select(id => this.Find("song", id)));
        }

        /// <summary>
        /// The station's next batch: each request goes on through the songs of its genre, round again at the end.
        /// </summary>
        private XElement Batch(XElement station)
        {
            if (station == null)
            {
                return null;
            }
            List<XElement> genre = this.catalog.Elements("song").Where(s => (string)s.Attribute("genre") == (string)station.Attribute("genre")).ToList();
            string id = (string)station.Attribute("id");
            int served;
            this.batchesServed.TryGetValue(id, out served);
            this.batchesServed[id] = served + 1;
            return this.Songs(Enumerable.Range(served * BatchSize, BatchSize).Select(i => genre[i % genre.Count]));
        }

        private XElement Playlists(IEnumerable<XElement> lists, string kind)
        {
            return new XElement("playlists", lists.Select(e => new XElement("playlist",
                e.Attribute("id"),
                e.Attribute("name"),
                e.Attribute("category"),
                new XAttribute("pic", this.root + "pics/" + kind + "/" + (string)e.Attribute("id") + ".jpg"))));
        }

        private XElement Songs(IEnumerable<XElement> songs)
        {
            return new XElement("songs", songs.Select(s => new XElement("song",
                s.Attribute("id"),
                s.Attribute("name"),
                s.Attribute("artist"),
                new XAttribute("pic", this.root + "pics/song/" + (string)s.Attribute("id") + ".jpg"),
                new XAttribute("url", this.root + "songs/" + (string)s.Attribute("id") + ".mp3"))));
        }
    }
}
