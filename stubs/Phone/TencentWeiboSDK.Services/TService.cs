// Stand-in for the Tencent Weibo SDK's TencentWeiboSDK.Services.TService: a post is shown on the phone's screen and reported done; no server is called.
using System;
using System.Windows;
using PhoneStub;
using TencentWeiboSDK.Services.Util;

namespace TencentWeiboSDK.Services
{
    public sealed class TService
    {
        /// <summary>
        /// Posts a status: with a signed-in user the post is shown on the phone's screen and the
        /// callback says it succeeded; without one it fails. The callback comes later, on the UI thread.
        /// </summary>
        public void Add(ServiceArgument argment, Action<Callback<object>> callback)
        {
            if (argment == null)
            {
                throw new ArgumentNullException("argment");
            }
            bool signedIn = OAuthConfigruation.AccessToken != null;
            if (signedIn)
            {
                Screen.Show("QQ Weibo post: " + argment.Content);
            }
            if (callback != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    callback(new Callback<object>(null, signedIn));
                });
            }
        }
    }
}
