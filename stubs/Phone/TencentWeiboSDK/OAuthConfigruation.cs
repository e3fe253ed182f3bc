// Stand-in for the Tencent Weibo SDK's TencentWeiboSDK.OAuthConfigruation: the app's keys and the signed-in user's access token.
using System;
using System.IO.IsolatedStorage;
using TencentWeiboSDK.Model;

namespace TencentWeiboSDK
{
    /// <summary>The access token is kept in the application settings (saved at once), so a sign-in outlives the process.</summary>
    public static class OAuthConfigruation
    {
        const string TokenKey = "TencentWeiboSDK.AccessToken";

        public static string APP_KEY { get; set; }

        public static string APP_SECRET { get; set; }

        /// <summary>Throws when no user is signed in.</summary>
        public static void Validate()
        {
            if (AccessToken == null)
            {
                throw new InvalidOperationException("No Tencent Weibo access token: the user has not signed in.");
            }
        }

        public static void ClearAccessToken()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Remove(TokenKey))
            {
                settings.Save();
            }
        }

        internal static TencentAccessToken AccessToken
        {
            get
            {
                string token;
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>(TokenKey, out token) && !string.IsNullOrEmpty(token))
                {
                    return new TencentAccessToken(token);
                }
                return null;
            }
            set
            {
                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                settings[TokenKey] = value.Token;
                settings.Save();
            }
        }
    }
}
