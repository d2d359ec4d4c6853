// Stand-in for Silverlight's System.Windows.Media, .Media.Imaging and .Shapes on Windows Phone 7:
// brushes and images only remember their sources; nothing is decoded or drawn.
using System;
using System.Windows;

namespace System.Windows.Media
{
    public class ImageSource
    {
    }

    public class Brush
    {
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public enum MediaElementState
    {
        Closed,
        Playing,
        Paused,
        Stopped
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : System.Windows.Media.ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            this.UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public System.Windows.Media.Brush Fill { get; set; }
    }
}
