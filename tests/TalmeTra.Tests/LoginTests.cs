/*
 * Exercises sign-in, the passport field's domain suggestions, the user page's sign-out
 * confirmation and registration against the test video server through the shared Phone harness.
 * Every test starts with StartSignedOut, and each test that signs in ends signed out again,
 * because UserViewModel.Instance() is shared with the other test classes in the collection.
 * Messages the app shows are read back from phone.Shown through Said, and registration reads the
 * check code that VideoServer.Server writes to its Out writer.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using PhoneHost;
using TalmeTra.Service;
using TalmeTra.Utility;
using TalmeTra.ViewModel;
using TalmeTra.Views;
using Xunit;

namespace TalmeTra.Tests
{
    [Collection("app")]
    public class LoginTests
    {
        private readonly Phone phone;
        private static UserViewModel Users { get { return UserViewModel.Instance(); } }

        public LoginTests(AppFixture app) { phone = app.Phone; }


        /// <summary>
        /// Logs out through phone.Do only if someone is signed in, then opens the start page again
        /// after the change.
        /// </summary>
        private void StartSignedOut()
        {
            phone.Go(Phone.StartPage);
            if (Users.CurrentUser != null) phone.Do(Users.Logout);
            phone.Go(Phone.StartPage);
        }

        /// <summary>
        /// The answer is queued before Bar(0) because the sign-out confirmation is raised by that
        /// tap; answering true makes the tap sign out.
        /// </summary>
        private void SignOut()
        {
            phone.Go("/Views/UserPage.xaml");
            phone.Answer(true);
            phone.Bar(0);
        }

        /// <summary>
        /// Returns the most recent entry in phone.Shown; Last throws if nothing has been shown yet.
        /// </summary>
        private string Said() { return phone.Shown.Last(); }

        [Fact]
        public void LogInFromTheHomeTileStoresTheUserAndShowsTheNickname()
        {
            StartSignedOut();
            // Keeps the history collection itself so the test can show a different one is loaded
            // after sign-in.
            var history = VideoViewModel.Instance().HistoryVideos;
            phone.Tap("@2", 0);
            Assert.IsType<LoginPage>(phone.Page);
            phone.Type("NameTextBox", "xiaomei@mail.test");
            phone.Type("CodeTextBox", "tea2012");
            phone.Bar(0);
            Assert.IsType<UserPage>(phone.Page);
            Assert.Equal("小梅", phone.Find<TextBlock>("NickNameTextBlock").Text);

            phone.Back();
            Assert.Contains("TextBlock \"小梅\"", phone.ScreenText());
            Assert.NotSame(history, VideoViewModel.Instance().HistoryVideos);   // reloaded for the user
            Users.CurrentUser = null;   // as after a restart: the user comes back from the store
            // The getter must yield the stored passport after being cleared, and the user table
            // must hold exactly one row.
            Assert.Equal("xiaomei@mail.test", Users.CurrentUser.passport);
            Assert.Single(VideoDatabaseService.Instance().DataBase.Table<Model.User>(Constant.TABELNAME_USER));
            SignOut();
        }

        [Fact]
        public void LoginChecksItsFieldsSuggestsDomainsAndRefusesAWrongPassword()
        {
            StartSignedOut();
            phone.Go("/Views/LoginPage.xaml?root=MainPage");
            // Each submit reports the first rule the form breaks: empty passport, then bad format,
            // then empty password, then a password the server rejects.
            phone.Bar(0);
            Assert.Contains("通行证不能为空", Said());
            phone.Type("NameTextBox", "xiaomei");
            // A bare name is offered with domains appended; item 0 pairs it with the first domain.
            Assert.Equal("xiaomei@portal-mail.example", phone.Find<ItemsControl>("WebSuffixList").Items[0]);
            phone.Bar(0);
            Assert.Contains("通行证邮箱格式不正确", Said());
            phone.Type("NameTextBox", "xiaomei@mail.test");
            phone.Bar(0);
            Assert.Contains("密码不能为空", Said());
            phone.Type("CodeTextBox", "wrong99");
            phone.Bar(0);
            Assert.Contains("账户或密码有误", Said());
            Assert.IsType<LoginPage>(phone.Page);
            Assert.Null(Users.CurrentUser);

            // The forgot-password link opens the browser, recorded in phone.Shown with a "Browser:
            // " prefix.
            phone.Tap("忘记密码？");
            Assert.StartsWith("Browser: http://passport.", Said());
        }

        [Fact]
        public void APickedSuggestionPassesTheCheckAndSignsIn()
        {
            StartSignedOut();
            phone.Go("/Views/LoginPage.xaml?root=MainPage");
            phone.Type("NameTextBox", "hai");
            // Picking suggestion 0 replaces the bare name with the full address, which then passes
            // the format check and signs in.
            phone.Tap("WebSuffixList", 0);
            phone.Type("CodeTextBox", "hai2012");
            phone.Bar(0);
            Assert.IsType<UserPage>(phone.Page);
            Assert.Equal("hai@portal-mail.example", Users.CurrentUser.passport);
            SignOut();
        }

        [Fact]
        public void TheUserPageShowsTheServersDetailsAndLogsOut()
        {
            StartSignedOut();
            bool done = false;
            // Calls Login directly; done turns true only when the callback reports "success", and
            // the next assertion expects the callback to have run by the time phone.Do returns.
            phone.Do(() => Users.Login("xiaomei@mail.test", "tea2012", r => done = r == "success"));
            Assert.True(done);
            phone.Go("/Views/UserPage.xaml");
            Assert.Equal("小梅", phone.Find<TextBlock>("NickNameTextBlock").Text);
            Assert.Equal("xiaomei@mail.test", phone.Find<TextBlock>("PassportTextBlock").Text);

            // Answering no keeps the user signed in on UserPage; answering yes signs out, opens
            // LoginPage and returns the home tile to its signed-out label.
            phone.Answer(false);
            phone.Bar(0);
            Assert.IsType<UserPage>(phone.Page);
            Assert.NotNull(Users.CurrentUser);

            phone.Answer(true);
            phone.Bar(0);
            Assert.IsType<LoginPage>(phone.Page);
            Assert.Null(Users.CurrentUser);
            phone.Go(Phone.StartPage);
            Assert.Contains("TextBlock \"个人\"", phone.ScreenText());
        }

        /// <summary>
        /// Fills the form and, when code is true, types the last check code matched in the captured
        /// server output, i.e. the one for the latest request; a line ending "check code for device
        /// X: 4821" yields "4821".
        /// </summary>
        private string Register(StringWriter console, string name, string pwd, string confirm, bool code = true)   // returns what the page said
        {
            phone.Type("NameTextBox", name);
            phone.Type("CodeTextBox", pwd);
            phone.Type("ConfirmCodeTextBox", confirm);
            if (code) phone.Type("CheckCodeTextBox", Regex.Matches(console.ToString(), @"check code for device \S+: (\d+)").Last().Groups[1].Value);
            phone.Bar(0);
            return Said();
        }

        [Fact]
        public void RegisteringChecksTheFormAnswersEachServerStatusAndLogsTheNewUserIn()
        {
            // The server's Out is swapped for a synchronized wrapper so the server may write while
            // the test reads; the old writer is restored in the finally block.
            TextWriter was = VideoServer.Server.Out;
            var console = new StringWriter();
            VideoServer.Server.Out = TextWriter.Synchronized(console);
            try
            {
                StartSignedOut();
                phone.Go("/Views/LoginPage.xaml?root=MainPage");
                phone.Bar(1);
                Assert.IsType<RegisterPage>(phone.Page);
                // Each case breaks one more rule than it fixes so the named check is the first to
                // fail: empty passport, a 31-character passport, a name without a domain, a
                // 5-character password, unequal passwords, a missing code, and finally the
                // unticked agreement.
                Assert.Contains("通行证内容不能为空", Register(console, "", "", "", false));
                Assert.Contains("通行证字数过长", Register(console, "abcdefghijklmnopqrstu@mail.test", "", "", false));
                Assert.Contains("通行证格式错误", Register(console, "qinmei", "", "", false));
                Assert.Contains("密码小于6位", Register(console, "qinmei@mail.test", "qin20", "qin20", false));
                Assert.Contains("密码不对", Register(console, "qinmei@mail.test", "qin2012", "qin2013", false));
                Assert.Contains("验证码不能为空", Register(console, "qinmei@mail.test", "qin2012", "qin2012", false));
                Assert.Contains("注册需要同意", Register(console, "qinmei@mail.test", "qin2012", "qin2012"));
                // With the agreement ticked, code "0" draws the server's wrong-code answer; the
                // next two cases draw its answers for a refused name and for a passport that
                // already exists.
                phone.Check("AgreeButton", true);
                phone.Type("CheckCodeTextBox", "0");
                phone.Bar(0);
                Assert.Contains("验证码错误", Said());
                Assert.Contains("非法通行证名", Register(console, "qin@mail.test", "qin2012", "qin2012"));
                Assert.Contains("通行证已存在", Register(console, "xiaomei@mail.test", "qin2012", "qin2012"));

                // A fresh passport with a valid code registers and signs in, and the nickname
                // shown is the part before "@".
                Register(console, "qinmei@mail.test", "qin2012", "qin2012");
                Assert.IsType<UserPage>(phone.Page);
                Assert.Equal("qinmei", phone.Find<TextBlock>("NickNameTextBlock").Text);
                Assert.Equal("qinmei@mail.test", Users.CurrentUser.passport);
                phone.Back();
                Assert.Contains("TextBlock \"qinmei\"", phone.ScreenText());
                SignOut();
            }
            finally
            {
                VideoServer.Server.Out = was;
            }
        }
    }
}
