// Stand-in for Silverlight's System.Windows on Windows Phone 7: the application object, the element
// base classes and the message box, as plain properties and events. Nothing is laid out or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            // A new application is a new process: nothing queued by an earlier one runs.
            Dispatcher.Reset();
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Builds the XAML that the pack URI names ("/Assembly;component/Path.xaml") under the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// Host: reports an exception nothing caught; true when a handler marked it handled.
        /// </summary>
        public bool RaiseUnhandledException(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(exception);
            if (this.UnhandledException != null)
            {
                this.UnhandledException(this, args);
            }
            return args.Handled;
        }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            this.ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; private set; }

        public bool Handled { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        /// <summary>
        /// Host: a finger touches the element and lifts again.
        /// </summary>
        public void Tap()
        {
            if (this.ManipulationStarted != null)
            {
                this.ManipulationStarted(this, new ManipulationStartedEventArgs());
            }
            if (this.ManipulationCompleted != null)
            {
                this.ManipulationCompleted(this, new ManipulationCompletedEventArgs());
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public string Name { get; set; }

        public object Tag { get; set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }

        public event RoutedEventHandler Loaded;

        public event EventHandler LayoutUpdated;

        /// <summary>
        /// Only the page or control whose XAML registered the names can find them here, so FindName
        /// on any other element gives null, whereas Silverlight searches the namescope the element
        /// belongs to.
        /// </summary>
        public object FindName(string name)
        {
            object element;
            this.names.TryGetValue(name, out element);
            return element;
        }

        /// <summary>
        /// Does nothing and always reports success, while the real Focus returns false when the
        /// element cannot take focus.
        /// </summary>
        public bool Focus()
        {
            return true;
        }

        internal void RegisterName(string name, object element)
        {
            this.names[name] = element;
        }

        /// <summary>
        /// The page enters the frame: it and each named element hear Loaded, then the page LayoutUpdated.
        /// </summary>
        internal void RaiseLoaded()
        {
            if (this.Loaded != null)
            {
                this.Loaded(this, new RoutedEventArgs());
            }
            // Only the page and its named elements hear Loaded here, once each, followed by the
            // page's LayoutUpdated; unnamed elements get no Loaded, unlike Silverlight.
            foreach (object element in new List<object>(this.names.Values))
            {
                FrameworkElement named = element as FrameworkElement;
                if (named != null && named.Loaded != null)
                {
                    named.Loaded(named, new RoutedEventArgs());
                }
            }
            if (this.LayoutUpdated != null)
            {
                this.LayoutUpdated(this, EventArgs.Empty);
            }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception exception)
        {
            this.ErrorException = exception;
        }

        public Exception ErrorException { get; private set; }
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            this.HasTimeSpan = true;
            this.TimeSpan = timeSpan;
        }

        public bool HasTimeSpan { get; private set; }

        public TimeSpan TimeSpan { get; private set; }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        OK,
        Cancel
    }

    public static class MessageBox
    {
        /// <summary>
        /// Host: shows the message and returns the user's answer.
        /// </summary>
        public static Func<string, MessageBoxButton, MessageBoxResult> Presenter;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // The caption is ignored; only the text and the buttons reach the host's Presenter.
            return Presenter(messageBoxText, button);
        }
    }
}
