// Stand-in for the Tencent Weibo SDK's sign-in control TencentWeiboSDK.Controls.OAuthLoginBrowser: the host answers whether the user signs in.
using System;
using System.Windows;
using System.Windows.Controls;
using PhoneStub;
using TencentWeiboSDK.Model;
using TencentWeiboSDK.Services.Util;

namespace TencentWeiboSDK.Controls
{
    public class OAuthLoginBrowser : UserControl
    {
        /// <summary>
        /// The sign-in: the next host answer decides (true = signed in, a made-up token is stored;
        /// false = cancelled). The callback comes later, on the UI thread.
        /// </summary>
        public void OAuthLogin(Action<Callback<TencentAccessToken>> actionTokenCallback)
        {
            bool signIn = Screen.NextAnswer();
            Screen.Show("QQ Weibo sign-in: " + (signIn ? "signed in" : "cancelled"));
            TencentAccessToken token = null;
            if (signIn)
            {
                token = new TencentAccessToken("qq-access-" + Guid.NewGuid().ToString("N"));
                OAuthConfigruation.AccessToken = token;
            }
            if (actionTokenCallback != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    actionTokenCallback(new Callback<TencentAccessToken>(token, signIn));
                });
            }
        }
    }
}
