/*
 * Lets the user share a text about the current episode to up to three social services, each chosen
 * with its own checkbox. Checkbox state is synced to stored login state on each load, and checking
 * a box for a service that isn't bound sends the user to that service's login or authorization
 * page. Returning from those pages fires Loaded again, which re-syncs the boxes. The current
 * episode and its video list live on the shared VideoViewModel singleton, and the page's State
 * keeps them across navigation away.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using TalmeTra.Model;
using TalmeTra.Utility;
using TalmeTra.ViewModel;
using TalmeTra.Views.CustomControl;
using TencentWeiboSDK;
using WeiboSdk;
using WeiboSdk.PageViews;
using Microsoft.Phone.Shell;

namespace TalmeTra.Views
{
    public partial class SnsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Text from the previous TextChanged event; comparing against it tells whether the text
        /// grew or shrank.
        /// </summary>
        private string originText = string.Empty;

        public SnsPage()
        {
            InitializeComponent();
           
            // Set on every construction so the Tencent SDK is configured before any Validate call
            // on this page.
            TencentWeiboSDK.OAuthConfigruation.APP_KEY = "YOUR_TENCENT_APP_KEY";
            TencentWeiboSDK.OAuthConfigruation.APP_SECRET = "YOUR_TENCENT_APP_SECRET";
        }
        private string _mobileUrl;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (NavigationContext.QueryString.ContainsKey("mobileUrl"))
            {
                _mobileUrl = NavigationContext.QueryString["mobileUrl"];
            }
            // Values saved by OnNavigatedFrom are put back into the singleton view model, then
            // removed so a later navigation to this page does not apply stale values again.
            if (State.ContainsKey("CurrentEpisode"))
            {
                VideoViewModel.Instance().CurrentEpisode = State["CurrentEpisode"] as Episode;
                State.Remove("CurrentEpisode");
            }
            if (State.ContainsKey("VideoInfos"))
            {
                VideoViewModel.Instance().VideoInfos = State["VideoInfos"] as ObservableCollection<Video>;
                State.Remove("VideoInfos");
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Saved only when leaving forward (for example to a login page), because on Back this
            // page is gone and its State is discarded.
            if (e.NavigationMode != NavigationMode.Back)
            {
                State["CurrentEpisode"] = VideoViewModel.Instance().CurrentEpisode;
                State["VideoInfos"] = VideoViewModel.Instance().VideoInfos;
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Sina is checked exactly when a token is stored. Setting IsChecked raises the Checked
            // and Unchecked handlers: Checked returns early because a token exists, and Unchecked
            // clears tokens that are already empty.
            if (!string.IsNullOrEmpty(AppSetting.SinaAccessToken) && SinaSns.IsChecked == false)
            {
                SinaSns.IsChecked = true;
            }
            if (string.IsNullOrEmpty(AppSetting.SinaAccessToken))
            {
                SinaSns.IsChecked = false;
            }
            // Same rule for the site account: checked exactly when a user is logged in, so the
            // Checked handler will not navigate to login here.
            if (UserViewModel.Instance().CurrentUser != null && BelrefenSns.IsChecked == false)
            {
                BelrefenSns.IsChecked = true;
            }
            if (UserViewModel.Instance().CurrentUser == null)
            {
                BelrefenSns.IsChecked = false;
            }
            try
            {
                // Validate throws when no usable Tencent token exists. Setting QQSns to false then
                // runs QQSnsCheckBox_Unchecked, which clears the token.
                TencentWeiboSDK.OAuthConfigruation.Validate();
                  QQSns.IsChecked = true;
            }
            catch (Exception ex)
            {
                QQSns.IsChecked = false;
            }

            // The default text is filled in only when the box is blank, so text typed before
            // leaving for a login page survives the return.
            if (ReviewTextBox.Text.Trim().Length == 0)
                ReviewTextBox.Text = "我正在观看#" + VideoViewModel.Instance().CurrentEpisode.subjectTitle + "#";
        }

        private void ReviewTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the site account and Sina are checked here; a Tencent login alone still brings
            // up the login prompt.
            if (UserViewModel.Instance().CurrentUser == null && string.IsNullOrEmpty(AppSetting.SinaAccessToken))
            {
                ReviewTextBox.IsEnabled = false;
                ReviewTextBox.IsEnabled = true;
                if (MessageBox.Show("登录后您才能分享微博，是否登录？", "登录提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    NavigationService.Navigate(new Uri("/Views/LoginPage.xaml?root=SnsPage", UriKind.Relative));
                }
            }
        }

        private void ReviewTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhoneLogger.LogInfo("ReviewTextBox_TextChanged text={0}", ReviewTextBox.Text);
            // Warns only while the text grows. Going from 100 to 101 characters shows the message;
            // deleting from 105 to 104 does not.
            if (ReviewTextBox.Text.Length > originText.Length)
            {
                if (ReviewTextBox.Text.Length > 100)
                {
                    SlidingMessage.Show("分享内容长度过长", 2000);
                }
            }

            originText = ReviewTextBox.Text;
        }

        private void ApplicationBarIconButtonSend_Click(object sender, EventArgs e)
        {
            if (BelrefenSns.IsChecked == false && SinaSns.IsChecked == false && QQSns.IsChecked == false)
            {
                MessageBox.Show("请先选择要将微博内容分享到哪里.", "温馨提示", MessageBoxButton.OK);
                return;
            }
            string text = ReviewTextBox.Text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                MessageBox.Show("分享内容不能为空.", "温馨提示", MessageBoxButton.OK);
                ReviewTextBox.Text = "";
                return;
            }
            // The 100-character limit counts only the user's trimmed text. The link appended below
            // is not included in this check.
            if (text.Length > 100)
            {
                MessageBox.Show("分享内容字数过长，请重新输入", "温馨提示", MessageBoxButton.OK);
                return;
            }
            // Uses the first video's webVideoUrl when it is non-empty. Otherwise it builds a link
            // from the episode's categoryId and subjectId and the first video's playId. With no
            // videos, no link is added.
            if (VideoViewModel.Instance().VideoInfos != null && VideoViewModel.Instance().VideoInfos.Count > 0)
            {
                if (VideoViewModel.Instance().VideoInfos[0].webVideoUrl != null && VideoViewModel.Instance().VideoInfos[0].webVideoUrl != "")
                {
                    text += VideoViewModel.Instance().VideoInfos[0].webVideoUrl;
                }
                else
                {
                    text +=string.Format("http://m.video.example/client/tv/webVideoUrl.action?cid={0}&subjectId={1}&playId={2}", 
                        VideoViewModel.Instance().CurrentEpisode.categoryId, VideoViewModel.Instance().CurrentEpisode.subjectId, VideoViewModel.Instance().VideoInfos[0].playId);
                }
            }
            if (NetworkUtility.GetIsNetworkAvailable())
            {
                // Each service is posted to only if its box is checked and it still has
                // credentials. The Tencent token is validated again, and any exception from
                // validating or posting is swallowed.
                if (UserViewModel.Instance().CurrentUser != null && BelrefenSns.IsChecked == true)
                {
                    Utility.Sns.Sns.UpdateStatusContentToBelrefen(UserViewModel.Instance().CurrentUser.passport, UserViewModel.Instance().CurrentUser.code, text, null);
                }
                if (!string.IsNullOrEmpty(AppSetting.SinaAccessToken) && SinaSns.IsChecked == true)
                {
                    Utility.Sns.Sns.UpdateStatusContentToSina(text, null);
                }
                if (QQSns.IsChecked == true)
                {
                    try
                    {
                        TencentWeiboSDK.OAuthConfigruation.Validate();
                        Utility.Sns.Sns.UpdateStatusContentToQQ(text, null);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // The confirmation does not depend on any result from the calls above. It clears
                // the text and returns to the previous page.
                MessageBox.Show("分享内容已提交.", "温馨提示", MessageBoxButton.OK);
                ReviewTextBox.Text = "";
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
            else
            {
                PopupController.NetErrorMessageBox();
            }
        }

        /// <summary>
        /// When a Sina token already exists, nothing is done. Otherwise the SDK is configured and
        /// its callbacks are set before it opens its own authorization page.
        /// </summary>
        private void SinaSnsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(AppSetting.SinaAccessToken))
            {
                return;
            }
            WeiboSdk.SdkData.AppKey = "YOUR_SINA_APP_KEY";
            WeiboSdk.SdkData.AppSecret = "YOUR_SINA_APP_SECRET";
            WeiboSdk.SdkData.RedirectUri = "http://tv.video.example";
            AuthenticationView.OAuth2VerifyCompleted = (e1, e2, e3) => VerifyBack(e1, e2, e3);

            AuthenticationView.OBrowserCancelled = cancleEvent;

            // The navigation is queued on the dispatcher instead of happening inside the Checked
            // event.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                this.NavigationService.Navigate(new Uri("/WeiboSdk;component/PageViews/AuthenticationView.xaml", UriKind.Relative));
            });
        }

        /// <summary>
        /// Runs when the Sina authorization page finishes. On success the tokens are stored, then
        /// Back returns here and Loaded checks the box. Other errors go back as well, and Loaded
        /// unchecks the box because no token is stored. An internet error only shows a message and
        /// stays on the authorization page.
        /// </summary>
        private void VerifyBack(bool isSucess, SdkAuthError errCode, SdkAuth2Res response)
        {
            if (errCode.errCode == SdkErrCode.SDK_SUCCESS)
            {
                if (response != null)
                {
                    AppSetting.SinaAccessToken = response.accesssToken;
                    AppSetting.SinaRefleshToken = response.refleshToken;
                    AppSetting.SinaAccessTokenValidTime = response.expriesIn;
                }
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.NavigationService.GoBack();
                });
            }
            else if (errCode.errCode == SdkErrCode.INTERNET_ERRO)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    PopupController.NetErrorMessageBox();
                });
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("绑定新浪微博失败，请稍后再试。");
                    this.NavigationService.GoBack();
                });
            }
        }

        /// <summary>
        /// When the authorization browser is cancelled, this returns to the share page, and Loaded
        /// leaves Sina unchecked because no token was stored.
        /// </summary>
        private void cancleEvent(object sender, EventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                this.NavigationService.GoBack();
            });
        }

        /// <summary>
        /// Unchecking removes the stored Sina tokens for the whole app, not just for this post.
        /// </summary>
        private void SinaSnsCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            AppSetting.SinaAccessToken = string.Empty;
            AppSetting.SinaRefleshToken = string.Empty;
        }

        /// <summary>
        /// Goes to the Tencent login page only when Validate throws.
        /// </summary>
        private void QQSnsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                TencentWeiboSDK.OAuthConfigruation.Validate();
            }
            catch (Exception ex)
            {
                NavigationService.Navigate(new Uri("/Views/QQLoginPage.xaml", UriKind.Relative));
            }
           
        }

        /// <summary>
        /// Unchecking clears the stored Tencent token, so sharing there needs a new login
        /// afterward.
        /// </summary>
        private void QQSnsCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            TencentWeiboSDK.OAuthConfigruation.ClearAccessToken();
        }

        private void BelrefenSnsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // This local variable hides the page field of the same name; it refers to the checkbox
            // that raised the event.
            CheckBox BelrefenSns = sender as CheckBox;
            if (BelrefenSns.IsChecked == true && UserViewModel.Instance().CurrentUser == null)
            {
                NavigationService.Navigate(new Uri("/Views/LoginPage.xaml?root=SnsPage", UriKind.Relative));
            }
        }
    }
       
}
