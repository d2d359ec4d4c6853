/*
 * Drives a now-playing screen for one app-wide MediaElement and playlist held on App, so playback
 * and the song index outlive any one page. On load the page either fetches an FM station's songs,
 * restarts the current playlist song, or mirrors what the shared player is already doing. A
 * one-second timer then copies position into the clock and progress bar. Next and previous move
 * the shared index with wrap-around, an exhausted FM list is refilled from the service, and song
 * changes rotate banner ads between AdMob and a SOMA viewer. Handlers on shared events are
 * attached in the constructor and detached on back press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;
using WP7Quavotro.Core;
using Microsoft.Phone.Tasks;
using Google.AdMob.Ads.WindowsPhone7;
using Google.AdMob.Ads.WindowsPhone7.WPF;
using System.Windows.Threading;
using Microsoft.Phone.Net.NetworkInformation;

namespace WP7Quavotro
{
    public partial class QuavotroPlayer : PhoneApplicationPage
    {
        private const int SomaAdspace = 0;
        private const int SomaPublisher = 0;

        /// <summary>
        /// Service that fetches FM song batches; it is created only when an FM path needs it, with
        /// its completion handler attached once per instance.
        /// </summary>
        QuavotroService xs = null;
        /// <summary>
        /// Stays false until AdMob first answers; a received ad and a failed one both set it true,
        /// after which song changes take the AdMob branch instead of SOMA.
        /// </summary>
        bool isNormal = false;
        /// <summary>
        /// Length of the current song and the divisor for the progress bar; it falls back to one
        /// millisecond when the stream reports no duration.
        /// </summary>
        TimeSpan timeDuration;
        /// <summary>
        /// Each button has a resting brush and a pressed brush, swapped between its
        /// ManipulationStarted and ManipulationCompleted handlers.
        /// </summary>
        private ImageBrush playbrush = new ImageBrush();
        private ImageBrush playbrush_press = new ImageBrush();
        private ImageBrush pausebrush = new ImageBrush();
        private ImageBrush pausebrush_press = new ImageBrush();
        private ImageBrush nextbrush = new ImageBrush();
        private ImageBrush nextbrush_press = new ImageBrush();
        private ImageBrush prebrush = new ImageBrush();
        private ImageBrush prebrush_press = new ImageBrush();
        /// <summary>
        /// Ticks once a second; it is started and stopped together with Play and Pause.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Set at the end of the constructor, so slider1_ValueChanged ignores values assigned while
        /// the page is still being built, including the restored volume.
        /// </summary>
        bool apploaded = false;
        /// <summary>
        /// Created lazily the first time SOMA is needed and added to adhoder once; later uses only
        /// toggle its visibility and call StartAds again.
        /// </summary>
        SOMAWP7.SomaAdViewer somaAdViewer;

        public QuavotroPlayer()
        {
            InitializeComponent();
            playbrush.ImageSource = new BitmapImage(new Uri("/WP7Quavotro;component/Images/player_btn_play_active.png",UriKind.Relative));
            playbrush_press.ImageSource = new BitmapImage(new Uri("/WP7Quavotro;component/Images/player_btn_play.png", UriKind.Relative));
            pausebrush.ImageSource = new BitmapImage(new Uri("/WP7Quavotro;component/Images/player_btn_pause_active.png", UriKind.Relative));
            pausebrush_press.ImageSource = new BitmapImage(new Uri("/WP7Quavotro;component/Images/player_btn_pause.png", UriKind.Relative));
            nextbrush.ImageSource = new BitmapImage(new Uri("/WP7Quavotro;component/Images/player_btn_next_active.png",UriKind.Relative));
            nextbrush_press.ImageSource = new BitmapImage(new Uri("/WP7Quavotro;component/Images/player_btn_next.png",UriKind.Relative));
            prebrush.ImageSource = new BitmapImage(new Uri("/WP7Quavotro;component/Images/player_btn_back_active.png", UriKind.Relative));
            prebrush_press.ImageSource = new BitmapImage(new Uri("/WP7Quavotro;component/Images/player_btn_back.png", UriKind.Relative));
            // The play brush is only a starting look; Loaded replaces it with the pause brush when
            // the shared player is already playing.
            rect_play.Fill = playbrush;
            rect_next.Fill = nextbrush;
            rect_pre.Fill = prebrush;
            // The player is app-wide, so these handlers keep firing for whichever song the app
            // switches to, until the back key leaves the page.
            CurrentPlayer.MediaOpened += new RoutedEventHandler(CurrentPlayer_MediaOpened);
            CurrentPlayer.BufferingProgressChanged += new RoutedEventHandler(CurrentPlayer_BufferingProgressChanged);

            // Subscribed here and removed in OnBackKeyPress, so a page left by the back key no
            // longer reacts to the App's song events.
            App app = Application.Current as App;
            app.SongEnd += new EventHandler(CurrentApp_SongEnd);
            app.SongEndSwitch += new EventHandler(CurrentApp_SongEndSwitch);
            app.SongError += new EventHandler<ExceptionRoutedEventArgs>(CurrentApp_SongError);
            this.Loaded += new RoutedEventHandler(QuavotroPlayer_Loaded);

            // The cache holds the player's 0 to 1 volume while the slider works in 0 to 100, so a
            // cached 0.75 shows as 75; with nothing cached the slider starts at 90.
            string volumeKeyName = "__V";
            if (MyCache.ContainKey(volumeKeyName))
            {
                
                slider1.Value = 100 * double.Parse(MyCache.Get(volumeKeyName));
            }
            else
            {
                slider1.Value = 90;
            }
            
            apploaded = true;
            
        }

        /// <summary>
        /// Refreshes title, artist and cover from the song at the shared index; SongPic must be an
        /// absolute URI, or the Uri constructor throws.
        /// </summary>
        void CurrentApp_SongError(object sender, ExceptionRoutedEventArgs e)
        {
            SongEntity se = CurrentPlaylist.Songs[CurrentPlaylistIndex];
            textBlock4.Text = se.SongName;
            textBlock5.Text = se.SongArtist;

            image1.Source = new BitmapImage(new Uri(se.SongPic,UriKind.Absolute)); 
            
        }

        /// <summary>
        /// The bar stays indeterminate until MediaOpened for the next source turns it back off.
        /// </summary>
        void CurrentApp_SongEnd(object sender, EventArgs e)
        {
            progressBar1.IsIndeterminate = true;
        }


        /// <summary>
        /// Once AdMob has answered, rm.Next(100) yields 0 to 99 and values up to 65 pass, so 66 of
        /// 100 song switches show a new AdMob ad and hide SOMA. Before that, AdMob is hidden and
        /// the SOMA viewer is shown and started, being created on first use.
        /// </summary>
        void CurrentApp_SongEndSwitch(object sender, EventArgs e)
        {
            #region ads

            if (isNormal)
            {
                #region admob
                Random rm = new Random();
                int tm = rm.Next(100);
                if (tm <= 65)
                {
                    g.Visibility = Visibility.Visible;
                    if (somaAdViewer != null)
                    {
                        somaAdViewer.Visibility = Visibility.Collapsed;
                    }
                    this.g.ShowNewAd();
                }
                #endregion
            }
            else
            {
                g.Visibility = Visibility.Collapsed;
                if (somaAdViewer == null)
                {
                    somaAdViewer = new SOMAWP7.SomaAdViewer();
                    somaAdViewer.Adspace = SomaAdspace;
                    somaAdViewer.Pub = SomaPublisher;
                    somaAdViewer.ShowErrors = false;
                    adhoder.Children.Add(somaAdViewer);
                    somaAdViewer.StartAds();
                }
                else
                {
                    somaAdViewer.Visibility = Visibility.Visible;
                    somaAdViewer.StartAds();
                }
            }

            #endregion
           
            
        }

        /// <summary>
        /// BufferingProgress runs from 0 to 1; at exactly 1 the label hides, and below it the label
        /// shows the percentage with one decimal, so 0.456 reads 45.6%.
        /// </summary>
        void CurrentPlayer_BufferingProgressChanged(object sender, RoutedEventArgs e)
        {
            
            if (CurrentPlayer.BufferingProgress == 1)
            {
                if (textBlock6.Visibility == Visibility.Visible)
                {
                    textBlock6.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (textBlock6.Visibility == Visibility.Collapsed)
                {
                    textBlock6.Visibility = Visibility.Visible;
                }
                textBlock6.Text = "音乐缓冲中...("+(CurrentPlayer.BufferingProgress * 100).ToString("f1")+"%)";
            }
        }


        /// <summary>
        /// Runs for each new source on the shared player. It stores the duration for the timer's
        /// ratio and prints it as mm:ss, so 187 seconds gives 03:07. It then refreshes the song
        /// details for the shared index and clears the indeterminate bar and the buffering label.
        /// </summary>
        void CurrentPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            timeDuration = CurrentPlayer.NaturalDuration.HasTimeSpan ? CurrentPlayer.NaturalDuration.TimeSpan : TimeSpan.FromMilliseconds(1);
            textBlock2.Text = string.Format("{0:00}:{1:00}", timeDuration.Minutes, timeDuration.Seconds);

            SongEntity se = CurrentPlaylist.Songs[CurrentPlaylistIndex];
            textBlock4.Text = se.SongName;
            textBlock5.Text = se.SongArtist;

            image1.Source = new BitmapImage(new Uri(se.SongPic, UriKind.Absolute));
            progressBar1.IsIndeterminate = false;

            textBlock6.Visibility = Visibility.Collapsed;
        }

        void QuavotroPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += new EventHandler(timer_Tick);

            // The query picks one of three paths. action=playfm loads the station named by fmid
            // and plays from the service callback; action=playnow restarts the current playlist
            // song; anything else mirrors the state of the shared player.
            if (NavigationContext.QueryString.ContainsKey("action") && NavigationContext.QueryString["action"] == "playfm")
            {
                // The shared player is stopped first, so the previous song does not keep playing
                // while the station loads.
                CurrentPlayer.Stop();
                tb_loadfm.Visibility = Visibility.Visible;
                xs = new QuavotroService();
                xs.OnGetFmDetail+=new EventHandler(xs_OnGetFmDetail);
                xs.TryGetFMDetails(NavigationContext.QueryString["fmid"]);
            }
            else
            {

                SongEntity se = CurrentPlaylist.Songs[CurrentPlaylistIndex];
                textBlock4.Text = se.SongName;
                textBlock5.Text = se.SongArtist;

                image1.Source = new BitmapImage(new Uri(se.SongPic, UriKind.Absolute));
                
                if (NavigationContext.QueryString.ContainsKey("action") && NavigationContext.QueryString["action"] == "playnow")
                {

                    CurrentPlayer.Stop();

                    rect_play.Fill = pausebrush;
                    // SongUrl must be an absolute URI, since the Uri constructor without a UriKind
                    // rejects relative strings.
                    CurrentPlayer.Source = new Uri(se.SongUrl);
                    CurrentPlayer.Play();
                    timer.Start();
                }
                else
                {
                    // Read before anything is changed, so the buttons reflect whether the shared
                    // player was playing or paused when the page opened.
                    MediaElementState curStatus = CurrentPlayer.CurrentState;
                    if (CurrentPlaylist.PlaylistType == PlaylistType.FM)//啥时候切换成虾米电台，就应该适时刷新
                    {
                        // Only prepared here; no request is sent until PlayNext runs past the last
                        // song of the station.
                        xs = new QuavotroService();
                        xs.OnGetFmDetail += new EventHandler(xs_OnGetFmDetail);
                    }

                    textBlock7.Text = "虾米:http://www.quavotro.com";
                    progressBar1.IsIndeterminate = false;

                    // States other than Playing and Paused leave the play brush, tag and clock as
                    // they are.
                    switch (curStatus)
                    {
                        case MediaElementState.Playing:
                            rect_play.Fill = pausebrush;
                            rect_play.Tag = "1";

                            timeDuration = CurrentPlayer.NaturalDuration.HasTimeSpan ? CurrentPlayer.NaturalDuration.TimeSpan : TimeSpan.FromMilliseconds(1);
                            textBlock2.Text = string.Format("{0:00}:{1:00}", timeDuration.Minutes, timeDuration.Seconds);

                            timer.Start();
                            break;
                        case MediaElementState.Paused:
                            rect_play.Fill = playbrush;
                            rect_play.Tag = "0";
                            break;

                    }
                }

            }
        }

        /// <summary>
        /// The service passes the song list as the sender. A null or empty list shows a failure
        /// message. Otherwise the UI work is posted to the dispatcher, which marks the playlist as
        /// FM, replaces its songs, resets the index and plays the first song.
        /// </summary>
        void xs_OnGetFmDetail(object sender, EventArgs e)
        {
            if ((sender as List<SongEntity>) != null && (sender as List<SongEntity>).Count > 0)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    CurrentPlaylist.PlaylistType = PlaylistType.FM;
                    // A player opened from the app bar has no station in its query; the playlist keeps its own.
                    if (NavigationContext.QueryString.ContainsKey("fmid"))
                    {
                        CurrentPlaylist.PlaylistID = NavigationContext.QueryString["fmid"];
                        CurrentPlaylist.PlaylistName = NavigationContext.QueryString["fmname"];
                    }
                    CurrentPlaylist.Songs = (sender as List<SongEntity>);
                    // The index restarts at 0 for every batch, both for a fresh station and for
                    // the refill that PlayNext requests.
                    CurrentPlaylistIndex = 0;
                    tb_loadfm.Visibility = Visibility.Collapsed;
                    SongEntity se = CurrentPlaylist.Songs[CurrentPlaylistIndex];
                    textBlock4.Text = se.SongName;
                    textBlock5.Text = se.SongArtist;

                    image1.Source = new BitmapImage(new Uri(se.SongPic,UriKind.Absolute));
                    timer.Start();

                    rect_play.Fill = pausebrush;
                    CurrentPlayer.Source = new Uri(se.SongUrl);
                    CurrentPlayer.Play();


                });
            }
            else
            {
                tb_loadfm.Text = "广播加载失败";
                tb_loadfm.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Progress is position over duration in percent, so 90 of 180 seconds gives 50; the empty
        /// catch swallows any error from these updates.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            if (CurrentPlayer.CurrentState == MediaElementState.Playing)
            {
                try
                {
                    textBlock1.Text = string.Format("{0:00}:{1:00}", CurrentPlayer.Position.Minutes, CurrentPlayer.Position.Seconds);
                    progressBar1.Value = (CurrentPlayer.Position.TotalSeconds / this.timeDuration.TotalSeconds) * 100;
                }
                catch { }
            }
        }

        /// <summary>
        /// 当前播放实例
        /// </summary>
        private MediaElement CurrentPlayer
        {
            // These properties read and write App on every access, so every page sees the same
            // player, playlist and index.
            get
            {
                App app = Application.Current as App;
                return app.GlobalMediaElement;
            }
        }
        /// <summary>
        /// 当前还在播放的播放列表
        /// </summary>
        private PlaylistEntity CurrentPlaylist
        {
            get
            {
                App app = Application.Current as App;
                return app.CurrentPlaylist;
            }
            set
            {
                App app = Application.Current as App;
                app.CurrentPlaylist = value;
            }
        }
        /// <summary>
        /// 当前播放到第几个
        /// </summary>
        private int CurrentPlaylistIndex
        {
            get
            {
                App app = Application.Current as App;
                return app.PlaylistIndex;
            }
            set
            {
                App app = Application.Current as App;
                app.PlaylistIndex = value;
            }
        }
        
        /// <summary>
        /// While the finger is down, the pressed brush matches the current state: pause when
        /// playing, play otherwise.
        /// </summary>
        private void rect_play_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (CurrentPlayer.CurrentState == MediaElementState.Playing)
            {
                rect_play.Fill = pausebrush_press;
            }
            else
            {
                rect_play.Fill = playbrush_press;
            }
        }

        /// <summary>
        /// Toggles on the player's state at release. Playing is paused and the timer stopped; any
        /// other state, including stopped, calls Play and restarts the timer.
        /// </summary>
        private void rect_play_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (CurrentPlayer.CurrentState == MediaElementState.Playing)
            {
                rect_play.Fill = playbrush;
                CurrentPlayer.Pause();
                timer.Stop();
            }
            else
            {
                rect_play.Fill = pausebrush;
                CurrentPlayer.Play();
                timer.Start();
            }
        }

        /// <summary>
        /// 切下一首
        /// </summary>
        private void rect_next_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            rect_next.Fill = nextbrush_press;
        }




        /// <summary>
        /// Advances the shared index and does nothing on an empty list. In an FM list, stepping
        /// past the end resets the index to 0, asks the service for a new batch for PlaylistID and
        /// returns; the callback then plays the new first song. Other lists wrap: with 5 songs,
        /// index 4 becomes 5 and then 0.
        /// </summary>
        private void PlayNext()
        {
            rect_next.Fill = nextbrush;
            if (CurrentPlaylist.Songs.Count > 0)
            {
                CurrentPlaylistIndex++;

                if (CurrentPlaylist.PlaylistType == PlaylistType.FM)
                {
                    if (CurrentPlaylist.Songs.Count <= CurrentPlaylistIndex)
                    {
                        CurrentPlaylistIndex = 0;

                        // Created here when no earlier path has made one, so the refill always has
                        // a service with the callback attached.
                        if (xs == null)
                        {
                            xs = new QuavotroService();
                            xs.OnGetFmDetail += new EventHandler(xs_OnGetFmDetail);
                        }
                        xs.TryGetFMDetails(CurrentPlaylist.PlaylistID);
                        return;
                    }
                    SongEntity se = CurrentPlaylist.Songs[CurrentPlaylistIndex];
                    textBlock4.Text = se.SongName;
                    textBlock5.Text = se.SongArtist;
                    image1.Source = new BitmapImage(new Uri(se.SongPic,UriKind.Absolute));
                    // Marked indeterminate until MediaOpened for the new source clears it.
                    progressBar1.IsIndeterminate = true;
                    CurrentPlayer.Source = new Uri(se.SongUrl);
                    CurrentPlayer.Play();

                }
                else
                {
                    if (CurrentPlaylist.Songs.Count <= CurrentPlaylistIndex)
                    {
                        CurrentPlaylistIndex = 0;

                    }
                    CurrentPlayer.Stop();
                    SongEntity se = CurrentPlaylist.Songs[CurrentPlaylistIndex];
                    textBlock4.Text = se.SongName;
                    textBlock5.Text = se.SongArtist;
                    image1.Source = new BitmapImage(new Uri(se.SongPic,UriKind.Absolute));
                    progressBar1.IsIndeterminate = true;
                    CurrentPlayer.Source = new Uri(se.SongUrl);
                    CurrentPlayer.Play();
                }



            }
        }
        /// <summary>
        /// //这是切歌，在播放手动切歌的时候需要把play事件触发
        /// </summary>
        private void rect_next_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // PlayNext runs first, then the same ad rotation as CurrentApp_SongEndSwitch but with
            // a cutoff of 70, so once AdMob has answered, 71 of 100 manual skips show a new AdMob
            // ad.
            PlayNext();
            #region ads

            if (isNormal)
            {
                #region admob
                Random rm = new Random();
                int tm = rm.Next(100);
                if (tm <= 70)
                {
                    if (somaAdViewer != null)
                    {
                        somaAdViewer.Visibility = Visibility.Collapsed;
                    }

                    g.Visibility = Visibility.Visible;
                    this.g.ShowNewAd();

                }
                #endregion
            }
            else
            {
                g.Visibility = Visibility.Collapsed;
                if (somaAdViewer == null)
                {
                    somaAdViewer = new SOMAWP7.SomaAdViewer();
                    somaAdViewer.Adspace = SomaAdspace;
                    somaAdViewer.Pub = SomaPublisher;
                    somaAdViewer.ShowErrors = false;
                    adhoder.Children.Add(somaAdViewer);
                    somaAdViewer.StartAds();
                }
                else
                {
                    somaAdViewer.Visibility = Visibility.Visible;
                    somaAdViewer.StartAds();
                }

            }

            #endregion
        }



        /// <summary>
        /// 切前一首
        /// </summary>
        private void rect_pre_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            rect_pre.Fill = prebrush_press;
        }

        private void rect_pre_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            rect_pre.Fill = prebrush;
            if (CurrentPlaylist.Songs.Count > 0)
            {
                // Steps back and wraps to the end: at index 0 the index becomes -1 and is reset to
                // Count - 1. Unlike PlayNext, this never refills an FM list.
                CurrentPlaylistIndex--;
                if (CurrentPlaylist.Songs.Count <= CurrentPlaylistIndex || CurrentPlaylistIndex < 0)
                {
                    CurrentPlaylistIndex = CurrentPlaylist.Songs.Count - 1;
                }
                CurrentPlayer.Stop();

                SongEntity se = CurrentPlaylist.Songs[CurrentPlaylistIndex];
                textBlock4.Text = se.SongName;
                textBlock5.Text = se.SongArtist;
                image1.Source = new BitmapImage(new Uri(se.SongPic,UriKind.Absolute));
                CurrentPlayer.Source = new Uri(se.SongUrl);
                CurrentPlayer.Play();
            }
        }

        /// <summary>
        /// The text block filled in Loaded shows while AdMob loads and is hidden as soon as AdMob
        /// either delivers or fails.
        /// </summary>
        private void g_AdLoading(object sender, RoutedEventArgs e)
        {
            if (textBlock7.Visibility == Visibility.Collapsed)
            {
                textBlock7.Visibility = Visibility.Visible;
            }
        }

        private void g_AdReceived(object sender, RoutedEventArgs e)
        {
            isNormal = true;
            textBlock7.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A failed request hides the AdMob control and falls back to the SOMA viewer, creating it
        /// on first use. It still sets isNormal, so later song changes go back to trying AdMob.
        /// </summary>
        private void g_AdFailed(object sender, Google.AdMob.Ads.WindowsPhone7.AdException exception)
        {
            isNormal = true;
            textBlock7.Visibility = Visibility.Collapsed;
            g.Visibility = Visibility.Collapsed;
            if (somaAdViewer == null)
            {
                somaAdViewer = new SOMAWP7.SomaAdViewer();
                somaAdViewer.Adspace = SomaAdspace;
                somaAdViewer.Pub = SomaPublisher;
                somaAdViewer.ShowErrors = false;
                adhoder.Children.Add(somaAdViewer);
                somaAdViewer.StartAds();
            }
            else
            {
                somaAdViewer.Visibility = Visibility.Visible;
                somaAdViewer.StartAds();
            }

        }

        /// <summary>
        /// Maps the slider's 0 to 100 onto the player's volume and caches the resulting value under
        /// the same key the constructor reads.
        /// </summary>
        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (apploaded)
            {
                string volumeKeyName = "__V";
                this.CurrentPlayer.Volume = e.NewValue / 100;

                MyCache.Set(this.CurrentPlayer.Volume.ToString(), volumeKeyName);
            }
        }

        /// <summary>
        /// Stops SOMA ad requests and the timer, and lets go of the app-wide events, before leaving
        /// the page for good.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (somaAdViewer != null)
            {
                somaAdViewer.StopAds();
            }
            timer.Stop();
            // Removing with a new delegate works because delegates bound to the same method on the
            // same instance compare equal.
            CurrentPlayer.MediaOpened -= new RoutedEventHandler(CurrentPlayer_MediaOpened);
            CurrentPlayer.BufferingProgressChanged -= new RoutedEventHandler(CurrentPlayer_BufferingProgressChanged);
            App app = Application.Current as App;
            app.SongEnd -= new EventHandler(CurrentApp_SongEnd);
            app.SongEndSwitch -= new EventHandler(CurrentApp_SongEndSwitch);
            app.SongError -= new EventHandler<ExceptionRoutedEventArgs>(CurrentApp_SongError);
            base.OnBackKeyPress(e);
           
        }
    }
}
