using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using TalmeTra.Model;
using TalmeTra.ViewModel;

namespace TalmeTra.Views
{
    public partial class UserPage : PhoneApplicationPage
    {
        /// <summary>
        /// The login page that led here is removed from the back stack once, so Back goes to the
        /// page the user came from before signing in.
        /// </summary>
        private bool _removedBack = false;

        public UserPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (NavigationContext.QueryString.ContainsKey("root") && NavigationContext.QueryString["root"] == "LoginPage" && !_removedBack)
            {
                _removedBack = true;
                NavigationService.RemoveBackEntry();
            }

            ShowUser();

            // 刷新用户信息
            if (UserViewModel.Instance().CurrentUser != null)
            {
                UserViewModel.Instance().GetUserDetail(result =>
                {
                    ShowUser();
                });
            }
        }

        private void ShowUser()
        {
            User user = UserViewModel.Instance().CurrentUser;
            NickNameTextBlock.Text = user != null && user.nickName != null ? user.nickName : string.Empty;
            PassportTextBlock.Text = user != null && user.passport != null ? user.passport : string.Empty;
        }

        /// <summary>
        /// 注销: LoginPage opened with root=UserPage removes this page from the back stack.
        /// </summary>
        private void ApplicationBarIconButtonLogout_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("您确定要注销吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                UserViewModel.Instance().Logout();
                NavigationService.Navigate(new Uri("/Views/LoginPage.xaml?root=UserPage", UriKind.Relative));
            }
        }
    }
}
