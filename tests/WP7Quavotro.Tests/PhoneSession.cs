using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PhoneHost;
using QuavotroServer;
using Xunit;

// The app keeps one Application.Current and one UI queue, so sessions run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WP7Quavotro.Tests
{
    /// <summary>
    /// Runs the app in the phone stand-in, as its start does, against a music service stand-in of its
    /// own on a free port; returns the screens: the start screen, then one after each input line.
    /// </summary>
    internal static class PhoneSession
    {
        public static List<string> Run(params string[] lines)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            MusicServer server = new MusicServer(root);
            server.Start();
            Environment.SetEnvironmentVariable("QUAVOTRO_API", root);
            try
            {
                StringWriter output = new StringWriter();
                new Phone(new StringReader(string.Join("\n", lines)), output).Run();
                return output.ToString().Split(new[] { "\n> " }, StringSplitOptions.None).ToList();
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// What the named element shows, or null when it is not on the screen.
        /// </summary>
        public static string Shown(string screen, string name)
        {
            string line = screen.Split('\n').FirstOrDefault(l => l.StartsWith(name + ": ", StringComparison.Ordinal));
            return line == null ? null : line.Substring(name.Length + 2);
        }

        public static List<string> Rows(string screen, string list)
        {
            return screen.Split('\n').SkipWhile(l => !l.StartsWith(list + ": ", StringComparison.Ordinal)).Skip(1)
                .TakeWhile(l => l.StartsWith("  ", StringComparison.Ordinal))
                .Select(l => l.Substring(l.IndexOf(": ", StringComparison.Ordinal) + 2)).ToList();
        }

        /// <summary>
        /// The song name of a row that shows "name | artist".
        /// </summary>
        public static string Song(string row)
        {
            return row.Split(new[] { " | " }, StringSplitOptions.None)[0];
        }
    }
}
