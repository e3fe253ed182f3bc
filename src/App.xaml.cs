using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TalmeTra.Utility;
using TalmeTra.ViewModel;

namespace TalmeTra
{
    public partial class App : Application
    {
        /// <summary>
        /// 应用程序的根框架。The phone navigates it to the start page, or to the URI of the tile,
        /// toast or hub item that launched the app.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        // 构造函数
        public App()
        {
            UnhandledException += Application_UnhandledException;

            InitializeComponent();

            // ChannelList and the push toast navigate through RootVisual as a PhoneApplicationFrame.
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }

        // 应用程序启动(例如，从“开始”菜单启动)时执行的代码
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            NetworkUtility.NetworkAvailabilityChangedMonitor();
            if (VideoViewModel.Instance().AllowPush) PushModel.Instance().SetupChannel();
            AccordModel.Instance().GetServerFlagInfo(OnServerFlagInfoComplete);
            AccordModel.Instance().UpdateAccord();
            VideoViewModel.Instance().LoadOfflineVideosFromDb();
        }

        // 激活应用程序(置于前台)时执行的代码
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // A preserved instance still has its handlers and lists; only a tombstoned one, whose
            // statics are gone, starts them again.
            if (e.IsApplicationInstancePreserved) return;
            NetworkUtility.NetworkAvailabilityChangedMonitor();
            if (VideoViewModel.Instance().AllowPush) PushModel.Instance().SetupChannel();
            VideoViewModel.Instance().LoadOfflineVideosFromDb();
        }

        // 停用应用程序(发送到后台)时执行的代码
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            VideoViewModel.Instance().SaveOfflineVideosToDb();
        }

        // 应用程序关闭(例如，用户点击“后退”)时执行的代码
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            VideoViewModel.Instance().SaveOfflineVideosToDb();
        }

        /// <summary>
        /// 版本更新提示: a critical update only offers the store, a general one can be declined.
        /// Then the start-screen recommendation.
        /// </summary>
        private void OnServerFlagInfoComplete(string result, string tip)
        {
            if (result == "success_criticalupdate")
            {
                MessageBox.Show(tip, "版本更新", MessageBoxButton.OK);
                CommonUtility.OpenMarketplaceDetailTask();
            }
            else if (result == "success_generalupdate")
            {
                if (MessageBox.Show(tip, "版本更新", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    CommonUtility.OpenMarketplaceDetailTask();
                }
            }
            // A plain launch still on the home page shows the start-screen recommendation cached
            // for now; Back leads home.
            if (LoadingModel.Instance().Item != null && RootFrame.CurrentSource == new Uri("/Views/MainPage.xaml", UriKind.Relative))
            {
                RootFrame.Navigate(new Uri("/Views/TopRecommendScreenPage.xaml", UriKind.Relative));
            }
        }

        // 出现未处理的异常时执行的代码
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            PhoneLogger.LogError("App.UnhandledException exception={0}", e.ExceptionObject.ToString());
        }
    }
}
