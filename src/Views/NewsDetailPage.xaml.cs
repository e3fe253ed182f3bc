/*
 * Shows one news episode from the shared VideoViewModel and lets the user play it or share it. On
 * the first navigation to an instance, OnNavigatedTo restores the pivot index and the episode that
 * OnNavigatedFrom saved in page State, reads the query string, and fetches details when a
 * subjectId is given. Every navigation then rebuilds VideoInfos from CurrentEpisode. The play and
 * share handlers all read that entry and CurrentEpisode, and the share popup is closed before
 * leaving for another page or task.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TalmeTra.ViewModel;
using TalmeTra.Model;
using System.Linq;
using System.Windows.Input;
using TalmeTra.Utility;
using TalmeTra.Views.CustomControl;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;

namespace TalmeTra.Views
{
    public partial class NewsDetailPage : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the share popup. It stays null until the share button is first tapped, which is
        /// why the SNS, SMS and mail handlers check it before closing.
        /// </summary>
        private PopupCotainer _pc;
        /// <summary>
        /// Cleared after the first OnNavigatedTo, so State and the query string are read only once
        /// per instance. A page still in memory that is reached again by Back keeps its current
        /// values.
        /// </summary>
        private bool _isNewInstance = true;
        private String _channelId = string.Empty;

        public NewsDetailPage()
        {
            InitializeComponent();

            DataContext = VideoViewModel.Instance();

        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (_isNewInstance)
            {
                //判断是否有视频详细的pivot index
                if (this.State.ContainsKey("detailPagePivotSelectIndex"))
                {
                    // The index was stored as an int; ToString followed by Int32.Parse turns the
                    // boxed value back into one.
                    this.DetailPagePivot.SelectedIndex = Int32.Parse(this.State["detailPagePivotSelectIndex"].ToString());
                }
                //判断是否有当前视频详细信息
                if (this.State.ContainsKey("currentEpisode"))
                {
                    // Overwrites whatever episode the shared view model held, so a recreated page
                    // shows the episode it had before.
                    VideoViewModel.Instance().CurrentEpisode = (Episode)this.State["currentEpisode"];
                }

                if (this.NavigationContext.QueryString.ContainsKey("channelId"))
                {
                    _channelId = this.NavigationContext.QueryString["channelId"];
                }
                else
                {
                    // Without a channelId, the shared current channel is cleared rather than left
                    // over from an earlier page.
                    VideoViewModel.Instance().CurrentChannel = null;
                }

                //从推送消息跳转到详细页
                if (this.NavigationContext.QueryString.ContainsKey("subjectId"))
                {
                    CommonUtility.ShowSystemTrayProgressIndicater(true);
                    // The fetched result is not used here; the callback only hides the tray
                    // progress indicator shown just before.
                    VideoViewModel.Instance().GetDetailInfo(this.NavigationContext.QueryString["subjectId"], Utility.Constant.CATEGORY_ID_NEWS, result =>
                    {
                        CommonUtility.ShowSystemTrayProgressIndicater(false);
                    });
                }

                _isNewInstance = false;
            }

            // Runs on every navigation, including Back: the pivot title is replaced with an empty
            // TextBlock and the list is rebuilt.
            DetailPagePivot.Title = new TextBlock();
            InitData();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // State is saved only when leaving by a non-Back navigation, since a Back navigation
            // drops this page.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                State["detailPagePivotSelectIndex"] = this.DetailPagePivot.SelectedIndex;
                State["currentEpisode"] = VideoViewModel.Instance().CurrentEpisode;
            }
        }

        /// <summary>
        /// Maps CurrentEpisode onto a single Video in the shared VideoInfos list. pid fills
        /// SubjectId, playId and videoId alike, both TV times are "0", and the channel is the news
        /// category. With no current episode the list stays empty, so the play button does nothing.
        /// </summary>
        private void InitData()
        {
            VideoListListBox.ItemTemplate = this.Resources["VideoListItemTemplate"] as DataTemplate;
            Episode currentEpisode = VideoViewModel.Instance().CurrentEpisode;

            #region 加载视频列表

            // Clearing first keeps the list at one entry or none, even though InitData runs on
            // every navigation.
            VideoViewModel.Instance().VideoInfos.Clear();
            if (currentEpisode != null)
            {
                VideoViewModel.Instance().VideoInfos.Add(new Video()
                {
                    Tag = currentEpisode.subjectTitle,
                    Tag2 = currentEpisode.subjectTitle,
                    SubjectId = currentEpisode.pid,
                    smallPic = currentEpisode.smallPic,
                    CategoryId = currentEpisode.categoryId,
                    bigPic = currentEpisode.bigPic,
                    des = currentEpisode.des,
                    timeLength = currentEpisode.timeLength,
                    videoTitle = currentEpisode.subjectTitle,
                    playId = currentEpisode.pid,
                    id = currentEpisode.id,
                    videoId = currentEpisode.pid,
                    mobileUrl=currentEpisode.mobileUrl,
                    tv_start_time = "0",
                    tv_end_time = "0",
                    ChannelId = Constant.CATEGORY_ID_NEWS
                });

            }

            #endregion


        }

        private void PlayImageButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (VideoViewModel.Instance().VideoInfos.Count > 0)
            {
                // Plays the first and only entry; the Count check above means FirstOrDefault finds
                // one.
                VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(VideoViewModel.Instance().VideoInfos.FirstOrDefault());
                NavigationService.Navigate(new Uri("/Views/VideoPlayerPage.xaml", UriKind.Relative));
            }
        }

        private void ApplicationBarShareButton_Click(object sender, EventArgs e)
        {
            _pc = new PopupCotainer(this);
            Grid content = (Grid)this.Resources["shareGrid"];
            // The grid is taken out of Resources while the popup shows it and is put back when the
            // popup reports "close". The Contains check avoids adding the key twice, which Add
            // would reject with an exception.
            this.Resources.Remove("shareGrid");
            _pc.Show(content, result =>
            {
                if (result == "close")
                {
                    if (!this.Resources.Contains("shareGrid"))
                    {
                        this.Resources.Add("shareGrid", content);
                    }
                }
            });

        }

        private void TextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The handler expects the sender to be a Grid whose DataContext is a Video from the
            // list.
            var gird = sender as Grid;
            Video video = gird.DataContext as Video;

            VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(video);
            NavigationService.Navigate(new Uri("/Views/VideoPlayerPage.xaml", UriKind.Relative));
        }

        private void DetailPagePivot_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void SnsTextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (_pc != null)
            {
                // Closes the share popup, if one was opened, before navigating away.
                _pc.Close();
            }
            NavigationService.Navigate(new Uri("/Views/SnsPage.xaml", UriKind.Relative));
        }

        private void SmsTextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (_pc != null)
            {
                _pc.Close();
            }
            SmsComposeTask smsTask = new SmsComposeTask();
            string name = VideoViewModel.Instance().CurrentEpisode.subjectTitle;
            string link = "";
            // The link is the first video's webVideoUrl when it is non-empty. Otherwise it is a
            // web address built from the episode's categoryId and subjectId and the video's
            // playId. With no videos, the message carries no link.
            if (VideoViewModel.Instance().VideoInfos != null &&
                VideoViewModel.Instance().VideoInfos.Count > 0)
            {
                if (VideoViewModel.Instance().VideoInfos[0].webVideoUrl != null &&
                    VideoViewModel.Instance().VideoInfos[0].webVideoUrl != "")
                {
                    link = VideoViewModel.Instance().VideoInfos[0].webVideoUrl;
                }
                else
                {
                    link = string.Format("http://m.yule.belrefen.example/client/tv/webVideoUrl.action?cid={0}&subjectId={1}&playId={2}", VideoViewModel.Instance().CurrentEpisode.categoryId, VideoViewModel.Instance().CurrentEpisode.subjectId, VideoViewModel.Instance().VideoInfos[0].playId);
                }
            }
            // The message wraps the episode title in # marks and ends with the link.
            string content = string.Format("我正在用星河视频WP7客户端看#{0}#，非常好看，你也来看看吧{1}", name, link);
            smsTask.Body = content;
            smsTask.Show();
        }

        private void MailTextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (_pc != null)
            {
                _pc.Close();
            }
            // Builds the same link and body as the SMS handler and adds a fixed subject line.
            EmailComposeTask emailTask = new EmailComposeTask();
            string name = VideoViewModel.Instance().CurrentEpisode.subjectTitle;
            string link = "";
            if (VideoViewModel.Instance().VideoInfos != null &&
                VideoViewModel.Instance().VideoInfos.Count > 0)
            {
                if (VideoViewModel.Instance().VideoInfos[0].webVideoUrl != null &&
                    VideoViewModel.Instance().VideoInfos[0].webVideoUrl != "")
                {
                    link = VideoViewModel.Instance().VideoInfos[0].webVideoUrl;
                }
                else
                {
                    link = string.Format("http://m.yule.belrefen.example/client/tv/webVideoUrl.action?cid={0}&subjectId={1}&playId={2}", VideoViewModel.Instance().CurrentEpisode.categoryId, VideoViewModel.Instance().CurrentEpisode.subjectId, VideoViewModel.Instance().VideoInfos[0].playId);
                }
            }
            string content = string.Format("我正在用星河视频WP7客户端看#{0}#，非常好看，你也来看看吧{1}", name, link);
            emailTask.Subject = "wp7版星河视频推荐";
            emailTask.Body = content;
            emailTask.Show();
        }

        private void VideoListListBox_Loaded(object sender, RoutedEventArgs e)
        {
            
        }



    }
}
