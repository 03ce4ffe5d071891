/*
 * Lists music files in a page and drives the shared background audio player from the application
 * bar. On the first Loaded the page sends one media-list request, and its response flows through
 * OnMediaListFilesResponse and UpdateCell into the FileBrowserViewModel that serves as
 * DataContext. The player's PlayStateChanged event is subscribed in the constructor and removed
 * when the page leaves the journal; it refreshes the bar buttons and the list selection.
 * Query-string parameters set the folder ids and title that later refreshes use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.BackgroundAudio;
using System.Collections.Generic;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using CloudAPI_Task;
using System.Linq;
using AudioPlaybackAgent;
using StrerlingSerializerStore;
using TombstoneHelper;

namespace Jalteto
{
    public partial class MusicPlayListPage : PhoneApplicationPage
    {
        // 页间传值


        public long currentFolderId = 0;
        /// <summary>
        /// RefreshFileList uses these folder ids; they keep these defaults unless the query string
        /// supplies FolderId or SFolderId.
        /// </summary>
        public SystemFolderId currentSFolderId = SystemFolderId.SystemFolderId_Files;


        /// <summary>
        /// Set true on the first OnNavigatedTo and cleared in OnNavigatingFrom; a refresh runs only
        /// when OnNavigatedTo finds it still true.
        /// </summary>
        private bool isNavTo = false;
        private FileBrowserViewModel viewModel;
        /// <summary>
        /// Loaded can fire more than once for the same page instance, so this flag limits the
        /// media-list request to the first time.
        /// </summary>
        private bool alreadyViewLoaded = false;

        /// <summary>
        /// Holds the last list received in UpdateCell, and is replaced even when the response
        /// carries null.
        /// </summary>
        List<CARespFile> respFileList = new List<CARespFile>();



        public MusicPlayListPage()
        {
            InitializeComponent();

            this.Loaded += PageView_Loaded;
            this.viewModel = new FileBrowserViewModel();
            this.DataContext = viewModel;

            // BackgroundAudioPlayer.Instance is process-wide, so this subscription keeps the page
            // referenced until OnRemovedFromJournal removes it.
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.PlayStateChanged += new EventHandler(Instance_PlayStateChanged);
        }

        private void PageView_Loaded(object sender, RoutedEventArgs e)
        {
            if (alreadyViewLoaded)
            { return; }

            // The request uses fixed arguments rather than currentFolderId, so query-string values
            // read in OnNavigatedTo do not change this first listing.
            CATaskListMediaFiles tempTask = (CATaskListMediaFiles)FileSystemManager.CreateInstance().listMediaFiles((long)SystemFolderId.SystemFolderId_Files, MediaType.MediaType_Music, SystemFolderId.SystemFolderId_SearchMusic, true, 5000, 1);
            // The handler is attached before RequestHttp so that it is in place before any
            // response is raised.
            tempTask.OnMediaListFilesResponse += OnMediaListFilesResponse;
            tempTask.RequestHttp();

            alreadyViewLoaded = true;
        }




        // 当导航到该页面时运行。
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // 恢复保存的页面状态。
            this.RestoreState();
            base.OnNavigatedTo(e);

            var queryStrings = base.NavigationContext.QueryString;
            string tempStr = string.Empty;

            // FolderId must be a string that long.Parse accepts, and SFolderId one that int.Parse
            // accepts, or parsing throws; absent keys keep the current values.
            if (queryStrings.Keys.Contains("FolderId"))
            {
                queryStrings.TryGetValue("FolderId", out tempStr);
                this.currentFolderId = long.Parse(tempStr);
            }

            if (queryStrings.Keys.Contains("SFolderId"))
            {
                queryStrings.TryGetValue("SFolderId", out tempStr);
                this.currentSFolderId = (SystemFolderId)int.Parse(tempStr);
            }

            if (queryStrings.Keys.Contains("Title"))
            {
                queryStrings.TryGetValue("Title", out tempStr);
                this.PageTitle.Text = tempStr;
            }

            // 页面间导航，不刷新，如果是B页面刷新A页面传过来的数据，则刷新资源列表
            if (isNavTo)
            {
                // Reached only on a repeated OnNavigatedTo with no OnNavigatingFrom in between,
                // since leaving the page resets isNavTo to false.
                RefreshFileList(false);
            }
            else
            {
                isNavTo = true;
            }
        }



        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
            // Removing the handler here ends the player's reference to a page that can no longer
            // be navigated back to.
            BackgroundAudioPlayer.Instance.PlayStateChanged -= Instance_PlayStateChanged;
            base.OnRemovedFromJournal(e);
        }

        // 当传出此页面时运行。
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // 保存要持续执行的页面状态。
            this.SaveState(e);
            base.OnNavigatingFrom(e);
            isNavTo = false;
        }
        /// <summary>
        /// 页面间跳转，不刷新，如果是B页面刷新A页面传过来的数据，则刷新资源列表
        /// </summary>
        /// <param name="isFresh"></param>
        public void RefreshFileList(bool isFresh)
        {
            // Shows the progress bar before asking FileSystemManager to load the current folder;
            // isFresh is passed through unchanged.
            this.progressBar.Visibility = Visibility.Visible;
            FileSystemManager.CreateInstance().loadFolder(currentFolderId, currentSFolderId, isFresh);
        }

        private void UpdateCell(CARespListMediaFiles listFiles)
        {
            try
            {
                // A null listFiles throws here and lands in the catch, which logs it; a null
                // fileList leaves the current view model contents in place.
                List<CARespFile> respList = listFiles.fileList;
                respFileList = respList;
                if (respList != null)
                {
                    // Clearing before loading keeps items from an earlier response from staying
                    // alongside the new ones.
                    viewModel.RemoveAll();
                    viewModel.LoadData(respList);
                }
            }
            catch(Exception e)
            {

                ExceptionLog.CreateInstance().setExceptionLog("MusicPlayListPage UpdateCell err:" + e.ToString());
            }
        }


        private void ItemsToList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 raises SelectionChanged again, and this early return
            // ends that second pass, so a selection made in the list is cleared right away.
            if (FileListBox.SelectedIndex == -1)
                return;

            FileListBox.SelectedIndex = -1;
        }






        /// <summary>
        /// The error argument is not examined; the list is passed to UpdateCell whatever the
        /// outcome.
        /// </summary>
        public void OnMediaListFilesResponse(object sender, long folderId, CARespListMediaFiles listFiles, Exception error)
        {
            UpdateCell(listFiles);
        }


        public Playlist ActivePlaylist
        {
            get
            {
                return (Playlist)this.GetValue(ActivePlaylistProperty);
            }

            set
            {
                this.SetValue(ActivePlaylistProperty, value);
            }
        }
        // Using a DependencyProperty as the backing store for ActivePlaylist.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ActivePlaylistProperty =
            DependencyProperty.Register("ActivePlaylist", typeof(Playlist), typeof(MusicPlayListPage), new PropertyMetadata(null));
        void Instance_PlayStateChanged(object sender, EventArgs e)
        {
            // The bar buttons are updated first, then the list selection follows the player's
            // current track.
            this.updateAppBarStatus();

            this.updateSelection();
        }

        private void updateSelection()
        {
            // -1 means there is no current track, and in that case the existing selection is left
            // as it is.
            int index = this.GetActiveTrackIndex();

            // Update the selection in the playlist
            if (index != -1)
            {
                this.FileListBox.SelectedIndex = index;
            }
        }


        private int GetActiveTrackIndex()
        {
            int playerIndex = -1;
            if (BackgroundAudioPlayer.Instance.Track != null)
            {//Track可能为空(CriticalException)，会导致出错
                // The track's Tag must hold an integer string, and that number is taken as the
                // track's position; for example, Tag "2" gives index 2.
                playerIndex = int.Parse(BackgroundAudioPlayer.Instance.Track.Tag);
            }

            return playerIndex;
        }

        // 是否有下一曲（没有播放列表时为否）
        private bool HasNextTrack()
        {
            // Without an ActivePlaylist this is false. With 5 tracks, index 3 gives 3 < 4, which
            // is true, and index 4 gives false.
            return this.ActivePlaylist != null && this.GetActiveTrackIndex() < this.ActivePlaylist.Tracks.Count - 1;
        }
        // 上一曲
        private void appbar_prev(object sender, EventArgs e)
        {
            BackgroundAudioPlayer.Instance.SkipPrevious();
        }

        // 暂停/播放
        private void appbar_playpause(object sender, EventArgs e)
        {
            // Only the Playing state pauses; Paused, Stopped or any other state calls Play.
            if (BackgroundAudioPlayer.Instance.PlayerState == Microsoft.Phone.BackgroundAudio.PlayState.Playing)
            {
                BackgroundAudioPlayer.Instance.Pause();
            }
            else
            {
                BackgroundAudioPlayer.Instance.Play();
            }
        }

        // 停止
        private void appbar_stop(object sender, EventArgs e)
        {
            BackgroundAudioPlayer.Instance.Stop();
        }

        // 下一曲
        private void appbar_next(object sender, EventArgs e)
        {
            BackgroundAudioPlayer.Instance.SkipNext();
        }


        void updateAppBarStatus()
        {
            // Each handled state sets the same four buttons. Index 0 is enabled when the current
            // track index is above 0 (Tag "0" disables it, Tag "2" enables it). Index 1 switches
            // between pause and play text and icon. Index 2 is enabled only while Playing or
            // Paused. Index 3 follows HasNextTrack. Unknown disables index 0 without checking the
            // track.
            switch (BackgroundAudioPlayer.Instance.PlayerState)
            {
                case PlayState.Playing:
                    if (this.GetActiveTrackIndex() > 0)
                    {
                        (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = true;
                    }
                    else
                    {
                        (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = false;
                    }

                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = true;
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = "pause";
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri("/Images/pause.png", UriKind.Relative);

                    (this.ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = true;
                    if (this.HasNextTrack())
                    {
                        (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IsEnabled = true;
                    }
                    else
                    {
                        (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IsEnabled = false;
                    }

                    break;

                case PlayState.Paused:
                    if (this.GetActiveTrackIndex() > 0)
                    {
                        (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = true;
                    }
                    else
                    {
                        (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = false;
                    }

                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = true;
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = "play";
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri("/Images/play.png", UriKind.Relative);

                    (this.ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = true;
                    if (this.HasNextTrack())
                    {
                        (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IsEnabled = true;
                    }
                    else
                    {
                        (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IsEnabled = false;
                    }

                    break;

                case PlayState.Stopped:
                    if (this.GetActiveTrackIndex() > 0)
                    {
                        (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = true;
                    }
                    else
                    {
                        (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = false;
                    }

                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = true;
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = "play";
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri("/Images/play.png", UriKind.Relative);

                    (this.ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = false;
                    if (this.HasNextTrack())
                    {
                        (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IsEnabled = true;
                    }
                    else
                    {
                        (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IsEnabled = false;
                    }

                    break;

                case PlayState.Unknown:
                    (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = false;

                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = true;
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = "play";
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri("/Images/play.png", UriKind.Relative);

                    (this.ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = false;
                    if (this.HasNextTrack())
                    {
                        (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IsEnabled = true;
                    }
                    else
                    {
                        (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IsEnabled = false;
                    }

                    break;

                // States without a case here leave the buttons as the previous update set them.
                default:
                    break;
            }
        }
    }
}
