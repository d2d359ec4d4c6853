/*
 * Builds the home menu, a list of PlaylistEntity items made from two parallel arrays, and routes
 * each tap by the item's Tag. Tags "1" to "7" either navigate to another page or open the web
 * browser. On load, the page warns when no network is available; the back key asks for
 * confirmation; and the application bar button opens the player only when the app's current
 * playlist has songs.
 */
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WP7Quavotro.Core;
using Microsoft.Phone.Tasks;
using System;

namespace WP7Quavotro
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// The label and image arrays are indexed together by CreateHomeMenu, so they must have the
        /// same length. Adding an entry also needs a matching case in Goto, or tapping it does
        /// nothing.
        /// </summary>
        private static string[] MenuNames = new string[] { "虾米音乐", "音乐排行榜", "Am精选集", "虾米电台", "音乐搜索", "随便听听", "关于本软件" };
        private static string[] MenuPics = new string[] { "quavotro.png", "icon_top.png", "icon_am.png", "icon_fm.png", "icon_serach.png", "player_mode_rd_active.png", "torvora.jpg" };

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded runs again each time the page is shown, so the menu is rebuilt and its
            // selection cleared, and a repeated tap on the same entry still raises
            // SelectionChanged.
            this.menu.ItemsSource = CreateHomeMenu();
            this.menu.SelectedIndex = -1;
            // This is only a warning: the menu stays usable without a network.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show("您当前的手机暂时无法连接网络，程序可能无法正常运行！");
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Choosing Cancel cancels the back navigation; choosing OK lets it go ahead.
            if (MessageBox.Show("确定要退出程序吗 ?", "Question", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                e.Cancel = true;
            }
            base.OnBackKeyPress(e);
        }

        private List<PlaylistEntity> CreateHomeMenu()
        {
            List<PlaylistEntity> menus = new List<PlaylistEntity>();
            for(int i=0;i<MenuNames.Length;i++)
            {
                PlaylistEntity pl = new PlaylistEntity();
                pl.PlaylistName = MenuNames[i];
                // The path points to an image bundled as a resource in the app assembly.
                pl.PlaylistPic = "/WP7Quavotro;component/Images/" + MenuPics[i];
                // Tags are 1-based positions: for example, index 3 gets "4", which Goto sends to
                // TransferToFM.
                pl.Tag = (i + 1).ToString();
                menus.Add(pl);
            }
            return menus;
        }

        private void TransferToRinking()
        {
            this.NavigationService.Navigate(new Uri("/Rinkings/RinkingHome.xaml", UriKind.Relative));
        }

        private void Goto(string tag)
        {
            // A tag outside "1" to "7" falls through the switch and does nothing.
            switch (tag) 
            {
                case "1":
                    TransferToQuavotro();                   
                    break;
                case "2":
                    TransferToRinking();
                    break;
                case "3":
                    TransferToCollect();
                    break;
                case "4":
                    TransferToFM();
                    break;
                case "5":
                    TransferToSearch();
                    break;
                case "6":
                    TransferToRND();
                    break;
                case "7":
                    TransferToAboutMe();
                    break;
            }
        }

        private void TransferToQuavotro()
        {
            // Opens the site in the phone's browser instead of navigating inside the app.
            WebBrowserTask wt = new WebBrowserTask();
            wt.URL = "http://www.quavotro.com";
            wt.Show();
        }

        private void TransferToRND()
        {
            // Reuses the collection list page, passing a fixed pid and name in the query string.
            this.NavigationService.Navigate(new Uri("/Collects/CollectList.xaml?pid=-99999&name=随便听听", UriKind.Relative));
        }

        private void TransferToSearch()
        {
            this.NavigationService.Navigate(new Uri("/SearchPage.xaml", UriKind.Relative));
        }

        private void TransferToFM()
        {
            this.NavigationService.Navigate(new Uri("/FM/FMHome.xaml", UriKind.Relative));
        }

        private void TransferToCollect()
        {
            this.NavigationService.Navigate(new Uri("/Collects/CollectHome.xaml", UriKind.Relative));
        }

        private void TransferToAboutMe()
        {
            this.NavigationService.Navigate(new Uri("/AboutMe.xaml", UriKind.Relative));
        }

        private void menu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                PlaylistEntity pe = e.AddedItems[0] as PlaylistEntity;
                Goto(pe.Tag);
            }
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            App app = (App)App.Current;
            // The player is opened with no query string, so it plays whatever is already in
            // CurrentPlaylist; an empty playlist shows a message instead.
            if (app.CurrentPlaylist.Songs.Count == 0)
            {
                MessageBox.Show("当前播放列表暂无歌曲!");
            }
            else
            {
                this.NavigationService.Navigate(new Uri("/QuavotroPlayer.xaml", UriKind.Relative));
            }
        }
    }
}
