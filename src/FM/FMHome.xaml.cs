/*
 * Shows two paged lists of radio playlists, one per pivot tab, filled from
 * QuavotroService.TryGetFM, where the first argument picks the list (1 for dlistbox1, 2 for
 * dlistbox2) and the second is the page number. Results come back through OnGetFMFin and
 * OnGetFMHotFin with the list as the sender, and are added to the list boxes through the
 * Dispatcher. The first list loads on the first layout pass after each navigation, and the second
 * loads only when its pivot item is selected. After that, scrolling to the bottom of a list
 * requests its next page. Each tab has its own page counter, busy flag and end flag, so the two
 * tabs page independently.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Threading;
using WP7Quavotro.Core;
using Microsoft.Phone.Shell;

namespace WP7Quavotro.FM
{
    public partial class FMHome : PhoneApplicationPage
    {
        /// <summary>
        /// The first request for the first tab uses page 1; each scroll-bottom request increments
        /// this before sending, so the next pages are 2, 3 and so on.
        /// </summary>
        private int currentpage=1;
        private int currentpage_hot = 1;
        /// <summary>
        /// Set only when the first tab's initial load starts; until then, pivot selection changes
        /// do not load the second tab.
        /// </summary>
        private bool apploaded;
        /// <summary>
        /// Set once a page comes back null or empty; after that, scroll-bottom requests for the
        /// first tab stop, and nothing on this page clears it.
        /// </summary>
        private bool isover;
        private bool isover_hot;
        /// <summary>
        /// True from the moment a request is sent until its result handler runs on the dispatcher,
        /// so overlapping scroll-bottom events send no second request.
        /// </summary>
        private bool isbusy;
        private bool isbusy_hot;
        QuavotroService xs;
        public FMHome()
        {
            InitializeComponent();
            this.xs = new QuavotroService();
            this.LayoutUpdated += new EventHandler(FMHome_LayoutUpdated);
            this.xs.OnGetFMFin += new EventHandler(xs_OnGetFMFin);
            this.xs.OnGetFMHotFin += new EventHandler(xs_OnGetFMHotFin);
        }

        /// <summary>
        /// Set by OnNavigatedTo and cleared by the next LayoutUpdated, so the load-or-reset step
        /// runs once per navigation, after layout, and not on every layout pass.
        /// </summary>
        private bool _onNavigatedtoCalled=false;

        void FMHome_LayoutUpdated(object sender, EventArgs e)
        {
            if (_onNavigatedtoCalled)
            {
                _onNavigatedtoCalled = false;
                // An empty list means nothing has loaded yet, so page 1 is requested; otherwise
                // the page is being shown again, and the selections are cleared so that tapping
                // the same playlist again still raises SelectionChanged.
                if (this.dlistbox1.Items.Count == 0)
                {
                    this.isbusy = true;
                    this.apploaded = true;
                    xs.TryGetFM(1, currentpage);
                }
                else
                {
                    this.dlistbox1.SelectedIndex = -1;
                    if (this.dlistbox2.Items.Count > 0)
                    {
                        dlistbox2.SelectedIndex = -1;
                    }
                }
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            _onNavigatedtoCalled = true;
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// An empty or failed page ends paging for the popular tab, clears isbusy_hot and hides
        /// the progress bar.
        /// </summary>
        void xs_OnGetFMHotFin(object sender, EventArgs e)
        {
            // The result list arrives as the sender; anything other than a List<PlaylistEntity>
            // casts to null and is treated like an empty page.
            List<PlaylistEntity> pls = sender as List<PlaylistEntity>;
            if (pls == null || pls.Count == 0)
            {
                this.isover_hot = true;
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.gloading2.Visibility = Visibility.Collapsed;
                    progressBar2.IsIndeterminate = false;
                    isbusy_hot = false;
                });
                return;
            }
            this.Dispatcher.BeginInvoke(() =>
            {
                // Items are added one at a time, with a 10 ms pause at indexes 0, 20, 40 and so
                // on; for example, 45 items give three pauses.
                for (int i = 0; i < pls.Count; i++)
                {
                    this.dlistbox2.Items.Add(pls[i]);
                    if (i % 20 == 0)
                    {
                        Thread.Sleep(10);
                    }
                }
                this.gloading2.Visibility = Visibility.Collapsed;
                progressBar2.IsIndeterminate = false;
                isbusy_hot = false;
            });
        }

        void xs_OnGetFMFin(object sender, EventArgs e)
        {
            // Mirrors the popular-tab handler for the first list, and also clears the selection
            // after the new items are added.
            List<PlaylistEntity> pls = sender as List<PlaylistEntity>;
            if (pls == null || pls.Count == 0)
            {
                this.isover = true;
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.gloading.Visibility = Visibility.Collapsed;
                    progressBar1.IsIndeterminate = false;
                    isbusy = false;
                });
                return;
            }
            this.Dispatcher.BeginInvoke(() =>
            {
                {
                    for (int i = 0; i < pls.Count; i++)
                    {
                        this.dlistbox1.Items.Add(pls[i]);
                        if (i % 20 == 0)
                        {
                            Thread.Sleep(10);
                        }
                    }
                }
                this.gloading.Visibility = Visibility.Collapsed;
                progressBar1.IsIndeterminate = false;
                this.dlistbox1.SelectedIndex = -1;
                isbusy = false;
            });
        }

        private void dlistbox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                PlaylistEntity pe = e.AddedItems[0] as PlaylistEntity;
                // The name is escaped with Uri.EscapeDataString so that spaces or '&' in it do not
                // break the player's query string.
                this.NavigationService.Navigate(new Uri("/QuavotroPlayer.xaml?action=playfm&fmid=" + pe.PlaylistID + "&fmname=" + Uri.EscapeDataString(pe.PlaylistName), UriKind.Relative));
            }
        }

        private void dlistbox1_OnScrollBottom(object sender, EventArgs e)
        {
            // The Items.Count check leaves the first load to LayoutUpdated; isbusy is set before
            // the request is sent, so bottom events that arrive before the result are ignored.
            if (!isbusy && !isover && this.dlistbox1.Items.Count != 0)
            {
                isbusy = true;
                this.Dispatcher.BeginInvoke(() =>
                {
                    progressBar1.IsIndeterminate = true;
                    this.gloading.Visibility = Visibility.Visible;
                });
                currentpage++;
                this.xs.TryGetFM(1, currentpage);
            }
        }

        private void dlistbox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                PlaylistEntity pe = e.AddedItems[0] as PlaylistEntity;
                this.NavigationService.Navigate(new Uri("/QuavotroPlayer.xaml?action=playfm&fmid=" + pe.PlaylistID + "&fmname=" + Uri.EscapeDataString(pe.PlaylistName), UriKind.Relative));
            }
        }

        private void dlistbox2_OnScrollBottom(object sender, EventArgs e)
        {
            if (!isbusy_hot && !isover_hot && dlistbox2.Items.Count != 0)
            {
                isbusy_hot = true;
                this.Dispatcher.BeginInvoke(() =>
                {
                    progressBar2.IsIndeterminate = true;
                    this.gloading2.Visibility = Visibility.Visible;
                });
                currentpage_hot++;
                // Same paging as the first tab, but it uses list kind 2 and the popular tab's own
                // counter and flags.
                xs.TryGetFM(2, currentpage_hot);
            }
        }

        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (apploaded)
            {
                if (e.AddedItems.Count > 0)
                {
                    PivotItem pi = e.AddedItems[0] as PivotItem;
                    // The pivot item's Tag is compared as the string "2"; the first time that tab
                    // opens, with an empty list, it fetches the page currentpage_hot already
                    // holds, which is 1.
                    if (pi.Tag.ToString() == "2")
                    {
                        if (!isbusy_hot&&dlistbox2.Items.Count == 0)
                        {
                            isbusy_hot = true;
                            xs.TryGetFM(2, currentpage_hot);
                        }
                    }
                }
            }
        }
    }
}
