/*
 * Collects a passport name, a password entered twice, and a captcha for a new account, and checks
 * them locally. It then calls UserViewModel.Register and, on success, logs in as the new user and
 * moves to the user page. A captcha image is loaded on each arrival and after most failures. The
 * Logonning flag keeps one request pending at a time. RootScroll's height changes as fields gain
 * and lose focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Input;
using TalmeTra.ViewModel;
using TalmeTra.Utility;

namespace TalmeTra.Views
{
    public partial class RegisterPage : PhoneApplicationPage
    {
        public RegisterPage()
        {
            InitializeComponent();
            DataContext = VideoViewModel.Instance();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Setting null first makes the bindings re-evaluate even when the same instance is
            // assigned again.
            DataContext = null;
            DataContext = UserViewModel.Instance();
            // A fresh captcha image is requested on every arrival, including Back.
            UserViewModel.Instance().CheckCode(checkCodeImage);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Shrinks the scroll area while a text field has focus and selects the field's whole
            // text; TextBlock_LostFocus sets the height back to 446.
            RootScroll.Height = 300;
            ((TextBox)sender).Select(0, ((TextBox)sender).Text.Length);
        }

        private void CheckBox_GotFocus(object sender, RoutedEventArgs e)
        {
            RootScroll.Height = 400;
            // The agreement checkbox gets a taller area scrolled down by 300, and UpdateLayout
            // applies that at once.
            RootScroll.ScrollToVerticalOffset(300);
            RootScroll.UpdateLayout();
        }

        /// <summary>
        /// Enter does not submit. The control is disabled and re-enabled at once, which moves focus
        /// off it.
        /// </summary>
        private void Box_KeyEvent(object sender, KeyEventArgs e)
        {
            //跳过EnterKey
            //界面无按钮在前进、搜索图标，强制失效
            if (e.Key == Key.Enter)
            {
                ((Control)sender).IsEnabled = false;
                ((Control)sender).IsEnabled = true;
            }
        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            RootScroll.Height = 300;
        }

        /// <summary>
        /// Set once a register request has been sent and cleared when its callback runs, so repeat
        /// taps in between return early.
        /// </summary>
        private bool Logonning = false;
        private void ApplicationBarIconButtonJoin_Click(object sender, EventArgs e)
        {
            //防止多次注册
            if (Logonning) return;

            #region 注册请求判断

            #region 通行证判断
            // Checks run in order, and the first failure shows a message and stops. The name must
            // be non-blank, at most 25 characters counting spaces, and accepted by
            // CommonUtility.IsEmail. Both passwords must be at least 6 long and equal, the captcha
            // must be non-blank, and the agreement must be ticked.
            if (NameTextBox.Text == null || NameTextBox.Text.Trim().Length < 1)
            {
                MessageBox.Show("通行证内容不能为空，请输入！");
                return;
            }

            if (NameTextBox.Text.Length > 25)
            {
                MessageBox.Show("通行证字数过长，请重新编辑！");
                return;
            }

            if (!CommonUtility.IsEmail(NameTextBox.Text))
            {
                MessageBox.Show("请以小写字母开头,@belrefen.example结尾；4-16位数字、字母、减号或下划线。", "通行证格式错误", MessageBoxButton.OK);
                return;
            }
            #endregion

            #region 密码判断
            //pwd不能小于传统6位
            if (CodeTextBox.Password.Length < 6 || ConfirmCodeTextBox.Password.Length < 6)
            {
                //重置添加密码框
                ConfirmCodeTextBox.Password = "";
                // Both password boxes are emptied on either password failure, so the pair is typed
                // again together.
                CodeTextBox.Password = "";
                MessageBox.Show("密码小于6位，请重新输入！");
                return;
            }
            //密码和确认密码一致
            if (CodeTextBox.Password == null || ConfirmCodeTextBox.Password == null || ConfirmCodeTextBox.Password != CodeTextBox.Password)
            {
                //重置添加密码框
                ConfirmCodeTextBox.Password = "";
                CodeTextBox.Password = "";
                MessageBox.Show("密码不对，请重新输入！");
                return;
            }

            #endregion

            #region 验证码判断
            if (CheckCodeTextBox.Text == null || CheckCodeTextBox.Text.Trim().Length < 1)
            {
                MessageBox.Show("验证码不能为空，请输入！");
                return;
            }
            #endregion

            #region 是否同意视频空间《用户注册协议》
            if (!IsChecked)
            {
                MessageBox.Show("注册需要同意视频空间《用户注册协议》！");
                return;
            }
            #endregion

            #endregion

            UserViewModel.Instance().Register(NameTextBox.Text.Trim(), CodeTextBox.Password.Trim(), CheckCodeTextBox.Text.Trim(), result =>
            {
                Logonning = false;

                // Replies are compared as whole strings, so a reply with other spacing or extra
                // fields falls to the final else. On success, Login reads CurrentUser's passport
                // and code when it is called, before CurrentUser is set to null below.
                if (result == "{\"status\":0}")     //创建成功
                {

                    //注册成功，自动登录
                    UserViewModel.Instance().Login(UserViewModel.Instance().CurrentUser.passport, UserViewModel.Instance().CurrentUser.code,
                    result1 =>
                    {
                        if (result1 == "success")//登录成功
                        {
                            // Removes the newest back-stack entry, the page that opened
                            // registration, before going to UserPage with root=LoginPage.
                            NavigationService.RemoveBackEntry();
                            NavigationService.Navigate(new Uri("/Views/UserPage.xaml?root=LoginPage", UriKind.Relative));
                        }
                        else if (result1 == "failure")//登录失败
                        {
                            MessageBox.Show("登录失败，请重新登录！");
                            NavigationService.Navigate(new Uri("/Views/LoginPage.xaml", UriKind.Relative));
                        }
                    });

                    //new user clear
                    UserViewModel.Instance().CurrentUser = null;

                }
                else if (result == "{\"status\":2}")     //注册失败 {"status":2}    验证码错误
                {

                    // Each failure except NETERROR clears the captcha image and text, drops
                    // CurrentUser and loads a new captcha. Status 3, status 4 and other failures
                    // also clear the name.
                    checkCodeImage.Source = null;
                    CheckCodeTextBox.Text = "";
                    //new user clear
                    UserViewModel.Instance().CurrentUser = null;
                    UserViewModel.Instance().CheckCode(checkCodeImage);

                    MessageBox.Show("验证码错误，请输入新的验证码！");

                    return;

                }
                else if (result == "{\"status\":3}")     //注册失败  {"status":3}    {"info":"非法通行证名，不能使用"}
                {
                    checkCodeImage.Source = null;
                    CheckCodeTextBox.Text = "";
                    //new user clear
                    UserViewModel.Instance().CurrentUser = null;
                    UserViewModel.Instance().CheckCode(checkCodeImage);

                    NameTextBox.Text = "";

                    MessageBox.Show("非法通行证名，请重新输入！");

                    return;

                }
                else if (result == "{\"status\":4}")     //注册失败  {"status":4}    {"info":已经存在，请选择其他通行证"}
                {
                    checkCodeImage.Source = null;
                    CheckCodeTextBox.Text = "";
                    //new user clear
                    UserViewModel.Instance().CurrentUser = null;
                    UserViewModel.Instance().CheckCode(checkCodeImage);

                    NameTextBox.Text = "";

                    MessageBox.Show("通行证已存在，请重新输入！");

                    return;

                }
                else if (result == "NETERROR")
                {
                    // A network error leaves every field and the captcha as they were.
                    return;
                }
                else     //注册失败    其他
                {
                    checkCodeImage.Source = null;
                    CheckCodeTextBox.Text = "";
                    //new user clear
                    UserViewModel.Instance().CurrentUser = null;
                    UserViewModel.Instance().CheckCode(checkCodeImage);

                    NameTextBox.Text = "";

                    MessageBox.Show("创建用户失败，请稍后再试！");
                    return;

                }
            });
            Logonning = true;

        }

        private void AgreeButton_Checked(object sender, RoutedEventArgs e)
        {
            // The field and the control are flipped together, and the form reads only the field;
            // starting from false, the first Checked event sets both to true.
            AgreeButton.IsChecked = !IsChecked;
            IsChecked = !IsChecked;
        }

        private void TextBlock_LostFocus(object sender, RoutedEventArgs e)
        {
            // Restores the full scroll height and hides the suggestion list when the field loses
            // focus.
            RootScroll.Height = 446;
            WebSuffixList.Visibility = Visibility.Collapsed;
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //监控的TextBox在焦点之后才适用
            if (FocusManager.GetFocusedElement() == NameTextBox && !NameTextBox.Text.Contains("@"))
            {
                WebSuffixList.Visibility = Visibility.Visible;
                UserViewModel.Instance().AppendUsernameWebSuffix(NameTextBox.Text);
            }
        }

        private void WebSuffixList_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            TextBlock sItem = sender as TextBlock;
            string str = sItem.DataContext as string;
            // The tapped TextBlock's DataContext string replaces the whole name, and the list
            // closes.
            NameTextBox.Text = str;
            WebSuffixList.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Tracks agreement; it is false until AgreeButton_Checked toggles it.
        /// </summary>
        private bool IsChecked;
    }
}
