// Stand-in for Silverlight's System.Windows.Controls on Windows Phone 7, with PhonePerformance's
// DeferredLoadListBox: only the members the app calls or its XAML sets, as plain properties and events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; } = string.Empty;

        public event KeyEventHandler KeyUp;

        /// <summary>
        /// Host: a key on the keyboard is released.
        /// </summary>
        public void RaiseKeyUp(Key key)
        {
            if (this.KeyUp != null)
            {
                this.KeyUp(this, new KeyEventArgs(key));
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ProgressBar : FrameworkElement
    {
        private double value;

        // As Silverlight's RangeBase, Value stays between 0 and Maximum.
        public double Value
        {
            get { return Math.Max(0, Math.Min(this.value, this.Maximum)); }
            set { this.value = value; }
        }

        public double Maximum { get; set; } = 100;

        public bool IsIndeterminate { get; set; }
    }

    public class Slider : FrameworkElement
    {
        private double value;

        public double Minimum { get; set; }

        public double Maximum { get; set; } = 10;

        /// <summary>
        /// Value is not held between Minimum and Maximum in this stub, and ValueChanged fires for
        /// any change; Silverlight's RangeBase coerces Value into that range.
        /// </summary>
        public double Value
        {
            get { return this.value; }
            set
            {
                double old = this.value;
                this.value = value;
                if (old != value && this.ValueChanged != null)
                {
                    this.ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, value));
                }
            }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public class ListBox : Selector
    {
        public DataTemplate ItemTemplate { get; set; }
    }

    /// <summary>
    /// Keeps its XAML unbuilt; the host shows a row through the template's bindings.
    /// </summary>
    public class DataTemplate
    {
        public XElement Template { get; set; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            this.RemovedItems = removedItems;
            this.AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// Stands in for the audio device: the host reports length, position, buffering, end and failure.
    /// </summary>
    public class MediaElement : FrameworkElement
    {
        private Uri source;
        private bool opened;

        public Uri Source
        {
            get { return this.source; }
            set
            {
                this.source = value;
                this.opened = false;
            }
        }

        public MediaElementState CurrentState { get; private set; }

        public double Volume { get; set; } = 0.5;

        public TimeSpan Position { get; set; }

        /// <summary>
        /// Set by the host as the device reports it; it stays for the songs opened after.
        /// </summary>
        public Duration NaturalDuration { get; set; }

        public double BufferingProgress { get; private set; }

        public event RoutedEventHandler MediaOpened;

        public event RoutedEventHandler MediaEnded;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public event RoutedEventHandler BufferingProgressChanged;

        /// <summary>
        /// In this stub the song opens only when Play is first called after Source is set, and
        /// MediaOpened is then raised through the Dispatcher queue; CurrentState also becomes
        /// Playing even with no Source. In Silverlight, setting Source opens the media by itself
        /// and raises MediaOpened without waiting for Play.
        /// </summary>
        public void Play()
        {
            this.CurrentState = MediaElementState.Playing;
            if (!this.opened && this.source != null)
            {
                this.opened = true;
                this.Position = TimeSpan.Zero;
                this.Dispatcher.BeginInvoke(() =>
                {
                    if (this.MediaOpened != null)
                    {
                        this.MediaOpened(this, new RoutedEventArgs());
                    }
                });
            }
        }

        public void Pause()
        {
            this.CurrentState = MediaElementState.Paused;
        }

        public void Stop()
        {
            this.CurrentState = MediaElementState.Stopped;
            this.Position = TimeSpan.Zero;
        }

        /// <summary>
        /// Host: the song has played to its end.
        /// </summary>
        public void ReportEnded()
        {
            this.CurrentState = MediaElementState.Stopped;
            if (this.MediaEnded != null)
            {
                this.MediaEnded(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Host: the song cannot be played.
        /// </summary>
        public void ReportFailed()
        {
            this.CurrentState = MediaElementState.Closed;
            if (this.MediaFailed != null)
            {
                this.MediaFailed(this, new ExceptionRoutedEventArgs(new InvalidOperationException("media failed: " + this.source)));
            }
        }

        /// <summary>
        /// Host: the device has buffered this fraction (0..1) of what it needs.
        /// </summary>
        public void ReportBuffering(double progress)
        {
            this.BufferingProgress = progress;
            if (this.BufferingProgressChanged != null)
            {
                this.BufferingProgressChanged(this, new RoutedEventArgs());
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : FrameworkElement
    {
        protected int selectedIndex = -1;

        public List<object> Items { get; } = new List<object>();

        public IEnumerable ItemsSource
        {
            get { return this.Items; }
            // A null ItemsSource throws here, because Cast is called on it; in Silverlight,
            // setting ItemsSource to null just empties the list.
            set
            {
                this.SelectedIndex = -1;
                this.Items.Clear();
                this.Items.AddRange(value.Cast<object>());
            }
        }

        public object SelectedItem
        {
            get { return this.selectedIndex < 0 ? null : this.Items[this.selectedIndex]; }
        }

        public int SelectedIndex
        {
            get { return this.selectedIndex; }
            set
            {
                if (value == this.selectedIndex)
                {
                    return;
                }
                if (value < -1 || value >= this.Items.Count)
                {
                    throw new ArgumentOutOfRangeException("value", "no item " + value);
                }
                IList removed = this.selectedIndex < 0 || this.selectedIndex >= this.Items.Count ? new object[0] : new[] { this.Items[this.selectedIndex] };
                this.selectedIndex = value;
                IList added = value < 0 ? new object[0] : new[] { this.Items[value] };
                if (this.SelectionChanged != null)
                {
                    this.SelectionChanged(this, new SelectionChangedEventArgs(removed, added));
                }
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }
}

namespace Delay
{
    /// <summary>
    /// Stand-in for PhonePerformance's DeferredLoadListBox: a ListBox that says when it is scrolled to its end.
    /// </summary>
    public class DeferredLoadListBox : System.Windows.Controls.ListBox
    {
        public event EventHandler OnScrollBottom;

        /// <summary>
        /// Host: the list is scrolled to its last row.
        /// </summary>
        public void ScrollToBottom()
        {
            if (this.OnScrollBottom != null)
            {
                this.OnScrollBottom(this, EventArgs.Empty);
            }
        }
    }
}
