/*
 * Exercises the review page and the sharing menu of a title through the shared Phone. Results are
 * checked in three places: message boxes in the Shown log, items of the comment ListBox, and the
 * replacement server's Api.Records. Sign-in lives in the UserViewModel singleton, so SignIn always
 * signs out first, and tests that sign in also sign out at the end. phone.Answer sets the reply to
 * the next confirmation, so it must come before the tap or check that raises that confirmation.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using PhoneHost;
using TalmeTra.Model;
using TalmeTra.Utility;
using TalmeTra.ViewModel;
using TalmeTra.Views;
using Xunit;

namespace TalmeTra.Tests
{
    /// <summary>Comments on a title, posting one, sharing to the microblogs, by SMS and by mail.</summary>
    [Collection("app")]
    public class CommentsAndSharingTests
    {
        private readonly Phone phone;

        public CommentsAndSharingTests(AppFixture app)
        {
            phone = app.Phone;
        }

        private void SignOut()
        {
            // Logout is called only when a user is signed in.
            if (UserViewModel.Instance().CurrentUser != null) phone.Do(() => UserViewModel.Instance().Logout());
        }

        private void SignIn()
        {
            SignOut();
            string result = null;
            // Login reports through a callback. The assertion reads the result right after Do
            // returns, so it relies on the callback having run by then.
            phone.Do(() => UserViewModel.Instance().Login("mei@mail.test", "mei2012", r => result = r));
            Assert.Equal("success", result);
        }

        private ListBox Comments() { return phone.Find<ListBox>("@1"); }

        /// <summary>
        /// Earlier boxes stay in Shown, so only the last one reflects the action just taken.
        /// </summary>
        private string LastBox() { return phone.Shown.Last(s => s.StartsWith("MessageBox")); }

        [Fact]
        public void CommentsArePagedAtTheEndWithQuotedOriginals()
        {
            phone.Go("/Views/DetailPage.xaml?subjectId=102");
            // Bar button 3 opens ReviewPage for the title.
            phone.Bar(3);
            Assert.IsType<ReviewPage>(phone.Page);
            // The first page holds 20 comments. The first comment's reply quotes a reply that
            // itself quotes another, two levels deep.
            Assert.Equal(20, Comments().Items.Count);
            listItem quoting = (listItem)Comments().Items[0];
            Assert.Equal("五星好评", quoting.originalreply.content);
            Assert.Equal("这集哭了", quoting.originalreply.originalreply.content);
            Assert.Contains("一口气看完", phone.ScreenText());

            // Reaching the end loads 2 more comments, giving 22. A second End adds nothing, so the
            // last page is not appended again.
            phone.End("@1");
            Assert.Equal(22, Comments().Items.Count);
            Assert.Equal("面包看饿了", ((listItem)Comments().Items[21]).content);
            phone.End("@1");
            Assert.Equal(22, Comments().Items.Count);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void AfterTheLoginDetourOneEndAddsEachCommentOnce()
        {
            SignOut();
            phone.Go("/Views/DetailPage.xaml?subjectId=102");
            phone.Bar(3);
            // Accepting the login prompt goes to LoginPage. After Back, reaching the end must
            // still add each comment only once.
            phone.Answer(true);
            phone.Tap("ReviewTextBox");
            Assert.IsType<LoginPage>(phone.Page);
            phone.Back();
            phone.End("@1");
            Assert.Single(Comments().Items.Cast<listItem>(), c => c.content == "面包看饿了");
        }

        [Fact]
        public void PostingAsksForLoginChecksTheTextAndShowsTheCommentOnTop()
        {
            SignOut();
            phone.Go("/Views/DetailPage.xaml?subjectId=201");
            phone.Bar(3);
            // Declining the login prompt keeps the user on ReviewPage.
            phone.Answer(false);
            phone.Tap("ReviewTextBox");
            Assert.Contains("登录后您才能发表评论", LastBox());
            Assert.IsType<ReviewPage>(phone.Page);
            phone.Answer(true);
            phone.Tap("ReviewTextBox");
            Assert.IsType<LoginPage>(phone.Page);

            // Signing in while LoginPage is shown means Back returns to the review page with a
            // user set.
            SignIn();
            phone.Back();
            Assert.IsType<ReviewPage>(phone.Page);
            // The server's count arrives as text. It is parsed here so the two posts below can be
            // checked as before + 2.
            int before = int.Parse(VideoViewModel.Instance().Reply.data.count);
            // Text made only of spaces counts as empty and is refused.
            phone.Type("ReviewTextBox", "   ");
            phone.Bar(0);
            Assert.Contains("评论为空", LastBox());
            // One character over REVIEWTEXT_MAXLENGTH triggers a warning while typing and a
            // refusal on send.
            phone.Type("ReviewTextBox", new string('长', Constant.REVIEWTEXT_MAXLENGTH + 1));
            Assert.Contains("评论长度过长", phone.ScreenText());
            phone.Bar(0);
            Assert.Contains("评论字数过长", LastBox());

            // Each accepted post goes to the top of the list with the user's nickname and clears
            // the text box.
            foreach (string text in new[] { "青石巷的雨好美", "第二条：等下一集" })
            {
                phone.Type("ReviewTextBox", text);
                phone.Bar(0);
                Assert.Contains("评论已经提交", LastBox());
                Assert.Equal(text, ((listItem)Comments().Items[0]).content);
                Assert.Equal("小梅", ((listItem)Comments().Items[0]).nickname);
                Assert.Equal("", phone.Find<TextBox>("ReviewTextBox").Text);
            }
            Assert.Equal((before + 2).ToString(), VideoViewModel.Instance().Reply.data.count);
            // The server records the post together with the title id and the passport.
            Assert.Contains(phone.Server.Api.Records, r => r.Contains("on 201 by mei@mail.test: 第二条：等下一集"));
            SignOut();
        }

        [Fact]
        public void ACommentTheServerRefusesIsReportedAsFailed()
        {
            phone.Go("/Views/DetailPage.xaml?subjectId=101");
            phone.Bar(3);
            // Sets a user without logging in. The server refuses posts from this passport.
            UserViewModel.Instance().CurrentUser = new User { passport = "nobody@mail.test", nickName = "无名" };
            int shown = Comments().Items.Count;
            phone.Type("ReviewTextBox", "没有这个账号");
            phone.Bar(0);
            Assert.Contains("评论失败", LastBox());
            // After a failed post the text stays in the box and no item is added.
            Assert.Equal("没有这个账号", phone.Find<TextBox>("ReviewTextBox").Text);
            Assert.Equal(shown, Comments().Items.Count);
            UserViewModel.Instance().CurrentUser = null;
        }

        [Fact]
        public void SharingSignsInToTheCheckedServicesChecksTheTextAndPostsToEach()
        {
            SignOut();
            phone.Go("/Views/DetailPage.xaml?subjectId=102");
            phone.Bar(2);
            phone.Tap("社区交流");
            Assert.IsType<SnsPage>(phone.Page);
            // The box starts with a text that names the title.
            Assert.Equal("我正在观看#午夜面包店#", phone.Find<TextBox>("ReviewTextBox").Text);
            // Unchecking both services leaves no target, so sending stops with a message box.
            phone.Check("SinaSns", false);
            phone.Check("QQSns", false);
            phone.Bar(0);
            Assert.Contains("请先选择要将微博内容分享到哪里", LastBox());

            // Checking this service while signed out goes to LoginPage. After signing in and going
            // Back, the box is still checked.
            phone.Check("BelrefenSns", true);
            Assert.IsType<LoginPage>(phone.Page);
            SignIn();
            phone.Back();
            Assert.IsType<SnsPage>(phone.Page);
            Assert.True(phone.Find<CheckBox>("BelrefenSns").IsChecked);
            // Each Answer(true) comes just before the check whose confirmation it answers.
            phone.Answer(true);
            phone.Check("SinaSns", true);
            phone.Answer(true);
            phone.Check("QQSns", true);
            Assert.True(phone.Find<CheckBox>("SinaSns").IsChecked == true && phone.Find<CheckBox>("QQSns").IsChecked == true);

            phone.Type("ReviewTextBox", "  ");
            phone.Bar(0);
            Assert.Contains("分享内容不能为空", LastBox());
            // 101 characters is over the limit for a share.
            phone.Type("ReviewTextBox", new string('长', 101));
            phone.Bar(0);
            Assert.Contains("分享内容字数过长", LastBox());
            phone.Type("ReviewTextBox", "深夜的面包店");
            phone.Bar(0);
            Assert.Contains("分享内容已提交", LastBox());
            Assert.IsType<DetailPage>(phone.Page);
            // The posted text is the typed text followed by the title's web link.
            string posted = "深夜的面包店http://m.video.example/client/tv/webVideoUrl.action?cid=1&subjectId=102&playId=10201";
            Assert.Contains("Sina Weibo post: " + posted, phone.Shown);
            Assert.Contains("QQ Weibo post: " + posted, phone.Shown);
            // The https upload's first TLS handshake can outlast the host's quiet spell.
            for (int i = 0; i < 100 && !phone.Server.Api.Records.Contains("microblog mei@mail.test: " + posted); i++) { Thread.Sleep(50); phone.RunToIdle(); }
            Assert.Contains("microblog mei@mail.test: " + posted, phone.Server.Api.Records);
            // Posting with a wrong password is refused with code -1. The loop polls for up to 100
            // × 50 ms, that is 5 s, for the callback.
            string refused = null;
            phone.Do(() => Utility.Sns.Sns.UpdateStatusContentToBelrefen("mei@mail.test", "old-password", "深夜", r => refused = r));
            for (int i = 0; i < 100 && refused == null; i++) { Thread.Sleep(50); phone.RunToIdle(); }
            Assert.Equal("{\"code\":-1}", refused);

            // Clears the stored tokens so later tests start signed out of both microblogs.
            phone.Do(() => { AppSetting.SinaAccessToken = ""; TencentWeiboSDK.OAuthConfigruation.ClearAccessToken(); });
            SignOut();
        }

        [Fact]
        public void SmsAndMailCarryTheTitleAndItsLink()
        {
            phone.Go("/Views/DetailPage.xaml?subjectId=101");
            phone.Bar(2);
            phone.Tap("短信分享");
            string text = "我正在用悦享影音WP7客户端看#星河彼岸#，非常好看，你也来看看吧http://m.video.example/client/tv/webVideoUrl.action?cid=1&subjectId=101&playId=10101";
            Assert.Equal("SMS: " + text, phone.Shown.Last());
            phone.Bar(2);
            phone.Tap("邮件分享");
            Assert.Equal("Mail: subject=\"wp7版悦享影音推荐\" body=\"" + text + "\"", phone.Shown.Last());
            // After the mail share, the sharing menu's entry is no longer on screen.
            Assert.DoesNotContain("社区交流", phone.ScreenText());
        }
    }
}
