/*
 * Runs the app's main pivot page. It binds to the shared VideoViewModel singleton and, on the
 * first arrival only, reads launch parameters from the query string: a tile start, push feedback
 * and push deep links, a pivot index, or a history item to resume. Taps on categories, topics and
 * episodes set the view model's current item and then navigate. View-model and rank-list
 * subscriptions are added in OnNavigatedTo and removed in OnNavigatedFrom, so they exist only
 * while the page is shown. The _indeedBack flag is shared by the pin menu, the topic group view
 * and OnBackKeyPress, so the exit prompt is skipped while those overlays are open.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using TalmeTra.ViewModel;
using TalmeTra.Utility;
using TalmeTra.Model;
using TalmeTra.Service;
using TalmeTra.Views.CustomControl;
using System.ComponentModel;
using TalmeTra.Resources;
using Microsoft.Phone.Info;

namespace TalmeTra.Views
{
    public partial class MainPage : PhoneApplicationPage
    {
        // 构造函数
        public MainPage()
        {
            InitializeComponent();
            // Every binding on the page resolves against the single VideoViewModel instance, and
            // the handlers below read and write that same instance, so values such as CurrentVideo
            // and CurrentEpisode stay on that shared object after this page navigates away.
            this.DataContext = VideoViewModel.Instance();
        }

        // 0 表示列表，其他表示海报: the topic list follows ShowMode, whose change raises "Topics".
        private void ShowModeChanged(object sender, PropertyChangedEventArgs e)
        {
            // ShowMode 0 selects the list template and any other value selects the poster
            // template; change notifications for any property name other than "Topics" are
            // ignored.
            if (e.PropertyName == "Topics") TopicSelector.ItemTemplate = (DataTemplate)Resources[VideoViewModel.Instance().ShowMode == 0 ? "TopicListTemplate" : "TopicPosterTemplate"];
        }

        /// <summary>
        /// True only until the first OnNavigatedTo finishes, so state restore and query-string
        /// launch handling run once per page instance and not again when the user comes back with
        /// Back.
        /// </summary>
        private bool _isNewInstance = true;
        /// <summary>
        /// Cleared while a pin context-menu item is loaded or the topic group view is open;
        /// OnBackKeyPress shows the exit prompt only when it is true, so a Back press that closes
        /// one of those overlays does not ask to quit.
        /// </summary>
        private bool _indeedBack = true;
        /// <summary>
        /// Set in OnNavigatedTo from the keyString parameter; the navigation to the player is
        /// deferred to PhoneApplicationPage_Loaded, which plays the item and clears this field.
        /// </summary>
        private CurrentVideo _historyItemLaunch;
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (_isNewInstance)
            {
                // A new instance that finds the key in State was rebuilt from page state saved in
                // OnNavigatedFrom, so the pivot returns to the item the user left on.
                if (this.State.ContainsKey("selectedIndex"))
                {
                    mainPagePivot.SelectedIndex = (int)State["selectedIndex"];
                }

                if (this.NavigationContext.QueryString.ContainsKey("isFromTile"))
                {
                    string isFromTile = this.NavigationContext.QueryString["isFromTile"];
                    if (isFromTile == "1") //说明是Tile命令启动
                    {
                        // Removes the previous back-stack entry, so Back from a tile launch does
                        // not return to that earlier page.
                        this.NavigationService.RemoveBackEntry();
                    }
                }

                if (this.NavigationContext.QueryString.ContainsKey("selectedIndex"))
                {
                    string selectedIndex = this.NavigationContext.QueryString["selectedIndex"];
                    if (selectedIndex == "channel")
                    {
                        // The value "channel" maps to pivot index 3, so this depends on the order
                        // of pivot items in the XAML.
                        mainPagePivot.SelectedIndex = 3;
                    }
                }

                if (this.NavigationContext.QueryString.ContainsKey("ptype"))
                {
                    string ptype = this.NavigationContext.QueryString["ptype"];
                    if (ptype == "1")//说明是从推送启动应用
                    {
                        // With ptype "1" the marketplace detail task opens, and feedback is sent
                        // with status "1" and the pushid, or an empty string when pushid is
                        // absent.
                        CommonUtility.OpenMarketplaceDetailTask();
                        string pushid = string.Empty;
                        if (this.NavigationContext.QueryString.ContainsKey("pushid"))
                        {
                            pushid = this.NavigationContext.QueryString["pushid"];
                        }
                        PushModel.Instance().SendFeedbackToDMService(ptype, pushid, "1");
                    }
                    else if (ptype == "5")
                    {
                        // ptype "5" does nothing without aid. With cid equal to the news push
                        // category, it opens the news detail page keyed by vid, and does not
                        // navigate if vid is missing. Any other cid opens the normal detail page
                        // keyed by aid. With no cid, only the feedback is sent.
                        if (this.NavigationContext.QueryString.ContainsKey("aid"))
                        {
                            string aid = this.NavigationContext.QueryString["aid"];
                            string pushid = string.Empty;
                            if (this.NavigationContext.QueryString.ContainsKey("pushid"))
                            {
                                pushid = this.NavigationContext.QueryString["pushid"];
                            }
                            PushModel.Instance().SendFeedbackToDMService(ptype, pushid, "1");
                            if (this.NavigationContext.QueryString.ContainsKey("cid"))
                            {
                                string cid = this.NavigationContext.QueryString["cid"];
                                //如果是新闻，则跳转到资讯详细页
                                if (cid == Constant.CATEGORY_ID_NEWS_FORPUSH)
                                {
                                    if (this.NavigationContext.QueryString.ContainsKey("vid"))
                                    {
                                        string vid = this.NavigationContext.QueryString["vid"];
                                        this.NavigationService.Navigate(new Uri("/Views/NewsDetailPage.xaml?subjectId=" + vid, UriKind.Relative));
                                    }
                                }
                                else//其他情况所有都是跳转到普通详细页
                                {
                                    this.NavigationService.Navigate(new Uri("/Views/DetailPage.xaml?subjectId=" + aid, UriKind.Relative));
                                }
                            }
                        }
                    }
                }
                // Cleared after all launch handling, so a later return to this page skips every
                // branch above.
                _isNewInstance = false;
            }

            // Subscribed on every arrival and removed in OnNavigatedFrom, so there is one
            // subscription while the page is shown; GettingMoreEvent asks the view model for more
            // episode rank items.
            this.EpisodeRankList.GettingMoreEvent += VideoViewModel.Instance().GetEpisodeRankList;
            // ShowMode is changed on SettingsPage, while this page is away: it is read again on each arrival.
            VideoViewModel.Instance().PropertyChanged += ShowModeChanged;
            // Calling the handler directly applies the current ShowMode now, because no change
            // event is received for a value set while the page had unsubscribed.
            ShowModeChanged(this, new PropertyChangedEventArgs("Topics"));

            // History and favorites are reloaded on every arrival, not just the first, so the
            // lists reflect the stored data each time the page is shown.
            VideoViewModel.Instance().GetHistoryVideos(false, null);
            VideoViewModel.Instance().GetFavorites();

            if (this.NavigationContext.QueryString.ContainsKey("keyString"))
            {
                // keyString is matched against PlayId in the media history table; the first match
                // becomes the item to play, and no match leaves the field null.
                var dataBase = VideoDatabaseService.Instance().DataBase.Table<CurrentVideo>(Constant.TABELNAME_MEDIAHISTORY);
                PhoneLogger.LogInfo(this.NavigationContext.QueryString["keyString"]);
                _historyItemLaunch = dataBase.Where(oneItem => this.NavigationContext.QueryString["keyString"] == oneItem.PlayId).FirstOrDefault();
                // Removed from the query string so a later arrival does not look up and replay the
                // same history item.
                this.NavigationContext.QueryString.Remove("keyString");
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Non-null only when a keyString lookup found an entry; it is cleared after
            // navigating, so the next Loaded event does nothing.
            if (_historyItemLaunch != null)
            {
                VideoViewModel.Instance().CurrentVideo = _historyItemLaunch;
                NavigationService.Navigate(new Uri("/Views/VideoPlayerPage.xaml", UriKind.Relative));
                _historyItemLaunch = null;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // The pivot index is saved only on forward navigation; on Back the page is being left
            // for good and its State is not read again.
            if (e.NavigationMode != NavigationMode.Back)
            {
                State["selectedIndex"] = mainPagePivot.SelectedIndex;
            }
            this.EpisodeRankList.GettingMoreEvent -= VideoViewModel.Instance().GetEpisodeRankList;
            VideoViewModel.Instance().PropertyChanged -= ShowModeChanged;
        }

        private void CategoryGridItemButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Button button = sender as Button;
            Category category = button.DataContext as Category;
            // The user category needs a logged-in user; without one the login page opens with
            // root=MainPage instead of the category link.
            if (category.Id == Constant.ID_USER && UserViewModel.Instance().CurrentUser == null)
            {
                NavigationService.Navigate(new Uri("/Views/LoginPage.xaml?root=MainPage", UriKind.Relative));
                return;
            }
            NavigationService.Navigate(new Uri(category.Link, UriKind.Relative));
        }
        

        private void CategoryGridItem2Button_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Button button = sender as Button;
            Category category = button.DataContext as Category;
            // Example: a Link of "/Views/ChannelPage.xaml" with ChannelId c gives
            // "/Views/ChannelPage.xaml?channelId=c".
            NavigationService.Navigate(new Uri(category.Link + "?channelId=" + category.ChannelId, UriKind.Relative));
        }

        private void TopicItemButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Button button = sender as Button;
            Episode episode = button.DataContext as Episode;
            // The URI carries no id; the chosen episode reaches the detail page only through
            // CurrentEpisode on the shared view model.
            VideoViewModel.Instance().CurrentEpisode = episode;
            NavigationService.Navigate(new Uri("/Views/DetailPage.xaml", UriKind.Relative));
        }

        private void RecommendsGrid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Any FrameworkElement can raise this tap; if its DataContext is not an Episode,
            // CurrentEpisode is set to null before navigating.
            Episode episode = (sender as FrameworkElement).DataContext as Episode;
            VideoViewModel.Instance().CurrentEpisode = episode;
            NavigationService.Navigate(new Uri("/Views/DetailPage.xaml", UriKind.Relative));
        }

        private void onImageLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Image image = sender as Image;
                image.Opacity = 1.0;
                // Only images whose Source is a BitmapImage with an absolute UriSource are passed
                // to the cache; relative or missing URIs are left alone.
                if (image != null && image.Source as BitmapImage != null && (image.Source as BitmapImage).UriSource != null && (image.Source as BitmapImage).UriSource.IsAbsoluteUri)
                {
                    CommonUtility.CacheImage(image.Source as BitmapImage, null);//缓存图片                
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so an error in the cache step does not
                // escape the Loaded event.
                PhoneLogger.LogError("MainPage.onImageLoaded exception={0}", ex.ToString());
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            bool prompt = VideoViewModel.Instance().PromptExit;
            // The quit prompt appears only when PromptExit is on and no overlay has cleared
            // _indeedBack; choosing Cancel cancels the Back press, and OK lets it go ahead.
            if (prompt && _indeedBack)
            {
                if (MessageBox.Show("您真的要退出么？", "搜狐视频", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private void LastPlayedButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (VideoViewModel.Instance().LastPlayed == null) { return; }
            // A local copy that ISFileExists no longer finds is switched to non-local before the
            // player item is built, so playback does not point at a missing file.
            if (VideoViewModel.Instance().LastPlayed.IsLocal && !CommonUtility.ISFileExists(VideoViewModel.Instance().LastPlayed.LocalLocation))
            {
                VideoViewModel.Instance().LastPlayed.IsLocal = false;
            }           
            // A new CurrentVideo is created from LastPlayed rather than assigning LastPlayed
            // itself as the current video.
            VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(VideoViewModel.Instance().LastPlayed);
            NavigationService.Navigate(new Uri("/Views/VideoPlayerPage.xaml", UriKind.Relative));
        }       

        private void onChannelItem_Click(object sender, RoutedEventArgs e)
        {
            var ch = sender as MenuItem;
            var category = ch.DataContext as Category;
            HttpArgs options = new HttpArgs();
            // The tile's target carries channelId, and the same options are passed to IsAlreadyPin
            // below so the pin check matches this tile's URI.
            options["channelId"] = category.ChannelId;


            String uri;
            String tileTitle;
            // The original-content channel pins OriginalListPage with the bare category title;
            // every other channel pins ChannelPage with the title after a fixed prefix.
            if (category.ChannelId == Constant.CATEGORY_ID_Original)
            {
                uri="/Views/OriginalListPage.xaml";
                tileTitle = category.Title;
            }
            else
            {
                uri="/Views/ChannelPage.xaml";
                tileTitle = "搜狐视频-" + category.Title;
            }

            StandardTileData standardTileData = new StandardTileData
            {
                BackgroundImage = new Uri(category.PinImageURL, UriKind.Absolute),
                Title = tileTitle,
                Count = 0,
                BackTitle = "",
                BackContent = "",
                BackBackgroundImage = new Uri("", UriKind.Relative)
            };
            CommonUtility.CreateTile(uri, options, standardTileData);

            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // After pinning, the item is disabled if the tile now exists, the same check that
                // pinToStartMenuItem_Loaded makes when the menu next opens.
                item.IsEnabled = !CommonUtility.IsAlreadyPin(uri, options);
            }
        }

        /// <summary>
        /// 用于控制固定频道到Tile的时候，判断该频道是否已经固定到开始屏幕中，如果固定过则显示不可用。
        /// </summary>
        private void pinToStartMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            Category category = mi.DataContext as Category;
            // A menu item without a Category context is left enabled and does not touch
            // _indeedBack.
            if (category == null)
            {
                return;
            }

            String uri;
            if (category.ChannelId == Constant.CATEGORY_ID_Original)
            {
                uri = "/Views/OriginalListPage.xaml";
            }
            else
            {
                uri = "/Views/ChannelPage.xaml";
            }
            HttpArgs options = new HttpArgs();
            options["channelId"] = category.ChannelId;
            // The URI and channelId options must be built exactly as in onChannelItem_Click, or
            // IsAlreadyPin would test a different tile.
            mi.IsEnabled = !CommonUtility.IsAlreadyPin(uri, options);

            // The menu item is loaded while its context menu is showing, so Back during that time
            // closes the menu without the exit prompt; Unloaded restores the flag.
            _indeedBack = false;
        }

        private void pinToStartMenuItem_Unloaded(object sender, RoutedEventArgs e)
        {
            _indeedBack = true;
        }

        #region Locked Panorama related action
        private void onApplicationBarIconSearchButtonClick(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/SearchPage.xaml", UriKind.Relative));
        }


        private void ApplicationBarMenuItem_Click_1(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/SettingsPage.xaml", UriKind.Relative));
        }

        private void ApplicationBarMenuItem_Click_2(object sender, EventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void ApplicationBarMenuItem_Click_4(object sender, EventArgs e)
        {
            CommonUtility.OpenMarketplaceDetailTask();
        }

        private void ApplicationBarMenuItem_Click_3(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/AboutPage.xaml", UriKind.Relative));
        }

        private void mainPagePivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            PivotItem item = mainPagePivot.SelectedItem as PivotItem;

        }
        #endregion

        private void TopicListItemButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // The button's Tag holds the channel id, which is passed as the id parameter of
                // TopicsPage.
                string channelId = (string)button.Tag;
                NavigationService.Navigate(new Uri("/Views/TopicsPage.xaml?id=" + channelId, UriKind.Relative));
            }
        }

        /// <summary>
        /// 频道列表长按的动画
        /// </summary>
        private LongListSelector currentSelector;
        /// <summary>
        /// Opening the group view swivels each realized header from -60 to 0 degrees about the X
        /// axis over 185 ms with a quadratic ease-out. Items without a generated container, or
        /// whose first visual child is not a Border, are skipped.
        /// </summary>
        private void TopicSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            ItemsControl itemsControl;
            IEasingFunction ease;
            Storyboard storyboard;
            // Kept so that _swivelHide_Completed can close this same selector after the closing
            // animation.
            currentSelector = sender as LongListSelector;

            ease = new QuadraticEase() { EasingMode = EasingMode.EaseOut };

            // Create the Storyboard.
            storyboard = new Storyboard();

            // Get the ItemsControl that displays the headers.
            itemsControl = e.ItemsControl;

            // Enumerate all of the items in that ItemsControl.
            foreach (object item in itemsControl.Items)
            {
                // Get the container for that item.
                UIElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;

                if (container != null)
                {
                    // The animation targets the Projection of the container's first visual child,
                    // so the header template must have a Border at its root.
                    Border headerBorder = VisualTreeHelper.GetChild(container, 0) as Border;

                    if (headerBorder != null)
                    {
                        // Create a new rotation animation with the appropriate parameters
                        DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
                        var startFrame = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(0), Value = -60, EasingFunction = ease };
                        var endFrame = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(185), Value = 0, EasingFunction = ease };
                        animation.KeyFrames.Add(startFrame);
                        animation.KeyFrames.Add(endFrame);
                        Storyboard.SetTargetProperty(animation, new PropertyPath(PlaneProjection.RotationXProperty));
                        Storyboard.SetTarget(animation, headerBorder.Projection);

                        // Add the animation to the Storyboard
                        storyboard.Children.Add(animation);
                    }
                }
            }

            // Begin the animation.
            storyboard.Begin();
            // Back while the group view is open should close it, not trigger the exit prompt.
            _indeedBack = false;
        }

        private void TopicSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            // The close is cancelled so the swivel-out animation can play first;
            // _swivelHide_Completed closes the group view when the animation ends.
            e.Cancel = true;

            // A tapped group is scrolled into view before the animation; closing without a
            // selection leaves the list where it was.
            if (e.SelectedGroup != null)
                currentSelector.ScrollToGroup(e.SelectedGroup);

            // Posted to the dispatcher so the storyboard is built and started after this closing
            // handler has returned.
            this.Dispatcher.BeginInvoke(() =>
            {
                IEasingFunction ease;
                Storyboard storyboard;
                ease = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
                // Create the Storyboard.
                storyboard = new Storyboard();

                // Get the ItemsControl that displays the headers.
                ItemsControl itemsControl = e.ItemsControl;

                // Enumerate all of the items in that ItemsControl.
                foreach (object item in itemsControl.Items)
                {
                    // Get the container for that item.
                    UIElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;

                    if (container != null)
                    {
                        Border headerBorder = VisualTreeHelper.GetChild(container, 0) as Border;

                        if (headerBorder != null)
                        {
                            // Create a new rotation animation with the appropriate parameters
                            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
                            var startFrame = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(0), Value = 0, EasingFunction = ease };
                            // Each header turns from 0 to 90 degrees in 125 ms, a shorter run than
                            // the 185 ms opening swivel.
                            var endFrame = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(125), Value = 90, EasingFunction = ease };
                            animation.KeyFrames.Add(startFrame);
                            animation.KeyFrames.Add(endFrame);
                            Storyboard.SetTargetProperty(animation, new PropertyPath(PlaneProjection.RotationXProperty));
                            Storyboard.SetTarget(animation, headerBorder.Projection);

                            // Add the animation to the Storyboard
                            storyboard.Children.Add(animation);
                        }
                    }
                }
                // Completed is wired before Begin, so CloseGroupView runs only after every header
                // has finished turning.
                storyboard.Completed += new EventHandler(_swivelHide_Completed);
                // Begin the animation.
                storyboard.Begin();
                // Set when the animation starts rather than when it completes, so the exit prompt
                // is active again during the swivel-out.
                _indeedBack = true;
            });
        }

        private void _swivelHide_Completed(object sender, EventArgs e)
        {
            if (currentSelector != null)
            {
                // Clearing currentSelector makes a second Completed call do nothing.
                currentSelector.CloseGroupView();
                currentSelector = null;
            }
        }

        private void LongListItemButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Episode episode = (sender as FrameworkElement).DataContext as Episode;
            VideoViewModel.Instance().CurrentEpisode = episode;
            NavigationService.Navigate(new Uri("/Views/DetailPage.xaml", UriKind.Relative));
        }

        private void LongListSelectorMoreButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null)
            {
                return;
            }

            Topic<Episode> topic = grid.DataContext as Topic<Episode>;
            // Tag records the footer state: "fold" asks the view model to unfold the remaining
            // items and "unfold" asks it to fold them. Any other Tag makes the tap do nothing.
            // Tag, icon and scroll change only when the callback reports "success".
            if ((String)grid.Tag == "fold")
            {
                VideoViewModel.Instance().UnfoldRemainTopic(topic, (result) =>
                {
                    if (result == "success")
                    {
                        grid.Tag = "unfold";
                        // The first Image found inside the grid is the state icon; it switches to
                        // hot_2 when unfolded and back to hot_1 when folded.
                        Image unfoldImage = CommonUtility.FindChildOfType<Image>(grid, 0);

                        if (unfoldImage != null)
                        {
                            unfoldImage.Source = new BitmapImage
                            (
                                new Uri("/Resources/home/hot_2.png", UriKind.RelativeOrAbsolute)
                            );
                        }
                        //会有不展开不了的情况，必须执行两次。
                        this.TopicSelector.ScrollTo(topic);
                        this.TopicSelector.ScrollTo(topic);
                    }
                });
            }
            else if ((String)grid.Tag == "unfold")
            {
                VideoViewModel.Instance().FoldRemainTopic(topic, (result) =>
                {
                    if (result == "success")
                    {
                        grid.Tag = "fold";
                        Image foldImage = CommonUtility.FindChildOfType<Image>(grid, 0);
                        if (foldImage != null)
                        {
                            foldImage.Source = new BitmapImage
                            (
                                new Uri("/Resources/home/hot_1.png", UriKind.RelativeOrAbsolute)
                            );
                        }

                        //会有不收缩不了的情况，必须执行两次。
                        this.TopicSelector.ScrollTo(topic);
                        this.TopicSelector.ScrollTo(topic);
                    }
                });
            }
        }

        private void FooterGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null)
            {
                return;
            }
            Topic<Episode> topic = grid.DataContext as Topic<Episode>;

            // The footer's index in Topics is used to index CacheTopics, so both collections must
            // list the same topics in the same order.
            int topicIndex = VideoViewModel.Instance().Topics.IndexOf(topic);
            ObservableCollection<Topic<Episode>> cacheTopics = VideoViewModel.Instance().CacheTopics;
            // The footer shows only when the cached topic has more items than
            // LIMIT_TOPIC_ITEM_ITEMLIST_COUNT, meaning there is more to unfold. A footer whose
            // topic is not (or not yet) in Topics stays hidden.
            if (cacheTopics != null && topicIndex >= 0 && (cacheTopics[topicIndex]).Count > Constant.LIMIT_TOPIC_ITEM_ITEMLIST_COUNT)
            {
                // For a limit of N, a cached topic with N+1 items shows the footer, while one with
                // exactly N items hides it.
                grid.Visibility = Visibility.Visible;
                return;
            }
            grid.Visibility = Visibility.Collapsed;
        }
    }
}
