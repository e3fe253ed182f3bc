/*
 * Feedback page. The send button checks the feedback text, then passes the phone, email and
 * trimmed feedback to the shared user view model. It handles the string result from the callback:
 * on success it thanks the user and goes back, otherwise it shows a failure message. Pressing
 * Enter in a text box briefly disables and re-enables it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using TalmeTra.ViewModel;

namespace TalmeTra.Views
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        private void Box_KeyEvent(object sender, KeyEventArgs e)
        {
            // Switching IsEnabled off and on takes focus away from the box, which ends editing
            // when Enter is pressed.
            if (e.Key == Key.Enter)
            {
                (sender as Control).IsEnabled = false;
                (sender as Control).IsEnabled = true;
            }
        }

        private void ApplicationBarIconButtonSend_Click(object sender, EventArgs e)
        {
            if (Feedback.Text.Trim().Length < 1)
            {
                MessageBox.Show("反馈内容不能为空，请输入！");
                return;
            }
            // This limit uses the untrimmed text, so surrounding spaces count toward the 200
            // characters, while the empty check above uses the trimmed text.
            if (Feedback.Text.Length > 200)
            {
                MessageBox.Show("反馈内容字数过长，请重新编辑！");
                return;
            }

            UserViewModel.Instance().Feedback(Tel.Text, Email.Text, Feedback.Text.Trim(), (result) =>
            {
                // Any result that is not exactly "success" counts as a failure.
                if (result == "success")
                {
                    MessageBox.Show("反馈成功，谢谢参与！");
                    this.NavigationService.GoBack();
                }
                else
                {
                    MessageBox.Show("反馈失败，请稍后再试！");
                }
            });
        }
    }
}
