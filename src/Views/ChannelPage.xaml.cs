/*
 * Code-behind for a channel page whose pivot holds the ChannelNewests, ChannelHotests and
 * ChannelScores lists, all bound to the shared VideoViewModel instance. Once per page instance,
 * OnNavigatedTo decides whether to restore a saved channel, load a newly requested one, or reuse
 * what the view model holds, and it requests the first page of each list when loading. On every
 * visit it also attaches each list's load-more event to the matching paging method.
 * OnNavigatedFrom saves the channel and selected tab to page State on forward navigation and
 * detaches those handlers. The news channel id switches every load to a separate set of news
 * paging methods.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TalmeTra.Model;
using TalmeTra.Utility;
using TalmeTra.ViewModel;

namespace TalmeTra.Views
{
    public partial class ChannelPage : PhoneApplicationPage
    {
        /// <summary>
        /// Stays true only until the first OnNavigatedTo of this page object, so restoring from
        /// State and loading data happen once per instance; a Back navigation to the same live
        /// instance skips them.
        /// </summary>
        bool isNewInstance = true;
        /// <summary>
        /// The channel being shown, taken from saved page state or the query string; it also
        /// decides which set of paging handlers is attached and detached.
        /// </summary>
        string _channelId = string.Empty;
        /// <summary>
        /// True when the navigation was not started from inside the app; OnBackKeyPress uses it to
        /// route Back to the main page.
        /// </summary>
        bool _isFromTile = false;

        public ChannelPage()
        {
            InitializeComponent();
            // All bindings go to the shared view model instance, so state such as CurrentChannel
            // outlives this page.
            DataContext = VideoViewModel.Instance();
             
            ChannelPagePivot.Title =new TextBlock();
        }

        // 导航到当前页面时执行
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (this.isNewInstance)
            {

                // State holds the channel saved in OnNavigatedFrom, and it is present when the
                // page is recreated for the same journal entry, for example after the app was
                // tombstoned.
                if (State.ContainsKey("currentChannel"))
                {

                    VideoViewModel.Instance().CurrentChannel = State["currentChannel"] as CurrentChannel;

                    _channelId = VideoViewModel.Instance().CurrentChannel.ChannelId;

                }
                // The query string is read after State, so a channelId parameter overrides the
                // restored id.
                if (NavigationContext.QueryString.ContainsKey("channelId"))
                {
                    _channelId = NavigationContext.QueryString["channelId"];
                }

                // IsNavigationInitiator is false when the navigation came from outside the app,
                // such as a pinned tile, and this flag records that case.
                _isFromTile = !e.IsNavigationInitiator;

                // RemoveBack is a one-shot flag on the current channel. It is cleared first, and
                // then two journal entries are removed so that Back skips the two pages below this
                // one.
                if (VideoViewModel.Instance().CurrentChannel.RemoveBack)
                {
                    VideoViewModel.Instance().CurrentChannel.RemoveBack = false;

                    NavigationService.RemoveBackEntry();
                    NavigationService.RemoveBackEntry();
                }
              
                #region 频道首页第一次数据请求

                // HaveBeenSet marks a channel prepared before this page opened. The pivot returns
                // to its saved tab, the flag is cleared so it acts only once, and the category
                // names plus the first page of all three lists are requested.
                if (VideoViewModel.Instance().CurrentChannel.HaveBeenSet)
                {
                    ChannelPagePivot.SelectedIndex = VideoViewModel.Instance().CurrentChannel.SelectedIndex;

                    VideoViewModel.Instance().CurrentChannel.HaveBeenSet = false;

                    // The three category buttons are enabled only after the category names load
                    // successfully; on any other result they are left unchanged.
                    VideoViewModel.Instance().GetSecondCategoryNames(result => {

                        if (result == "success")
                        {
                            CategoryButton.IsEnabled = true;
                            CategoryButton2.IsEnabled = true;
                            CategoryButton3.IsEnabled = true;
                        }
                    });

                    // One loading overlay serves all three requests, and whichever callback
                    // returns first hides it while the others may still be loading. A "success"
                    // result with no items shows that tab's own empty-data grid, and other results
                    // show nothing.
                    LoadingGrid.Visibility = Visibility.Visible;
                    VideoViewModel.Instance().GetNextOnePageChannelNewests(true, (result) => {

                        LoadingGrid.Visibility = Visibility.Collapsed;
                        LoadingProgressBar.IsIndeterminate = false;

                        if (result == "success" && VideoViewModel.Instance().ChannelNewests.Count() <= 0)
                        {

                            FirstNotDataGrid.Visibility = Visibility.Visible;

                        }
                    });

                    VideoViewModel.Instance().GetNextOnePageChannelHotests(true, (result) => {

                        LoadingGrid.Visibility = Visibility.Collapsed;
                        LoadingProgressBar.IsIndeterminate = false;

                        if (result == "success" && VideoViewModel.Instance().ChannelHotests.Count() <= 0)
                        {

                            SecondNotDataGrid.Visibility = Visibility.Visible;

                        }
                    });

                    VideoViewModel.Instance().GetNextOnePageChannelScores(true, (result) => {

                        LoadingGrid.Visibility = Visibility.Collapsed;
                        LoadingProgressBar.IsIndeterminate = false;

                        if (result == "success" && VideoViewModel.Instance().ChannelScores.Count() <= 0)
                        {

                            ThirdNotDataGrid.Visibility = Visibility.Visible;

                        }
                    });

                }
                else
                {

                    // A non-empty channel id that differs from the view model's id means fresh
                    // data: the current channel is replaced, given the new id and the current
                    // pivot index, and its lists are requested. News uses its own three paging
                    // methods and skips the category names. An empty id falls through every
                    // branch, and nothing is loaded.
                    if (!string.IsNullOrEmpty(_channelId) && VideoViewModel.Instance().CurrentChannel.ChannelId != _channelId)
                    {

                        VideoViewModel.Instance().CurrentChannel = null;
                        VideoViewModel.Instance().CurrentChannel.ChannelId = _channelId;
                        VideoViewModel.Instance().CurrentChannel.SelectedIndex = ChannelPagePivot.SelectedIndex;

                        LoadingGrid.Visibility = Visibility.Visible;

                        if (_channelId == Constant.CATEGORY_ID_NEWS)
                        {

                            VideoViewModel.Instance().GetNextOnePageNewsChannelNewests(true, (result) =>
                            {

                                LoadingGrid.Visibility = Visibility.Collapsed;
                                LoadingProgressBar.IsIndeterminate = false;

                                if (result == "success" && VideoViewModel.Instance().ChannelNewests.Count() <= 0)
                                {

                                    FirstNotDataGrid.Visibility = Visibility.Visible;

                                }
                            });

                            VideoViewModel.Instance().GetNextOnePageNewsChannelHotests(true, (result) =>
                            {

                                LoadingGrid.Visibility = Visibility.Collapsed;
                                LoadingProgressBar.IsIndeterminate = false;

                                if (result == "success" && VideoViewModel.Instance().ChannelHotests.Count() <= 0)
                                {

                                    SecondNotDataGrid.Visibility = Visibility.Visible;

                                }
                            });

                            VideoViewModel.Instance().GetNextOnePageNewsChannelScores(true, (result) =>
                            {

                                LoadingGrid.Visibility = Visibility.Collapsed;
                                LoadingProgressBar.IsIndeterminate = false;

                                if (result == "success" && VideoViewModel.Instance().ChannelScores.Count() <= 0)
                                {

                                    ThirdNotDataGrid.Visibility = Visibility.Visible;

                                }
                            });

                        }
                        else
                        {

                            VideoViewModel.Instance().GetSecondCategoryNames(result => {

                                if (result == "success")
                                {
                                    CategoryButton.IsEnabled = true;
                                    CategoryButton2.IsEnabled = true;
                                    CategoryButton3.IsEnabled = true;
                                }
                            });

                            VideoViewModel.Instance().GetNextOnePageChannelNewests(true, (result) => {

                                LoadingGrid.Visibility = Visibility.Collapsed;
                                LoadingProgressBar.IsIndeterminate = false;

                                if (result == "success" && VideoViewModel.Instance().ChannelNewests.Count() <= 0)
                                {

                                    FirstNotDataGrid.Visibility = Visibility.Visible;

                                }
                            });

                            VideoViewModel.Instance().GetNextOnePageChannelHotests(true, (result) => {

                                LoadingGrid.Visibility = Visibility.Collapsed;
                                LoadingProgressBar.IsIndeterminate = false;

                                if (result == "success" && VideoViewModel.Instance().ChannelHotests.Count() <= 0)
                                {

                                    SecondNotDataGrid.Visibility = Visibility.Visible;

                                }
                            });

                            VideoViewModel.Instance().GetNextOnePageChannelScores(true, (result) => {

                                LoadingGrid.Visibility = Visibility.Collapsed;
                                LoadingProgressBar.IsIndeterminate = false;

                                if (result == "success" && VideoViewModel.Instance().ChannelScores.Count() <= 0)
                                {

                                    ThirdNotDataGrid.Visibility = Visibility.Visible;

                                }
                            });

                        }


                    }
                    else if (!string.IsNullOrEmpty(_channelId)
                             && VideoViewModel.Instance().CurrentChannel.ChannelId == _channelId
                             && _channelId != Constant.CATEGORY_ID_NEWS)
                    {
                        // The channel is the same non-news channel the view model already holds,
                        // so only the saved tab is restored and the buttons enabled. No requests
                        // are made, and the view model's existing lists are reused.
                        ChannelPagePivot.SelectedIndex = VideoViewModel.Instance().CurrentChannel.SelectedIndex;

                        CategoryButton.IsEnabled = true;
                        CategoryButton2.IsEnabled = true;
                        CategoryButton3.IsEnabled = true;

                    }


                }

                #endregion

                // Set after the loading block, so later visits to this same instance, such as
                // returning with Back, skip it.
                isNewInstance = false;

            }


            //注册更多事件响应方法
            if (_channelId != Constant.CATEGORY_ID_NEWS)
            {

                // Handlers are attached on every visit and detached in OnNavigatedFrom, which
                // keeps one subscription per list while the page is shown. Both sides choose by
                // the same _channelId, and removal matches only while Instance() returns the same
                // object the handler was bound to.
                this.ChannelNewests.GettingMoreEvent += VideoViewModel.Instance().GetNextOnePageChannelNewests;
                this.ChannelHotests.GettingMoreEvent += VideoViewModel.Instance().GetNextOnePageChannelHotests;
                this.ChannelScores.GettingMoreEvent += VideoViewModel.Instance().GetNextOnePageChannelScores;

            }
            else
            {

                this.ChannelNewests.GettingMoreEvent += VideoViewModel.Instance().GetNextOnePageNewsChannelNewests;
                this.ChannelHotests.GettingMoreEvent += VideoViewModel.Instance().GetNextOnePageNewsChannelHotests;
                this.ChannelScores.GettingMoreEvent += VideoViewModel.Instance().GetNextOnePageNewsChannelScores;

            }

        }

        // 离开当前页面时执行
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // This step is skipped on Back because the page is leaving the journal. On other
            // navigations the selected tab is copied into the channel, and the channel is saved
            // into page State for the restore in OnNavigatedTo.
            if (e.NavigationMode != NavigationMode.Back)
            {
                VideoViewModel.Instance().CurrentChannel.SelectedIndex = ChannelPagePivot.SelectedIndex;
                State["currentChannel"] = VideoViewModel.Instance().CurrentChannel;
            }

            //反注册更多事件响应方法
            if (_channelId != Constant.CATEGORY_ID_NEWS)
            {

                this.ChannelNewests.GettingMoreEvent -= VideoViewModel.Instance().GetNextOnePageChannelNewests;
                this.ChannelHotests.GettingMoreEvent -= VideoViewModel.Instance().GetNextOnePageChannelHotests;
                this.ChannelScores.GettingMoreEvent -= VideoViewModel.Instance().GetNextOnePageChannelScores;

            }
            else
            {

                this.ChannelNewests.GettingMoreEvent -= VideoViewModel.Instance().GetNextOnePageNewsChannelNewests;
                this.ChannelHotests.GettingMoreEvent -= VideoViewModel.Instance().GetNextOnePageNewsChannelHotests;
                this.ChannelScores.GettingMoreEvent -= VideoViewModel.Instance().GetNextOnePageNewsChannelScores;

            }

        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Only when the page was opened from outside the app, Back is replaced by navigation
            // to the main page with its channel tab selected and the default Back is cancelled.
            // Otherwise the normal Back behavior applies.
            if (_isFromTile)
            {

                NavigationService.Navigate(new Uri("/Views/MainPage.xaml?isFromTile=1&selectedIndex=channel", UriKind.Relative));
                e.Cancel = true;
            }
           
        }

        /// <summary>
        /// This is a forward navigation, so OnNavigatedFrom saves the channel and tab to State
        /// before the category page opens.
        /// </summary>
        private void onCategorySelecter_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/CategoryRetrievePage.xaml", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Search is another forward navigation; on return, the existing instance only re-attaches
        /// the paging handlers.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/SearchPage.xaml",UriKind.Relative));
        }

    }
}
