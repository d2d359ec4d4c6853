/*
 * Searches songs by a typed key, shows the results a page at a time, and starts the player on a
 * tapped song with the whole result list as playlist. DoSearch starts a new search at page 1,
 * scrolling to the bottom asks for the next page, and xs_OnSearchFin appends each page on the UI
 * thread. isbusy keeps one request in flight, isover stops paging after an empty page, and
 * newsearch decides whether an empty result shows a message box. Each page instance also picks one
 * of two ad providers, with a Soma viewer as fallback when the AdMob control g fails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using WP7Quavotro.Core;
using Google.AdMob.Ads.WindowsPhone7;
using SOMAWP7;
using System.Threading;
using System.Windows.Threading;

namespace WP7Quavotro
{
    public partial class SearchPage : PhoneApplicationPage
    {
        QuavotroService xs;
        bool letsomago;
        int currentpage;
        bool isover;
        bool isbusy;
        bool newsearch = true;
        string key = string.Empty;

        public SearchPage()
        {
            InitializeComponent();

            // r.Next(100) returns 0 to 99, and 51 of those values are <= 50, so the Soma path is
            // taken a little more than half the time.
            Random r = new Random();
            if (r.Next(100) <= 50)
            {
                letsomago = true;
            }

            xs = new QuavotroService();
            xs.OnSearchFin += new EventHandler(xs_OnSearchFin);

            // Only the AdMob path hooks g's events; on the Soma path g is hidden in
            // SearchPage_Loaded.
            if (!letsomago)
            {
                g.AdFailed += new ErrorEventHandler(g_AdFailed);
                g.AdReceived += new RoutedEventHandler(g_AdReceived);
                g.AdLoading += new RoutedEventHandler(g_AdLoading);
            }
            this.Loaded += new RoutedEventHandler(SearchPage_Loaded);
        }

        void SearchPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Coming back to a filled list clears the old selection so the same song can be tapped
            // again; the SelectionChanged this raises has no added items and is skipped.
            if (deferredLoadListBox1.Items.Count > 0)
            {
                deferredLoadListBox1.SelectedIndex = -1;
            }
            if (letsomago)
            {
                g.Visibility = Visibility.Collapsed;                
                // textBlock1 shows this text until somaAdViewer_NewAdAvailable collapses it when
                // an ad arrives.
                this.textBlock1.Text = "输入歌曲名称或者歌手名称进行搜索";
                textBlock1.Visibility = Visibility.Visible;

                SomaAdViewer somaAdViewer = new SomaAdViewer();
                somaAdViewer.Adspace = 0;
                somaAdViewer.Pub = 0;
                somaAdViewer.ShowErrors = false;
                this.adholder.Children.Add(somaAdViewer);
                somaAdViewer.NewAdAvailable += new SomaAdViewer.OnAdAvailable(somaAdViewer_NewAdAvailable);
                somaAdViewer.StartAds();
            }
        }

        void somaAdViewer_NewAdAvailable(object sender, EventArgs e)
        {
            textBlock1.Visibility = Visibility.Collapsed;
        }

        void g_AdLoading(object sender, RoutedEventArgs e)
        {
            // textBlock1 is shown again while the AdMob control loads an ad; g_AdReceived or
            // g_AdFailed collapse it.
            if (textBlock1.Visibility == Visibility.Collapsed)
            {
                textBlock1.Visibility = Visibility.Visible;
            }
        }

        void g_AdReceived(object sender, RoutedEventArgs e)
        {
            textBlock1.Visibility = Visibility.Collapsed;            
        }

        void g_AdFailed(object sender, AdException exception)
        {
            textBlock1.Visibility = Visibility.Collapsed;            
            g.Visibility = Visibility.Collapsed;  
          
            // Each failure adds a new Soma viewer to adholder; unlike the one in SearchPage_Loaded
            // it gets no NewAdAvailable handler, so textBlock1 is collapsed beforehand.
            SomaAdViewer somaAdViewer = new SomaAdViewer();
            somaAdViewer.Adspace = 0;
            somaAdViewer.Pub = 0;
            somaAdViewer.ShowErrors = false;
            this.adholder.Children.Add(somaAdViewer);
            somaAdViewer.StartAds();
        }

        void xs_OnSearchFin(object sender, EventArgs e)
        {
            List<SongEntity> songs = sender as List<SongEntity>;
            this.Dispatcher.BeginInvoke(() =>
            {
                if (songs.Count > 0)
                {
                    for (int i = 0; i < songs.Count; i++)
                    {
                        deferredLoadListBox1.Items.Add(songs[i]);
                        if (i % 20 == 0)
                        {
                            // This pauses the UI thread 10 ms at i = 0, 20, 40 and so on, so a
                            // page of 45 songs adds 30 ms.
                            Thread.Sleep(10);
                        }
                    }
                    // isbusy is cleared only when a page has songs; after an empty page it stays
                    // set, and paging is then blocked anyway by isover or by the empty list.
                    isbusy = false;
                }
                else
                {
                    // An empty first page shows a message; an empty later page marks the results
                    // as ended so deferredLoadListBox1_OnScrollBottom asks for no more.
                    if (newsearch)
                    {
                        MessageBox.Show("很遗憾,没有找到符合条件的歌曲!");
                    }
                    else
                    {
                        isover = true;
                    }
                }
                this.gloading.Visibility = Visibility.Collapsed;
                this.progressBar1.IsIndeterminate = false;
            });
        }

        private void tbkey_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter && !string.IsNullOrEmpty(tbkey.Text.Trim()))
            {
                DoSearch();
                // Moves focus from tbkey to the page.
                this.Focus();
            }
        }

        /// <summary>
        /// Resets paging state before the request so that results from the new key start at page 1
        /// in an empty list; a fresh service drops a page still on its way for the old key.
        /// </summary>
        private void DoSearch()
        {
            // Removing with a new delegate instance works because delegates compare equal when
            // they share target and method.
            xs.OnSearchFin -= new EventHandler(xs_OnSearchFin);
            xs = new QuavotroService();
            xs.OnSearchFin += new EventHandler(xs_OnSearchFin);
            newsearch = true;
            this.deferredLoadListBox1.Items.Clear();
            currentpage = 1;
            isover = false;
            this.gloading.Visibility = Visibility.Visible;
            this.progressBar1.IsIndeterminate = true;
            isbusy = true;
            key = tbkey.Text.Trim();
            xs.TrySearch(key, currentpage);
        }

        private void deferredLoadListBox1_OnScrollBottom(object sender, EventArgs e)
        {
            // Skips while a page is loading, after the last page, or before any search has filled
            // the list.
            if (isbusy || isover || deferredLoadListBox1.Items.Count == 0)
            {
                return;
            }
            isbusy = true;
            // A later page that comes back empty then sets isover instead of showing the
            // no-results message.
            newsearch = false;

            this.Dispatcher.BeginInvoke(() =>
            {
                this.progressBar1.IsIndeterminate = true;
                this.gloading.Visibility = Visibility.Visible;
            });
            // key is the trimmed text saved by DoSearch, so editing tbkey does not change the
            // pages fetched for the current search.
            currentpage++;
            xs.TrySearch(key, currentpage);
        }

        private void deferredLoadListBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                SongEntity song = e.AddedItems[0] as SongEntity;
                App app = (App)Application.Current;
                app.CurrentPlaylist.Songs.Clear();
                for (int i = 0; i < deferredLoadListBox1.Items.Count; i++)
                {
                    app.CurrentPlaylist.Songs.Add(deferredLoadListBox1.Items[i] as SongEntity);
                }
                app.CurrentPlaylist.PlaylistType = PlaylistType.ArtistHot;
                app.PlaylistIndex = song.Index;
                // A key of "love song" gives the name SearchList_love_song; the ID is the fixed
                // value -999.
                app.CurrentPlaylist.PlaylistName = "SearchList_" + key.Replace(" ", "_");
                app.CurrentPlaylist.PlaylistID = "-999";
                NavigationService.Navigate(new Uri("/QuavotroPlayer.xaml?action=playnow", UriKind.Relative));
            }
        }

    }
}
