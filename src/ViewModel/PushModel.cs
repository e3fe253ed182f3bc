/*
 * Manages the app's single push notification channel. It finds or opens a named
 * HttpNotificationChannel, attaches event handlers, binds the channel to tile and toast
 * notifications, and sends the channel URI to the video service whenever the URI is known or
 * changes. A toast that arrives while the app runs is shown as a ToastPrompt; tapping it parses
 * the toast parameter, opens the marketplace or a detail page, and posts a feedback request.
 * Callers reach one shared instance through Instance(), and SetupChannel must run before the
 * handlers and bindings exist.
 */
using Microsoft.Phone.Notification;
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TalmeTra.Model;
using TalmeTra.Utility;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Input;
using TalmeTra.Service;
using Coding4Fun.Phone.Controls;

namespace TalmeTra.ViewModel
{
    /// <summary>
    /// Holds one lazily created instance and the channel it last found or created; _pushChannel is
    /// set by SetupChannel and CloseChannel and read by the binding helpers, which assume it is not
    /// null.
    /// </summary>
    public class PushModel
    {
        private static PushModel _pushModel;
        private HttpNotificationChannel _pushChannel;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static PushModel Instance()
        {
            if (_pushModel == null)
            {
                _pushModel = new PushModel();
            }
            return _pushModel;
        }

        /// <summary>
        /// 通道注册
        /// </summary>
        public void SetupChannel()
        {
            // The name is the key for HttpNotificationChannel.Find, so SetupChannel and
            // CloseChannel must use the same string to reach the same channel.
            string channelName = "TalmeTraChannel";
            _pushChannel = HttpNotificationChannel.Find(channelName);
            // Find returns null when no channel with this name exists for the app, so a new one is
            // created and opened.
            if (_pushChannel == null) //Hasn't made a channel before
            {
                // The second argument is the service name given when the channel is created; it is
                // supplied only for a new channel.
                _pushChannel = new HttpNotificationChannel(channelName, "http://m.video.example");

                // Handlers are attached before Open so the ChannelUriUpdated event raised after
                // opening reaches SendURIToService.
                SetUpDelegates();
                try
                {
                    _pushChannel.Open();
                }
                catch (InvalidOperationException e)
                {
                    // On failure a message box titled "push service" with the text "push service
                    // error" is shown and setup stops, so no tile or toast binding is made and no
                    // URI is sent.
                    string title = "推送服务";
                    string messageBoxText = "推送服务错误";

                    // A quota error means the device already has the most channels it allows; it
                    // swaps in a longer message telling the user to remove a channel before a new
                    // one can open.
                    if (e.Message == "PushNotificationChannelQuotaExceeded")
                    {
                        messageBoxText = "该设备上已打开了最大数量的推送通道。必须先删除一个推送通道，然后才能打开一个新通道。";
                    }

                    MessageBox.Show(messageBoxText, title, MessageBoxButton.OK);
                    return;
                }


                // Binding happens only after a successful Open; the tile binding passes a host
                // list so that remote tile images are allowed.
                BindingANotificationsChannelToALiveTileNotification();
                BindingANotificationsChannelToAToastNotification();

            }
            else
            {
                // A channel found by name still needs handlers on this object, and its bindings
                // are rechecked; each binding helper skips the bind when the channel is already
                // bound.
                SetUpDelegates();

                BindingANotificationsChannelToALiveTileNotification();
                BindingANotificationsChannelToAToastNotification();
            }

            // When the URI is already known it is logged and sent now; otherwise it is sent later
            // by pushChannel_ChannelUriUpdated.
            if (_pushChannel.ChannelUri != null)
            {
                PhoneLogger.LogInfo(_pushChannel.ChannelUri.ToString());
                SendURIToService(_pushChannel.ChannelUri.ToString());
            }
        }

        /// <summary>
        /// 推送关闭
        /// </summary>
        public void CloseChannel()
        {
            string channelName = "TalmeTraChannel";
            // The field is overwritten with the lookup result, so after this call it is null when
            // no channel by that name exists.
            _pushChannel = HttpNotificationChannel.Find(channelName);
            if (_pushChannel != null)
            {
                _pushChannel.Close();
            }
        }

        /// <summary>
        /// Runs whenever the push service assigns or changes the channel URI, and registers the new
        /// URI with the server so pushes keep reaching the device.
        /// </summary>
        void pushChannel_ChannelUriUpdated(object sender, NotificationChannelUriEventArgs e)
        {
            PhoneLogger.LogInfo(e.ChannelUri.ToString());
            SendURIToService(e.ChannelUri.ToString());
        }



        /// <summary>
        /// 弹出推送接收
        /// </summary>
        void pushChannel_ShellToastNotificationReceived(object sender, NotificationEventArgs e)
        {
            // This event fires while the app is running and off the UI thread, so the ToastPrompt,
            // a UI element, is built and shown inside Dispatcher.BeginInvoke.
            if (e.Collection != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // The collection is cast to Dictionary<string, string>; wp:Text1, wp:Text2 and
                    // wp:Param become the title, the body and the tap parameter, each falling back
                    // to an empty string when missing.
                    var rawParameters = (Dictionary<string, string>)e.Collection;
                    string pushTitle = rawParameters.ContainsKey("wp:Text1") ? rawParameters["wp:Text1"] : string.Empty;
                    string pushBody = rawParameters.ContainsKey("wp:Text2") ? rawParameters["wp:Text2"] : string.Empty;
                    string pushParam = rawParameters.ContainsKey("wp:Param") ? rawParameters["wp:Param"] : string.Empty;

                    var toast = new ToastPrompt()
                    {
                        ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/common/wp7_logo24.png", UriKind.Relative)),
                        Title = pushTitle,
                        Message = pushBody,
                        Background = (System.Windows.Media.Brush)Application.Current.Resources["BelrefenRed_Brush"]
                    };

                    // On tap the parameter string is parsed with HttpArgs.ToArg and dispatched on
                    // its ptype value; a missing ptype, any value other than "1" or "5", or "5"
                    // without aid does nothing.
                    toast.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(
                                                                                            (object sender1, System.Windows.Input.GestureEventArgs e1) =>
                                                                                            {
                                                                                                HttpArgs args = HttpArgs.ToArg(pushParam);
                                                                                                if (args.ContainsKey("ptype"))
                                                                                                {
                                                                                                    if (args["ptype"] == "1")
                                                                                                    {
                                                //打应用市场客户端
                                                                                                        CommonUtility.OpenMarketplaceDetailTask();

                                                                                                        // The feedback request carries the pushid from the
                                                                                                        // parameter, or an empty string when it is absent,
                                                                                                        // and the app state "3".
                                                                                                        string sPushId = string.Empty;
                                                                                                        if (args.ContainsKey("pushid"))
                                                                                                        {
                                                                                                            sPushId = args["pushid"];
                                                                                                        }
                                                                                                        PushModel.Instance().SendFeedbackToDMService(args["ptype"], sPushId, "3");
                                                                                                    }
                                                                                                    else if (args["ptype"] == "5" && args.ContainsKey("aid"))
                                                                                                    {
                                        //打剧集详情
                                                                                                        string subjectId = args["aid"];

                                                                                                        // With ptype 5 the target page depends on cid. When
                                                                                                        // cid equals CATEGORY_ID_NEWS_FORPUSH the news page
                                                                                                        // opens with vid as subjectId, with no navigation if
                                                                                                        // vid is missing. Any other cid opens DetailPage
                                                                                                        // with aid, so aid 12 gives
                                                                                                        // /Views/DetailPage.xaml?subjectId=12. No cid means
                                                                                                        // no navigation, though feedback is still sent.
                                                                                                        var pageFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                                                                                                        if (args.ContainsKey("cid"))
                                                                                                        {
                                                                                                            var cId = args["cid"];
                                                                                                            if (cId == Constant.CATEGORY_ID_NEWS_FORPUSH)
                                                                                                            {
                                                                                                                if (args.ContainsKey("vid"))
                                                                                                                {
                                                                                                                    var vId = args["vid"];
                                                                                                                    pageFrame.Navigate(new Uri(string.Format("/Views/NewsDetailPage.xaml?subjectId={0}", vId), UriKind.Relative));
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                pageFrame.Navigate(new Uri(string.Format("/Views/DetailPage.xaml?subjectId={0}", subjectId), UriKind.Relative));
                                                                                                            }
                                                                                                        }

                                                                                                        string sPushId = string.Empty;
                                                                                                        if (args.ContainsKey("pushid"))
                                                                                                        {
                                                                                                            sPushId = args["pushid"];
                                                                                                        }
                                                                                                        PushModel.Instance().SendFeedbackToDMService(args["ptype"], sPushId, "3");
                                                                                                    }
                                                                                                }
                                                                                            });

                    toast.Show();



                });
            }
        }



        void pushChannel_HttpNotificationReceived(object sender, HttpNotificationEventArgs e)
        {
            if (e.Notification.Body != null && e.Notification.Headers != null)
            {
                new System.IO.StreamReader(e.Notification.Body);
            }

        }


        /// <summary>
        /// Channel errors are only logged with their ErrorType; the channel is not reopened or
        /// rebound here.
        /// </summary>
        void pushChannel_ErrorOccurred(object sender, NotificationChannelErrorEventArgs e)
        {
            PhoneLogger.LogInfo(string.Format("pushChannel_ErrorOccurred err={0}", e.ErrorType));
        }

        /// <summary>
        /// Registers the channel URI with the server as the token field, together with the device
        /// ID, the signed-in user's passport (empty when no user is signed in), the app version and
        /// the platform; the st and et fields are sent empty. The success and failure handlers are
        /// empty, so a failed registration is repeated only when SetupChannel or a URI update calls
        /// this again.
        /// </summary>
        private void SendURIToService(string channelUri)
        {
            string url = "http://m.video.example/api/push/deviceToken.action";
            TalmeTra.Utility.HttpArgs args = new TalmeTra.Utility.HttpArgs();
            args["token"] = channelUri;
            User user = TalmeTra.ViewModel.UserViewModel.Instance().CurrentUser;
            string passport = string.Empty;
            if (user != null)
            {
                passport = user.passport;
            }
            args["passport"] = passport;
            args["sver"] = TalmeTra.Utility.Constant.VERSION;
            args["uid"] = CommonUtility.GetDeviceUniqueID();
            args["poid"] = "1";
            args["plat"] = TalmeTra.Utility.Constant.PLATFORM;
            args["deviceKind"] = "1"; //1：手机；2：pad
            args["st"] = "";
            args["et"] = "";
            VideoHttpService.Instance().DownloadStringAsync(url, args, (result) =>
            {
            },
                                                            (exception) =>
                                                            {
                                                            }, "");
        }

        /// <summary>
        /// DM服务器反馈
        /// </summary>
        public void SendFeedbackToDMService(string pushType, string pushId, string appState)
        {
            // Sends a statistics request that identifies the device with uid, marks the client as
            // Windows Phone through url=2 and mtype, and puts the push ID in memo; the other
            // listed fields are sent empty, and the response and any error are ignored.
            string url = "http://pv.stats.example/mc.gif";
            TalmeTra.Utility.HttpArgs args = new TalmeTra.Utility.HttpArgs();
            args["uid"] = CommonUtility.GetDeviceUniqueID();
            args["url"] = "2"; // 新闻需要关联的协议类型“  1是对应android版本号 2 是WP”
            args["passport"] = "";
            args["mtype"] = "winphone";
            args["cv"] = Constant.VERSION;
            args["mosv"] = "";
            args["webtype"] = "";
            args["vid"] = "";
            args["time"] = "";
            args["memo"] = pushId;
            args["type"] = "1";

            VideoHttpService.Instance().DownloadStringAsync(url, args, (result) =>
            {

            },
                                                            (exception) =>
                                                            {
                                                            }, "");
        }

        /// <summary>
        /// 委托的关联
        /// </summary>
        private void SetUpDelegates()
        {
            // Each call adds subscriptions to the current _pushChannel, which must already be set;
            // by the rules of C# events, running this twice on the same channel object would run
            // each handler twice.
            _pushChannel.ChannelUriUpdated +=
                new EventHandler<NotificationChannelUriEventArgs>(
                    pushChannel_ChannelUriUpdated
                    );

            _pushChannel.HttpNotificationReceived +=
                new EventHandler<HttpNotificationEventArgs>(
                    pushChannel_HttpNotificationReceived
                    );

            _pushChannel.ShellToastNotificationReceived +=
                new EventHandler<NotificationEventArgs>(
                    pushChannel_ShellToastNotificationReceived
                    );

            _pushChannel.ErrorOccurred +=
                new EventHandler<NotificationChannelErrorEventArgs>(
                    pushChannel_ErrorOccurred
                    );
        }

        /// <summary>
        /// Binds the channel to the tile without a list of allowed image hosts, and does nothing
        /// when a tile binding already exists.
        /// </summary>
        private void BindingANotificationsChannelToATileNotification()
        {
            if (!_pushChannel.IsShellTileBound)
            {
                _pushChannel.BindToShellTile();
            }
        }

        /// <summary>
        /// Binds the channel to the tile with a list of image hosts, so tile updates pushed through
        /// the channel may use remote images from those domains; it is skipped when the channel is
        /// already tile-bound, and the existing binding then stays.
        /// </summary>
        private void BindingANotificationsChannelToALiveTileNotification()
        {
            if (!_pushChannel.IsShellTileBound)
            {
                Uri[] trustedHosts = new Uri[]{
                    new Uri("http://i0.imgcdn.example"),
                    new Uri("http://i1.imgcdn.example/"),
                    new Uri("http://i2.imgcdn.example/"),
                    new Uri("http://i3.imgcdn.example/"),
                    new Uri("http://i4.imgcdn.example/"),
                    new Uri("http://i5.imgcdn.example/"),
                    new Uri("http://i6.imgcdn.example/"),
                    new Uri("http://i7.imgcdn.example/"),
                    new Uri("http://i8.imgcdn.example/"),
                    new Uri("http://i9.imgcdn.example/"),
                    new Uri("http://i10.imgcdn.example/"),

                    new Uri("http://photocdn.video.example/"),
                    new Uri("http://tv.video.example/"),
                    new Uri("http://imgcdn.ent.video.example/")
                };
                _pushChannel.BindToShellTile(new System.Collections.ObjectModel.Collection<Uri>(trustedHosts));
            }
        }

        /// <summary>
        /// Binds toast notifications so toasts can appear while the app is not running; it is
        /// skipped when the channel is already bound.
        /// </summary>
        private void BindingANotificationsChannelToAToastNotification()
        {
            if (!_pushChannel.IsShellToastBound)
            {
                _pushChannel.BindToShellToast();
            }
        }

    }
}
