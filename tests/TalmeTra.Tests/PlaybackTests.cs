/*
 * Plays videos from the detail page and checks streaming, resume positions, refusals, the player's
 * controls, episode switching with credit skipping and retry, play history and launching from the
 * hub. Play opens a recommendation by title and taps play, and most tests then read the
 * MediaElement through Player. Playback time is let pass with phone.Wait, so position checks allow
 * a one-second window. Messages, toasts and browser launches are read from phone.Shown, and
 * phone.Net changes the network state, which is restored in a finally block.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using PhoneHost;
using TalmeTra.Model;
using TalmeTra.Service;
using TalmeTra.Utility;
using TalmeTra.ViewModel;
using TalmeTra.Views;
using Xunit;

namespace TalmeTra.Tests
{
    /// <summary>Play, the player's controls, episodes, play history, the hub.</summary>
    [Collection("app")]
    public class PlaybackTests
    {
        private readonly Phone phone;

        public PlaybackTests(AppFixture app)
        {
            phone = app.Phone;
        }

        /// <summary>
        /// Looked up on each access rather than stored.
        /// </summary>
        private MediaElement Player { get { return phone.Find<MediaElement>("MediaElement"); } }

        /// <summary>Opens the title's detail page from the home list and taps play.</summary>
        private void Play(string title)
        {
            phone.Go(Phone.StartPage);
            var list = VideoViewModel.Instance().Recommends;
            // Uses the index of the first recommendation with that title; First throws if no
            // recommendation has it.
            phone.Tap("@1", list.IndexOf(list.First(e => e.subjectTitle == title)));
            phone.Tap("imageButton");
            Assert.IsType<VideoPlayerPage>(phone.Page);
        }

        [Fact]
        public void PlayStreamsAndResumesAtTheSavedSecond()
        {
            Play("星河彼岸");
            Assert.Equal(MediaElementState.Playing, Player.CurrentState);
            Assert.Equal(TimeSpan.FromMinutes(112), Player.NaturalDuration.TimeSpan);
            phone.Wait(20);
            phone.Back();
            Assert.IsType<DetailPage>(phone.Page);
            phone.Tap("imageButton");
            // After 20 s of play and leaving, playing again resumes at the saved second, within 20
            // to 21 s.
            Assert.InRange(Player.Position.TotalSeconds, 20, 21);
            phone.Back();
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void PlayerRefusesAMissingAddressAFailedStreamAndSendsWebOnlyTitlesToTheBrowser()
        {
            phone.Go(Phone.StartPage);
            // An empty MobileUrl must stop the player with the no-address message before any
            // stream is opened.
            VideoViewModel.Instance().CurrentVideo = new CurrentVideo { MobileUrl = "", Position = "0", TvStartTime = "0", TvEndTime = "0" };
            phone.Go("/Views/VideoPlayerPage.xaml");
            Assert.Contains("很抱歉，无法获取视频地址", phone.Shown.Last());
            // A URL with no stream behind it draws the failure message and the player page is
            // left.
            VideoViewModel.Instance().CurrentVideo = new CurrentVideo { MobileUrl = "http://media.video.example/v/none.mp4", SubjectId = "101", Position = "0", TvStartTime = "0", TvEndTime = "0" };
            phone.Go("/Views/VideoPlayerPage.xaml");
            phone.Wait(1);
            Assert.Contains("无法打开视频. 请检查您的网络连接或重新播放", phone.Shown.Last());
            Assert.IsNotType<VideoPlayerPage>(phone.Page);
            // Subject 114 is not played in the app: its stream address goes to the browser and the
            // detail page stays open.
            phone.Go("/Views/DetailPage.xaml?subjectId=114");
            phone.Tap("imageButton");
            Assert.Equal("Browser: http://media.video.example/v/11401.mp4", phone.Shown.Last());
            Assert.IsType<DetailPage>(phone.Page);
        }

        [Fact]
        public void ATitleLimitedToItsRegionIsRefusedOutsideIt()
        {
            // Subject 113 is limited to its region, so play is refused with the rights message and
            // the detail page stays.
            phone.Go("/Views/DetailPage.xaml?subjectId=113");
            phone.Tap("imageButton");
            Assert.Contains("此视频受版权限制,无法播放", phone.Shown.Last());
            Assert.IsType<DetailPage>(phone.Page);
        }

        [Fact]
        public void WithoutNetworkThePlayerShowsTheNetworkBoxAndGoesBack()
        {
            phone.Go("/Views/DetailPage.xaml?subjectId=201");
            try
            {
                // Cutting the network before play shows the loading-failure text at once and,
                // within two seconds, the connection message with a return to the detail page; the
                // finally sets "both" again so later tests have a network.
                phone.Net("none");
                phone.Tap("imageButton");
                Assert.Contains("视频加载失败", phone.ScreenText());
                phone.Wait(2);
                Assert.Contains("无法连接服务器，请检查您的网络连接.", phone.Shown.Last());
                Assert.IsType<DetailPage>(phone.Page);
            }
            finally
            {
                phone.Net("both");
            }
        }

        [Fact]
        public void ControlsPauseSeekMuteStretchAndHideThePanel()
        {
            Play("星河彼岸");
            phone.Tap("MediaElement");
            Assert.Equal(Visibility.Visible, phone.Find<Canvas>("infoAndControlCanvas").Visibility);
            phone.Tap("后退");   // within the first 15 s: nothing
            phone.Tap("快进");
            phone.Tap("快进");
            // Two forwards from the start reach 30 s and one back subtracts 15 s; while paused,
            // three seconds later the position must not have moved.
            Assert.InRange(Player.Position.TotalSeconds, 30, 31);
            phone.Tap("后退");
            Assert.InRange(Player.Position.TotalSeconds, 15, 16);
            phone.Tap("playStateImage");
            Assert.Equal(MediaElementState.Paused, Player.CurrentState);
            phone.Wait(3);
            Assert.InRange(Player.Position.TotalSeconds, 15, 16);
            phone.Tap("playStateImage");
            Assert.Equal(MediaElementState.Playing, Player.CurrentState);
            // The last two ImageButtons on the control canvas are raised directly: the second-last
            // mutes and the last switches Stretch to Fill.
            var buttons = ((Canvas)phone.Find<Canvas>("infoAndControlCanvas")).Children.OfType<Views.CustomControl.ImageButton>().ToList();
            buttons[buttons.Count - 2].RaiseTap();
            buttons[buttons.Count - 1].RaiseTap();
            Assert.True(Player.IsMuted);
            Assert.Equal(Stretch.Fill, Player.Stretch);
            phone.Wait(6);
            // After six seconds without input the control panel hides.
            Assert.Equal(Visibility.Collapsed, phone.Find<Canvas>("infoAndControlCanvas").Visibility);
            phone.Back();
        }

        [Fact]
        public void EpisodesSkipCreditsMarkTheCurrentOneAndGoOnToTheNext()
        {
            Play("青石巷人家");
            Assert.Equal(90, (int)Player.Position.TotalSeconds);   // the opening credits skipped
            phone.Tap("episodeListGrid");
            // Opening the episode list marks the first episode as playing; tapping row 2 plays the
            // stream ending "20103.mp4".
            Assert.True(VideoViewModel.Instance().VideoInfos[0].IsCurrentPlaying);
            phone.Tap("episodeListBox", 2);
            Assert.EndsWith("20103.mp4", Player.Source.ToString());
            phone.Do(() => Player.Source = new Uri("http://media.video.example/v/none.mp4"));   // the stream breaks off
            phone.Wait(9);   // the retry reloads the episode being played
            Assert.EndsWith("20103.mp4", Player.Source.ToString());
            // The previous-episode control steps back to 20102 and moves the playing mark to
            // VideoInfos[1].
            phone.Tap("preImage");
            Assert.EndsWith("20102.mp4", Player.Source.ToString());
            Assert.True(VideoViewModel.Instance().VideoInfos[1].IsCurrentPlaying);
            // Jumping to 2495 s triggers, within three seconds, a toast announcing the next
            // episode.
            Player.Position = TimeSpan.FromSeconds(2495);
            phone.Wait(3);
            Assert.Equal("Toast: 播放 — 即将为您播放#青石巷人家第3集#", phone.Shown.Last());
            phone.Wait(3);   // past the closing credits: on to the next
            Assert.EndsWith("20103.mp4", Player.Source.ToString());
            phone.Back();
        }

        [Fact]
        public void HistoryListsPlaysNewestFirstReplaysAndDeletesAndSyncsWhenSignedIn()
        {
            // Signs in so plays are synced with the server: one title for 10 s, another for 5 s,
            // then the first again.
            phone.Go("/Views/LoginPage.xaml?root=MainPage");
            phone.Type("NameTextBox", "play@mail.test");
            phone.Type("CodeTextBox", "play123");
            phone.Bar(0);
            Play("办公室的星期五");
            phone.Wait(10);
            phone.Back();
            Play("星河彼岸");
            phone.Wait(5);
            phone.Back();
            Play("办公室的星期五");   // resumes the same video: still one entry
            phone.Back();
            phone.Go("/Views/HistoryVideoPage.xaml");
            phone.BarMenu(0);   // refresh: the server's list (its titles read "… 第1集")
            var rows = VideoViewModel.Instance().HistoryVideos;
            // After refresh the newest play comes first, so the replayed title 20401 leads 10101,
            // with the server's episode suffix in its title.
            Assert.Equal(new[] { "20401", "10101" }, rows.Take(2).Select(h => h.vid));
            Assert.Equal("办公室的星期五 第1集", rows[0].title);
            // Tapping row 1 replays 10101 from its saved 5 s, which also makes it the newest
            // entry.
            phone.Tap("ItemList", 1);
            Assert.InRange(Player.Position.TotalSeconds, 5, 6);
            phone.Back();
            // Because the replay made 10101 the newest, holding row 0 and confirming menu item 0
            // deletes 10101.
            phone.Hold("ItemList", 0);
            phone.Answer(true);
            phone.Menu(0);
            Assert.DoesNotContain(VideoViewModel.Instance().HistoryVideos, h => h.vid == "10101");
            phone.Answer(false);   // all: cancelled, then confirmed
            phone.Bar(1);
            Assert.NotEmpty(VideoViewModel.Instance().HistoryVideos);
            phone.Answer(true);
            phone.Bar(1);
            // Refreshing from the server after clearing confirms the list is empty there too.
            phone.BarMenu(0);
            Assert.Empty(VideoViewModel.Instance().HistoryVideos);
            // Logout is called directly; after a second the user must be gone.
            UserViewModel.Instance().Logout();
            phone.Wait(1);
            Assert.Null(UserViewModel.Instance().CurrentUser);
        }

        [Fact]
        public void HubLaunchResumesThatVideoAndBackStaysOnTheMainPage()
        {
            phone.Do(() =>   // the media history already full
            {
                var played = VideoDatabaseService.Instance().DataBase.Table<CurrentVideo>(Constant.TABELNAME_MEDIAHISTORY);
                // Adds entries from the current count up to 100 inclusive, leaving 101 rows: with
                // 40 rows it adds 61, ids "940" to "9100".
                for (int i = played.Count; i <= 100; i++) played.Add(new CurrentVideo { PlayId = "9" + i, MobileUrl = "http://media.video.example/v/9" + i + ".mp4" });
            });
            Play("纸船舰队");
            phone.Wait(30);
            phone.Back();
            // Opening MainPage with keyString=160101 goes straight to the player, expected at 110
            // to 111 s.
            phone.Go("/Views/MainPage.xaml?keyString=160101");
            Assert.IsType<VideoPlayerPage>(phone.Page);
            Assert.InRange(Player.Position.TotalSeconds, 110, 111);
            // Back from a player launched this way returns to MainPage, and phone.Shown records
            // the hub history entry for that keyString.
            phone.Back();
            Assert.IsType<MainPage>(phone.Page);
            Assert.Contains(phone.Shown, s => s == "Hub history: \"RecentPlay\" keyString=160101");
        }
    }
}
