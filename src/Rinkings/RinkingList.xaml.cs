/*
 * Shows the songs of one ranking list, identified by the "pid" and "name" query string values. The
 * songs are requested from QuavotroService on the first layout pass after navigation and added
 * through the Dispatcher when OnGetRinkingListDetailFin reports them. Tapping a song copies every
 * listed song into the app's current playlist, then opens the player to play it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WP7Quavotro.Core;

namespace WP7Quavotro.Rinkings
{
    public partial class RinkingList : PhoneApplicationPage
    {
        QuavotroService xs;
        public RinkingList()
        {
            InitializeComponent();
            this.LayoutUpdated += new EventHandler(RinkingList_LayoutUpdated);
            xs = new QuavotroService();
            xs.OnGetRinkingListDetailFin += new EventHandler(xs_OnGetRinkingListDetailFin);
        }

        void xs_OnGetRinkingListDetailFin(object sender, EventArgs e)
        {
            // The song list arrives as the sender of the event.
            List<SongEntity> songs = sender as List<SongEntity>;
            Dispatcher.BeginInvoke(() =>
            {
                for (int i = 0; i < songs.Count; i++)
                {
                    this.deferredLoadListBox1.Items.Add(songs[i]);
                    // Pauses 10 ms at indexes 0, 20, 40 and so on while adding items.
                    if (i % 20 == 0)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                this.deferredLoadListBox1.SelectedIndex = -1;
                this.gloading.Visibility = Visibility.Collapsed;
                this.progressBar1.IsIndeterminate = false;
            });
        }

        private bool _onNavigatedtoCalled = false;

        void RinkingList_LayoutUpdated(object sender, EventArgs e)
        {
            if (_onNavigatedtoCalled)
            {
                _onNavigatedtoCalled = false;
                // Both "name" and "pid" must be in the query string; reading a missing key from
                // the indexer throws.
                PageTitle.Text = NavigationContext.QueryString["name"];
                // Songs are fetched only while the list is empty; when the page is shown again,
                // only the selection is cleared, so the same song can be tapped again.
                if (this.deferredLoadListBox1.Items.Count == 0)
                {
                    xs.TryGetRinkingListDetails(NavigationContext.QueryString["pid"]);
                }
                else
                {
                    this.deferredLoadListBox1.SelectedIndex = -1;
                }
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            _onNavigatedtoCalled = true;
            base.OnNavigatedTo(e);
        }

        private void deferredLoadListBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                SongEntity se = e.AddedItems[0] as SongEntity;
                App app = (App)App.Current;
                // The current playlist is replaced with every item in the list, in display order.
                // The player's starting position is taken from the tapped song's own Index field,
                // not from its position in the list.
                app.CurrentPlaylist.Songs.Clear();
                for (int i = 0; i < this.deferredLoadListBox1.Items.Count; i++)
                {
                    app.CurrentPlaylist.Songs.Add(this.deferredLoadListBox1.Items[i] as SongEntity);
                }
                app.PlaylistIndex = se.Index;
                app.CurrentPlaylist.PlaylistType = PlaylistType.NORMAL;
                app.CurrentPlaylist.PlaylistName = NavigationContext.QueryString["name"];
                app.CurrentPlaylist.PlaylistID = NavigationContext.QueryString["pid"];
                this.NavigationService.Navigate(new Uri("/QuavotroPlayer.xaml?action=playnow", UriKind.Relative));
            }
        }

    }
}
