/*
 * Drives the app's home page through the shared Phone harness and checks the recommendations list,
 * the last-played shortcut, the hub tiles, the folding topic list with its jump list, the poster
 * display mode and the paged rank list. Every test opens Phone.StartPage first and reads state
 * from VideoViewModel.Instance() and the VideoDatabaseService tables, so sign-in, history,
 * favourites and show mode left by one test are seen by the next. Tests that change such state put
 * it back in a finally block or undo it before returning. Most tests end by requiring phone.Errors
 * to be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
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
    /// <summary>The home page's jobs: recommendations, last played, hub tiles, topics, rank list.</summary>
    [Collection("app")]
    public class HomeTests
    {
        private readonly Phone phone;
        private static VideoViewModel Vm { get { return VideoViewModel.Instance(); } }

        /// <summary>
        /// xUnit hands every class in the "app" collection the same AppFixture, so all of them
        /// drive one Phone and one running app.
        /// </summary>
        public HomeTests(AppFixture app)
        {
            phone = app.Phone;
        }

        [Fact]
        public void RecommendationsComeFromTheServerAreStoredAndOpenTheirDetail()
        {
            phone.Go(Phone.StartPage);
            string screen = phone.ScreenText();
            Assert.Contains("星河彼岸", screen);
            Assert.Contains("三分钟厨房", screen);
            // The server's reply is expected to hold seven recommendations, and the recommended
            // table must hold the same ids in the same order, which shows the list is stored
            // exactly as shown.
            Assert.Equal(7, Vm.Recommends.Count);
            var stored = VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_RECOMENDED).Select(e => e.id);
            Assert.Equal(Vm.Recommends.Select(e => e.id), stored);

            // Taps item index 3 of "@1"; the subject title asserted next pins which recommendation
            // sits at that index.
            phone.Tap("@1", 3);
            Assert.IsType<DetailPage>(phone.Page);
            Assert.Equal("纸船舰队", Vm.CurrentEpisode.subjectTitle);
            phone.Back();
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void LastPlayedResumesTheNewestHistoryEntryAtItsSavedPosition()
        {
            phone.Go(Phone.StartPage);
            // Opens recommendation index 2, starts it, lets three seconds play, then backs out of
            // the player and the detail page so LastPlayed can be checked on the main page.
            phone.Tap("@1", 2);
            phone.Tap("imageButton");
            phone.Wait(3);
            phone.Back();
            phone.Back();
            Assert.IsType<MainPage>(phone.Page);
            Assert.StartsWith("萤火歌会", Vm.LastPlayed.title);

            // Tapping the shortcut opens the player directly; the stream ending and a position of
            // at least 3 s show it resumed the same video where the earlier play stopped.
            phone.Tap("最近观看");
            Assert.IsType<VideoPlayerPage>(phone.Page);
            MediaElement media = phone.Find<MediaElement>("MediaElement");
            Assert.EndsWith("/v/70201.mp4", media.Source.ToString());
            Assert.True(media.Position >= TimeSpan.FromSeconds(3), "resumed at " + media.Position);
            phone.Back();
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void LastPlayedFallsBackToTheFirstRecommendationWithoutHistory()
        {
            phone.Go(Phone.StartPage);
            // The history is copied before it is cleared so the finally block can restore it for
            // later tests; with no history, LastPlayed must fall back to the first
            // recommendation's title.
            List<HistoryVideo> kept = Vm.HistoryVideos.ToList();
            phone.Do(() => Vm.HistoryVideos.Clear());
            try
            {
                Assert.Equal(Vm.Recommends[0].subjectTitle, Vm.LastPlayed.title);
            }
            finally
            {
                // Re-adds the kept entries in their old order, through phone.Do like the clear.
                phone.Do(() => kept.ForEach(Vm.HistoryVideos.Add));
            }
        }

        private Category Tile(int i)
        {
            return (Category)phone.Container("@2", i).DataContext;
        }

        [Fact]
        public void HubTilesShowCountsAndNicknameAndSendASignedOutUserToLogin()
        {
            phone.Go(Phone.StartPage);
            // Starting signed out makes the user tile route to the login page later in the test.
            if (UserViewModel.Instance().CurrentUser != null) phone.Do(() => UserViewModel.Instance().Logout());
            // Favouriting recommendation index 5 guarantees a non-zero favourites count; its
            // subjectId is kept so the entry can be found and removed again.
            phone.Tap("@1", 5);
            string added = Vm.CurrentEpisode.subjectId;
            phone.Bar(1);   // favourite it
            phone.Back();
            Assert.Equal(Vm.Favorites.Count.ToString(), Tile(1).Count);
            Assert.NotEqual("0", Tile(1).Count);
            // Removes only the favourite added above, by its current index in Favorites, so later
            // tests see the earlier favourites unchanged.
            phone.Do(() => Vm.DeleteFavoriteItem(Vm.Favorites.ToList().FindIndex(e => e.subjectId == added)));
            Assert.Equal(Vm.HistoryVideos.Count.ToString(), Tile(2).Count);
            // The offline tile counts finished and running downloads together, e.g. 2 downloaded
            // plus 1 downloading must show "3".
            Assert.Equal((Vm.DownloadedOfflineVideos.Count + Vm.DownloadingOfflineVideos.Count).ToString(), Tile(3).Count);

            // Signed out, tile 0 leads to LoginPage; submitting the credentials with app bar
            // button 0 lands on UserPage.
            phone.Tap("@2", 0);
            Assert.IsType<LoginPage>(phone.Page);
            phone.Type("NameTextBox", "home@mail.test");
            phone.Type("CodeTextBox", "home2012");
            phone.Bar(0);
            Assert.IsType<UserPage>(phone.Page);
            // While signed in, tile 0 carries the nickname and opens UserPage; the finally logs
            // out even when an assertion fails, so the session does not leak into other tests.
            try
            {
                phone.Go(Phone.StartPage);
                Assert.Equal("阿家", Tile(0).Title);
                phone.Tap("@2", 0);
                Assert.IsType<UserPage>(phone.Page);
                phone.Go(Phone.StartPage);
                phone.Tap("@2", 1);
                Assert.IsType<FavoritePage>(phone.Page);
                phone.Go(Phone.StartPage);
                phone.Tap("@2", 3);
                Assert.IsType<OfflineVideoPage>(phone.Page);
            }
            finally
            {
                phone.Do(() => UserViewModel.Instance().Logout());
            }
            phone.Go(Phone.StartPage);
            // After logout, tile 0 must show its signed-out title again.
            Assert.Equal("个人", Tile(0).Title);
            Assert.Empty(phone.Errors);
        }

        /// <summary>
        /// Scans every presenter row index and keeps those whose container is bound to data; last
        /// picks the final row, used as the topic's footer, first picks its header row. First and
        /// Last throw if no row is bound to data.
        /// </summary>
        private int Row(LongListSelector list, object data, bool last)
        {
            var rows = Enumerable.Range(0, list.Presenter.Items.Count).Where(i => phone.Container("TopicSelector", i).DataContext == data);
            return last ? rows.Last() : rows.First();
        }

        private Grid Footer(LongListSelector list, object topic)
        {
            // The container at that row is either the footer Grid itself or wraps it as its first
            // visual child; both shapes return the Grid whose Visibility and Tag the test reads.
            FrameworkElement c = phone.Container("TopicSelector", Row(list, topic, true));
            return c as Grid ?? (Grid)System.Windows.Media.VisualTreeHelper.GetChild(c, 0);
        }

        [Fact]
        public void TopicsFoldUnfoldJumpAndOpenTheTopicsPageAtTheTappedTopic()
        {
            phone.Go(Phone.StartPage);
            phone.Select("mainPagePivot", 1);
            LongListSelector list = phone.Find<LongListSelector>("TopicSelector");
            // Topic "4" holds more items than the limit and is cut to it while folded; topic "1"
            // stays under the limit.
            Topic<Episode> big = Vm.Topics.First(t => t.id == "4"), small = Vm.Topics.First(t => t.id == "1");
            Assert.Equal(Constant.LIMIT_TOPIC_ITEM_ITEMLIST_COUNT, big.Count);
            // the footer shows only where the topic holds more than the limit
            Assert.Equal(Visibility.Collapsed, Footer(list, small).Visibility);
            Assert.Equal(Visibility.Visible, Footer(list, big).Visibility);
            // The title asserted absent here sits past the limit in topic "4", so it only appears
            // once the topic unfolds.
            Assert.DoesNotContain("百问百答", phone.ScreenText());
            Assert.Contains("查看更多", phone.ScreenText());

            // Tapping the footer unfolds topic "4" to all nine items and sets the footer Tag to
            // "unfold"; a second tap folds it back to the limit and restores the footer's first
            // text.
            phone.Tap("TopicSelector", Row(list, big, true));
            Assert.Equal(9, big.Count);
            Assert.Equal("unfold", Footer(list, big).Tag);
            Assert.Contains("百问百答", phone.ScreenText());
            Assert.Contains("收起", phone.ScreenText());
            phone.Tap("TopicSelector", Row(list, big, true));
            Assert.Equal(Constant.LIMIT_TOPIC_ITEM_ITEMLIST_COUNT, big.Count);
            Assert.Contains("查看更多", phone.ScreenText());

            // the jump list: selecting a header opens it, picking a group closes it
            phone.Select("TopicSelector", Row(list, small, false));
            // With the jump list open, container 3 must be bound to topic "4"; tapping container 1
            // picks a group and closes the list on that group's items.
            Assert.Same(big, phone.Container("TopicSelector", 3).DataContext);
            phone.Tap("TopicSelector", 1);
            Assert.Contains("迷雾公寓", phone.ScreenText());
            // Back with the jump list open closes it and the app stays
            phone.Select("TopicSelector", Row(list, small, false));
            phone.Back();
            // IsClosed staying false shows Back was consumed by the jump list and did not leave
            // the app.
            Assert.False(phone.IsClosed);
            Assert.Contains("迷雾公寓", phone.ScreenText());

            // Tapping the header of the third topic opens TopicsPage on pivot index 2, matching
            // its position in Vm.Topics, with its name plus "*" and its first item on screen.
            Topic<Episode> third = Vm.Topics[2];
            phone.Tap("TopicSelector", Row(list, third, false));
            Assert.IsType<TopicsPage>(phone.Page);
            Assert.Equal(2, phone.Find<Pivot>("TopicsPivot").SelectedIndex);
            Assert.Contains(third.name + "*", phone.ScreenText());
            Assert.Contains(third[0].subjectTitle, phone.ScreenText());
            phone.Back();
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void TopicsShowAsPostersWhileSettingsChooseThem()
        {
            phone.Go(Phone.StartPage);
            phone.Select("mainPagePivot", 1);
            // App bar menu item 0 opens the settings, where ShowModeListBox index 1 selects
            // posters and index 0 the plain list.
            phone.BarMenu(0);
            try
            {
                phone.Select("ShowModeListBox", 1);
                phone.Back();
                Image poster = phone.Find<Image>("PosterImage");
                // The poster's source must be the address VerticalBigImageConverter builds from
                // the same bound item, so posters go through that converter.
                Assert.Equal(new VerticalBigImageConverter().Convert(poster.DataContext, null, null, null), ((BitmapImage)poster.Source).UriSource.OriginalString);
                phone.BarMenu(0);
                phone.Select("ShowModeListBox", 0);
                phone.Back();
                Assert.Null(phone.Find("PosterImage"));
                Assert.Contains(Vm.Topics[0][0].subjectTitle, phone.ScreenText());
            }
            finally
            {
                // ShowMode lives on the shared view model, so it is reset to 0 even if an
                // assertion above fails.
                phone.Do(() => Vm.ShowMode = 0);
            }
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void RankListLoadsCachesPagesOnAndEndsWithNoMore()
        {
            phone.Go(Phone.StartPage);
            phone.Select("mainPagePivot", 2);
            // Passing true forces a fresh load; the first page fills exactly SCREEN_COUNT rows and
            // the rank-list table caches the same ids in the same order.
            phone.Do(() => Vm.GetEpisodeRankList(true));
            ListBox list = phone.Find<ListBox>("ListBox");
            Assert.Equal(Constant.SCREEN_COUNT, list.Items.Count);
            var cached = VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABLENAME_RANKLIST).Select(e => e.id);
            Assert.Equal(list.Items.Cast<Episode>().Select(e => e.id), cached);

            // Scrolling to the end fetches a second full page, and LoadOver stays hidden while
            // more may follow.
            phone.End("ListBox");
            Assert.Equal(2 * Constant.SCREEN_COUNT, list.Items.Count);
            Assert.Equal(Visibility.Collapsed, phone.Find("LoadOver").Visibility);
            // Keeps scrolling until LoadOver shows, capped at 20 more pages so the test ends even
            // if it never does.
            for (int i = 0; i < 20 && phone.Find("LoadOver").Visibility != Visibility.Visible; i++) phone.End("ListBox");
            Assert.Equal(Visibility.Visible, phone.Find("LoadOver").Visibility);
            Assert.Equal(Visibility.Collapsed, phone.Find("GettingMore").Visibility);
            // The last page is partial, so the total is no multiple of SCREEN_COUNT: were
            // SCREEN_COUNT 10, 47 rows would pass and 50 would fail; the Distinct check rules out
            // any episode repeated across pages.
            Assert.NotEqual(0, list.Items.Count % Constant.SCREEN_COUNT);
            Assert.True(list.Items.Count > 2 * Constant.SCREEN_COUNT);
            Assert.Equal(list.Items.Count, list.Items.Cast<Episode>().Select(e => e.id).Distinct().Count());
            Assert.Contains("已经到底了", phone.ScreenText());
            Assert.Empty(phone.Errors);
        }
    }
}
