/*
 * Plays one video, either from an isolated-storage file stream when the current video is local or
 * from its network URL otherwise, taking the current video and episode list from the shared
 * VideoViewModel singleton. OnNavigatedTo chooses the source. MediaElement events then drive the
 * page: MediaOpened sets the duration, start position and intro/credits markers;
 * CurrentStateChanged swaps the play icon and runs the position timer; MediaEnded moves to the
 * next episode or navigates back. Five DispatcherTimers share the page fields to auto-hide the
 * control panel, track the position, refresh the clock, retry after network failures and defer
 * message boxes. On leaving, the position is reported through AccordModel and saved to history,
 * and the page State carries the current video and player state back to a re-created page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using TalmeTra.Utility;
using TalmeTra.ViewModel;
using TalmeTra.Model;
using TalmeTra.Views.CustomControl;
using Coding4Fun.Phone.Controls;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;


namespace TalmeTra.Views
{
    // 播放视频界面
    public partial class VideoPlayerPage : PhoneApplicationPage
    {
        // 是否是本实例的第一次执行
        private bool isNewInstance = true;

        /// <summary>
        /// Compared in SetControlPanelVisible so a request for the state already shown does nothing
        /// and does not restart the fade storyboard.
        /// </summary>
        private bool _controlPanelIsVisibleNow;  // 控制面板是否显示
        /// <summary>
        /// One-shot 5-second auto-hide. Started whenever the panel is shown or a control is
        /// released, and stopped while the user holds a slider or has the episode popup open.
        /// </summary>
        private DispatcherTimer _delayInfoAndControlCanvasTimer = new DispatcherTimer();   // 隐藏控制面板的计时器
        private DispatcherTimer _dataTimer = new DispatcherTimer();                  // 界面上时间的计时器
        /// <summary>
        /// Slider value captured in positionSlider_MouseEnter. positionSlider_MouseLeave seeks only
        /// when the value differs from it, so touching the slider without dragging does not seek.
        /// </summary>
        private int _positionSliderValue;   // 隐藏控制面板前滑动条的值
        private DispatcherTimer _positionTimer = new DispatcherTimer();       // 播放位置的计时器
        /// <summary>
        /// Fires 8 seconds after a failure during playback and reassigns the source from
        /// _mobileUrl.
        /// </summary>
        private DispatcherTimer _retryTimer = new DispatcherTimer();          // 网络出错,重新尝试的计时器
        /// <summary>
        /// Decremented on each retry and reset to 3 whenever the player reaches Playing. For
        /// example, three failures with no successful playback between them use up 3 → 2 → 1 → 0,
        /// and the fourth shows the network error.
        /// </summary>
        private int _retryTimeLeft = 3;  // 网络出错时重试次数
        /// <summary>
        /// Becomes true on the first Playing state. MediaElementMediaFailed uses it to tell a
        /// failure in the middle of playback, which gets retries, from a failure to open, which
        /// shows an error at once.
        /// </summary>
        private bool _beginPlaying;//播放器是否已经开始播放
        /// <summary>
        /// Holds the trimmed network address. It is reused by the retry timer and the web-browser
        /// fallback, and it stays empty for local videos.
        /// </summary>
        private string _mobileUrl = string.Empty; //视频文件地址
        private System.IO.Stream _localStream; // 本地视频的文件流，离开界面时关闭
        /// <summary>
        /// A zero interval makes Start defer the message box to the next dispatcher tick, so it is
        /// shown from the timer handler and not from inside the navigation or media event that
        /// asked for it.
        /// </summary>
        private DispatcherTimer _delayTimerForMessageBox = new DispatcherTimer();  // 延时弹出的警告框计时器
        private string _messageBoxText= string.Empty;  // 警告框的显示正文
        private string _messageBoxCaption = string.Empty; // 警告框的标题
        /// <summary>
        /// When true, the Paused state saved in State is ignored, so a user's Play tap is not
        /// paused again at once by CurrentStateChanged. It is cleared on every OnNavigatedTo.
        /// </summary>
        private bool _isManualPlay = false;  // 用户手动点击了播放
        /// <summary>
        /// Ensures the next-episode toast is shown at most once per opened media. It is cleared in
        /// MediaElementMediaOpened.
        /// </summary>
        private bool _isShowingTip;//是否在正片播放，显示下一集的tip

        /// <summary>
        /// Only wires the timers and their intervals: position 1 s, clock 1 min, retry 8 s,
        /// auto-hide 5 s, message box 0 s. Nothing is started here; each timer is started by the
        /// events that need it.
        /// </summary>
        public VideoPlayerPage()
        {
            InitializeComponent();
            DataContext = VideoViewModel.Instance();
            _delayInfoAndControlCanvasTimer.Interval = new TimeSpan(0, 0, 5);
            _delayInfoAndControlCanvasTimer.Tick += DelayPannelTimerTick;
            _positionTimer.Interval = new TimeSpan(0, 0, 1);
            _positionTimer.Tick += PositionTimerTick;
            _dataTimer.Interval = new TimeSpan(0,1,0);
            _dataTimer.Tick += DataTimerTick;
            _retryTimer.Interval = new TimeSpan(0,0,8);
            _retryTimer.Tick += RetryTimerTick;
            _delayTimerForMessageBox.Interval = new TimeSpan(0, 0, 0);
            _delayTimerForMessageBox.Tick += DelayTimerForMessageBoxTick;
        }

        #region 界面导航事件处理
        // 当界面已经导航到，可见或处于被激活状态
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Reset on every arrival, so a Paused state restored from State is applied again until
            // the user taps Play.
            _isManualPlay = false;
            #region 取State中保存的值
            // 如果是本实例的第一次执行
            if (isNewInstance)
            {
                // Only the first arrival of a page instance restores the current video from State,
                // which covers a re-created page. Later arrivals on the same instance keep the
                // view model's value.
                if (State.ContainsKey("currentVideo"))
                {
                    VideoViewModel.Instance().CurrentVideo = (CurrentVideo)State["currentVideo"];
                }
                isNewInstance = false;
            }

            #endregion

            #region 使界面回到初始状态
            
            
            // Puts the page back into the loading look. playingCanvas reappears only when
            // CurrentStateChanged sees Playing.
            playingCanvas.Visibility = Visibility.Collapsed;
            loadingGrid.Visibility = Visibility.Visible;
            _beginPlaying = false;
            #endregion
            
            #region 设置播放源
            var currentVideo = VideoViewModel.Instance().CurrentVideo;
            // 如果不是本地视频就设置视频的路径,是本地视频就直接使用
            if (currentVideo.IsLocal)
            {
                // A local video has no episode list. Its stream is kept in _localStream until
                // OnNavigatedFrom disposes it.
                episodeListGrid.Visibility = Visibility.Collapsed;
                _localStream = CommonUtility.GetISFileStream(currentVideo.LocalUri);
                MediaElement.SetSource(_localStream);
            }
            else if (NetworkUtility.GetIsNetworkAvailable())
            {
                // A video-level IpadNot of "1" only swaps the loading grid for the web-playing
                // note. The code below still sets the URL and fetches details.
                if (currentVideo != null && currentVideo.IpadNot == "1")  // IpadNot字段为 "1"表示应该在WEB页面中播放
                {
                    loadingGrid.Visibility = Visibility.Collapsed;
                    WebPlayingNote.Visibility = Visibility.Visible;
                }
                _mobileUrl = currentVideo.MobileUrl;  // 设置正在播放的视频url
                if (_mobileUrl != null && _mobileUrl != "" && _mobileUrl.IndexOf("http://") >= 0)
                {
                    _mobileUrl = _mobileUrl.Substring(_mobileUrl.IndexOf("http://"));
                    MediaElement.Source = new Uri(_mobileUrl, UriKind.Absolute);
                    // The source is assigned before the details request, so the media starts
                    // loading while the detail callback decides on playback rights.
                    VideoViewModel.Instance().GetDetailInfo(currentVideo.SubjectId, currentVideo.ChannelId,
                        result =>
                        {
                            if (result == "success")  // 成功获取视频详细信息
                            {
                                #region  播放权限
                                if (AccordModel.Instance().ServerFlagInfo != null && "2".Equals(AccordModel.Instance().ServerFlagInfo.nativeIp)
                                    && VideoViewModel.Instance().CurrentEpisode != null && "1".Equals(VideoViewModel.Instance().CurrentEpisode.vIP_LIMIT))
                                {
                                    if (MessageBoxResult.OK == MessageBox.Show("此视频受版权限制,无法播放", "版权提示", MessageBoxButton.OK))
                                    {
                                        this.NavigationService.GoBack();
                                        return;
                                    }
                                }
                                else if (VideoViewModel.Instance().CurrentEpisode != null && "1".Equals(VideoViewModel.Instance().CurrentEpisode.ipadNot))
                                {
                                    // An episode-level ipadNot of "1" opens the address in the
                                    // phone browser and leaves this page.
                                    var webBrowser = new WebBrowserTask() { Uri = new Uri(_mobileUrl, UriKind.RelativeOrAbsolute) };
                                    webBrowser.Show();
                                    this.NavigationService.GoBack();
                                    return;
                                }
                                #endregion
                                // 更新剧集列表
                                VideoViewModel.Instance().GetOneNextPageVideoList(true, 0, true, result1 =>
                                                                                                 {
                                                                                                     // 完成列表更新,可以播放视频
                                                                                                     VideoViewModel.Instance().SetVideosWhichIsInPlaying();
                                                                                                     // After the episode list refreshes, the playing item
                                                                                                     // is marked and the previous/next buttons are
                                                                                                     // enabled to match its index.
                                                                                                     SetPreAndNextImage();
                                                                                                 });

                            }
                            
                        });
                }
                else
                {
                    // 取得视频信息出错，返回上一个页面
                    if (MessageBoxResult.OK == MessageBox.Show("很抱歉，无法获取视频地址", "错误提示", MessageBoxButton.OK))
                    {
                        // Leaves the page once the user confirms the missing-address message.
                        this.NavigationService.GoBack();
                    }
                }
            }
            else
            {
                // Without a network, the failure grid is shown and a deferred message box leaves
                // the page when the user presses OK.
                loadingGrid.Visibility = Visibility.Collapsed;
                loadingFaileGrid.Visibility = Visibility.Visible;
                _messageBoxText = "无法连接服务器，请检查您的网络连接.";
                _messageBoxCaption = "网络提示";
                _delayTimerForMessageBox.Start();
            }
            #endregion

            #region 初始化控制面板
            DateTime dt = DateTime.Now;
            // Shows the clock as hours:minutes only; the seconds argument is not used by the
            // format. _dataTimer refreshes it every minute once media opens.
            TimeTextBlock.Text = string.Format("{0:00}:{1:00}", dt.Hour, dt.Minute, dt.Second);
            #endregion

           
        }

        // 当界面即将离开可见或处于被激活状态
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Stops the timers so none of their ticks touch the player after the page is left.
            _positionTimer.Stop();
            _retryTimer.Stop();
            _dataTimer.Stop();
            if (_localStream != null)
            {
                // Releases the isolated-storage stream opened for a local video.
                _localStream.Dispose();
                _localStream = null;
            }
            MediaElementState currentState = MediaElement.CurrentState;
            // 如果不是后退导航就保存状态信息
            if (e.NavigationMode != NavigationMode.Back)
            {
                // 更新历史记录的播放时间后退出播放
                AccordModel.Instance().PlayAccord(VideoViewModel.Instance().CurrentVideo.Position.ToString());
                // Saved only for forward navigation, when the page may come back. OnNavigatedTo
                // restores the video only for a new instance, and CurrentStateChanged reads
                // mediaState to pause again if the video was left paused.
                State["mediaState"] = currentState;
                State["currentVideo"] = VideoViewModel.Instance().CurrentVideo;
            }

        }

        // 处理按下回退键的事件
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // 更新历史记录的播放时间
            MediaElementState currentState = MediaElement.CurrentState;
            // Paused, playing, buffering, opening or closed records the position. Stopped, the
            // state left by MediaElementMediaEnded, records the full duration and marks the video
            // finished. Other states record nothing.
            switch (currentState)
            {
                case MediaElementState.Buffering:
                case MediaElementState.Paused:
                case MediaElementState.Playing:
                case MediaElementState.Opening:
                case MediaElementState.Closed:
                    {
                        // 更新历史记录的播放时间后退出播放
                        AccordModel.Instance().PlayAccord(VideoViewModel.Instance().CurrentVideo.Position.ToString());
                        // Refreshes the history tile after the play record is reported.
                        VideoViewModel.Instance().UpdatingHistoryPlayingTile();
                        
                        //正常退出播放界面，记录播放的capcity
                        int currentPosition = (int)MediaElement.Position.TotalSeconds;
                        // Opening or closed, the player is at 0: the saved resume point stays.
                        if (currentState != MediaElementState.Opening && currentState != MediaElementState.Closed)
                        {
                            // Keeps whole seconds as a string, e.g. 125.7 s becomes "125".
                            VideoViewModel.Instance().CurrentVideo.Position = currentPosition.ToString();
                        }
                        //不是播放新闻频道，保持到历史中
                        if (VideoViewModel.Instance().CurrentVideo.ChannelId != Constant.CATEGORY_ID_NEWS)
                        {
                            // News-channel videos are never written to history, here or in the
                            // other save paths.
                            VideoViewModel.Instance().SaveCurrentVideoToHistory();
                        }

                    } 
                    break;
                case MediaElementState.Stopped:
                    {
                        AccordModel.Instance().PlayAccord(VideoViewModel.Instance().CurrentVideo.Duration.ToString());
                        // "-1" marks a finished video; MediaElementMediaOpened turns it into a
                        // start at 0.
                        VideoViewModel.Instance().CurrentVideo.Position = "-1";
                        if (VideoViewModel.Instance().CurrentVideo.ChannelId != Constant.CATEGORY_ID_NEWS)
                        {
                            VideoViewModel.Instance().SaveCurrentVideoToHistory();
                        }
                    } 
                    break;
            }
            // 退出播放界面
            e.Cancel = false;
        }
        #endregion

        #region MediaElement的事件处理
        // 当MediaElement播放出错
        private void MediaElementMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // 本地视频播放出错，给出出错提示
            if (VideoViewModel.Instance().CurrentVideo.IsLocal)
            {
                // A failing local file cannot be retried, so the data-corruption message is shown
                // and the page leaves on OK.
                loadingGrid.Visibility = Visibility.Collapsed;
                loadingFaileGrid.Visibility = Visibility.Visible;
                _messageBoxText = "视频数据损坏. 无法播放";
                _messageBoxCaption = "数据错误";
                _delayTimerForMessageBox.Start();
            }
            else
            {
                // 已经开始播放过程中出现的错误可能是由于网络原因导致的
                if (_beginPlaying)
                {
                    // Stops updates to CurrentVideo.Position before it is saved to history.
                    _positionTimer.Stop();
                    // 存储当前播放时间后退出播放
                    //不是播放新闻频道，保持到历史中
                    if (VideoViewModel.Instance().CurrentVideo.ChannelId != Constant.CATEGORY_ID_NEWS)
                    {
                        VideoViewModel.Instance().SaveCurrentVideoToHistory();
                    }
                    // 有网络重试机会的处理
                    if (_retryTimeLeft > 0)
                    {
                        // Uses one retry and starts the 8-second retry timer; RetryTimerTick then
                        // reloads the same address.
                        _retryTimeLeft--;
                        _retryTimer.Start();
                    }
                    // 没有网络重试机会的处理
                    else
                    {
                        // Retries are used up: the network error is shown and the page leaves on
                        // OK.
                        loadingGrid.Visibility = Visibility.Collapsed;
                        loadingFaileGrid.Visibility = Visibility.Visible;
                        _messageBoxText = "无法打开视频. 请检查您的网络连接或重新播放";
                        _messageBoxCaption = "网络错误";
                        _delayTimerForMessageBox.Start();
                    }
                }
                // 尚未开始播放时出错的处理
                else
                {
                    // A failure before playback ever started gets no retry.
                    loadingGrid.Visibility = Visibility.Collapsed;
                    loadingFaileGrid.Visibility = Visibility.Visible;
                    _messageBoxText = "无法打开视频. 请检查您的网络连接或重新播放";
                    _messageBoxCaption = "网络错误";
                    _delayTimerForMessageBox.Start();
                }
            }
        }
        // 当打开视频流后触发的事件
        private void MediaElementMediaOpened(object sender, RoutedEventArgs e)
        {
            // A new media may show its own next-episode toast.
            _isShowingTip = false;

            // 设置播放的总持续时间
            var total = MediaElement.NaturalDuration.TimeSpan;
            // The slider range is the media length in seconds, and PositionTimerTick moves the
            // slider in the same unit.
            positionSlider.Value = 0;
            positionSlider.Maximum = total.TotalSeconds;
            // Stored in whole seconds and reported as the play position when playback ends or
            // stops.
            VideoViewModel.Instance().CurrentVideo.Duration = (long)total.TotalSeconds;
            dutationTextBlock.Text = string.Format("{0:00}:{1:00}:{2:00}", total.Hours, total.Minutes, total.Seconds);
            // 启动计时器定时器
            _dataTimer.Start();
            // Position tracking starts here; CurrentStateChanged stops and restarts it with
            // pauses.
            _positionTimer.Start();
            // 设置播放起始位置
            CurrentVideo currentVideo = VideoViewModel.Instance().CurrentVideo;
            var canSeek = MediaElement.CanSeek;
            if (canSeek)
            {
                // The saved Position string is parsed as a double and truncated. For example,
                // "125" seeks to 125 s and "-1" (finished) starts from 0.
                var intSecond = (int)double.Parse(currentVideo.Position);
                if (intSecond == -1)
                {
                    intSecond = 0;
                }
                TimeSpan seekTo = new TimeSpan(0, 0, intSecond);
                // TvStartTime is the intro end in seconds. When JumpOverPosition is on and the
                // resume point is earlier, playback starts after the intro: resume 10 with intro
                // 90 seeks to 90, while resume 300 stays at 300.
                TimeSpan tvStart = new TimeSpan(0, 0, int.Parse(currentVideo.TvStartTime));
                var jumpOver = VideoViewModel.Instance().JumpOverPosition;
                if (jumpOver && seekTo < tvStart)
                {
                    seekTo = tvStart;
                }
                MediaElement.Position =  seekTo;
                // Syncs the slider and text at once rather than waiting for the first position
                // tick.
                this.positionSlider.Value = seekTo.TotalSeconds;
                positionTextBlock.Text = string.Format("{0:00}:{1:00}:{2:00}", seekTo.Hours, seekTo.Minutes, seekTo.Seconds);
            }

            //片头显示
            if (currentVideo.CategoryId == Constant.CATEGORY_ID_MOVIE ||
                currentVideo.CategoryId == Constant.CATEGORY_ID_TELEPLAY ||
                currentVideo.CategoryId == Constant.CATEGORY_ID_CARTOON)
            {
                // Marker x is 24 plus the time scaled to the slider width, in integer arithmetic.
                // Example: TvStartTime 90, width 400, duration 1800 gives 90*400/1800 = 20, so x =
                // 44.
                double left = 24;
                var tvEstart = 0;
                // A zero-length duration skips the division and hides the marker.
                if (((int)total.TotalSeconds) <= 0)
                {
                    tvEstart = 0;
                }
                else
                {
                    tvEstart = int.Parse(currentVideo.TvStartTime) * ((int)positionSlider.Width) / ((int)total.TotalSeconds);
                }
                if (tvEstart > 0)
                {
                    headGrid.Visibility = Visibility.Visible;
                    Canvas.SetLeft(headGrid, left + tvEstart);
                }
                else
                {
                    // Hidden when TvStartTime is 0 or scales to under one pixel.
                    headGrid.Visibility = Visibility.Collapsed;
                }
                //片尾显示
                var tvEnd = 0;
                if (((int)total.TotalSeconds) <= 0)
                {
                    tvEnd = 0;
                }
                else
                {
                    // Same scaling for the credits start, TvEndTime.
                    tvEnd = int.Parse(currentVideo.TvEndTime) * ((int)positionSlider.Width) / ((int)total.TotalSeconds);
                }
                if (tvEnd > 0)
                {
                    endGrid.Visibility = Visibility.Visible;
                    Canvas.SetLeft(endGrid, left + tvEnd);
                }
                else
                {
                    endGrid.Visibility = Visibility.Collapsed;
                }

            }
            else
            {
                // Only movie, teleplay and cartoon categories get intro and credits markers.
                headGrid.Visibility = Visibility.Collapsed;
                endGrid.Visibility = Visibility.Collapsed;
            }
            // Reports the start of playback through AccordModel.
            AccordModel.Instance().ComScorePlayAccord();
        }

        // 当视频播放结束时触发的事件
        private void MediaElementMediaEnded(object sender, RoutedEventArgs e)
        {
            // Reports the whole duration as the play position of a finished video.
            AccordModel.Instance().PlayAccord(VideoViewModel.Instance().CurrentVideo.Duration.ToString());
            VideoViewModel.Instance().UpdatingHistoryPlayingTile();
            MediaElement.Play();
            // The player ends in the Stopped state, which OnBackKeyPress treats as finished
            // playback.
            MediaElement.Stop();
            _beginPlaying = false;
            _positionTimer.Stop();
            positionSlider.Value = 0;
            positionTextBlock.Text = string.Format("{0:00}:{1:00}:{2:00}", 0, 0, 0);
            // Reset to the start. It is overwritten with "-1" below when no next episode follows.
            VideoViewModel.Instance().CurrentVideo.Position = "0";
            // 自动播放下一曲的处理
            var currentVideo = VideoViewModel.Instance().CurrentVideo;
            var list = VideoViewModel.Instance().VideoInfos;
            // The current episode is found by playOrder. If it is missing, IndexOf gives -1 and,
            // with two or more items, the else branch plays list[0].
            var currentItem = list.Where(item => item.playOrder.Equals(currentVideo.PlayOrder)).FirstOrDefault();
            var index = list.IndexOf(currentItem);
            // Local, single-item or last episode: mark it finished and go back. With 5 items,
            // index 4 goes back, while index 2 plays index 3.
            if (currentVideo.IsLocal || list.Count <= 1 || index >= list.Count - 1)
            {
                //保存最终播放状态，每次播放完新的视频之后
                VideoViewModel.Instance().CurrentVideo.Position = "-1";
                //不是播放新闻频道，保持到历史中
                if (VideoViewModel.Instance().CurrentVideo.ChannelId != Constant.CATEGORY_ID_NEWS)
                {
                    VideoViewModel.Instance().SaveCurrentVideoToHistory();
                }
                this.NavigationService.GoBack();
            }
            else
            {
                var newVideo = list[index + 1];
                SetNewVideoToPlay(newVideo);
            }

        }



        private void MediaElementBufferingProgressChanged(object sender, RoutedEventArgs e)
        {
            var bufferingProgress = MediaElement.BufferingProgress;
           
            // The playing overlay stays visible until the buffer is full (progress 1.0).
            if (bufferingProgress >= 1.0)
            {
                loadingGridForPlaying.Visibility = Visibility.Collapsed;
            }
            else
            {
                loadingGridForPlaying.Visibility = Visibility.Visible;
            }
            PhoneLogger.LogInfo("buffer progress changed:{0}", bufferingProgress);
        }

        private void MediaElement_DownloadProgressChanged(object sender, RoutedEventArgs e)
        {
            var downloadProgress = MediaElement.DownloadProgress;
            // Only logs the download progress.
            PhoneLogger.LogInfo("download progress changed:{0}", downloadProgress);
        }

        // 当MediaElement的状态改变后
        private void MediaElementCurrentStateChanged(object sender, RoutedEventArgs e)
        {
            // Playing shows the pause icon and the video; Paused or Stopped shows the play icon
            // and stops position tracking.
            MediaElementState currentState = MediaElement.CurrentState;
            // 视频正在播放的状态
            if (currentState == MediaElementState.Playing)
            {
                playStateImage.ImageSource =
                    new BitmapImage(new Uri("/Resources/play/play_pause.png", UriKind.Relative)); // 暂停按钮
                playingCanvas.Visibility = Visibility.Visible;
                // 取消 加载页面
                loadingGrid.Visibility = Visibility.Collapsed;
                // From here on, failures count as network drops and get retries.
                _beginPlaying = true;
                // A successful start restores the full retry allowance.
                _retryTimeLeft = 3;
                // Re-applies a Paused state saved on forward navigation unless the user tapped
                // Play since arriving. The return skips starting the timer, and the Pause raises a
                // Paused change that stops it anyway.
                if (!_isManualPlay && State.ContainsKey("mediaState"))
                {
                    var mediaState = (MediaElementState)State["mediaState"];
                    if (mediaState == MediaElementState.Paused)
                    {
                        // 进入就暂停
                        if (MediaElement.CanPause)
                        {
                            MediaElement.Pause();
                            return;
                        }
                    }
                }
                // Position tracking runs only while playing.
                _positionTimer.Start();
                
            }
            else if (currentState == MediaElementState.Paused ||
                     currentState == MediaElementState.Stopped)
            {
                playStateImage.ImageSource =
                    new BitmapImage(new Uri("/Resources/play/play_play.png", UriKind.Relative));  // 播放按钮
                // Freezes the slider while not playing.
                _positionTimer.Stop();    
            }
        }
        #endregion

        #region 计时器处理
        // 当隐藏控制面板的计时器到期时
        private void DelayPannelTimerTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;

            if (timer == _delayInfoAndControlCanvasTimer)
            {
                // One-shot: stopped before hiding so it fires once per start.
                _delayInfoAndControlCanvasTimer.Stop();
                SetControlPanelVisible(false);
            }

        }
        // 当记时到
        private void PositionTimerTick(object sender, EventArgs e)
        {
            // Every second this copies the player position to the slider, the text and
            // CurrentVideo.Position, which the exit paths report and save.
            var position = MediaElement.Position;
            long longSecond = (long)position.TotalSeconds;
            var jumpOver = VideoViewModel.Instance().JumpOverPosition;
            long tvEnd = long.Parse(VideoViewModel.Instance().CurrentVideo.TvEndTime);
            // Credits handling needs both the skip setting and a nonzero TvEndTime.
            if (jumpOver && tvEnd != 0)
            {
                #region 显示下一集的提示
                // Toast 3 seconds before the credits, e.g. TvEndTime 1700 shows it from second
                // 1697, once per media and only if a next episode exists.
                if (longSecond + 3 >= tvEnd && !_isShowingTip)
                {
                    var currentVideo = VideoViewModel.Instance().CurrentVideo;
                    var list = VideoViewModel.Instance().VideoInfos;
                    var currentItem = list.Where(item => item.playOrder.Equals(currentVideo.PlayOrder)).FirstOrDefault();
                    var index = list.IndexOf(currentItem);
                    if (!currentVideo.IsLocal && list.Count > 1 && index < list.Count - 1)
                    {
                        _isShowingTip = true;
                        Video newVideo = list[index + 1];
                        ToastPrompt toast = new ToastPrompt
                        {
                            Title = "播放",
                            Message = string.Format("即将为您播放#{0}#", newVideo.videoTitle),
                            Background = Application.Current.Resources["BelrefenRed_Brush"] as Brush
                        };
                        toast.Show();
                    }
                }
                #endregion
                if (longSecond > tvEnd)
                {
                    // Past the credits start, the player seeks to the media's natural end to skip
                    // the credits, and the timer stops so the check does not run again.
                    MediaElement.Position = MediaElement.NaturalDuration.TimeSpan;
                    position = MediaElement.Position;
                    longSecond = (long)position.TotalSeconds;
                    _positionTimer.Stop();
                }
            }
            positionSlider.Value = position.TotalSeconds;
            positionTextBlock.Text = string.Format("{0:00}:{1:00}:{2:00}", position.Hours, position.Minutes, position.Seconds);
            // Whole seconds, the same format OnBackKeyPress and MediaOpened use.
            VideoViewModel.Instance().CurrentVideo.Position = longSecond.ToString();
        }
        // 当计时器的记时到时
        private void DataTimerTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;

            if (timer == _dataTimer)
            {
                // Same hours:minutes clock format as in OnNavigatedTo.
                DateTime dt = DateTime.Now;
                TimeTextBlock.Text = string.Format("{0:00}:{1:00}", dt.Hour, dt.Minute, dt.Second);
            }
        }
        // 当网络重试计时器的计时到时时
        private void RetryTimerTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;

            if (timer == _retryTimer)
            {
                // One-shot: stopped before reloading so each failure causes at most one reload.
                _retryTimer.Stop();
                // 重新设置视频文件路径，并开始播放
                if (!String.IsNullOrEmpty(_mobileUrl))
                {
                    // Reassigning the source reopens the stream; MediaElementMediaOpened then
                    // seeks back to the saved Position. Local videos leave _mobileUrl empty and do
                    // nothing here.
                    MediaElement.Source = new Uri(_mobileUrl, UriKind.Absolute);
                }
            }
        }

        //延时弹出提示框
        private void DelayTimerForMessageBoxTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;

            if (timer == _delayTimerForMessageBox)
            {
                // Stopped first so the box is shown once. On OK the page goes back only if there
                // is a page to return to.
                _delayTimerForMessageBox.Stop();

                var result = MessageBox.Show(_messageBoxText, _messageBoxCaption, MessageBoxButton.OK);
                if (result == MessageBoxResult.OK && this.NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
            }
        }

        #endregion

        #region 控制面板事件处理
        //控制 Control pannel的可见性
        private void SetControlPanelVisible(bool visibile)
        {
            // No-op when the state is unchanged, so repeated requests do not restart the
            // storyboard.
            if (_controlPanelIsVisibleNow == visibile)
            {
                return;
            }
            // The assignment inside the condition stores the new state, then branches on it.
            if (_controlPanelIsVisibleNow = visibile)
            {
                infoAndControlCanvas.Visibility = Visibility.Visible;
                infoAndControlCanvas.Opacity = 1;
                
                // Cancels a fade still running, so the panel just shown is not collapsed by its
                // Completed handler.
                delayDisappearInfoAndControlCanvasStoryboard.Stop();
            }
            else
            {
                // Hiding is animated. delayDisappearInfoAndControlCanvasCompleted collapses the
                // canvas when the fade ends, and the episode popup closes with the panel.
                delayDisappearInfoAndControlCanvasStoryboard.Begin();
                if (episodeListPopup.IsOpen)
                {
                    episodeListPopup.IsOpen = false;
                }
            }
        }

        private void delayDisappearInfoAndControlCanvasCompleted(object sender, EventArgs e)
        {
            // Runs when the fade finishes and collapses the canvas, so the hidden panel takes no
            // taps.
            infoAndControlCanvas.Visibility = Visibility.Collapsed;
        }

        //编辑按开始播放
        private void playStateImage_Tap(object sender, GestureEventArgs e)
        {
            // Only Playing, Paused and Stopped respond to the button; a tap during opening or
            // buffering is ignored.
            MediaElementState mediaState = MediaElement.CurrentState;
            if (mediaState == MediaElementState.Playing)
            {
                MediaElement.Pause();
            }
            else if (mediaState == MediaElementState.Paused || mediaState == MediaElementState.Stopped)
            {
                MediaElement.Play();
                // Marks the play as manual so a restored Paused state is not applied again.
                _isManualPlay = true;
            }
        }

        // 打开剧集列表
        private void EposideListGrid_Tap(object sender, GestureEventArgs e)
        {
            // While the episode popup is open the panel must not auto-hide; closing the popup
            // restarts the 5-second countdown.
            if (!episodeListPopup.IsOpen)
            {
                episodeListPopup.IsOpen = true;
                _delayInfoAndControlCanvasTimer.Stop();
            }
            else
            {
                episodeListPopup.IsOpen = false;
                _delayInfoAndControlCanvasTimer.Start();
            }
        }

        // 当控制面板的canvas点击时 
        private void MediaElement_Tap(object sender, GestureEventArgs e)
        {
            // A tap on the video toggles the panel. Showing it starts the countdown, and hiding it
            // fades it out.
            if (!_controlPanelIsVisibleNow)
            {
                SetControlPanelVisible(true);
                _delayInfoAndControlCanvasTimer.Start();
            }
            else
            {
                SetControlPanelVisible(false);
            }
        }

        // 静音图标被点击
        private void MutedImage_Tap(object sender, GestureEventArgs e)
        {
            // 事件来源控件
            ImageButton ctrl = sender as ImageButton;
            if (ctrl == null)
            {
                return;
            }
            // Swaps the mute state and its icon together, so the icon always matches IsMuted.
            if (MediaElement.IsMuted)
            {
                // 取消静音
                MediaElement.IsMuted = false;
                ctrl.ImageSource = new BitmapImage(new Uri("/Resources/play/play_volume.png", UriKind.Relative));
            }
            else
            {
                MediaElement.IsMuted = true;
                ctrl.ImageSource = new BitmapImage(new Uri("/Resources/play/play_volume1.png", UriKind.Relative));
            }
        }

        // 浏览历史界面的剧集列表中某个剧集的点击处理
        private void episodeListItemBorder_Tap(object sender, GestureEventArgs e)
        {
            #region 取被选择的剧集

            // The Video comes from the Tag of the tapped Grid item.
            var border = sender as Grid;
            var newVideo = (Video)border.Tag;
            #endregion
            SetNewVideoToPlay(newVideo);
        }

        /// <summary>
        /// Switches playback in place. It reports the old position, replaces CurrentVideo, re-marks
        /// the list, and resets the page to loading. The new source raises MediaOpened, which seeks
        /// and redraws the markers. It is used by episode taps, previous/next and MediaEnded.
        /// </summary>
        private void SetNewVideoToPlay(Video newVideo)
        {
            AccordModel.Instance().PlayAccord(VideoViewModel.Instance().CurrentVideo.Position.ToString());
            VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(newVideo);
            VideoViewModel.Instance().SetVideosWhichIsInPlaying();
            MediaElement.Stop();
            // A retry reloads this video's address.
            _mobileUrl = VideoViewModel.Instance().CurrentVideo.MobileUrl;
            // Unlike OnNavigatedTo, the address is not trimmed, so MobileUrl must already be an
            // absolute URI for the Uri constructor to accept it.
            MediaElement.Source = new Uri(_mobileUrl);
            playingCanvas.Visibility = Visibility.Collapsed;
            episodeListPopup.IsOpen = false;
            SetControlPanelVisible(false);
            loadingGrid.Visibility = Visibility.Visible;
            // A failure before the new video plays is treated as failure to open, with no retry.
            _beginPlaying = false;
            SetPreAndNextImage();
        }

        // 当离开滑动条的时候
        private void positionSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            PhoneLogger.LogInfo("positionSlider_MouseLeave");
            // Seeks only if the thumb moved since MouseEnter. Entering at 120 and releasing at 300
            // seeks to 300 s; entering and leaving at 120 does not seek.
            var intValue = (int)(positionSlider.Value);
            TimeSpan ts = new TimeSpan(0, 0, intValue);
            if (_positionSliderValue != intValue)
            {
                MediaElement.Position = ts;
            }
            
            // Restarts auto-hide and position tracking, which were paused while the slider was
            // held.
            _delayInfoAndControlCanvasTimer.Start();
            _positionTimer.Start();

        }

        // 当进入滑动条的时候
        private void positionSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            PhoneLogger.LogInfo("positionSlider_MouseEnter");
            // Pauses the position timer so it does not move the thumb under the user's finger.
            _delayInfoAndControlCanvasTimer.Stop();
            _positionTimer.Stop();
            _positionSliderValue = (int)(positionSlider.Value);
            
        }

        private void volumeSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            // Same auto-hide pause/resume as the position slider, without seeking.
            _delayInfoAndControlCanvasTimer.Start();
        }

        private void volumeSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            _delayInfoAndControlCanvasTimer.Stop();
        }

        private void positionSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Keeps the time text in step while dragging as well as on timer updates, in the same
            // hours:minutes:seconds format.
            TimeSpan ts = new TimeSpan(0, 0, (int)positionSlider.Value);
            positionTextBlock.Text = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
        }


        #endregion

        //播放上一集
        private void PreGrid_Tap(object sender, GestureEventArgs e)
        {
            var currentVideo = VideoViewModel.Instance().CurrentVideo;
            var list = VideoViewModel.Instance().VideoInfos;
            //添加判断是否有上一集，如果没有的话，就不播放
            if (currentVideo.IsLocal || list.Count <= 1)
            {
                return;
            }
            var currentItem = list.Where(item => item.playOrder.Equals(currentVideo.PlayOrder)).FirstOrDefault();
            var index = list.IndexOf(currentItem);
            // Plays the previous item only if one exists; a current item missing from the list
            // (index -1) does nothing.
            if (index >= 1)
            {
                var newVideo = list[index - 1];
                SetNewVideoToPlay(newVideo);
            }
        }
        //播放下一集
        private void NextGrid_Tap(object sender, GestureEventArgs e)
        {
            var currentVideo = VideoViewModel.Instance().CurrentVideo;
            var list = VideoViewModel.Instance().VideoInfos;
            //添加判断是否有下一集，如果没有的话，就不播放
            if (currentVideo.IsLocal || list.Count <= 1)
            {
                return;
            }
            var currentItem = list.Where(item => item.playOrder.Equals(currentVideo.PlayOrder)).FirstOrDefault();
            var index = list.IndexOf(currentItem);
            // Plays the next item when not at the end; a missing current item (index -1) plays
            // list[0].
            if (index < list.Count - 1)
            {
                var newVideo = list[index + 1];
                SetNewVideoToPlay(newVideo);
            }
        }

        //判断是否应该给出上一集和下一集的image的是否可用状态
        private void SetPreAndNextImage()
        {
            var currentVideo = VideoViewModel.Instance().CurrentVideo;
            var list = VideoViewModel.Instance().VideoInfos;
            //添加判断是否有下一集，如果没有的话，就按钮不可用
            var currentItem = list.Where(item => item.playOrder.Equals(currentVideo.PlayOrder)).FirstOrDefault();
            var index = list.IndexOf(currentItem);
            // Previous is disabled at the first item or when the current item is not found (index
            // -1). Next is disabled at the last item, matching the checks in PreGrid_Tap and
            // NextGrid_Tap.
            if (currentVideo.IsLocal || list.Count <= 1 || index <= 0)
            {
                preImage.IsEnabled = false;
            }
            else
            {
                 preImage.IsEnabled = true;
            }
            if (currentVideo.IsLocal || list.Count <= 1 || index >= list.Count - 1)
            {
                nextImage.IsEnabled = false;
            }
            else
            {
                nextImage.IsEnabled = true;
            }
        }

        private void episodeListPopup_Opened(object sender, EventArgs e)
        {
            // Uses the popup's own ItemsSource to select and scroll to the playing episode each
            // time the popup opens.
            var list = episodeListBox.ItemsSource as IList<Video>;
            var currentItem = list.Where(item => item.playOrder.Equals(VideoViewModel.Instance().CurrentVideo.PlayOrder)).FirstOrDefault();
            var index = list.IndexOf(currentItem);
            if (index >= 0 && index <= list.Count - 1)
            {
                episodeListBox.SelectedIndex = index;
                var scrollViewer = CommonUtility.FindElementRecursive(episodeListBox, typeof(ScrollViewer)) as ScrollViewer;
                if (scrollViewer != null)
                {
                    // Scrolls to two before the selected index, e.g. index 5 scrolls to offset 3.
                    index = index - 2;
                    scrollViewer.ScrollToVerticalOffset(index);
                }
            }
        }

        //切换全屏
        private void StretchImage_Tap(object sender, GestureEventArgs e)
        {
            // 事件来源控件
            ImageButton ctrl = sender as ImageButton;
            if (ctrl == null)
            {
                return;
            }
            // Toggles between Uniform and Fill with a matching icon; any other Stretch value is
            // left alone.
            var stretch = MediaElement.Stretch;
            if (stretch == Stretch.Uniform)
            {
                MediaElement.Stretch = Stretch.Fill;
                ctrl.ImageSource = new BitmapImage(new Uri("/Resources/play/play_fullscreen2.png", UriKind.Relative));
            }
            else if (stretch == Stretch.Fill)
            {
                MediaElement.Stretch = Stretch.Uniform;
                ctrl.ImageSource = new BitmapImage(new Uri("/Resources/play/play_fullscreen.png", UriKind.Relative));
            }
            
        }

        private void backImage_Tap(object sender, GestureEventArgs e)
        {
            // Rewinds 15 s only when at least 15 s have played, so a tap at 10 s does nothing and
            // does not restart auto-hide.
            if (MediaElement.Position < TimeSpan.FromSeconds(15))
            {
                return;
            }
            MediaElement.Position = MediaElement.Position - TimeSpan.FromSeconds(15);
            _delayInfoAndControlCanvasTimer.Start();
        }

        private void forwardImage_Tap(object sender, GestureEventArgs e)
        {
            // Moves 15 s ahead and restarts the auto-hide countdown.
            MediaElement.Position = MediaElement.Position + TimeSpan.FromSeconds(15);
            _delayInfoAndControlCanvasTimer.Start();
        }

    }
}
