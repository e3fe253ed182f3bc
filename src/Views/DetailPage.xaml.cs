/*
 * Code-behind for the detail page of one video title. It reads and writes the shared
 * VideoViewModel.Instance() singleton, whose CurrentEpisode, VideoInfos, RelatedRecommend and
 * WanderfulReply the page both shows and clears. The first OnNavigatedTo of a page instance picks
 * the episode from saved State or the query string and calls InitData. InitData fetches detail
 * info and, on "success", starts the first page of three lists: episodes, reviews and related
 * recommendations. Each list's Loaded handler hooks its scroll viewer's bottom-overscroll state to
 * fetch further pages, and a bool flag per list keeps one request at a time. App bar and share
 * handlers play, favourite, cache offline, share and pin the title.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Coding4Fun.Phone.Controls;
using System.Windows.Input;
using System.Windows.Media;

using TalmeTra.ViewModel;
using TalmeTra.Utility;
using TalmeTra.Model;
using TalmeTra.Views.CustomControl;
using TalmeTra.Service;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace TalmeTra.Views
{
    public partial class DetailPage : PhoneApplicationPage
    {
        /// <summary>
        /// True until the first OnNavigatedTo has run InitData. A page kept in the back stack gets
        /// OnNavigatedTo again on return, and this flag stops it from re-reading State or reloading
        /// data then.
        /// </summary>
        private bool _isNewInstance = true;
        /// <summary>
        /// Only the offline-save button sets this to true. While it is true, tapping an episode
        /// queues it for download instead of playing it, and each newly loaded page of episodes is
        /// marked with download state rather than unmarked.
        /// </summary>
        private bool _isSelectOfflineMode = false;
        /// <summary>
        /// Decides what the hardware Back key does; it is saved to State so a restored page keeps
        /// the same Back behaviour.
        /// </summary>
        private bool _isFromTile = false;
        /// <summary>
        /// Set by the share button each time it is pressed. The share item handlers call Close on
        /// it, so they depend on the share popup having been opened first.
        /// </summary>
        private CustomControl.PopupCotainer _pc;
        /// <summary>
        /// Each of these three flags is set before a page request for its list and cleared in that
        /// request's callback. The scroll handlers drop bottom-overscroll events while their flag
        /// is true, so a list never has two page requests in flight.
        /// </summary>
        private bool isLoadingListBox = false;
        private bool isLoadingRecommandListBox = false;
        private bool isLoadingReviewListBox = false;

        /// <summary>
        /// Binding targets in the page read the singleton view model, so any page instance shows
        /// whatever the singleton currently holds.
        /// </summary>
        public DetailPage()
        {
            InitializeComponent();

            DataContext = VideoViewModel.Instance();
        }

        // When navigated to by URL
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            PhoneLogger.LogInfo("DetailPage.OnNavigatedTo IsNavigationInitiator={0}", e.IsNavigationInitiator);

            base.OnNavigatedTo(e);

            // Only the first navigation into this page object restores state and loads data. Later
            // returns to the same object leave the lists as they are.
            if (_isNewInstance)
            {
                // These keys are written by OnNavigatedFrom, so they exist only when the page
                // object was recreated after leaving the app.
                if (State.ContainsKey("detailPagePivotSelectIndex"))
                {
                    DetailPagePivot.SelectedIndex = (int)State["detailPagePivotSelectIndex"];
                }

                if (State.ContainsKey("currentEpisode"))
                {
                    VideoViewModel.Instance().CurrentEpisode = (Episode)State["currentEpisode"];
                }

                // A subjectId in the query string, as built into the pinned tile link by
                // pinToStartMenuItem_Click, overrides any restored episode because it is applied
                // after State. The new Episode carries only subjectId, which InitData passes to
                // GetDetailInfo together with ChannelId.
                if (NavigationContext.QueryString.ContainsKey("subjectId"))
                {
                    Episode episode = new Episode();
                    episode.subjectId = this.NavigationContext.QueryString["subjectId"];
                    VideoViewModel.Instance().CurrentEpisode = episode;
                }

                // The app itself did not start this navigation, so the page was opened from
                // outside, such as from a pinned tile. Back then goes to MainPage instead of
                // leaving the app. A page restored after tombstoning keeps what it was.
                _isFromTile = State.ContainsKey("isFromTile") ? (bool)State["isFromTile"] : !e.IsNavigationInitiator;

                // InitData needs CurrentEpisode set, so it runs after the three checks above; the
                // flag is cleared only after it returns.
                InitData();

                _isNewInstance = false;
            }

            //tip:消除pivot第一次加载时的页头抖动
            DetailPagePivot.Title = new TextBlock();
        }

        // When navigated away from (media player, web site)
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // State is written only when moving forward to another page or task, where the page
            // may be tombstoned. On Back the page is leaving the stack, so nothing is kept. The
            // key names must match those read in OnNavigatedTo.
            if (e.NavigationMode != NavigationMode.Back)
            {
                State["detailPagePivotSelectIndex"] = DetailPagePivot.SelectedIndex;
                State["currentEpisode"] = VideoViewModel.Instance().CurrentEpisode;
                State["isFromTile"] = _isFromTile;
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the event stops the default Back action. The user is sent to MainPage
            // with isFromTile=1 in its query string instead.
            if (_isFromTile)
            {
                base.NavigationService.Navigate(new Uri("/Views/MainPage.xaml?isFromTile=1", UriKind.Relative));
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Refreshes the app bar for the current episode, with favourites Buttons[1] enabled only
        /// when the title is not yet saved. It then requests detail info and clears the three
        /// shared lists, so a previous title's items are not shown.
        /// RecommendListBox_SelectionChanged calls it again to reload the page in place.
        /// </summary>
        private void InitData()
        {
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IsEnabled = VideoViewModel.Instance().CurrentItemNotSavedToFavorite();
            // The pin item is MenuItems[0]. It is enabled only when no tile exists for the same
            // uri and subjectId, and these are the same values pinToStartMenuItem_Click uses to
            // create the tile.
            if (ApplicationBar != null && ApplicationBar.MenuItems != null && ApplicationBar.MenuItems.Count > 0)
            {
                ApplicationBarMenuItem pinToStartMenuItem = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
                if (pinToStartMenuItem != null)
                {
                    //固定到开始菜单的判断
                    String uri = "/Views/DetailPage.xaml";
                    HttpArgs args = new HttpArgs();
                    args["subjectId"] = VideoViewModel.Instance().CurrentEpisode.subjectId;

                    pinToStartMenuItem.IsEnabled = !CommonUtility.IsAlreadyPin(uri, args);
                }
            }
            // The tray progress indicator is shown for the detail request and hidden in its
            // callback whatever the result.
            CommonUtility.ShowSystemTrayProgressIndicater(true);
            // Only a result of "success" goes on to style the buttons and load the three lists.
            // Any other result leaves the lists as cleared below.
            VideoViewModel.Instance().GetDetailInfo(VideoViewModel.Instance().CurrentEpisode.subjectId, VideoViewModel.Instance().CurrentEpisode.ChannelId, delegate(string result) {

                CommonUtility.ShowSystemTrayProgressIndicater(false);

                //更新按钮样式
                if (result == "success")
                {
                    // When vTV_IS_DOWNLOAD is "0" the mark text is shown and Buttons[0] is
                    // disabled; this is the same value that makes TextBlock_Tap refuse to cache.
                    // Any other value, null included, goes to the else branch and enables the
                    // button.
                    if (VideoViewModel.Instance().CurrentEpisode.vTV_IS_DOWNLOAD == "0")
                    {
                        _markTextBlock.Visibility = Visibility.Visible;
                        if (ApplicationBar != null)
                        {
                            ApplicationBarIconButton applicationBarIconButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                            if (applicationBarIconButton != null)
                            {
                                applicationBarIconButton.IsEnabled = false;
                            }
                        }
                    }
                    else
                    {
                        _markTextBlock.Visibility = Visibility.Collapsed;
                        if (ApplicationBar != null)
                        {
                            ApplicationBarIconButton applicationBarIconButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                            if (applicationBarIconButton != null)
                            {
                                applicationBarIconButton.IsEnabled = true;
                            }
                        }
                    }

                    //影视剧选择平铺样式加载
                    string categoryId = VideoViewModel.Instance().CurrentEpisode.categoryId;
                    // Teleplay and cartoon titles show their episodes as a grid and all other
                    // categories as a list. The template is set before the first page request so
                    // its items use it.
                    if (categoryId == Constant.CATEGORY_ID_TELEPLAY || categoryId == Constant.CATEGORY_ID_CARTOON)
                    {
                        VideoListListBox.ItemTemplate = (DataTemplate)this.Resources["VideoGridItemTemplate"];
                    }
                    else
                    {
                        VideoListListBox.ItemTemplate = (DataTemplate)this.Resources["VideoListItemTemplate"];
                    }

                    //加载一页选集
                    isLoadingListBox = true;
                    // The "Up" popup covers the first page load; the scroll handler uses
                    // VideoListLoadingPopup for later pages.
                    VideoListLoadingPopupUp.Visibility = Visibility.Visible;
                    // The first page is requested with true and start index 0.
                    // VideoListListBox_Loaded asks for later pages with false and the current item
                    // count.
                    VideoViewModel.Instance().GetOneNextPageVideoList(true, 0, false, delegate(string result1)
                    {
                        isLoadingListBox = false;
                        VideoListLoadingPopupUp.Visibility = Visibility.Collapsed;
                    });

                    //加载一页达人点评
                    isLoadingReviewListBox = true;
                    WanderfulReplyListLoadingPopupUp.Visibility = Visibility.Visible;
                    VideoViewModel.Instance().GetOneNextPageWonderfulReviewList(true, delegate(string result1)
                    {
                        isLoadingReviewListBox = false;
                        WanderfulReplyListLoadingPopupUp.Visibility = Visibility.Collapsed;

                        // "failure" shows the no-data grid in place of the review list, and
                        // "success" shows the list. Any other result leaves both visibilities as
                        // they were.
                        if (result1 == "failure")
                        {
                            NotDataGrid.Visibility = Visibility.Visible;
                            WanderfulReplyGrid.Visibility = Visibility.Collapsed;
                        }
                        else if (result1 == "success")
                        {
                            NotDataGrid.Visibility = Visibility.Collapsed;
                            WanderfulReplyGrid.Visibility = Visibility.Visible;
                        }
                    });

                    //加载相关推荐选集
                    isLoadingRecommandListBox = true;
                    RecommendListLoadingPopupUp.Visibility = Visibility.Visible;
                    // Requested with true for the first page; RecommendListBox_Loaded asks for
                    // more with false.
                    VideoViewModel.Instance().GetOneNextPageRelatedRecommendList(true, delegate(string result1)
                    {
                        isLoadingRecommandListBox = false;
                        RecommendListLoadingPopupUp.Visibility = Visibility.Collapsed;
                    });
                }
            });

            // 事先清空
            if (VideoViewModel.Instance().VideoInfos != null)
            {
                // The lists are emptied in place, so controls bound to them are cleared and keep
                // their bindings. Each clear is skipped when its list or parent object is null.
                VideoViewModel.Instance().VideoInfos.Clear();
            }
            if (VideoViewModel.Instance().RelatedRecommend != null && VideoViewModel.Instance().RelatedRecommend.Items != null)
            {
                VideoViewModel.Instance().RelatedRecommend.Items.Clear();
            }
            if (VideoViewModel.Instance().WanderfulReply != null && VideoViewModel.Instance().WanderfulReply.data != null && VideoViewModel.Instance().WanderfulReply.data.list != null)
            {
                VideoViewModel.Instance().WanderfulReply.data.list.Clear();//事先清空
            }
        }

        #region 按钮事件

        //播放按钮
        private void PlayImageButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A history entry for this episode takes priority, so playback starts from the entry
            // found there. Otherwise the first loaded video is played. If there is no history and
            // VideoInfos is empty, nothing happens.
            HistoryVideo historyVideo = VideoViewModel.Instance().FindHistoryVideoByCurrentEpisode();
            if (historyVideo != null)
            {
                VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(historyVideo);
                NavigationService.Navigate(new Uri("/Views/VideoPlayerPage.xaml", UriKind.Relative));
                return;
            }

            // VideoInfos must not be null here; InitData and the list loads work on the same
            // collection.
            if (VideoViewModel.Instance().VideoInfos.Count > 0)
            {
                VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(VideoViewModel.Instance().VideoInfos[0]);
                NavigationService.Navigate(new Uri("/Views/VideoPlayerPage.xaml", UriKind.Relative));
            }
        }

        //收藏按钮
        private void ApplicationBarSaveButton_Click(object sender, EventArgs e)
        {
            PhoneLogger.LogInfo("DetailPage.ApplicationBarSaveButton_Click");
            VideoViewModel.Instance().SaveCurrentItemToFavorite();
            // Buttons[1] is the favourites button. It is disabled after saving so the title cannot
            // be added twice; InitData enables it again for a title not yet saved.
            ApplicationBarIconButton saveButton = (ApplicationBarIconButton)ApplicationBar.Buttons[1];
            saveButton.IsEnabled = false;
            // The toast confirms the save immediately after SaveCurrentItemToFavorite returns.
            ToastPrompt tp = new ToastPrompt
            {
                Title = "收藏夹",
                Message = string.Format("#{0}#已经加入收藏夹", VideoViewModel.Instance().CurrentEpisode.subjectTitle),
                Background = Application.Current.Resources["BelrefenRed_Brush"] as System.Windows.Media.Brush
            };
            tp.Show();
        }

        //缓存按钮
        private void ApplicationBarOfflineSaveButton_Click(object sender, EventArgs e)
        {
            // Turns on offline mode and marks the download state of the episodes already loaded,
            // starting at index 0. The pivot then moves to item 1. Later pages are marked by the
            // scroll handler while the mode stays on.
            _isSelectOfflineMode = true;
            VideoViewModel.Instance().MarkNextPageVideoDownloadState(0);
            DetailPagePivot.SelectedIndex = 1;
        }

        //分享按钮
        private void ApplicationBarShareButton_Click(object sender, EventArgs e)
        {
            // The share grid is taken out of the page resources while the popup shows it. It is
            // put back when the popup reports "close", so the next share tap finds it under the
            // same key.
            _pc = new CustomControl.PopupCotainer(this);
            Grid shareGrid = (Grid)this.Resources["shareGrid"];
            this.Resources.Remove("shareGrid");
            _pc.Show(shareGrid, delegate(string result)
            {
                if (result == "close")
                {
                    if (!this.Resources.Contains("shareGrid"))
                    {
                        this.Resources.Add("shareGrid", shareGrid);
                    }
                }
            });
        }

        #endregion

        #region 选集列表

        private void TextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Each episode item is a Grid whose DataContext is the Video it shows.
            Video video = (sender as Grid).DataContext as Video;
            if (_isSelectOfflineMode)
            {
                if (VideoViewModel.Instance().CurrentEpisode.vTV_IS_DOWNLOAD == "0")
                {
                    MessageBox.Show("此视频受版权限制,无法缓存", "版权提示", MessageBoxButton.OK);
                    return;
                }

                if (video.mobileUrl != null && video.mobileUrl != "")
                {
                    // A video that is waiting, downloading or already downloaded is not added
                    // again. The user gets the same toast as for a fresh add.
                    if (video.DownloadState == VideoDownloadState.VideoDownloading ||
                        video.DownloadState == VideoDownloadState.VideoDownloaded ||
                        video.DownloadState == VideoDownloadState.VideoDownloadWaiting)
                    {
                        ToastPrompt tip = new ToastPrompt
                        {
                            Title = "缓存",
                            Message = string.Format("#{0}#已经加入缓存列表", video.videoTitle),
                            Background = Application.Current.Resources["BelrefenRed_Brush"] as System.Windows.Media.Brush
                        };
                        tip.Show();
                        return;
                    }
                    else
                    {
                        // The limit check comes before the add, so a refused video leaves the
                        // download list unchanged.
                        if (VideoViewModel.Instance().ExceedDownloadLimitCount())
                        {
                            MessageBox.Show("离线视频最多只能30个哟，请整理您的离线缓存列表." , "温馨提示", MessageBoxButton.OK);
                            return;
                        }

                        // The add is queued on the UI dispatcher and runs after this handler
                        // returns, so the toast below is shown before the video is actually in the
                        // list.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            VideoViewModel.Instance().AddToDownloadList(video);
                        });

                        ToastPrompt tip = new ToastPrompt
                        {
                            Title = "缓存",
                            Message = string.Format("#{0}#已经加入缓存列表", video.videoTitle),
                            Background = Application.Current.Resources["BelrefenRed_Brush"] as System.Windows.Media.Brush
                        };
                        tip.Show();
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("很抱歉，无法获取视频地址", "错误提示", MessageBoxButton.OK);
                    return;
                }
            }
            else
            {
                VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(video);
            }
            // Reached only outside offline mode, after CurrentVideo has been set from the tapped
            // item.
            NavigationService.Navigate(new Uri("/Views/VideoPlayerPage.xaml", UriKind.Relative));
        }

        private void DetailPagePivot_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region 分享
        //社区交流
        private void SnsTextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Each share item closes the popup opened by ApplicationBarShareButton_Click before
            // starting its action.
            _pc.Close();
            NavigationService.Navigate(new Uri("/Views/SnsPage.xaml?mobileUrl=http://tv.video.example/", UriKind.Relative));
        }

        //短信分享
        private void SmsTextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            _pc.Close();
            // The link in the message is the first video's webVideoUrl when that is non-empty.
            // Otherwise it is a URL built from categoryId, subjectId and that video's playId. With
            // no loaded videos the message ends with an empty link. MailTextBlock_Tap builds the
            // same text, so a change here should be made there too.
            SmsComposeTask smsComposeTask = new SmsComposeTask();
            string title = VideoViewModel.Instance().CurrentEpisode.subjectTitle;
            string videoUrl = "";
            if (VideoViewModel.Instance().VideoInfos != null && VideoViewModel.Instance().VideoInfos.Count > 0)
            {
                if (VideoViewModel.Instance().VideoInfos[0].webVideoUrl != null && VideoViewModel.Instance().VideoInfos[0].webVideoUrl != "")
                {
                    videoUrl = VideoViewModel.Instance().VideoInfos[0].webVideoUrl;
                }
                else
                {
                    videoUrl = string.Format("http://m.video.example/client/tv/webVideoUrl.action?cid={0}&subjectId={1}&playId={2}", VideoViewModel.Instance().CurrentEpisode.categoryId, VideoViewModel.Instance().CurrentEpisode.subjectId, VideoViewModel.Instance().VideoInfos[0].playId);
                }
            }
            string msg = string.Format("我正在用悦享影音WP7客户端看#{0}#，非常好看，你也来看看吧{1}", title, videoUrl);
            smsComposeTask.Body = msg;
            smsComposeTask.Show();
        }

        //邮件分享
        private void MailTextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            _pc.Close();
            // Same message and link rules as SmsTextBlock_Tap, with a fixed subject line added.
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            string title = VideoViewModel.Instance().CurrentEpisode.subjectTitle;
            string videoUrl = "";
            if (VideoViewModel.Instance().VideoInfos != null && VideoViewModel.Instance().VideoInfos.Count > 0)
            {
                if (VideoViewModel.Instance().VideoInfos[0].webVideoUrl != null && VideoViewModel.Instance().VideoInfos[0].webVideoUrl != "")
                {
                    videoUrl = VideoViewModel.Instance().VideoInfos[0].webVideoUrl;
                }
                else
                {
                    videoUrl = string.Format("http://m.video.example/client/tv/webVideoUrl.action?cid={0}&subjectId={1}&playId={2}", VideoViewModel.Instance().CurrentEpisode.categoryId, VideoViewModel.Instance().CurrentEpisode.subjectId, VideoViewModel.Instance().VideoInfos[0].playId);
                }
            }
            string msg = string.Format("我正在用悦享影音WP7客户端看#{0}#，非常好看，你也来看看吧{1}", title, videoUrl);
            emailComposeTask.Subject = "wp7版悦享影音推荐";
            emailComposeTask.Body = msg;
            emailComposeTask.Show();
        }
        #endregion

        #region 达人点评


        //达人点评更多
        private void ApplicationBarCommentsButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/ReviewPage.xaml", UriKind.Relative));
        }

        #endregion

        #region  上拉加载更多

        /// <summary>
        /// 播放列表的上拉下载
        /// </summary>
        private void VideoListListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The bottom-of-list hook lives in the template of the ListBox's ScrollViewer. The
            // visual state groups sit on the ScrollViewer's first visual child, which is searched
            // below.
            ScrollBar vsb = CommonUtility.FindElementRecursive(sender as ListBox, typeof(ScrollBar)) as ScrollBar;
            ScrollViewer sv = CommonUtility.FindElementRecursive(sender as ListBox, typeof(ScrollViewer)) as ScrollViewer;

            if (sv != null)
            {
                FrameworkElement fe = null;
                // GetChild can throw when the template is not yet in the visual tree. The
                // exception leaves fe null, the Loaded handler stays attached, and the next Loaded
                // event tries again.
                try //这个地方经常出问题，
                {
                    fe = VisualTreeHelper.GetChild(sv, 0) as FrameworkElement;
                }
                catch (Exception)
                {
                }

                if (fe != null)
                {
                    // Hooked once: Loaded comes again on each return to this page.
                    (sender as ListBox).Loaded -= VideoListListBox_Loaded;
                    VisualStateGroup vsgs = CommonUtility.FindVisualState(fe, "ScrollStates");
                    if (vsgs != null)
                    {
                        vsgs.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(delegate(object sender1, VisualStateChangedEventArgs e1)
                        {   /*空实现*/});
                    }

                    // CompressionBottom is the state the scroll viewer enters when the list is
                    // dragged past its end. Only entering that state asks for another page.
                    VisualStateGroup vsg1 = CommonUtility.FindVisualState(fe, "VerticalCompression");
                    if (vsg1 != null)
                    {
                        vsg1.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(delegate(object sender2, VisualStateChangedEventArgs e2)
                        {
                            if (e2.NewState.Name != "CompressionBottom")
                            {
                                return;
                            }

                            if (isLoadingListBox) //正在加载中
                            {
                                return;
                            }

                            // mobileVcount is the total episode count and must be an integer
                            // string, because int.Parse throws otherwise. For example, with "40"
                            // and 20 loaded, the next page starts at index 20. Once 40 are loaded,
                            // pulling does nothing.
                            int count = int.Parse(VideoViewModel.Instance().CurrentEpisode.mobileVcount);
                            int listCount = VideoViewModel.Instance().VideoInfos.Count;
                            if (listCount >= count)
                            {
                                return;
                            }

                            VideoListLoadingPopup.Visibility = Visibility.Visible;
                            isLoadingListBox = true;
                            // listCount is captured before the request and is the index where the
                            // new page begins. The callback marks or unmarks download state from
                            // that index, so only the new items are touched and they follow the
                            // current offline mode.
                            VideoViewModel.Instance().GetOneNextPageVideoList(false, listCount, false, delegate(string result)
                            {
                                VideoListLoadingPopup.Visibility = Visibility.Collapsed;

                                if (_isSelectOfflineMode)
                                {
                                    VideoViewModel.Instance().MarkNextPageVideoDownloadState(listCount);
                                }
                                else
                                {
                                    VideoViewModel.Instance().UnMarkVideoDownloadState(listCount);
                                }

                                // The flag is cleared after marking, so another pull cannot start
                                // a request while this page is still being marked.
                                isLoadingListBox = false;
                            });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Choosing a recommended title makes it the current episode and reloads this same page in
        /// place: the pivot goes back to item 0 and InitData runs again. ItemsSource must be an
        /// ObservableCollection&lt;Episode&gt; for the cast to work.
        /// </summary>
        private void RecommendListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox releatedListBox = (sender as ListBox);
            if (releatedListBox.SelectedIndex == -1)
            {
                return;
            }

            VideoViewModel.Instance().CurrentEpisode = ((ObservableCollection<Episode>)releatedListBox.ItemsSource)[releatedListBox.SelectedIndex];
            DetailPagePivot.SelectedIndex = 0;

            InitData();

            // Resetting the selection raises SelectionChanged again, and the -1 check above ends
            // that call at once. It also lets the same item be chosen again later.
            releatedListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// 相关推荐的上拉加载
        /// </summary>
        private void RecommendListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Same hook as VideoListListBox_Loaded. The limit here is a fixed maximum item count,
            // because no total comes from the server.
            ScrollBar vsb = CommonUtility.FindElementRecursive(sender as ListBox, typeof(ScrollBar)) as ScrollBar;
            ScrollViewer sv = CommonUtility.FindElementRecursive(sender as ListBox, typeof(ScrollViewer)) as ScrollViewer;

            if (sv != null)
            {
                FrameworkElement fe = null;
                try //这个地方经常出问题，
                {
                    fe = VisualTreeHelper.GetChild(sv, 0) as FrameworkElement;
                }
                catch (Exception)
                {
                }

                if (fe != null)
                {
                    // Hooked once: Loaded comes again on each return to this page.
                    (sender as ListBox).Loaded -= RecommendListBox_Loaded;
                    VisualStateGroup vsgs = CommonUtility.FindVisualState(fe, "ScrollStates");
                    if (vsgs != null)
                    {
                        vsgs.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(delegate(object sender1, VisualStateChangedEventArgs e1)
                        {   /*空实现*/});
                    }

                    VisualStateGroup vsg1 = CommonUtility.FindVisualState(fe, "VerticalCompression");
                    if (vsg1 != null)
                    {
                        vsg1.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(delegate(object sender2, VisualStateChangedEventArgs e2)
                        {
                            if (e2.NewState.Name != "CompressionBottom")
                            {
                                return;
                            }

                            if (isLoadingRecommandListBox) //正在加载中
                            {
                                return;
                            }

                            // Once RelatedRecommend holds RELATED_RECOMMEND_LIST_MAX_COUNT items
                            // or more, further pulls are ignored.
                            if (VideoViewModel.Instance().RelatedRecommend.Items.Count >= Constant.RELATED_RECOMMEND_LIST_MAX_COUNT)
                            {
                                return;
                            }

                            isLoadingRecommandListBox = true;
                            RecommendListLoadingGrid.Visibility = Visibility.Visible;

                            VideoViewModel.Instance().GetOneNextPageRelatedRecommendList(false, delegate(string result)
                            {
                                isLoadingRecommandListBox = false;
                                RecommendListLoadingGrid.Visibility = Visibility.Collapsed;
                            });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Same hook as the other two lists, except that no item limit is checked here. Every pull
        /// at the bottom requests a page while no request is pending.
        /// </summary>
        private void WanderfulReviewListBox_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollBar vsb = CommonUtility.FindElementRecursive(sender as ListBox, typeof(ScrollBar)) as ScrollBar;
            ScrollViewer sv = CommonUtility.FindElementRecursive(sender as ListBox, typeof(ScrollViewer)) as ScrollViewer;

            if (sv != null)
            {
                FrameworkElement fe = null;
                try //这个地方经常出问题，
                {
                    fe = VisualTreeHelper.GetChild(sv, 0) as FrameworkElement;
                }
                catch (Exception)
                {
                }

                if (fe != null)
                {
                    // Hooked once: Loaded comes again on each return to this page.
                    (sender as ListBox).Loaded -= WanderfulReviewListBox_Loaded;
                    VisualStateGroup vsgs = CommonUtility.FindVisualState(fe, "ScrollStates");
                    if (vsgs != null)
                    {
                        vsgs.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(delegate(object sender1, VisualStateChangedEventArgs e1)
                        {   /*空实现*/});
                    }

                    VisualStateGroup vsg1 = CommonUtility.FindVisualState(fe, "VerticalCompression");
                    if (vsg1 != null)
                    {
                        vsg1.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(delegate(object sender2, VisualStateChangedEventArgs e2)
                        {
                            if (e2.NewState.Name != "CompressionBottom")
                            {
                                return;
                            }

                            if (isLoadingReviewListBox) //正在加载中
                            {
                                return;
                            }

                            isLoadingReviewListBox = true;
                            WanderfulReviewListLoadingPopup.Visibility = Visibility.Visible;

                            VideoViewModel.Instance().GetOneNextPageWonderfulReviewList(false, delegate(string result)
                            {
                                isLoadingReviewListBox = false;
                                WanderfulReviewListLoadingPopup.Visibility = Visibility.Collapsed;
                            });
                        });
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Pins the current title to Start. The tile links back to this page with its subjectId,
        /// and its image is downloaded and cached first.
        /// </summary>
        private void pinToStartMenuItem_Click(object sender, EventArgs e)
        {
            HttpArgs args = new HttpArgs();
            Episode episode = VideoViewModel.Instance().CurrentEpisode;
            String uri = "/Views/DetailPage.xaml";
            args["subjectId"] = episode.subjectId;

            //FormatPic to tile background pic.downloadImage and cacheImage 
            string fullFileName = "Shared/ShellContent/";
            string image = episode.verBigPic;
            int lastSegement = image.LastIndexOf('/');//最后一个/
            image = image.Substring(lastSegement + 1);
            fullFileName += image;
            // The tile is created only inside the success callback, after the image is cached. On
            // failure a network error box is shown and nothing is pinned.
            VideoHttpService.Instance().DownloadImageAsync(episode.verBigPic,
                delegate(BitmapImage bitmap) //success
                {
                    CommonUtility.CacheImage(bitmap, fullFileName);

                    StandardTileData newTile = new StandardTileData
                    {
                        BackgroundImage = new Uri(@"isostore:/" + fullFileName, UriKind.Absolute),
                        Title = episode.subjectTitle,
                        Count = 0,
                        BackTitle = episode.subjectTitle,
                        BackContent = "",
                        BackBackgroundImage = new Uri(@"Background.png", UriKind.Relative)
                    };
                    CommonUtility.CreateTile(uri, args, newTile);
                    // Disabling the pin item here matches what InitData sets for a title that is
                    // already pinned.
                    ApplicationBarMenuItem menuItem = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
                    if (menuItem != null)
                    {
                        menuItem.IsEnabled = false;
                    }

                },
                delegate(Exception exception) //failure
                {
                    PopupController.NetErrorMessageBox();
                }
            );
        }

        /// <summary>
        /// Tag holds the review text's state: "IsNotExpand" while clipped to TEXT_NORMAL_MAXHEIGHT,
        /// and "IsExpand" while fully shown. Any other Tag value makes taps do nothing. Each toggle
        /// animates MaxHeight over 300 ms.
        /// </summary>
        private void WanderfulReplyTextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            //如果大于3行，则点击时显示全部
            ScrollableTextBlock textBlock = sender as ScrollableTextBlock;
            if (textBlock != null)
            {
                double scrollHeight = textBlock.GetMaxHeight();
                // Text is expanded only when its full height from GetMaxHeight reaches the normal
                // maximum. Shorter text is left as it is.
                if ((string)textBlock.Tag == "IsNotExpand" && scrollHeight >= Constant.TEXT_NORMAL_MAXHEIGHT)
                {
                    //先收放，再修改Tag
                    Storyboard storyboard = new Storyboard();
                    DoubleAnimation doubleAnimation = new DoubleAnimation()
                    {
                        From = Constant.TEXT_NORMAL_MAXHEIGHT,
                        To = scrollHeight,
                        Duration = new TimeSpan(0, 0, 0, 0, 300)
                    };
                    Storyboard.SetTarget(doubleAnimation, textBlock);
                    Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("MaxHeight"));
                    storyboard.Children.Add(doubleAnimation);

                    // Tag changes only when the animation completes. A tap during the 300 ms still
                    // sees the old state.
                    storyboard.Completed += delegate(object hs, EventArgs he)
                    {
                        textBlock.Tag = "IsExpand"; // 切换状态
                    };

                    storyboard.Begin();
                }
                else if ((string)textBlock.Tag == "IsExpand") //回复原来状态
                {
                    textBlock.MaxHeight = Constant.TEXT_NORMAL_MAXHEIGHT; //先设置最大高度，否则扩展到最大后无法收回

                    Storyboard storyboard = new Storyboard();
                    // Animates back down from the height currently on screen to the normal
                    // maximum.
                    DoubleAnimation doubleAnimation = new DoubleAnimation()
                    {
                        From = textBlock.ActualHeight,
                        To = Constant.TEXT_NORMAL_MAXHEIGHT,
                        Duration = new TimeSpan(0, 0, 0, 0, 300)
                    };
                    Storyboard.SetTarget(doubleAnimation, textBlock);
                    Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("MaxHeight"));
                    storyboard.Children.Add(doubleAnimation);

                    storyboard.Completed += delegate(object hs, EventArgs he)
                    {
                        textBlock.Tag = "IsNotExpand"; // 切换状态
                    };
                    storyboard.Begin();
                }
            }
        }
    }
}
