/*
 * Drives the channel pages through the shared Phone and checks both the screen text and the lists
 * of the VideoViewModel singleton. Each test navigates, taps, selects pivot items and scrolls
 * lists to their end, then asserts on what is shown. The view model is one instance shared by
 * every test, so OpenChannel and Dispose both clear CurrentChannel; otherwise a filter or an
 * unknown channel from one test would still be current in the next. InOrder checks list order by
 * finding where quoted titles appear in the screen text, without reading the list controls.
 */
using System;
using System.Linq;
using Microsoft.Phone.Controls.Primitives;
using PhoneHost;
using TalmeTra.ViewModel;
using TalmeTra.Views;
using Xunit;

namespace TalmeTra.Tests
{
    /// <summary>A channel's three lists, its filters, the news channel and the original shows.</summary>
    [Collection("app")]
    public class ChannelsTests : IDisposable
    {
        /// <summary>
        /// The one Phone that AppFixture starts. Tests in the "app" collection share it and never
        /// run in parallel, so each test navigates to its own starting page instead of assuming
        /// one.
        /// </summary>
        private readonly Phone phone;

        public ChannelsTests(AppFixture app)
        {
            phone = app.Phone;
        }

        // No filtered or unknown channel is left current for the other tests.
        public void Dispose()
        {
            // xUnit calls Dispose after each test on its own instance of this class, so this reset
            // runs even when an assertion fails.
            phone.Do(() => VideoViewModel.Instance().CurrentChannel = null);
        }

        // The channel tab of MainPage, with no channel left current by another test.
        void OpenChannel(int item)
        {
            // Going to the start page first makes the pivot and the list exist wherever the last
            // test left the app.
            phone.Go(Phone.StartPage);
            phone.Do(() => VideoViewModel.Instance().CurrentChannel = null);
            // Item is an index into the list on pivot item 3. The tests use 0 for the first
            // channel, 4 for news and 5 for the original shows.
            phone.Select("mainPagePivot", 3);
            phone.Tap("@1", item);
        }

        static void InOrder(string screen, params string[] texts)
        {
            // Screen text quotes each entry, so searching for the quoted form matches whole
            // entries only, not a longer title that contains the text. Each position is the first
            // occurrence, or -1 when the text is absent.
            int[] at = texts.Select(t => screen.IndexOf("\"" + t + "\"", StringComparison.Ordinal)).ToArray();
            // A missing text fails here. Without this check, -1 would sort first and could pass
            // the order check.
            Assert.DoesNotContain(-1, at);
            // The order holds only if the positions are already ascending. For example, positions
            // 10, 40, 25 sort to 10, 25, 40, so the comparison fails.
            Assert.Equal(at.OrderBy(i => i), at);
        }

        [Fact]
        public void AChannelListsNewestHottestAndTopRatedAndPagesAtTheEnd()
        {
            OpenChannel(0);
            Assert.IsType<ChannelPage>(phone.Page);
            string newest = phone.ScreenText();
            InOrder(newest, "星河彼岸", "午夜面包店", "橙色电车");
            // This title lies past the first page of newest entries, so it appears only after
            // paging.
            Assert.DoesNotContain("海风与猫", newest);

            // Reaching the end loads the next page, giving 14 entries in all. A second End finds
            // no more and shows the end notice.
            phone.End("ChannelNewests");
            Assert.Contains("海风与猫", phone.ScreenText());
            Assert.Equal(14, VideoViewModel.Instance().ChannelNewests.Count);
            phone.End("ChannelNewests");
            Assert.Contains("已经到底了", phone.ScreenText());

            phone.Select("ChannelPagePivot", 1);
            InOrder(phone.ScreenText(), "星河彼岸", "雨巷追风");
            phone.Select("ChannelPagePivot", 2);
            phone.End("ChannelScores");
            Assert.Equal(14, VideoViewModel.Instance().ChannelScores.Count);
            // Every top-rated entry must belong to category "1", the channel that item 0 opens.
            Assert.True(VideoViewModel.Instance().ChannelScores.All(e => e.categoryId == "1"));

            phone.Tap("ChannelScores", 1);
            Assert.IsType<DetailPage>(phone.Page);
            Assert.Contains("纸飞机的夏天", phone.ScreenText());
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void TheFilterReloadsTheChannelWithTheChosenTypeAndCancelKeepsIt()
        {
            OpenChannel(0);
            phone.Tap("CategoryButton");
            Assert.IsType<CategoryRetrievePage>(phone.Page);
            LoopingSelector types = phone.Find<LoopingSelector>("typeSelector");
            Assert.Equal("全部", types.DataSource.SelectedItem);
            // Stepping back from the first entry wraps the looping selector to its last entry.
            phone.Select("typeSelector", -1); // loops from the first entry to the last
            Assert.Equal("科幻", types.DataSource.SelectedItem);

            // Bar button 0 applies the filter. The reloaded channel shows the summary as
            // type/area/year.
            phone.Bar(0);
            Assert.IsType<ChannelPage>(phone.Page);
            string screen = phone.ScreenText();
            Assert.Contains("\"科幻/全部/全部\"", screen);
            InOrder(screen, "星河彼岸", "第七颗星");
            Assert.DoesNotContain("午夜面包店", screen);
            // The titles are sorted before comparing, so this checks which hottest entries remain,
            // whatever their order.
            Assert.Equal(new[] { "星河彼岸", "第七颗星" }, VideoViewModel.Instance().ChannelHotests.Select(e => e.subjectTitle).OrderBy(t => t));

            phone.Tap("CategoryButton");
            phone.Select("yearsSelector", 1);
            // Bar button 1 cancels, so the year just picked is dropped and the earlier filter
            // stays.
            phone.Bar(1);
            Assert.IsType<ChannelPage>(phone.Page);
            Assert.Contains("\"科幻/全部/全部\"", phone.ScreenText());

            phone.Back(); // the filter page and the channel it replaced are gone from the back stack
            Assert.IsType<MainPage>(phone.Page);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void AFilterThatMatchesNothingShowsTheEmptyNotice()
        {
            OpenChannel(0);
            Assert.DoesNotContain("暂无数据", phone.ScreenText());
            phone.Tap("CategoryButton");
            // Picks type 1, area 3 and year 1. This combination has no titles, so every list is
            // empty.
            phone.Select("typeSelector", 1);
            phone.Select("areasSelector", 3);
            phone.Select("yearsSelector", 1);
            phone.Bar(0);
            string screen = phone.ScreenText();
            Assert.Contains("\"喜剧/美国/2012\"", screen);
            Assert.Contains("暂无数据", screen);
            Assert.Empty(VideoViewModel.Instance().ChannelNewests);
        }

        [Fact]
        public void AnUnknownChannelShowsTheNetworkErrorAndNoEmptyNotice()
        {
            // Waiting lets earlier notices settle. Counting Shown afterwards means only notices
            // from this navigation are inspected.
            phone.Wait(2);
            int shown = phone.Shown.Count;
            phone.Go("/Views/ChannelPage.xaml?channelId=99");
            Assert.Contains(phone.Shown.Skip(shown), s => s.Contains("无法连接服务器"));
            Assert.DoesNotContain("暂无数据", phone.ScreenText());
            // Because the load failed, the filter button stays disabled.
            Assert.False(phone.Find<System.Windows.Controls.Button>("CategoryButton").IsEnabled);
        }

        [Fact]
        public void TheNewsChannelOpensAClipThatPlaysAndShares()
        {
            OpenChannel(4);
            string newest = phone.ScreenText();
            InOrder(newest, "城市夜跑节周末开跑", "新图书馆正式开放");
            Assert.Throws<InvalidOperationException>(() => phone.Tap("CategoryButton")); // no filters for news
            phone.End("ChannelNewests");
            Assert.Contains("篮球联赛决赛前瞻", phone.ScreenText());

            phone.Select("ChannelPagePivot", 1);
            phone.Tap("ChannelHotests", 0);
            Assert.IsType<NewsDetailPage>(phone.Page);
            Assert.Contains("电影节片单公布", phone.ScreenText());
            // A news clip has exactly one video entry.
            Assert.Single(VideoViewModel.Instance().VideoInfos);

            // Shown is counted first so the SMS notice is looked for only among entries added
            // after this point.
            int shown = phone.Shown.Count;
            phone.Bar(0);
            phone.Tap("短信分享");
            Assert.Contains(phone.Shown.Skip(shown), s => s.StartsWith("SMS") && s.Contains("#电影节片单公布#"));

            phone.Select("DetailPagePivot", 1);
            phone.Tap("VideoListListBox", 0);
            Assert.IsType<VideoPlayerPage>(phone.Page);
            // The player's screen text carries the clip's address path.
            Assert.Contains("/v/n9007.mp4", phone.ScreenText());
            phone.Back();
            Assert.IsType<NewsDetailPage>(phone.Page);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void AnOriginalShowOpensWithTheEpisodesOfItsOwnList()
        {
            phone.Go(Phone.StartPage);
            phone.Select("mainPagePivot", 3);
            // Item 5 opens OriginalListPage rather than ChannelPage.
            phone.Tap("@1", 5);
            Assert.IsType<OriginalListPage>(phone.Page);
            string list = phone.ScreenText();
            InOrder(list, "三分钟厨房", "末班车", "办公室冷笑话", "再见小城");
            Assert.Contains("集数：更新至6集", list);

            phone.Tap("@1", 1);
            Assert.IsType<DetailPage>(phone.Page);
            // The episode address is the original-videos listing for aid 802, so the episodes come
            // from this show's own list.
            Assert.Equal("http://app.video.example/client/tv/originalvideos.action?aid=802", VideoViewModel.Instance().CurrentEpisode.vurl);
            phone.Select("DetailPagePivot", 1);
            string episodes = phone.ScreenText();
            // Only episodes 1 to 3 of this show may be listed; episode 4 must be absent.
            InOrder(episodes, "末班车第1集", "末班车第3集");
            Assert.DoesNotContain("末班车第4集", episodes);
            Assert.Empty(phone.Errors);
        }
    }
}
