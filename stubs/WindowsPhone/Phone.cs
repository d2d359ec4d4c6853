// Stand-in for Microsoft.Phone on Windows Phone 7 (pages, the frame and its back stack, the pivot,
// the application service and bar, the browser task), with the host's hooks to drive them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : FrameworkElement
    {
        public UIElement Content { get; set; }

        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            this.OnNavigatedTo(e);
        }

        internal void BackKeyPress(CancelEventArgs e)
        {
            this.OnBackKeyPress(e);
        }
    }

    public class PhoneApplicationFrame : FrameworkElement
    {
        private readonly Stack<KeyValuePair<Uri, PhoneApplicationPage>> backStack = new Stack<KeyValuePair<Uri, PhoneApplicationPage>>();
        private readonly NavigationService service;

        public PhoneApplicationFrame()
        {
            this.service = new NavigationService(this);
        }

        public PhoneApplicationPage Content { get; private set; }

        public Uri CurrentSource { get; private set; }

        /// <summary>
        /// The pages behind the current one, the newest first.
        /// </summary>
        public IEnumerable<Uri> BackStack
        {
            get { return this.backStack.Select(entry => entry.Key).ToList(); }
        }

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// Navigates once the caller has returned, as the phone does; the page shown now is kept behind.
        /// </summary>
        public bool Navigate(Uri source)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                if (this.Content != null)
                {
                    this.backStack.Push(new KeyValuePair<Uri, PhoneApplicationPage>(this.CurrentSource, this.Content));
                }
                this.Show(source, null);
            });
            return true;
        }

        public void GoBack()
        {
            // Going back here swaps pages at once, before GoBack returns, whereas Navigate above,
            // like the phone's navigation in both directions, finishes later on the dispatcher.
            KeyValuePair<Uri, PhoneApplicationPage> entry = this.backStack.Pop();
            this.Show(entry.Key, entry.Value);
        }

        /// <summary>
        /// Host: the back key; false when it leaves the app.
        /// </summary>
        public bool PressBackKey()
        {
            CancelEventArgs args = new CancelEventArgs();
            this.Content.BackKeyPress(args);
            if (args.Cancel)
            {
                return true;
            }
            if (this.backStack.Count == 0)
            {
                return false;
            }
            this.GoBack();
            return true;
        }

        /// <summary>
        /// Host: a resumed app shows its last page again; the pages behind it (newest first) are made
        /// when the back key reaches them.
        /// </summary>
        public void Restore(IEnumerable<Uri> backStack, Uri current)
        {
            foreach (Uri source in backStack.Reverse())
            {
                this.backStack.Push(new KeyValuePair<Uri, PhoneApplicationPage>(source, null));
            }
            this.Navigate(current);
        }

        private void Show(Uri source, PhoneApplicationPage page)
        {
            string text = source.OriginalString;
            int query = text.IndexOf('?');
            try
            {
                page = page ?? CreatePage(query < 0 ? text : text.Substring(0, query));
            }
            catch (Exception e)
            {
                NavigationFailedEventArgs failed = new NavigationFailedEventArgs(e);
                if (this.NavigationFailed != null)
                {
                    this.NavigationFailed(this, failed);
                }
                if (failed.Handled)
                {
                    return;
                }
                throw;
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (query >= 0)
            {
                foreach (string pair in text.Substring(query + 1).Split('&'))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    values[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
                }
            }
            page.NavigationService = this.service;
            page.NavigationContext = new NavigationContext(values);
            this.Content = page;
            this.CurrentSource = source;
            NavigationEventArgs args = new NavigationEventArgs(source);
            page.NavigatedTo(args);
            if (this.Navigated != null)
            {
                this.Navigated(this, args);
            }
            page.RaiseLoaded();
        }

        /// <summary>
        /// Makes the page whose XAML lies at the path, by its x:Class.
        /// </summary>
        private static PhoneApplicationPage CreatePage(string path)
        {
            Assembly assembly = Application.Current.GetType().Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(path.TrimStart('/')))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("no page at " + path);
                }
                string className = (string)XElement.Load(stream).Attribute(XamlLoader.X + "Class");
                return (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(className, true));
            }
        }
    }

    public class Pivot : Selector
    {
        public Pivot()
        {
            this.selectedIndex = 0;
        }

        public object Title { get; set; }
    }

    public class PivotItem : FrameworkElement
    {
        public object Header { get; set; }

        public UIElement Content { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// Kept by the phone while the app is away; the host hands it to the resumed app.
        /// </summary>
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();

        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// Host: raises the lifetime events on demand; on the phone the system raises these itself,
        /// and the real service has no such public methods.
        /// </summary>
        public void RaiseLaunching()
        {
            if (this.Launching != null)
            {
                this.Launching(this, new LaunchingEventArgs());
            }
        }

        public void RaiseActivated()
        {
            if (this.Activated != null)
            {
                this.Activated(this, new ActivatedEventArgs());
            }
        }

        public void RaiseDeactivated()
        {
            if (this.Deactivated != null)
            {
                this.Deactivated(this, new DeactivatedEventArgs());
            }
        }

        public void RaiseClosing()
        {
            if (this.Closing != null)
            {
                this.Closing(this, new ClosingEventArgs());
            }
        }
    }

    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();

        /// <summary>
        /// IsVisible and IsMenuEnabled start false here as plain bool properties, whereas the
        /// phone's application bar starts with both true.
        /// </summary>
        public bool IsVisible { get; set; }

        public bool IsMenuEnabled { get; set; }
    }

    public class ApplicationBarIconButton
    {
        public Uri IconUri { get; set; }

        public string Text { get; set; }

        public event EventHandler Click;

        /// <summary>
        /// Host: the button is pressed.
        /// </summary>
        public void PerformClick()
        {
            if (this.Click != null)
            {
                this.Click(this, EventArgs.Empty);
            }
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        /// <summary>
        /// Host: opens the browser at the address.
        /// </summary>
        public static Action<string> Browser;

        public string URL { get; set; }

        public void Show()
        {
            Browser(this.URL);
        }
    }
}
