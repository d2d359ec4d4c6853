/*
 * Shows the about page: two text blocks are revealed on load only once the current time passes a
 * fixed cutoff, and touching either of two other text blocks opens a fixed web address in the
 * phone's browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace WP7Quavotro
{
    public partial class AboutMe : PhoneApplicationPage
    {
        public AboutMe()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(AboutMe_Loaded);
            
        }

        /// <summary>
        /// Before the cutoff both blocks keep whatever visibility they already had; after it they
        /// are shown on every load.
        /// </summary>
        void AboutMe_Loaded(object sender, RoutedEventArgs e)
        {
            if (DateTime.Now > (new DateTime(2011, 10, 1)))
            {
                textBlock10.Visibility = Visibility.Visible;
                textBlock9.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// ManipulationStarted fires as soon as a touch begins, so the browser opens without
        /// waiting for the finger to lift.
        /// </summary>
        private void textBlock9_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            WebBrowserTask w_task = new WebBrowserTask();
            w_task.URL = @"http://www.partner-site.example/default.aspx?fromwp7xiami";
            w_task.Show();
        }

        private void textBlock5_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            WebBrowserTask w_task = new WebBrowserTask();
            w_task.URL = @"http://weibo.com/example_author";
            w_task.Show();
        }
    }
}
