/*
 * Code-behind for a page that lists reviews of the view model's current episode and lets a
 * logged-in user post one. On the first navigation to an instance, it restores the current episode
 * from page State when one was saved, then loads reviews behind a loading popup. When the list's
 * scroll viewer enters its bottom compression state, it fetches the next page. The text box sends
 * anonymous users to login and warns when typing passes the length limit. The send button checks
 * emptiness and length before submitting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using TalmeTra.Utility;
using TalmeTra.Model;
using TalmeTra.ViewModel;
using TalmeTra.Views.CustomControl;

namespace TalmeTra.Views
{
    public partial class ReviewPage : PhoneApplicationPage
    {
        /// <summary>
        /// Stays true only until the first OnNavigatedTo of this instance, so reviews load once per
        /// page object and not again on returning from a page opened on top of it.
        /// </summary>
        private bool isNewInstance = true;

        // 使用上一条评论的内容，防止用户删除输入评论内容
        private string originText = string.Empty; 

        // Constructor
        public ReviewPage()
        {
            InitializeComponent();
            this.DataContext = VideoViewModel.Instance();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (isNewInstance)
            {
                // An episode is in State only if it was saved when this page was left. Otherwise
                // CurrentEpisode keeps whatever value the view model already holds.
                if (this.State.ContainsKey("currentItem"))
                {
                    VideoViewModel.Instance().CurrentEpisode = (Episode)(this.State["currentItem"]);
                }

                LoadingPopup.IsOpen = true;

                // The callback closes the popup whatever its argument.
                VideoViewModel.Instance().GetOneNextPageReviewList(true, reslut => { LoadingPopup.IsOpen = false; });

                isNewInstance = false;
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // The episode is saved on every departure except Back.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                this.State["currentItem"] = VideoViewModel.Instance().CurrentEpisode;
            }
        }

        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The ScrollViewer is found inside the ListBox template. Its first visual child is the
            // root that carries the ScrollStates and VerticalCompression groups.
            ScrollViewer scrollViewer = CommonUtility.FindElementRecursive(sender as System.Windows.Controls.ListBox, typeof(ScrollViewer)) as ScrollViewer;

            if (scrollViewer != null)
            {
                FrameworkElement root = null;
                try
                {
                    // GetChild can throw when the viewer has no child yet. The empty catch leaves
                    // root null, and then no handlers are attached.
                    root = System.Windows.Media.VisualTreeHelper.GetChild(scrollViewer, 0) as FrameworkElement;
                }
                catch (Exception e1)
                {

                }

                if (root != null)
                {
                    VisualStateGroup group = CommonUtility.FindVisualState(root, "ScrollStates");
                    if (group != null)
                    {
                        group.CurrentStateChanging -= group_CurrentStateChanging;   // Loaded comes again on each return: each handler is added once
                        group.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(group_CurrentStateChanging);
                    }

                    VisualStateGroup vgroup = CommonUtility.FindVisualState(root, "VerticalCompression");
                    if (vgroup != null)
                    {
                        vgroup.CurrentStateChanging -= vgroup_CurrentStateChanging;
                        vgroup.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(vgroup_CurrentStateChanging);
                    }
                }
            }
        }

        private void vgroup_CurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            // Only entering CompressionBottom triggers a fetch. Each entry opens the popup and
            // asks the view model for another page, passing false where the first load passes
            // true.
            if (e.NewState.Name == "CompressionBottom")
            {
                LoadingPopup.IsOpen = true;

                VideoViewModel.Instance().GetOneNextPageReviewList(false, reslut => { LoadingPopup.IsOpen = false; });
            }
        }

        private void group_CurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
        }

        private void ReviewTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (UserViewModel.Instance().CurrentUser == null)
            {
                //禁用 ，再激活以便隐藏光标
                this.ReviewTextBox.IsEnabled = false;
                this.ReviewTextBox.IsEnabled = true;
                // Only a null CurrentUser is stopped here. The login page is told in its query
                // that it was opened from ReviewPage.
                if (MessageBox.Show("登录后您才能发表评论，是否登录？", "登录提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    //跳转到登录页面
                    NavigationService.Navigate(new Uri("/Views/LoginPage.xaml?root=ReviewPage", UriKind.Relative));
                }
            }
        }

        private void ReviewTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhoneLogger.LogInfo("ReviewTextBox_TextChanged text={0}", this.ReviewTextBox.Text);

            // The warning shows only while the text grows beyond REVIEWTEXT_MAXLENGTH, judged
            // against originText. Typing to limit+1 characters warns; deleting back to the limit,
            // or deleting while still over it, shows nothing.
            if ((this.ReviewTextBox.Text.Length > this.originText.Length) && (this.ReviewTextBox.Text.Length > Constant.REVIEWTEXT_MAXLENGTH))
            {
                SlidingMessage.Show("评论长度过长", 2000);
            }

            // Updated on every change, so the next call compares against the text as it was just
            // before.
            this.originText = this.ReviewTextBox.Text;
        }

        /// <summary>
        /// 发送评论
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationBarIconButtonSend_Click(object sender, EventArgs e)
        {
            // Both checks run on the trimmed text, so whitespace alone counts as empty and
            // surrounding spaces do not count toward the limit.
            string content = this.ReviewTextBox.Text.Trim();
            if (string.IsNullOrEmpty(content))
            {
                MessageBox.Show("评论为空,请写评论.", "温馨提示", MessageBoxButton.OK);
                return;
            }

            if (content.Length > Constant.REVIEWTEXT_MAXLENGTH)
            {
                MessageBox.Show("评论字数过长，请重新输入", "温馨提示", MessageBoxButton.OK);
                return;
            }

            //传入发表评论的API方法中
            VideoViewModel.Instance().SubmitReview(content, result =>
            {
                // Only the results "success" and "failure" are handled. Any other value shows
                // nothing and leaves the text box unchanged.
                if (result == "success")
                {
                    MessageBox.Show("评论已经提交.", "温馨提示", MessageBoxButton.OK);
                    //评论框清空: a comment that failed stays in the box
                    this.ReviewTextBox.Text = "";
                }
                else if (result == "failure")
                {
                    MessageBox.Show("评论失败.", "温馨提示", MessageBoxButton.OK);
                }
            });
        }

        private static Action<String> fz = null;

    }
}
