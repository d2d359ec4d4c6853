/*
 * Loads the ranking playlists once, spreads them over three lists by their Tag, and opens a chosen
 * playlist on the RinkingList page. OnNavigatedTo sets a flag, and the next LayoutUpdated does one
 * of two things. If dlistbox1 is empty, it asks the service for the lists. Otherwise, it clears
 * the selections left from the previous visit. The service's finish event carries the playlists as
 * its sender, and the lists are bound on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using WP7Quavotro.Core;

namespace WP7Quavotro.Rinkings
{
    public partial class RinkingHome : PhoneApplicationPage
    {
        QuavotroService xs;
        /// <summary>
        /// Set by OnNavigatedTo and cleared on the first layout pass after it, so the request or
        /// reset runs once per navigation although LayoutUpdated fires repeatedly.
        /// </summary>
        private bool _onNavigatedtoCalled;
        public RinkingHome()
        {
            InitializeComponent();
            this.LayoutUpdated += new EventHandler(RinkingHome_LayoutUpdated);

            xs = new QuavotroService();
            xs.OnGetRinkingListsFinished += new EventHandler(xs_OnGetRinkingListsFinished);
        }

        void xs_OnGetRinkingListsFinished(object sender, EventArgs e)
        {
            List<PlaylistEntity> lists = sender as List<PlaylistEntity>;
            // Playlists are split by Tag: "0" goes to dlistbox1, "1" to dlistbox2, "2" to
            // dlistbox3, and a playlist with any other tag appears in none of them. The queries
            // are deferred and run when the list boxes enumerate them on the UI thread.
            var list1 = from p in lists where p.Tag == "0" select p;
            var list2 = from p in lists where p.Tag == "1" select p;
            var list3 = from p in lists where p.Tag == "2" select p;
            Dispatcher.BeginInvoke(() =>
            {
                this.dlistbox1.ItemsSource = list1;
                this.dlistbox2.ItemsSource = list2;
                this.dlistbox3.ItemsSource = list3;
                this.loading.Visibility = Visibility.Collapsed;
                this.loading.IsIndeterminate = false;
            });
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            _onNavigatedtoCalled = true;
            base.OnNavigatedTo(e);
        }

        void RinkingHome_LayoutUpdated(object sender, EventArgs e)
        {
            if (_onNavigatedtoCalled)
            {
                _onNavigatedtoCalled = false;
                // An empty dlistbox1 is taken to mean nothing has been loaded yet; dlistbox2 and
                // dlistbox3 are not checked before requesting.
                if (this.dlistbox1.Items.Count == 0)
                {
                    xs.TryGetRinkingLists();
                }
                else
                {
                    // dlistbox1 is known to have items here, while the other two are cleared only
                    // when they have items; setting -1 raises SelectionChanged with no added
                    // items, which the handlers skip.
                    dlistbox1.SelectedIndex = -1;
                    if (this.dlistbox2.Items.Count > 0)
                    {
                        dlistbox2.SelectedIndex = -1;
                    }
                    if (this.dlistbox3.Items.Count > 0)
                    {
                        dlistbox3.SelectedIndex = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the chosen playlist; the name is escaped, so characters such as '&amp;' in it
        /// stay part of the name.
        /// </summary>
        private void dlistbox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                PlaylistEntity p = e.AddedItems[0] as PlaylistEntity;
                NavigationService.Navigate(new Uri("/Rinkings/RinkingList.xaml?pid=" + p.PlaylistID + "&name=" + Uri.EscapeDataString(p.PlaylistName), UriKind.Relative));
            }
        }

        private void dlistbox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                PlaylistEntity p = e.AddedItems[0] as PlaylistEntity;
                // Same target as dlistbox1_SelectionChanged; PlaylistID goes into the query as it
                // is, and only the name is escaped.
                NavigationService.Navigate(new Uri("/Rinkings/RinkingList.xaml?pid=" + p.PlaylistID + "&name=" + Uri.EscapeDataString(p.PlaylistName), UriKind.Relative));
            }
        }

        private void dlistbox3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                PlaylistEntity p = e.AddedItems[0] as PlaylistEntity;
                // Same navigation as the other two lists, so a change to the target page or query
                // has to be made in all three handlers.
                NavigationService.Navigate(new Uri("/Rinkings/RinkingList.xaml?pid=" + p.PlaylistID + "&name=" + Uri.EscapeDataString(p.PlaylistName), UriKind.Relative));
            }
        }


    }
}
