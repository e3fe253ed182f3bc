/*
 * A login page bound to the shared UserViewModel instance. It checks the name and password fields,
 * then calls the view model's Login, which reports back through a callback with "success" or
 * "failure". While typing a name without "@", it asks the view model for e-mail suffix suggestions
 * and shows them in a list; tapping a suggestion fills the name box. App bar buttons start login
 * or, if a network is available, go to registration.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using TalmeTra.ViewModel;
using Microsoft.Phone.Tasks;
using TalmeTra.Utility;

namespace TalmeTra.Views
{
    public partial class LoginPage : PhoneApplicationPage
    {
        /// <summary>
        /// Guards against starting a second login while one is still waiting for its callback.
        /// </summary>
        bool loginning = false;
        public LoginPage()
        {
            InitializeComponent();

            DataContext= UserViewModel.Instance();
        }

        /// <summary>
        /// Ensures the back entry is removed only once for this page instance, even if the page is
        /// navigated to again.
        /// </summary>
        bool RemovedBack = false; 

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            string preRoot = null;

            if (NavigationContext.QueryString.ContainsKey("root"))
            {
                preRoot = NavigationContext.QueryString["root"];
            }

            // Arriving with root=UserPage removes the previous page from the back stack, so Back
            // does not return to UserPage.
            if (preRoot == "UserPage" && !RemovedBack)
            {
                RemovedBack = true;
                NavigationService.RemoveBackEntry();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            // Selecting all the text lets a new entry replace the old one.
            box.Select(0, box.Text.Length);
        }


        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;
            box.Password = "";
        }

        /// <summary>
        /// Checks in order that the name is non-blank, the name is an e-mail address and the
        /// password is non-empty, showing a message and stopping at the first failure.
        /// </summary>
        private void Login()
        {
            if (loginning)
                return;

            if (this.NameTextBox.Text == null || this.NameTextBox.Text.Trim().Length < 1)
            {
                MessageBox.Show("通行证不能为空，请输入。", "提示", MessageBoxButton.OK);
                NameTextBox.Focus();
                return;
            }

            if (!TalmeTra.Utility.CommonUtility.IsEmail(this.NameTextBox.Text))
            {
                MessageBox.Show("通行证邮箱格式不正确，请重新输入。", "提示", MessageBoxButton.OK);
                NameTextBox.Focus();
                return;
            }

            if (this.CodeTextBox.Password == null || this.CodeTextBox.Password.Length < 1)
            {
                CodeTextBox.Password = "";
                MessageBox.Show("密码不能为空，请输入。", "提示", MessageBoxButton.OK);
                return;
            }
            UserViewModel.Instance().Login(NameTextBox.Text, CodeTextBox.Password, (result)=>{

                // Any result clears the flag; results other than "success" or "failure" leave the
                // page without a message.
                loginning = false;
                if (result == "success")
                {
					NavigationService.Navigate(new Uri("/Views/UserPage.xaml?root=LoginPage", UriKind.Relative));
                }
                else if (result == "failure")
                {
                    MessageBox.Show("账户或密码有误，请重新输入。");
                }
            });

            //标记登录状态在进行中
            loginning = true;
        }

        private void Box_KeyEvent(object sender, KeyEventArgs e)
        {
            // On Enter, focus moves to the first empty field; login runs only when both fields
            // hold text.
            if (e.Key.Equals(Key.Enter))
            {
                if (string.IsNullOrWhiteSpace(this.NameTextBox.Text))
                {
                    this.NameTextBox.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(this.CodeTextBox.Password))
                {
                    this.CodeTextBox.Focus();
                    return;
                }

                Control box = sender as Control;
                box.IsEnabled = false;
                box.IsEnabled = true;
                this.Login();
            }
        }


        private void LostCode_Click(object sender, RoutedEventArgs e)
        {
            // Opens the password recovery page in the phone's web browser.
            WebBrowserTask task = new WebBrowserTask()
            {
                Uri = new Uri("http://passport.belrefen.com/web/RecoverPwdInput.action")
            };
            task.Show();
        }

        private void TextBlock_LostFocus(object sender, RoutedEventArgs e)
        {
            WebSuffixList.Visibility = Visibility.Collapsed;
        }
		
		#region applicationBarIconbutton_Event;
		private void ApplicationBarIconButtonSign_Click(object sender, EventArgs e)
        {
            Login();
        }

        /// <summary>
        /// Registration is only reached with a network; otherwise a network error message is shown.
        /// </summary>
        private void ApplicationBarIconJoin_Click(object sender, EventArgs e)
        {
            if (NetworkUtility.GetIsNetworkAvailable())
            {
                NavigationService.Navigate(new Uri("/Views/RegisterPage.xaml", UriKind.Relative));
            }
            else
            {
                PopupController.NetErrorMessageBox();
            }
        }
		#endregion;

        /// <summary>
        /// 选择登录邮箱后缀
        /// </summary>
        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            // Suggestions appear only while the user is typing in the box and before an "@" is
            // entered.
            if (FocusManager.GetFocusedElement() == NameTextBox && !NameTextBox.Text.Contains("@"))
            {
                WebSuffixList.Visibility = Visibility.Visible;
                UserViewModel.Instance().AppendUsernameWebSuffix(NameTextBox.Text);
            }

        }

        /// <summary>
        /// 选择登录邮箱后缀
        /// </summary>
        private void WebSuffixList_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Each suggestion's DataContext is the full suggested name string, which replaces the
            // box text.
            TextBlock txt = sender as TextBlock;
            string text = txt.DataContext as string;
            NameTextBox.Text = text;
            WebSuffixList.Visibility = Visibility.Collapsed;
        }
    }
}
