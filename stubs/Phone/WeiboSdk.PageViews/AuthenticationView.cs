// Stand-in for the Sina Weibo SDK's sign-in page WeiboSdk.PageViews.AuthenticationView: the host answers whether the user signs in.
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using PhoneStub;

namespace WeiboSdk.PageViews
{
    /// <summary>
    /// Reached at "/WeiboSdk;component/PageViews/AuthenticationView.xaml". When it opens, the next
    /// host answer decides: true = the user signs in (OAuth2VerifyCompleted with SDK_SUCCESS and a
    /// made-up token), false = the user cancels (OBrowserCancelled). The callback comes on the UI
    /// thread after the navigation.
    /// </summary>
    public class AuthenticationView : PhoneApplicationPage
    {
        public static OAuth2LoginBack OAuth2VerifyCompleted { get; set; }

        public static EventHandler OBrowserCancelled { get; set; }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (e.NavigationMode != NavigationMode.New)
            {
                return;
            }
            bool signIn = Screen.NextAnswer();
            Screen.Show("Sina Weibo sign-in: " + (signIn ? "signed in" : "cancelled"));
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                if (signIn)
                {
                    OAuth2LoginBack completed = OAuth2VerifyCompleted;
                    if (completed != null)
                    {
                        SdkAuthError error = new SdkAuthError();
                        error.errCode = SdkErrCode.SDK_SUCCESS;
                        SdkAuth2Res response = new SdkAuth2Res();
                        response.accesssToken = "sina-access-" + Guid.NewGuid().ToString("N");
                        response.refleshToken = "sina-refresh-" + Guid.NewGuid().ToString("N");
                        response.expriesIn = "604800";
                        completed(true, error, response);
                    }
                }
                else
                {
                    EventHandler cancelled = OBrowserCancelled;
                    if (cancelled != null)
                    {
                        cancelled(this, EventArgs.Empty);
                    }
                }
            });
        }
    }
}
