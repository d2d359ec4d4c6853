/*
 * Shows the songs of one collection, or a random set of songs, and hands the whole list to the
 * player when a song is tapped. OnNavigatedTo only raises a flag. The next LayoutUpdated reads
 * name and pid from the query string and, if the list is empty, asks the QuavotroService for
 * songs. The service replies through one of two events whose sender is the song list. Their
 * handlers add the songs on the UI thread and hide the loading indicators.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using WP7Quavotro.Core;
using System.Threading;

namespace WP7Quavotro.Collects
{
    public partial class CollectList : PhoneApplicationPage
    {
        /// <summary>
        /// The answer to a request made in CollectList_LayoutUpdated arrives through the finish
        /// events wired in the constructor: xs_OnRndFin for random songs, xs_OnGetCollectDetailFin
        /// for a collection.
        /// </summary>
        QuavotroService xs;
        /// <summary>
        /// Set by OnNavigatedTo and cleared on the first layout pass after it, so the loading logic
        /// runs once per navigation although LayoutUpdated fires many times.
        /// </summary>
        private bool _onNavigatedtoCalled;
        public CollectList()
        {
            InitializeComponent();
            xs = new QuavotroService();
            this.LayoutUpdated += new EventHandler(CollectList_LayoutUpdated);

            xs.OnGetCollectDetailFin += new EventHandler(xs_OnGetCollectDetailFin);
            xs.OnRndFin += new EventHandler(xs_OnRndFin);
        }

        void xs_OnRndFin(object sender, EventArgs e)
        {
            List<SongEntity> songs = sender as List<SongEntity>;
            this.Dispatcher.BeginInvoke(() =>
            {
                // Random songs are added only into an empty list, so a reply arriving after the
                // list was filled adds nothing.
                if (this.deferredLoadListBox1.Items.Count == 0)
                {
                    for (int i = 0; i < songs.Count; i++)
                    {
                        this.deferredLoadListBox1.Items.Add(songs[i]);
                        // This runs on the UI thread, so each pause stalls it for 10 ms; i % 20 ==
                        // 0 is true at i = 0, so 45 songs pause at 0, 20 and 40, 30 ms in all.
                        if (i % 20 == 0)
                        {
                            Thread.Sleep(10);
                        }
                    }
                }
                this.gloading.Visibility = Visibility.Collapsed;
                this.progressBar1.IsIndeterminate = false;
            });
        }

        void xs_OnGetCollectDetailFin(object sender, EventArgs e)
        {
            List<SongEntity> songs = sender as List<SongEntity>;
            this.Dispatcher.BeginInvoke(() =>
            {
                // Unlike xs_OnRndFin, this handler appends without checking whether the list
                // already has items.
                for (int i = 0; i < songs.Count; i++)
                {
                    this.deferredLoadListBox1.Items.Add(songs[i]);
                    if (i % 20 == 0)
                    {
                        Thread.Sleep(10);
                    }
                }
                this.gloading.Visibility = Visibility.Collapsed;
                this.progressBar1.IsIndeterminate = false;
            });
        }

        void CollectList_LayoutUpdated(object sender, EventArgs e)
        {
            if (_onNavigatedtoCalled)
            {
                _onNavigatedtoCalled = false;
                this.PageTitle.Text = NavigationContext.QueryString["name"];
                string pid = NavigationContext.QueryString["pid"];
                if (this.deferredLoadListBox1.Items.Count == 0)
                {
                    // The pid value -99999 selects the random-songs request instead of a
                    // collection lookup.
                    if (pid == "-99999")
                    {
                        xs.TryRndSongs();
                    }
                    else
                    {
                        xs.TryGetCollectDetails(pid);
                    }
                }
                else
                {
                    // With songs already loaded only the selection is cleared, so the same song
                    // can be tapped again; clearing raises SelectionChanged with no added items,
                    // which deferredLoadListBox1_SelectionChanged skips.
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
                SongEntity song = e.AddedItems[0] as SongEntity;
                App app = (App)Application.Current;
                app.CurrentPlaylist.Songs.Clear();
                // The player gets every song in the list, not only the tapped one; PlaylistIndex
                // comes from the song's own Index, not its position in the list.
                for (int i = 0; i < deferredLoadListBox1.Items.Count; i++)
                {
                    app.CurrentPlaylist.Songs.Add(deferredLoadListBox1.Items[i] as SongEntity);
                }
                app.CurrentPlaylist.PlaylistType = PlaylistType.ArtistHot;
                app.PlaylistIndex = song.Index;
                app.CurrentPlaylist.PlaylistName = NavigationContext.QueryString["name"];
                app.CurrentPlaylist.PlaylistID = NavigationContext.QueryString["pid"];
                NavigationService.Navigate(new Uri("/QuavotroPlayer.xaml?action=playnow", UriKind.Relative));
            }
        }
    }
}
