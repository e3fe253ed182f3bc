/*
 * Drives the app on the shared phone and checks two things: what the user would see (the phone's
 * shown messages and screen text) and what reached the replacement server (its Api.Records,
 * counted by prefix). The phone and server stay alive across every test in the "app" collection,
 * so tests read a record count before acting and assert on the difference. Tests that change
 * tiles, settings or the cached promo put them back before ending, so later tests start from the
 * same state.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneHost;
using TalmeTra.Utility;
using TalmeTra.ViewModel;
using TalmeTra.Views;
using Xunit;

namespace TalmeTra.Tests
{
    /// <summary>Tiles, push, settings and the app-level features.</summary>
    [Collection("app")]
    public class AppFeatureTests
    {
        /// <summary>
        /// Comes from the collection fixture, so pages, settings and server records carry over from
        /// earlier tests.
        /// </summary>
        private readonly Phone phone;

        public AppFeatureTests(AppFixture app)
        {
            phone = app.Phone;
        }

        /// <summary>
        /// Counts are cumulative over the whole collection; only differences between two calls mean
        /// anything.
        /// </summary>
        private int Records(string what) { return phone.Server.Api.Records.Count(r => r.StartsWith(what)); }

        /// <summary>
        /// Polls between short phone waits and gives up after 40 tries; the final assert makes a
        /// timeout fail the test instead of passing quietly.
        /// </summary>
        private void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 40 && !done(); i++) phone.Wait(0.25);
            Assert.True(done());
        }

        [Fact]
        public void PinAChannelOnceThenItsTileOpensTheChannelAndBackGoesHome()
        {
            phone.Go(Phone.StartPage);
            phone.Select("mainPagePivot", 3);
            // Pins two channels so that each Single lookup below shows its tile was pinned exactly
            // once.
            phone.Hold("@1", 3);
            phone.Menu(0);                                  // 动漫 (channelId=16), then 电影 (channelId=1)
            phone.Hold("@1", 0);
            phone.Menu(0);
            ShellTile tile = Phone.Tiles().Single(t => t.NavigationUri.ToString() == "/Views/ChannelPage.xaml?channelId=1");
            ShellTile cartoon = Phone.Tiles().Single(t => t.NavigationUri.ToString() == "/Views/ChannelPage.xaml?channelId=16");
            // Once a channel is pinned, its pin entry shows as disabled, so it can't be pinned
            // twice.
            phone.Hold("@1", 3);
            Assert.Contains("固定到开始屏幕 (disabled)", phone.ScreenText());
            phone.Back();
            phone.Hold("@1", 0);
            Assert.Contains("固定到开始屏幕 (disabled)", phone.ScreenText());
            // The first Back only closes the context menu, so MainPage stays and no exit prompt
            // appears.
            phone.Back();                                   // closes the menu, no exit prompt
            Assert.IsType<MainPage>(phone.Page);
            Assert.DoesNotContain(phone.Shown, s => s.Contains("您真的要退出么"));

            // Going to the tile's URI stands for launching the app from that tile.
            phone.Go(tile.NavigationUri.ToString());
            Assert.IsType<ChannelPage>(phone.Page);
            phone.Back();
            Assert.IsType<MainPage>(phone.Page);
            // Coming back restores the pivot item that was selected before the channel opened.
            Assert.Equal(3, phone.Find<Pivot>("mainPagePivot").SelectedIndex);
            // Unpinning lets a later run find a single tile per URI again.
            tile.Delete();
            cartoon.Delete();
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void AllowingPushSendsTheChannelAndAToastOpensItsTitleWithFeedback()
        {
            phone.Go("/Views/SettingsPage.xaml");
            int tokens = Records("push token"), feedback = Records("push feedback");
            phone.Check("AllowPushCheckBox", true);
            Assert.Equal(tokens + 1, Records("push token"));
            // Toast should return 1 while push is allowed and 0 once it is turned off below.
            Assert.Equal(1, phone.Toast("新片", "长安夜雨上线", "ptype=5&aid=202&cid=2&pushid=91"));
            Assert.Contains(phone.Shown, s => s.Contains("新片") && s.Contains("长安夜雨上线"));
            phone.Tap("toast");
            Assert.IsType<DetailPage>(phone.Page);
            Assert.Contains("长安夜雨", phone.ScreenText());
            // The toast's pushid=91 comes back to the server as memo=91.
            Assert.Contains(phone.Server.Api.Records, r => r.StartsWith("push feedback") && r.Contains("memo=91"));

            phone.Go("/Views/SettingsPage.xaml");
            phone.Check("AllowPushCheckBox", false);
            int shown = phone.Shown.Count;
            Assert.Equal(0, phone.Toast("t", "m", "ptype=1"));
            Assert.Equal(shown, phone.Shown.Count);   // no channel: nothing reaches the phone
            Assert.False(VideoViewModel.Instance().AllowPush);
            // Only the tapped toast sent feedback; the undelivered one sent none.
            Assert.Equal(feedback + 1, Records("push feedback"));
        }

        [Fact]
        public void ToastLaunchesRouteToNewsOrTheStoreAndSendFeedback()
        {
            int feedback = Records("push feedback");
            // ptype=5 with the news push category opens news item 9002 instead of a video.
            phone.Go("/Views/MainPage.xaml?ptype=5&aid=0&cid=" + Constant.CATEGORY_ID_NEWS_FORPUSH + "&vid=9002&pushid=92");
            Assert.IsType<NewsDetailPage>(phone.Page);
            Assert.Contains("新图书馆正式开放", phone.ScreenText());
            phone.Go("/Views/MainPage.xaml?ptype=1&pushid=93");
            Assert.Contains(phone.Shown, s => s.StartsWith("Store detail"));
            phone.Go("/Views/MainPage.xaml?ptype=5&pushid=94");   // no aid: nothing opened, nothing sent
            Assert.IsType<MainPage>(phone.Page);
            // Feedback is sent for pushid 92 and 93 only, not for 94.
            Assert.Equal(feedback + 2, Records("push feedback"));
        }

        [Fact]
        public void SettingsAreStoredAndShownAgain()
        {
            phone.Go("/Views/SettingsPage.xaml");
            phone.Check("JumpOverPositionCheckBox", false);
            phone.Check("TipForDownloadCheckBox", false);
            phone.Select("ShowModeListBox", 1);
            // Reopening the page makes it read the stored values again rather than keep the
            // controls' state.
            phone.Go("/Views/SettingsPage.xaml");
            Assert.False(phone.Find<CheckBox>("JumpOverPositionCheckBox").IsChecked);
            Assert.False(phone.Find<CheckBox>("TipForDownloadCheckBox").IsChecked);
            Assert.Equal(1, phone.Find<ListBox>("ShowModeListBox").SelectedIndex);
            Assert.False(AppSetting.JumpOverPosition());
            Assert.Equal(1, AppSetting.ShowMode);
            // Restores the defaults so later tests see the usual settings.
            phone.Check("JumpOverPositionCheckBox", true);
            phone.Check("TipForDownloadCheckBox", true);
            phone.Select("ShowModeListBox", 0);
            Assert.True(VideoViewModel.Instance().JumpOverPosition && VideoViewModel.Instance().TipForDownload);
        }

        [Fact]
        public void FeedbackIsCheckedSentAndThanked()
        {
            phone.Go(Phone.StartPage);
            phone.BarMenu(2);
            Assert.IsType<AboutPage>(phone.Page);
            phone.Bar(0);
            Assert.Contains(phone.Shown, s => s.Contains("反馈内容不能为空，请输入！"));
            // 201 characters is rejected as too long.
            phone.Type("Feedback", new string('长', 201));
            phone.Bar(0);
            Assert.Contains(phone.Shown, s => s.Contains("反馈内容字数过长，请重新编辑！"));
            phone.Type("Feedback", "播放时偶尔卡顿");
            phone.Type("Tel", "13800000000");
            phone.Bar(0);
            Assert.Contains(phone.Shown, s => s.Contains("反馈成功，谢谢参与！"));
            // The sent feedback carries both the text and the phone number typed above.
            Assert.Contains(phone.Server.Api.Records, r => r.StartsWith("feedback") && r.Contains("content=播放时偶尔卡顿") && r.Contains("pnumber=13800000000"));
            Assert.IsType<MainPage>(phone.Page);
        }

        [Fact]
        public void RateAndStorePageOpenTheStoreLaunchers()
        {
            phone.Go(Phone.StartPage);
            phone.BarMenu(1);
            Assert.Contains(phone.Shown, s => s.StartsWith("Store review"));
            phone.BarMenu(3);
            Assert.Contains(phone.Shown, s => s.StartsWith("Store detail"));
        }

        [Fact]
        public void TheFlagOffersTheRolledOutUpdateAndNothingOutsideTheRollout()
        {
            string result = null, tip = null;
            // The callback only sets the locals; WaitFor then polls until the server's reply has
            // arrived.
            phone.Do(() => AccordModel.Instance().GetServerFlagInfo((r, t) => { result = r; tip = t; }));
            WaitFor(() => result != null);
            Assert.Equal("success_generalupdate", result);   // the uid issued at launch is in the rollout
            Assert.Contains("1.1版已发布", tip);

            string uid = AppSetting.Uid;
            // With no uid the server answers that there is no update.
            AppSetting.Uid = "";
            result = null;
            phone.Do(() => AccordModel.Instance().GetServerFlagInfo((r, t) => { result = r; tip = t; }));
            WaitFor(() => result != null);
            Assert.Equal("success_none", result);
            // The flag call is expected to leave Uid at the value it had before it was emptied.
            Assert.Equal(uid, AppSetting.Uid);
        }

        [Fact]
        public void BackOnHomeAsksBeforeLeavingAndCancelStays()
        {
            phone.Go(Phone.StartPage);
            Assert.True(VideoViewModel.Instance().PromptExit);
            // The answer is queued before Back so that it answers the exit prompt that Back
            // raises.
            phone.Answer(false);
            phone.Back();
            Assert.Contains(phone.Shown, s => s.Contains("您真的要退出么？"));
            Assert.IsType<MainPage>(phone.Page);
            Assert.False(phone.Frame.IsClosed);
        }

        [Fact]
        public void NetworkChangesToastAndReloadTheLists()
        {
            phone.Go(Phone.StartPage);
            int reloads = 0;
            // Counts Recommends change notifications; each network change is expected to trigger
            // at least one reload.
            VideoViewModel.Instance().PropertyChanged += (s, e) => { if (e.PropertyName == "Recommends") reloads++; };
            phone.Net("cell");
            Assert.Contains(phone.Shown, s => s.Contains("正在使用移动网络"));
            phone.Net("wifi");
            Assert.Contains(phone.Shown, s => s.Contains("正在使用WIFI网络"));
            phone.Net("both");
            Assert.True(reloads >= 3);
        }

        [Fact]
        public void APlainStartShowsThePromoOfNowAndBackGoesHome()
        {
            phone.Do(() => LoadingModel.Instance().TryGetLoadingItem(DateTime.Now));   // cached by an earlier start
            phone.Go(Phone.StartPage);
            // Raising Launching stands for a plain start, which shows the promo of the current
            // date.
            phone.Do(PhoneApplicationService.Current.RaiseLaunching);
            WaitFor(() => phone.Page is TopRecommendScreenPage);
            Assert.Contains("长安夜雨 全集上线", phone.ScreenText());
            phone.Back();
            Assert.IsType<MainPage>(phone.Page);
            Assert.Contains("星河彼岸", phone.ScreenText());

            // On 2012-04-30 the promo with id 2 applies; on 2011-01-01 none does.
            phone.Do(() => LoadingModel.Instance().TryGetLoadingItem(new DateTime(2012, 4, 30)));
            Assert.Equal("2", LoadingModel.Instance().Item.id);
            phone.Do(() => LoadingModel.Instance().TryGetLoadingItem(new DateTime(2011, 1, 1)));
            Assert.Null(LoadingModel.Instance().Item);
            // Loads today's promo again so later starts find it cached.
            phone.Do(() => LoadingModel.Instance().TryGetLoadingItem(DateTime.Now));
        }

        [Fact]
        public void TheWebPageShowsItsTitleAndAddress()
        {
            // The Uri parameter's ?, = and & are percent-encoded so they stay inside that one
            // parameter; the page shows the decoded address.
            phone.Go("/Views/WebPage.xaml?Title=帮助&Uri=http://m.video.example/client/tv/webVideoUrl.action%3Fcid%3D2%26subjectId%3D201");
            Assert.Equal("帮助", phone.Find<TextBlock>("PageTitle").Text);
            Assert.Contains("WebBrowser#Browser http://m.video.example/client/tv/webVideoUrl.action?cid=2&subjectId=201", phone.ScreenText());
        }

        [Fact]
        public void PlayingSendsTheBeaconAndThePlayStatisticsButNotAnEmptyPlay()
        {
            phone.Go("/Views/DetailPage.xaml?subjectId=203");
            int beacons = Records("page-view beacon");
            // The beacon is sent when playback starts, before any play statistics.
            phone.Tap("imageButton");
            Assert.IsType<VideoPlayerPage>(phone.Page);
            Assert.Equal(beacons + 1, Records("page-view beacon"));
            phone.Wait(3);
            phone.Back();
            // Leaving after three seconds sends a play stat for aid 203 with ontime=3.
            WaitFor(() => phone.Server.Api.Records.Any(r => r.StartsWith("play stat") && r.Contains("aid=203") && r.Contains("ontime=3")));

            AccordModel.Instance().PlayAccord("0");
            phone.Wait(1);
            // The pattern needs & or the end after the 0, so ontime=0 is matched but values such
            // as ontime=30 are not.
            Assert.DoesNotContain(phone.Server.Api.Records, r => r.StartsWith("play stat") && System.Text.RegularExpressions.Regex.IsMatch(r, "ontime=0(&|$)"));
            // Every field is checked with its separators so a field can't match inside another
            // one.
            Assert.Contains(phone.Server.Api.Records, r => r.StartsWith("version report") && r.Contains("sver=" + Constant.VERSION)
                && r.Contains("&plat=" + Constant.PLATFORM + "&") && r.Contains("&opartner=") && r.Contains("&partner=" + Constant.PARTNER));
        }

        [Fact]
        public void NextEpisodeSendsThePlayTimeOfTheVideoItLeaves()
        {
            phone.Go("/Views/DetailPage.xaml?subjectId=202");
            phone.Tap("imageButton");
            phone.Wait(10);
            // The trailing & stops ontime=1 from also matching ontime=10 or higher.
            string left = "vid=20201&aid=202&ontime=" + (int)phone.Find<MediaElement>("MediaElement").Position.TotalSeconds + "&";
            phone.Tap("nextImage");
            WaitFor(() => phone.Server.Api.Records.Any(r => r.StartsWith("play stat") && r.Contains(left)));
            // The time belongs to the episode being left, not to the next one.
            Assert.DoesNotContain(phone.Server.Api.Records, r => r.StartsWith("play stat") && r.Contains(left.Replace("20201", "20202")));
            phone.Back();
        }
    }
}
