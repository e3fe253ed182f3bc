/*
 * Publishes a status text to three microblog services. The Belrefen path builds a one-field
 * multipart body by hand and sends it with Basic authentication over HttpWebRequest. It hands back
 * the response text, or a {"code":-1} string on failure, on the UI thread through
 * Deployment.Current.Dispatcher. The Sina path sends an upload command through the WeiboSdk engine
 * with the stored access token, and clears the stored tokens when the SDK reports a token error.
 * The QQ path passes the text to TService.Add with an empty result handler, and the methods share
 * no state beyond AppSetting.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TencentWeiboSDK.Services;
using TencentWeiboSDK.Services.Util;
using WeiboSdk;
using System.Net;
using System.Windows.Threading;
using System.Text;
using System.IO;

namespace TalmeTra.Utility.Sns
{
    public class Sns
    {
        /// <summary>
        /// Posts the status as one multipart form field. The callback runs on the UI thread with
        /// the response text, or with {"code":-1} when the request cannot be started or written or
        /// the server answers with an error status.
        /// </summary>
        public static void UpdateStatusContentToBelrefen(string userLoginName, string userPwd, string statusContent, Action<string> asyncCallback = null)
        {
            // URL-encoding runs before the text goes into the form body, so the server receives
            // the encoded form; for example "a b&c" is sent as "a+b%26c".
            string status = System.Net.HttpUtility.UrlEncode(statusContent);
            string url = "https://api.microblog.example/statuses/upload.json?key=YOUR_API_KEY";
            // The same login and password feed both the hand-built Basic header and the
            // NetworkCredential set below.
            string nameAndPassword = userLoginName + ":" + userPwd;

            try
            {
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.Method = "POST";
                // The Basic value is the base64 of "login:password" after StringToASCII, so any
                // non-ASCII character in either part is sent as '?'.
                httpRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(StringToASCII(nameAndPassword));
                httpRequest.Credentials = new NetworkCredential(userLoginName, userPwd);
                StringBuilder sb = new StringBuilder();
                // Each boundary line in the body is this value with a "--" prefix, and the closing
                // line also ends with "--"; the Content-Type header carries it without the prefix,
                // as multipart framing requires.
                string boundary = "-------------------37531613912423";
                sb.Append("--");
                sb.Append(boundary);                
                sb.Append("\r\n");
                sb.Append("Content-Disposition: form-data; name=\"status\"");
                sb.Append("\r\n");
                sb.Append("\r\n");
                sb.Append(status);
                sb.Append("\r\n");
                sb.Append("--" + boundary + "--");
                sb.Append("\r\n");
                // The content type has to be set before BeginGetRequestStream, since
                // HttpWebRequest headers cannot change once the request stream has been obtained.
                httpRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                // Writing the request and reading the response both run in background callbacks,
                // so each outcome is marshalled back to the UI thread with Dispatcher.BeginInvoke
                // before asyncCallback is called.
                httpRequest.BeginGetRequestStream(new AsyncCallback(asynRequest =>
                {
                    try
                    {
                        // Disposing the writer closes the request stream, which has to happen
                        // before BeginGetResponse can send the body.
                        using (StreamWriter streamWriter_Request = new StreamWriter(httpRequest.EndGetRequestStream(asynRequest)))
                        {
                            streamWriter_Request.Write(sb.ToString());
                        }

                        // httpRequest is passed as the async state so the response callback can
                        // recover it from result.AsyncState.
                        httpRequest.BeginGetResponse(new AsyncCallback(
                                result =>
                                {
                                    HttpWebRequest webRequest = result.AsyncState as HttpWebRequest;
                                    if (webRequest != null)
                                    {
                                        try
                                        {
                                            using (WebResponse response = httpRequest.EndGetResponse(result))
                                            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                            {
                                                var feed = reader.ReadToEnd();
                                                if (asyncCallback != null)
                                                {
                                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                        {
                                                            asyncCallback(feed);
                                                        });
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // An error status or a failed connection gets the
                                            // same -1 code.
                                            if (asyncCallback != null)
                                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                {
                                                    asyncCallback("{\"code\":-1}");
                                                });
                                        }
                                    }
                                }), httpRequest);
                    }
                    catch (Exception)
                    {
                        // Failures while getting or writing the request stream, or while starting
                        // the response call, report the same -1 code.
                        if (asyncCallback != null)
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                asyncCallback("{\"code\":-1}");
                            });
                    }
                }), null);
            }
            catch (WebException)
            {
                // Only a WebException from creating or configuring the request becomes a -1
                // callback here; other exception types raised before the first callback reach the
                // caller.
                if (asyncCallback != null)
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        asyncCallback("{\"code\":-1}");
                    });
            }
        }

        /// <summary>
        /// Maps each character to one byte: codes 0 to 127 are kept and anything higher becomes 63,
        /// the ASCII '?', so "café" yields the bytes of "caf?" and the array length always equals
        /// the string length.
        /// </summary>
        private static Byte[] StringToASCII(string s)
        {
            byte[] tmpArray = new byte[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] <= 127)
                {
                    tmpArray[i] = (byte)s[i];
                }
                else
                {
                    tmpArray[i] = (byte)63;
                }
            }
            return tmpArray;
        }
        public static void UpdateStatusContentToSina(string statusContent, Action<WeiboSdk.SdkErrCode> asyncCallback = null)
        {
            try
            {
                SdkNetEngine netEngine = new SdkNetEngine();
                // The command takes the access token saved in AppSetting at the time of the call.
                var cmd = new cmdUploadMessage()
                {
                    acessToken = AppSetting.SinaAccessToken,
                    status = statusContent
                };

                netEngine.RequestCmd(
                    SdkRequestType.UpMesssages, cmd,
                    (_type, _response) =>
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            if (asyncCallback != null)
                            {
                                // A TOKEN_ERR response clears both the stored access and refresh
                                // tokens; the check sits inside the callback null test, so the
                                // tokens are cleared only when a callback was passed.
                                if (_response.errCode == SdkErrCode.TOKEN_ERR)
                                {
                                    AppSetting.SinaAccessToken = string.Empty;
                                    AppSetting.SinaRefleshToken = string.Empty;
                                }
                            }
                        });
                    }
                );
            }
            catch (WebException)
            {
                // A WebException thrown while building or starting the request is reported as
                // SDK_ERROR on the UI thread.
                if (asyncCallback != null)
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        asyncCallback(SdkErrCode.SDK_ERROR);
                    });
            }
        }
        public static void UpdateStatusContentToQQ(string statusContent, Action<WeiboSdk.SdkErrCode> asyncCallback = null)
        {

            TService tService = new TService();
            // The result from TService goes to this empty handler and is not inspected.
            Action<Callback<object>> callback = (checkResult) =>
                    {
                    };
            tService.Add(new ServiceArgument() { Content = statusContent }, callback);
        }
    }
}
