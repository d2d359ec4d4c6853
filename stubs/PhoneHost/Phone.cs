// Stand-in for the Windows Phone 7 device: starts the app as the phone does, then takes typed
// commands, one a line, and prints the screen once it has settled after each.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using Delay;
using Google.AdMob.Ads.WindowsPhone7.WPF;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using SOMAWP7;
using WP7Quavotro;

namespace PhoneHost
{
    public class Phone
    {
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly PendingWork pending = new PendingWork();
        private App app;
        private bool closed;
        private IDictionary<string, object> keptState;
        private IEnumerable<Uri> keptBackStack;
        private Uri keptPage;

        public Phone(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
        }

        public static void Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            new Phone(Console.In, Console.Out).Run();
        }

        public void Run()
        {
            SynchronizationContext.SetSynchronizationContext(this.pending);
            MessageBox.Presenter = this.ShowMessage;
            // Unlike the phone's WebBrowserTask, no browser comes up and the app is not
            // deactivated; the address is only printed and the app stays on screen.
            WebBrowserTask.Browser = url => this.output.WriteLine("browser: " + url);
            this.Perform(this.Launch);
            string line;
            while (!this.closed && (line = this.input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                this.output.WriteLine("> " + line.Trim());
                Action command;
                try
                {
                    command = this.Command(line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    this.output.WriteLine("? " + e.Message);
                    continue;
                }
                this.Perform(command);
            }
        }

        /// <summary>
        /// Creates the app, raises Launching and opens the page that the manifest's DefaultTask names.
        /// </summary>
        private void Launch()
        {
            this.app = new App();
            PhoneApplicationService.Current.RaiseLaunching();
            using (Stream manifest = typeof(App).Assembly.GetManifestResourceStream("Properties/WMAppManifest.xml"))
            {
                string start = (string)XElement.Load(manifest).Descendants("DefaultTask").First().Attribute("NavigationPage");
                this.app.RootFrame.Navigate(new Uri("/" + start, UriKind.Relative));
            }
        }

        /// <summary>
        /// Reads one command into the action that carries it out; a command that names nothing on the
        /// screen throws here, before the app is touched.
        /// </summary>
        private Action Command(string[] words)
        {
            if (words[0] == "activate")
            {
                return this.Activate;
            }
            if (this.app == null)
            {
                throw new InvalidOperationException("the app is not running: activate");
            }
            PhoneApplicationPage page = this.app.RootFrame.Content;
            MediaElement media = this.app.GlobalMediaElement;
            string argument = words.Length > 2 ? words[2] : string.Empty;
            switch (words[0])
            {
                case "tap":
                    object element = Named(page, words[1]);
                    if (words.Length > 2)
                    {
                        Selector list = (Selector)element;
                        int row = int.Parse(argument);
                        if (row >= list.Items.Count)
                        {
                            throw new ArgumentException(words[1] + " has " + list.Items.Count + " rows");
                        }
                        return () => list.SelectedIndex = row;
                    }
                    return ((UIElement)element).Tap;
                case "appbar":
                    if (page.ApplicationBar == null)
                    {
                        throw new ArgumentException("this page has no application bar");
                    }
                    return ((ApplicationBarIconButton)page.ApplicationBar.Buttons[int.Parse(words[1])]).PerformClick;
                case "pivot":
                    Pivot pivot = Shown(page).OfType<Pivot>().First();
                    int item = int.Parse(words[1]);
                    return () => pivot.SelectedIndex = item;
                case "type":
                    TextBox box = (TextBox)Named(page, words[1]);
                    return () =>
                    {
                        box.Text = argument;
                        box.RaiseKeyUp(Key.Enter);
                    };
                case "scroll":
                    return ((DeferredLoadListBox)Named(page, words[1])).ScrollToBottom;
                case "slide":
                    Slider slider = (Slider)Named(page, words[1]);
                    double value = double.Parse(argument, CultureInfo.InvariantCulture);
                    return () => slider.Value = value;
                case "back":
                    return this.Back;
                case "end":
                    return media.ReportEnded;
                case "fail":
                    return media.ReportFailed;
                case "at":
                    TimeSpan position = TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture));
                    Duration total = new Duration(TimeSpan.FromSeconds(double.Parse(argument, CultureInfo.InvariantCulture)));
                    return () =>
                    {
                        media.NaturalDuration = total;
                        media.Position = position;
                    };
                case "buffer":
                    double progress = double.Parse(words[1], CultureInfo.InvariantCulture);
                    return () => media.ReportBuffering(progress);
                case "deactivate":
                    return this.Deactivate;
            }
            throw new ArgumentException("commands: tap NAME [N], appbar N, pivot N, type NAME TEXT, scroll NAME, slide NAME VALUE, back, end, fail, at SECONDS TOTAL, buffer FRACTION, deactivate, activate");
        }

        private static object Named(PhoneApplicationPage page, string name)
        {
            object element = page.FindName(name);
            if (element == null)
            {
                throw new ArgumentException("no element " + name + " on " + page.GetType().Name);
            }
            return element;
        }

        /// <summary>
        /// Runs the action on the UI side, waits until the screen settles and prints it. An exception
        /// that the app does not handle closes it, as on the phone.
        /// </summary>
        private void Perform(Action action)
        {
            try
            {
                action();
                this.Settle();
            }
            catch (Exception e)
            {
                if (this.app == null || !this.app.RaiseUnhandledException(e))
                {
                    this.output.WriteLine("unhandled: " + e.GetType().Name + ": " + e.Message);
                    this.Close();
                }
            }
            this.Print();
        }

        /// <summary>
        /// Drains the UI queue until no request is out and nothing has been queued for a while
        /// (bounded), then lets one timer interval pass.
        /// </summary>
        private void Settle()
        {
            Stopwatch watch = Stopwatch.StartNew();
            int quiet = 0;
            while (quiet < 3 && watch.ElapsedMilliseconds < 10000)
            {
                quiet = Dispatcher.Pump() || this.pending.Busy ? 0 : quiet + 1;
                this.pending.ThrowFailure();
                Thread.Sleep(15);
            }
            DispatcherTimer.TickAll();
            Dispatcher.Pump();
        }

        private void Back()
        {
            if (!this.app.RootFrame.PressBackKey())
            {
                PhoneApplicationService.Current.RaiseClosing();
                this.Close();
            }
        }

        private void Close()
        {
            this.output.WriteLine("the app has closed");
            this.app = null;
            this.closed = true;
        }

        /// <summary>
        /// The app leaves the screen and is tombstoned: the phone keeps its State and its pages' addresses.
        /// </summary>
        private void Deactivate()
        {
            // On the phone, tombstoning ends the process and State must hold serializable values
            // to come back. Here the same State dictionary object is kept in memory instead, so
            // values that could not be serialized still return on activate. Only the App reference
            // is dropped.
            PhoneApplicationService.Current.RaiseDeactivated();
            this.keptState = PhoneApplicationService.Current.State;
            this.keptBackStack = this.app.RootFrame.BackStack;
            this.keptPage = this.app.RootFrame.CurrentSource;
            this.app.GlobalMediaElement.Stop();
            this.app = null;
        }

        /// <summary>
        /// A new App comes back with the kept State and shows the last page again.
        /// </summary>
        private void Activate()
        {
            if (this.app != null || this.keptPage == null)
            {
                throw new InvalidOperationException("the app was not deactivated");
            }
            this.app = new App();
            foreach (KeyValuePair<string, object> entry in this.keptState)
            {
                PhoneApplicationService.Current.State[entry.Key] = entry.Value;
            }
            PhoneApplicationService.Current.RaiseActivated();
            this.app.RootFrame.Restore(this.keptBackStack, this.keptPage);
            this.keptPage = null;
        }

        /// <summary>
        /// The phone's MessageBox waits for a tap and gives Cancel when Back dismisses it. This one
        /// reads the next input line instead: only the exact word cancel gives Cancel, and any
        /// other answer, or the end of input, gives OK. An OK-only box returns at once without
        /// reading anything.
        /// </summary>
        private MessageBoxResult ShowMessage(string text, MessageBoxButton button)
        {
            if (button == MessageBoxButton.OK)
            {
                this.output.WriteLine("message: " + text);
                return MessageBoxResult.OK;
            }
            this.output.WriteLine("message: " + text + " [ok/cancel]");
            string answer = (this.input.ReadLine() ?? string.Empty).Trim();
            this.output.WriteLine("> " + answer);
            return answer == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }

        /// <summary>
        /// The page's class, its named elements as they show (in document order), then the player.
        /// </summary>
        private void Print()
        {
            if (this.app == null)
            {
                this.output.WriteLine(this.closed ? string.Empty : "(the app is in the background)");
                return;
            }
            PhoneApplicationPage page = this.app.RootFrame.Content;
            this.output.WriteLine("== " + page.GetType().Name);
            foreach (object element in Shown(page))
            {
                string name = element is FrameworkElement ? ((FrameworkElement)element).Name : null;
                string shows = Shows(element);
                if (shows != null && (name != null || element is SomaAdViewer || element is Pivot))
                {
                    this.output.WriteLine((name ?? element.GetType().Name) + ": " + shows);
                }
            }
            MediaElement media = this.app.GlobalMediaElement;
            this.output.WriteLine(string.Format(CultureInfo.InvariantCulture, "player: {0} {1} volume {2}", media.CurrentState, media.Source, media.Volume));
        }

        /// <summary>
        /// The visible elements under the element, in document order; a pivot shows only its selected item.
        /// </summary>
        private static IEnumerable<object> Shown(object element)
        {
            UIElement visible = element as UIElement;
            if (visible != null && visible.Visibility == Visibility.Collapsed)
            {
                yield break;
            }
            yield return element;
            IEnumerable<object> children = new object[0];
            if (element is Panel)
            {
                children = ((Panel)element).Children;
            }
            else if (element is Pivot)
            {
                children = new[] { ((Pivot)element).SelectedItem };
            }
            else if (element is PivotItem)
            {
                children = new object[] { ((PivotItem)element).Content };
            }
            else if (element is PhoneApplicationPage)
            {
                children = new object[] { ((PhoneApplicationPage)element).Content };
            }
            foreach (object child in children.Where(c => c != null))
            {
                foreach (object shown in Shown(child))
                {
                    yield return shown;
                }
            }
        }

        private static string Shows(object element)
        {
            if (element is TextBlock)
            {
                string text = ((TextBlock)element).Text;
                return string.IsNullOrEmpty(text) ? null : text;
            }
            if (element is TextBox)
            {
                return "[" + ((TextBox)element).Text + "]";
            }
            if (element is Pivot)
            {
                Pivot pivot = (Pivot)element;
                return string.Join(" ", pivot.Items.Cast<PivotItem>().Select(i => i == pivot.SelectedItem ? "[" + i.Header + "]" : i.Header));
            }
            if (element is ListBox)
            {
                ListBox list = (ListBox)element;
                return list.Items.Count + " rows" + string.Concat(list.Items.Select((item, i) => Environment.NewLine + "  " + i + ": " + Row(list.ItemTemplate, item)));
            }
            if (element is ProgressBar)
            {
                ProgressBar bar = (ProgressBar)element;
                return bar.IsIndeterminate ? "busy" : bar.Value.ToString("0.#", CultureInfo.InvariantCulture) + " of " + bar.Maximum;
            }
            if (element is Slider)
            {
                return ((Slider)element).Value.ToString(CultureInfo.InvariantCulture);
            }
            if (element is Image)
            {
                return Source(((Image)element).Source);
            }
            if (element is Rectangle)
            {
                ImageBrush brush = ((Rectangle)element).Fill as ImageBrush;
                return brush == null ? null : Source(brush.ImageSource);
            }
            if (element is BannerAd)
            {
                return "AdMob banner";
            }
            if (element is SomaAdViewer)
            {
                return "Smaato banner";
            }
            return null;
        }

        private static string Source(ImageSource image)
        {
            BitmapImage bitmap = image as BitmapImage;
            return bitmap == null ? null : bitmap.UriSource.OriginalString;
        }

        /// <summary>
        /// A row shows the values its template binds, in the template's order.
        /// </summary>
        private static string Row(DataTemplate template, object item)
        {
            if (template == null)
            {
                return item.ToString();
            }
            IEnumerable<string> paths = template.Template.DescendantsAndSelf().Attributes()
                .Select(a => Regex.Match(a.Value, @"^\{Binding\s+(?:Path=)?(\w+)"))
                .Where(m => m.Success)
                .Select(m => m.Groups[1].Value);
            return string.Join(" | ", paths.Select(p => item.GetType().GetProperty(p).GetValue(item)));
        }

        /// <summary>
        /// The UI thread's synchronization context: it counts requests in flight (WebClient reports
        /// them here) and runs their completions on other threads, as the phone's network stack does.
        /// </summary>
        private class PendingWork : SynchronizationContext
        {
            private int busy;
            private Exception failure;

            public bool Busy
            {
                get { return Volatile.Read(ref this.busy) > 0; }
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref this.busy);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref this.busy);
            }

            /// <summary>
            /// A dispatcher context, as on a Silverlight UI thread, would queue the callback to
            /// that thread. Here it runs on a pool thread, counts as busy until it returns, and an
            /// exception it throws is kept for ThrowFailure rather than leaving the pool thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref this.busy);
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        this.failure = e;
                    }
                    finally
                    {
                        Interlocked.Decrement(ref this.busy);
                    }
                });
            }

            /// <summary>
            /// An exception on another thread reaches the app on the UI side.
            /// </summary>
            public void ThrowFailure()
            {
                Exception e = Interlocked.Exchange(ref this.failure, null);
                if (e != null)
                {
                    ExceptionDispatchInfo.Capture(e).Throw();
                }
            }
        }
    }
}
