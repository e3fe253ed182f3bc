/*
 * A user control that wraps a ListBox of episodes for one channel. It passes its ItemsSource
 * through to the inner ListBox and, when ImageDownLoad is set, caches item images as they load.
 * When the ScrollViewer is pulled past its bottom edge, it raises GettingMoreEvent for paging or
 * shows LoadOver. Taps on an item store the chosen Episode in the shared VideoViewModel instance,
 * then navigate to the player, detail or news page depending on ChannelId.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using TalmeTra.Model;
using TalmeTra.Utility;
using TalmeTra.ViewModel;
using Coding4Fun.Phone.Controls;

namespace TalmeTra.Views.CustomControl
{
    public partial class ChannelList : UserControl
    {
        public ChannelList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with false and a completion callback when the user pulls past the bottom of a
        /// full page; the callback hides the GettingMore indicator.
        /// </summary>
        public event GettingMoreEventHandler GettingMoreEvent;

        


        /// <summary>
        /// Defaults to false, in which case bigImage_Loaded does nothing.
        /// </summary>
        public bool ImageDownLoad
        {
            get { return (bool)GetValue(ImageDownLoadProperty); }
            set { SetValue(ImageDownLoadProperty, value); }
        }
        public static readonly DependencyProperty ImageDownLoadProperty =
            DependencyProperty.Register("ImageDownLoad", typeof(bool), typeof(ChannelList), new PropertyMetadata(false, null));


        /// <summary>
        /// When image download is on, shows the loaded image and hands its bitmap to
        /// CommonUtility.CacheImage, but only if the bitmap has an absolute UriSource; any
        /// exception is logged rather than thrown.
        /// </summary>
        private void bigImage_Loaded(object sender, RoutedEventArgs e)
        {
            if (ImageDownLoad)
            {
                try
                {
                    Image image = sender as Image;
                    image.Opacity = 1;
                    if (image != null && (image.Source as System.Windows.Media.Imaging.BitmapImage) != null
                        && (image.Source as System.Windows.Media.Imaging.BitmapImage).UriSource != null
                        && (image.Source as System.Windows.Media.Imaging.BitmapImage).UriSource.IsAbsoluteUri)
                    {
                        CommonUtility.CacheImage((image.Source as System.Windows.Media.Imaging.BitmapImage), null);
                    }
                }
                catch (Exception ex)
                {
                    PhoneLogger.LogError("MainPage.onImageLoaded exception={0}", ex.ToString());
                }
            }            
        }

        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(ChannelList), new PropertyMetadata(null, new PropertyChangedCallback(ItemsSource_PropertyChangedCallback)));

        /// <summary>
        /// Forwards every new value to the inner ListBox, so setting ItemsSource on this control is
        /// how the list gets its data.
        /// </summary>
        private static void ItemsSource_PropertyChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs arg)
        {
            ChannelList list = obj as ChannelList;
            list.ListBox.ItemsSource = list.ItemsSource;
        }


        /// <summary>
        /// Defaults to an empty string; it is appended to the detail page query and decides between
        /// the news and the general detail page.
        /// </summary>
        public string ChannelId
        {
            get { return (string)GetValue(ChannelIdProperty); }
            set { SetValue(ChannelIdProperty, value); }
        }
        public static readonly DependencyProperty ChannelIdProperty =
            DependencyProperty.Register("ChannelId", typeof(string), typeof(ChannelList), new PropertyMetadata("", new PropertyChangedCallback(ChannelId_PropertyChangedCallback)));
        private static void ChannelId_PropertyChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs arg)
        {
        }


        /// <summary>
        /// Looks up the template's ScrollViewer and its first visual child, then hooks that child's
        /// ScrollStates and VerticalCompression visual state groups; if any of these are not found,
        /// that step is skipped.
        /// </summary>
        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollBar sb = CommonUtility.FindElementRecursive(sender as ListBox, typeof(ScrollBar)) as ScrollBar;
            ScrollViewer sv = CommonUtility.FindElementRecursive(sender as ListBox, typeof(ScrollViewer)) as ScrollViewer;
            if (sv != null)
            {
                FrameworkElement child = null;
                try
                {
                    child = VisualTreeHelper.GetChild(sv, 0) as FrameworkElement;
                }
                catch (Exception ex)
                {
                }

                if (child != null)
                {
                    VisualStateGroup group = CommonUtility.FindVisualState(child, "ScrollStates");
                    if (group != null)
                    {
                        // Once the user starts scrolling a non-empty list, the end-of-list notice
                        // is hidden again.
                        group.CurrentStateChanging += (sender1, e1) =>
                        {
                            if (ListBox.Items.Count <= 0)
                            {
                                return;
                            }
                            if (e1.NewState.Name == "Scrolling")
                            {
                                LoadOver.Visibility = Visibility.Collapsed;
                            }
                        };
                    }
                    VisualStateGroup group1 = CommonUtility.FindVisualState(child, "VerticalCompression");
                    if (group1 != null)
                    {
                        group1.CurrentStateChanging += (sender2, e2) =>
                        {
                            // CompressionBottom is the state entered when the list is pulled
                            // beyond its last item, which serves as the trigger for paging.
                            if (e2.NewState.Name == "CompressionBottom" && GettingMoreEvent != null)
                            {
                                // A count that is an exact multiple of the page size means the
                                // last page came back full, so more may exist; for a page size of
                                // 10, 20 items asks for more, while 17 shows LoadOver.
                                if (ListBox.Items.Count % Constant.SCREEN_COUNT== 0)
                                {
                                    //当请求的条目数量为0，或当前无可用网络时，不对数据更多的请求
                                    if(ListBox.Items.Count<1 || !NetworkUtility.GetIsNetworkAvailable()){
                                        return;
                                    }

                                    GettingMore.Visibility = Visibility.Visible;
                                    this.GettingMoreEvent(false, (result) =>
                                    {
                                        GettingMore.Visibility = Visibility.Collapsed;
                                    });
                                    LoadOver.Visibility = Visibility.Collapsed;
                                    GettingMore.Visibility = Visibility.Visible;                                    
                                }
                                else
                                {
                                    LoadOver.Visibility = Visibility.Visible;
                                }
                            }
                        };
                    }
                }
            }
        }


        /// <summary>
        /// 点击图片手加载video
        /// </summary>        
        private void PlayImage_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A negative index means nothing is selected.
            if (ListBox.SelectedIndex < 0)
                return;
            
            // Assumes ItemsSource is an ObservableCollection of Episode; CurrentVideo is built
            // from the episode just stored, so the two assignments must stay in this order.
            VideoViewModel.Instance().CurrentEpisode = ((ObservableCollection<Episode>)ListBox.ItemsSource)[ListBox.SelectedIndex];
            VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(VideoViewModel.Instance().CurrentEpisode);
            PhoneApplicationFrame frame = (Application.Current.RootVisual as PhoneApplicationFrame);
            frame.Navigate(new Uri("/Views/VideoPlayerPage.xaml", UriKind.Relative));
            // Clearing the selection lets the same item be tapped again later.
            ListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Takes the episode from the tapped button's DataContext instead of from the ListBox
        /// selection.
        /// </summary>
        private void GridItemButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Button button = sender as Button;
            Episode item = (button).DataContext as Episode;
            VideoViewModel.Instance().CurrentEpisode = item;
            
            PhoneApplicationFrame frame = (Application.Current.RootVisual as PhoneApplicationFrame);
            if (this.ChannelId != Constant.CATEGORY_ID_NEWS)
            {
                frame.Navigate(new Uri("/Views/DetailPage.xaml?channelId=" + ChannelId, UriKind.Relative));
            }
            else
            {
                frame.Navigate(new Uri("/Views/NewsDetailPage.xaml?channelId=" + ChannelId, UriKind.Relative));
            }
            
        }

        private void ItemContent_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (ListBox.SelectedIndex < 0)
                return;

            // The work is queued on the dispatcher, so the selected index is read again when the
            // queued action runs, after the current tap has been handled.
            Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                PhoneApplicationFrame frame = (Application.Current.RootVisual as PhoneApplicationFrame);
                VideoViewModel.Instance().CurrentEpisode = ((ObservableCollection<Episode>)ListBox.ItemsSource)[ListBox.SelectedIndex];                
                if (this.ChannelId != Constant.CATEGORY_ID_NEWS)
                {
                    frame.Navigate(new Uri("/Views/DetailPage.xaml?channelId=" + ChannelId, UriKind.Relative));
                }
                else
                {
                    frame.Navigate(new Uri("/Views/NewsDetailPage.xaml?channelId=" + ChannelId, UriKind.Relative));
                }
                ListBox.SelectedIndex = -1;
            }));            
        }
    }
}
