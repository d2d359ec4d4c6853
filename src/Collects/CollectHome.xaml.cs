/*
 * Shows three paged lists of playlists, each in its own list box with a loading bar and progress
 * bar. The first list loads when the page is first laid out after navigation. The other two load
 * the first time their pivot item is chosen. Reaching the bottom of any list asks for its next
 * page. Results come back through three service events; each handler adds the page to one list box
 * on the UI thread and clears that list's busy flag. Tapping an item navigates to CollectList with
 * the playlist's id and name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using WP7Quavotro.Core;
using System.Windows.Navigation;
using System.Net.Sockets;
using System.Threading;

namespace WP7Quavotro.Collects
{
    public partial class CollectHome : PhoneApplicationPage
    {
        /// <summary>
        /// One service instance serves all three lists; its three completion events are subscribed
        /// once, in the constructor.
        /// </summary>
        QuavotroService xs;
        /// <summary>
        /// Page counters for the three lists start at 1; a scroll-bottom request increments its
        /// counter before calling the service, so later requests fetch pages 2, 3 and so on.
        /// </summary>
        int currentpage = 1,currentpage_hot = 1,currentpage_new = 1;
        /// <summary>
        /// Set on the first layout pass after navigation; until then Pivot_SelectionChanged does
        /// nothing, so pivot selection changes before that pass trigger no loads.
        /// </summary>
        bool apploaded = false;
        /// <summary>
        /// The isover flags are set by an empty or missing page and never cleared on this page
        /// instance, so that list stops paging. The isbusy flags are set before a request and
        /// cleared when its results are handled, so requests for one list never overlap.
        /// </summary>
        bool isover = false;
        bool isover_hot = false;
        bool isover_new = false;
        bool isbusy = false;
        bool isbusy_new = false;
        bool isbusy_hot = false;
        public CollectHome()
        {
            InitializeComponent();
            xs = new QuavotroService();
            this.LayoutUpdated += new EventHandler(CollectHome_LayoutUpdated);
            xs.OnGetCollectFin += new EventHandler(xs_OnGetCollectFin);
            xs.OnGetCollectHotFin += new EventHandler(xs_OnGetCollectHotFin);
            xs.OnGetCollectNewFin += new EventHandler(xs_OnGetCollectNewFin);
        }

        void xs_OnGetCollectNewFin(object sender, EventArgs e)
        {
            // The service passes the page as the sender; an empty or missing page marks the list
            // finished so no more pages are requested, and hides the loading bar.
            List<PlaylistEntity> pls = sender as List<PlaylistEntity>;
            if (pls == null || pls.Count == 0)
            {
                isover_new = true;
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.gloading3.Visibility = System.Windows.Visibility.Collapsed;
                    progressBar3.IsIndeterminate = false;
                    isbusy_new = false;
                });
                return;
            }
            this.Dispatcher.BeginInvoke(() =>
            {
                // Items are added one at a time; the UI thread sleeps 10 ms whenever jj is a
                // multiple of 20, so a 45-item page pauses at jj = 0, 20 and 40.
                for (int jj = 0; jj < pls.Count; jj++)
                {
                    this.dlistbox3.Items.Add(pls[jj]);
                    if (jj % 20 == 0)
                        System.Threading.Thread.Sleep(10);
                }
                this.gloading3.Visibility = System.Windows.Visibility.Collapsed;
                progressBar3.IsIndeterminate = false;
                isbusy_new = false;
            });
        }

        void xs_OnGetCollectHotFin(object sender, EventArgs e)
        {
            List<PlaylistEntity> pls = sender as List<PlaylistEntity>;
            // Same flow as the other two handlers, applied to dlistbox2, gloading2, progressBar2
            // and the hot-list flags.
            if (pls == null || pls.Count == 0)
            {
                isover_hot = true;
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.gloading2.Visibility = System.Windows.Visibility.Collapsed;
                    progressBar2.IsIndeterminate = false;
                    isbusy_hot = false;
                });
                return;
            }
            this.Dispatcher.BeginInvoke(() =>
            {
                for (int jj = 0; jj < pls.Count; jj++)
                {
                    this.dlistbox2.Items.Add(pls[jj]);
                    if (jj % 20 == 0)
                        System.Threading.Thread.Sleep(10);
                }
                this.gloading2.Visibility = System.Windows.Visibility.Collapsed;
                progressBar2.IsIndeterminate = false;
                isbusy_hot = false;
            });
        }

        void xs_OnGetCollectFin(object sender, EventArgs e)
        {
            List<PlaylistEntity> pls = sender as List<PlaylistEntity>;
            if (pls == null || pls.Count == 0)
            {
                isover = true;
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.gloading.Visibility = System.Windows.Visibility.Collapsed;
                    progressBar1.IsIndeterminate = false;
                    isbusy = false;
                });
                return;
            }
            this.Dispatcher.BeginInvoke(() =>
            {
                for (int jj = 0; jj < pls.Count; jj++)
                {
                    this.dlistbox1.Items.Add(pls[jj]);
                    if (jj % 20 == 0)
                        System.Threading.Thread.Sleep(10);
                }
                this.gloading.Visibility = System.Windows.Visibility.Collapsed;
                progressBar1.IsIndeterminate = false;
                // Only the first list has its selection cleared after a page is appended.
                this.dlistbox1.SelectedIndex = -1;
                isbusy = false;
            });
        }
        /// <summary>
        /// Set in OnNavigatedTo and consumed by the next LayoutUpdated, so the block below runs
        /// once per navigation rather than on every layout pass.
        /// </summary>
        bool _onNavigatedtoCalled = false;
        void CollectHome_LayoutUpdated(object sender, EventArgs e)
        {
            if (_onNavigatedtoCalled)
            {
                _onNavigatedtoCalled = false;
                apploaded = true;
                // An empty first list means nothing has loaded yet, so page currentpage is
                // requested. Otherwise the user has come back to this page, and selections are
                // cleared so tapping the same playlist again still raises SelectionChanged.
                if (this.dlistbox1.Items.Count == 0)
                {
                    isbusy = true;
                    xs.TryGetCollect(1, currentpage);
                }else
                {
                    this.dlistbox1.SelectedIndex = -1;
                    if(this.dlistbox2.Items.Count>0)
                        this.dlistbox2.SelectedIndex = -1;
                    if (this.dlistbox3.Items.Count > 0)
                        this.dlistbox3.SelectedIndex = -1;
                }
            }
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            _onNavigatedtoCalled = true;
            base.OnNavigatedTo(e);
        }

        private void dlistbox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                PlaylistEntity pl = e.AddedItems[0] as PlaylistEntity;
                // The playlist name is escaped so characters such as '&' or spaces cannot break
                // the query string that CollectList receives.
                this.NavigationService.Navigate(new Uri("/Collects/CollectList.xaml?pid=" + pl.PlaylistID + "&name=" + Uri.EscapeDataString(pl.PlaylistName), UriKind.RelativeOrAbsolute));
            }
        }

        private void dlistbox1_OnScrollBottom(object sender, EventArgs e)
        {
            // Returns while a request is running, after the list has ended, or before the first
            // page has arrived; scrolling therefore never starts the initial load.
            if (isbusy || isover||this.dlistbox1.Items.Count==0)
                return;
            isbusy = true;
            this.Dispatcher.BeginInvoke(() =>
                {
                    progressBar1.IsIndeterminate = true;
                    this.gloading.Visibility = System.Windows.Visibility.Visible;
                });
            // The counter advances before the call, so with page 1 shown the request is for page
            // 2.
            currentpage++;
            xs.TryGetCollect(1, currentpage);
        }

        private void dlistbox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                PlaylistEntity pl = e.AddedItems[0] as PlaylistEntity;
                this.NavigationService.Navigate(new Uri("/Collects/CollectList.xaml?pid=" + pl.PlaylistID + "&name=" + Uri.EscapeDataString(pl.PlaylistName), UriKind.RelativeOrAbsolute));
            }
        }

        private void dlistbox2_OnScrollBottom(object sender, EventArgs e)
        {
            if (isbusy_hot || isover_hot || this.dlistbox2.Items.Count == 0)
                return;
            isbusy_hot = true;
            this.Dispatcher.BeginInvoke(() =>
                {
                    progressBar2.IsIndeterminate = true;
                    this.gloading2.Visibility = System.Windows.Visibility.Visible;
                });
            currentpage_hot++;
            // The second list uses service category 2 with its own page counter.
            xs.TryGetCollect(2, currentpage_hot);
        }

        private void dlistbox3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                PlaylistEntity pl = e.AddedItems[0] as PlaylistEntity;
                this.NavigationService.Navigate(new Uri("/Collects/CollectList.xaml?pid=" + pl.PlaylistID + "&name=" + Uri.EscapeDataString(pl.PlaylistName), UriKind.RelativeOrAbsolute));
            }
        }

        private void dlistbox3_OnScrollBottom(object sender, EventArgs e)
        {
            if (isbusy_new || isover_new || this.dlistbox3.Items.Count == 0)
                return;
            isbusy_new = true;
            this.Dispatcher.BeginInvoke(() =>
                {
                    progressBar3.IsIndeterminate = true;
                    this.gloading3.Visibility = System.Windows.Visibility.Visible;
                });
            currentpage_new++;
            // The third list uses service category 3 with its own page counter.
            xs.TryGetCollect(3, currentpage_new);
        }

        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (apploaded && e.AddedItems.Count > 0)
            {
                PivotItem pi = e.AddedItems[0] as PivotItem;
                // Only items tagged "2" or "3" trigger a load here; any other tag is ignored.
                if (pi.Tag.ToString() == "2")
                {
                    // Skips when a load is already running or the list has items, so switching
                    // back to this pivot item does not fetch again. Because scroll-bottom only
                    // advances the counter once the list has items, currentpage_hot is still 1
                    // when this request runs.
                    if (isbusy_hot || this.dlistbox2.Items.Count > 0)
                        return;
                    else
                    {
                        isbusy_hot = true;
                        xs.TryGetCollect(2, currentpage_hot);
                    }
                }
                else if (pi.Tag.ToString() == "3")
                {
                    // Same rule as the "2" case, using the third list's flags and counter.
                    if (isbusy_new || this.dlistbox3.Items.Count > 0)
                        return;
                    else
                    {
                        isbusy_new = true;
                        xs.TryGetCollect(3, currentpage_new);
                    }
                }
            }
        }
    }
}
