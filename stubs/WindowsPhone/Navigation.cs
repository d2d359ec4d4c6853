// Stand-in for Silverlight's System.Windows.Input, .Navigation and .Threading on Windows Phone 7:
// event arguments, the frame's navigation service, and the one UI side that the host drains.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Phone.Controls;

namespace System.Windows.Input
{
    public enum Key
    {
        Enter
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key)
        {
            this.Key = key;
        }

        public Key Key { get; private set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        private readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return this.frame.Navigate(source);
        }

        public void GoBack()
        {
            this.frame.GoBack();
        }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            this.QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri)
        {
            this.Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The one UI side: work handed to it waits in a queue until the host drains it on its own thread.
    /// </summary>
    public class Dispatcher
    {
        private static ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        internal static readonly Dispatcher Current = new Dispatcher();

        public void BeginInvoke(Action a)
        {
            queue.Enqueue(a);
        }

        /// <summary>
        /// Host: runs what is queued, and what that queues; false when nothing was.
        /// </summary>
        public static bool Pump()
        {
            bool ran = false;
            Action a;
            while (queue.TryDequeue(out a))
            {
                a();
                ran = true;
            }
            return ran;
        }

        internal static void Reset()
        {
            queue = new ConcurrentQueue<Action>();
            DispatcherTimer.Running.Clear();
        }
    }

    public class DispatcherTimer
    {
        internal static readonly List<DispatcherTimer> Running = new List<DispatcherTimer>();

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            if (!Running.Contains(this))
            {
                Running.Add(this);
            }
        }

        public void Stop()
        {
            Running.Remove(this);
        }

        /// <summary>
        /// Host: one interval passes for every running timer.
        /// </summary>
        public static void TickAll()
        {
            foreach (DispatcherTimer timer in Running.ToArray())
            {
                if (timer.Tick != null)
                {
                    timer.Tick(timer, EventArgs.Empty);
                }
            }
        }
    }
}
