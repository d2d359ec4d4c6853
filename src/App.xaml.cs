using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WP7Quavotro.Core;

namespace WP7Quavotro
{
    public partial class App : Application
    {
        /// <summary>
        /// 当前播放结束，切换到下一首，歌曲改变时触发
        /// </summary>
        private event EventHandler _songEndSwitch;
        public event EventHandler SongEndSwitch
        {
            add
            {
                _songEndSwitch += value;
            }
            remove
            {
                _songEndSwitch -= value;
            }
        }

        private event EventHandler _songEnd;
        /// <summary>
        /// 播完当前歌曲时触发
        /// </summary>
        public event EventHandler SongEnd
        {
            add
            {
                _songEnd += value;
            }
            remove
            {
                _songEnd -= value;
            }
        }

        private event EventHandler<ExceptionRoutedEventArgs> _songError;
        /// <summary>
        /// 播放出现错误时触发
        /// </summary>
        public event EventHandler<ExceptionRoutedEventArgs> SongError
        {
            add
            {
                _songError +=value;
            }
            remove
            {
                _songError -= value;
            }
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }
            InitializeComponent();
            InitializePhoneApplication();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Screen lock stays off while the app runs, so an idle timeout does not suspend
            // playback from the shared player.
            PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
            GlobalMediaElement.MediaEnded += new RoutedEventHandler(GlobalMediaElement_MediaEnded);
            GlobalMediaElement.MediaFailed+= new EventHandler<ExceptionRoutedEventArgs>(GlobalMediaElement_MediaFailed);
            // Volume is kept in MyCache under "__V" as text; a missing key falls back to 0.9, and
            // a stored value that is not a number makes double.Parse throw here.
            string vol_key = "__V";
            if (MyCache.ContainKey(vol_key))
            {
                GlobalMediaElement.Volume = double.Parse(MyCache.Get(vol_key));
            }else
            {
                GlobalMediaElement.Volume = 0.9;
            }
        }

        /// <summary>
        /// A failed track is skipped before listeners hear of it, so SongError handlers see the
        /// player already moving to the next song.
        /// </summary>
        void GlobalMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            PlayNextSong(); 
            if(_songError!=null)
            {
                _songError(sender,e);
            }            
        }
        /// <summary>
        /// Advances _playlistIndex by one and wraps, so with three songs the index goes 0, 1, 2, 0;
        /// an empty list only stops playback.
        /// </summary>
        private void PlayNextSong()
        {
            if (CurrentPlaylist.Songs.Count > 0)//依据列表循环下一首
            {
                _playlistIndex++;
                
                // A radio list is not looped: running past the end asks the service for a fresh
                // batch, and xs_OnGetFmDetail starts playing it when it arrives.
                if (CurrentPlaylist.PlaylistType == PlaylistType.FM)//电台
                {
                    // The service is created on first need and subscribed once, so repeated list
                    // ends never attach a second OnGetFmDetail handler.
                    if (xs == null)
                    {
                        xs = new Core.QuavotroService();
                        xs.OnGetFmDetail += new EventHandler(xs_OnGetFmDetail);
                    }
                    if (CurrentPlaylist.Songs.Count <= _playlistIndex)
                    {
                        // The index is reset before the request returns, so it already points at
                        // the first song of the batch that will replace the list.
                        _playlistIndex = 0;
                        xs.TryGetFMDetails(CurrentPlaylist.PlaylistID);
                    }else
                    {
                        SongEntity nextsong = CurrentPlaylist.Songs[_playlistIndex];
                        GlobalMediaElement.Source = new Uri(nextsong.SongUrl);
                        GlobalMediaElement.Play();
                    }
                }
                else
                {
                    if (CurrentPlaylist.Songs.Count <= _playlistIndex)
                        _playlistIndex = 0;
                    // Stop runs before the new Source is set, so the old stream is released before
                    // the next one starts.
                    GlobalMediaElement.Stop();
                    SongEntity nextsong = CurrentPlaylist.Songs[_playlistIndex];
                    GlobalMediaElement.Source = new Uri(nextsong.SongUrl);
                    GlobalMediaElement.Play();
                }
            }
            else
            {
                GlobalMediaElement.Stop();
            }
        }

        /// <summary>
        /// SongEnd fires while CurrentPlaylist and PlaylistIndex still describe the finished song;
        /// SongEndSwitch fires after PlayNextSong has moved them to the next one.
        /// </summary>
        public void GlobalMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
             if (_songEnd != null)
             {
                 _songEnd(sender, null);             
             }   
            PlayNextSong();
            if (_songEndSwitch != null)
             {
                 _songEndSwitch(sender, null);
             }
        }

        /// <summary>
        /// The service hands the batch over as the sender; anything other than a non-empty
        /// List&lt;SongEntity&gt; is ignored and the old list and player state stay unchanged.
        /// </summary>
        private void xs_OnGetFmDetail(object sender, EventArgs e)
        {
            List<SongEntity> Songs = sender as List<SongEntity>;
            if (Songs != null&&Songs.Count>0)
            {
                CurrentPlaylist.Songs = Songs;
                _playlistIndex = 0;
                SongEntity nextsong = CurrentPlaylist.Songs[_playlistIndex];
                GlobalMediaElement.Source = new Uri(nextsong.SongUrl);
                GlobalMediaElement.Play();
            }
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // The saved list is removed after it is read, so Application_Deactivated can Add the
            // key again without a duplicate-key exception.
            if (PhoneApplicationService.Current.State.ContainsKey("_Cpls"))
            {
                _CurrentPlaylist = PhoneApplicationService.Current.State["_Cpls"] as PlaylistEntity;
                if (_CurrentPlaylist != null)
                {
                    // Tag carries the play index as text, written by Application_Deactivated; e.g.
                    // Tag "4" resumes at the fifth song.
                    _playlistIndex = int.Parse(_CurrentPlaylist.Tag);
                }
                else
                {
                    _CurrentPlaylist = new PlaylistEntity();
                    _playlistIndex = 0;
                }
                PhoneApplicationService.Current.State.Remove("_Cpls");
            }
            string vol_key = "__V";
            if (MyCache.ContainKey(vol_key))
            {
                GlobalMediaElement.Volume = double.Parse(MyCache.Get(vol_key));
            }
            else
            {
                GlobalMediaElement.Volume = 0.9;
            }
            // Handlers are attached on activation as well as on launch, since a resumed app does
            // not run Application_Launching; an instance that was kept alive already has them, so
            // they are removed first.
            GlobalMediaElement.MediaEnded -= new RoutedEventHandler(GlobalMediaElement_MediaEnded);
            GlobalMediaElement.MediaFailed -= new EventHandler<ExceptionRoutedEventArgs>(GlobalMediaElement_MediaFailed);
            GlobalMediaElement.MediaEnded += new RoutedEventHandler(GlobalMediaElement_MediaEnded);
            GlobalMediaElement.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(GlobalMediaElement_MediaFailed);
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // The index is stored in the list's Tag so that one state entry holds both the list
            // and the position.
            _CurrentPlaylist.Tag = _playlistIndex.ToString();
            // State.Add throws if "_Cpls" is still present; Application_Activated removes it on
            // every resume to keep this call valid.
            PhoneApplicationService.Current.State.Add("_Cpls", _CurrentPlaylist);
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {

        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        private QuavotroService xs;
        /// <summary>
        /// 全局的音乐播放器
        /// </summary>
        public System.Windows.Controls.MediaElement GlobalMediaElement
        {
            get 
            {
                // The player is the one MediaElement in App.xaml resources, looked up once and
                // then reused, so every page controls the same player.
                if (_globalmediaElement == null)
                {
                    _globalmediaElement = (MediaElement)Current.Resources["AppMediaElement"];
                }
                return _globalmediaElement; 
            }    
        }


        /// <summary>
        /// Starts as an empty list, so PlayNextSong can read Songs.Count before any list has been
        /// chosen.
        /// </summary>
        private PlaylistEntity _CurrentPlaylist = new PlaylistEntity();
        /// <summary>
        /// 当前播放列表，用来自动切换下一首播放
        /// </summary>
        public PlaylistEntity CurrentPlaylist
        {
            get { return _CurrentPlaylist; }
            set { _CurrentPlaylist = value; }
        }
        private MediaElement _globalmediaElement;

        private int _playlistIndex;
        public int PlaylistIndex
        {
            get 
            {
                return _playlistIndex;
            }
            set 
            {
                _playlistIndex = value;
            }
        }
        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

    }
}
