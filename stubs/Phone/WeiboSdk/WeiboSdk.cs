// Stand-in for the Sina Weibo SDK (WeiboSdk): a post is shown on the phone's screen and reported done; no server is called.
using System;
using System.Windows;
using PhoneStub;

namespace WeiboSdk
{
    public enum SdkErrCode
    {
        SDK_SUCCESS,
        INTERNET_ERRO,
        TOKEN_ERR,
        SDK_ERROR
    }

    public enum SdkRequestType
    {
        UpMesssages
    }

    public delegate void OAuth2LoginBack(bool isSucess, SdkAuthError err, SdkAuth2Res response);

    public class SdkAuth2Res
    {
        public string accesssToken { get; set; }

        public string refleshToken { get; set; }

        public string expriesIn { get; set; }
    }

    public class SdkAuthError
    {
        public SdkErrCode errCode;
    }

    public class SdkResponse
    {
        public SdkErrCode errCode;
    }

    public class SdkCmdBase
    {
        public string acessToken;
    }

    public class cmdUploadMessage : SdkCmdBase
    {
        public string status;
    }

    /// <summary>The app's keys, set before the sign-in page opens.</summary>
    public sealed class SdkData
    {
        SdkData()
        {
        }

        public static string AppKey { get; set; }

        public static string AppSecret { get; set; }

        public static string RedirectUri { get; set; }
    }

    public class SdkNetEngine
    {
        public delegate void SdkCallBack(SdkRequestType type, SdkResponse response);

        /// <summary>
        /// Posts a status: without an access token the answer is TOKEN_ERR; otherwise the post is
        /// shown on the phone's screen and the answer is SDK_SUCCESS. The callback comes later, on the
        /// UI thread.
        /// </summary>
        public void RequestCmd(SdkRequestType type, SdkCmdBase data, SdkCallBack callBack)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            SdkResponse response = new SdkResponse();
            if (string.IsNullOrEmpty(data.acessToken))
            {
                response.errCode = SdkErrCode.TOKEN_ERR;
            }
            else
            {
                cmdUploadMessage upload = data as cmdUploadMessage;
                Screen.Show("Sina Weibo post: " + (upload == null ? string.Empty : upload.status));
                response.errCode = SdkErrCode.SDK_SUCCESS;
            }
            if (callBack != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    callBack(type, response);
                });
            }
        }
    }
}
