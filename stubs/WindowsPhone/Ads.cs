// Stand-ins for the AdMob banner (Google.AdMob.Ads.WindowsPhone7) and the Smaato viewer (SOMAWP7).
// There is no ad network here: every AdMob request fails, and Smaato never has an ad.
using System;
using System.Windows;

namespace Google.AdMob.Ads.WindowsPhone7
{
    public class AdException : Exception
    {
        public AdException(string message)
            : base(message)
        {
        }
    }

    public delegate void ErrorEventHandler(object sender, AdException exception);
}

namespace Google.AdMob.Ads.WindowsPhone7.WPF
{
    public class BannerAd : FrameworkElement
    {
        public BannerAd()
        {
            // The banner asks for its first ad when it is shown.
            this.Loaded += (sender, e) => this.ShowNewAd();
        }

        public string AdUnitID { get; set; }

        public event RoutedEventHandler AdLoading;

        public event RoutedEventHandler AdReceived;

        public event ErrorEventHandler AdFailed;

        public void ShowNewAd()
        {
            if (this.AdLoading != null)
            {
                this.AdLoading(this, new RoutedEventArgs());
            }
            if (this.AdFailed != null)
            {
                this.AdFailed(this, new AdException("no ad network"));
            }
        }
    }
}

namespace SOMAWP7
{
    public class SomaAdViewer : FrameworkElement
    {
        public delegate void OnAdAvailable(object sender, EventArgs e);

        public int Adspace { get; set; }

        public int Pub { get; set; }

        public bool ShowErrors { get; set; }

        public event OnAdAvailable NewAdAvailable;

        public void StartAds()
        {
        }

        public void StopAds()
        {
        }
    }
}
