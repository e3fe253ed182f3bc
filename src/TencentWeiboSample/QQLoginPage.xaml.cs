/*
 * Starts an OAuth sign-in once the page loads: the Loaded handler calls Login, which runs the
 * login in the page's browser control.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using TencentWeiboSDK.Services.Util;

namespace TencentWeiboSample
{
    public partial class QQLoginPage : PhoneApplicationPage
    {
        public QQLoginPage()
        {
            InitializeComponent();
        }


        private void Login()
        {
            oAuthLoginBrowser1.OAuthLogin(callback =>
            {
                // Only on success does the page navigate back; on failure it stays open.
                if (callback.Succeed)
                {
                    NavigationService.GoBack();
                }
            });
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Login();
        }

    }
}
