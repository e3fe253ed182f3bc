/*
 * Opens title detail pages through the shared Phone and asserts on list counts, item templates,
 * visibility and app bar state. It also covers favourites, which are kept in the VideoViewModel
 * singleton. Small helpers read controls by name: Items counts an ItemsControl's items, Shows
 * tests visibility and Button reads an app bar icon button. Favourites persist across tests, so
 * tests that add them remove them by subjectId at the end. The deletion test removes all
 * favourites before it starts.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneHost;
using TalmeTra.Utility;
using TalmeTra.ViewModel;
using TalmeTra.Views;
using TalmeTra.Views.CustomControl;
using Xunit;

namespace TalmeTra.Tests
{
    /// <summary>The title detail page, a related title in place, favourites.</summary>
    [Collection("app")]
    public class DetailTests
    {
        private readonly Phone phone;

        public DetailTests(AppFixture app)
        {
            phone = app.Phone;
        }

        private int Items(string list) { return phone.Find<ItemsControl>(list).Items.Count; }
        private bool Shows(string name) { return phone.Find(name).Visibility == Visibility.Visible; }
        /// <summary>
        /// The index follows the order of the page's ApplicationBar. The tests use 0 for the cache
        /// button and 1 for the favourite button.
        /// </summary>
        private ApplicationBarIconButton Button(int i) { return (ApplicationBarIconButton)phone.Page.ApplicationBar.Buttons[i]; }

        private void Open(string subjectId)
        {
            phone.Go("/Views/DetailPage.xaml?subjectId=" + subjectId);
            Assert.IsType<DetailPage>(phone.Page);
        }

        private void AddFavourite(string subjectId)
        {
            Open(subjectId);
            phone.Bar(1);
        }

        private void RemoveFavourites(params string[] subjectIds)
        {
            var favourites = VideoViewModel.Instance().Favorites;
            foreach (string id in subjectIds)
            {
                // The index is looked up again for each id, because each deletion shifts the
                // entries after it. An id that is not saved gives -1 and is skipped.
                int at = favourites.ToList().FindIndex(e => e.subjectId == id);
                if (at >= 0) phone.Do(() => VideoViewModel.Instance().DeleteFavoriteItem(at));
            }
        }

        [Fact]
        public void OpeningATitleFromHomeShowsItsDetailsEpisodesReviewsAndRelatedTitles()
        {
            phone.Go(Phone.StartPage);
            // The first item of the home list opens that title's DetailPage.
            phone.Tap("@1", 0);
            Assert.IsType<DetailPage>(phone.Page);
            string screen = phone.ScreenText();
            Assert.Contains("星河彼岸", screen);
            // The mark stays hidden and the cache button stays enabled for a title that may be
            // downloaded.
            Assert.False(Shows("_markTextBlock"));
            Assert.True(Button(0).IsEnabled);
            // A single-video title uses the list item template. Series use the grid template, as
            // the next test shows.
            Assert.Same(phone.Page.Resources["VideoListItemTemplate"], phone.Find<ListBox>("VideoListListBox").ItemTemplate);
            Assert.Equal(1, Items("VideoListListBox"));
            Assert.Equal(3, Items("WanderfulReviewListBox"));
            Assert.False(Shows("NotDataGrid"));
            Assert.Equal(10, Items("RecommendListBox"));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void ASeriesShowsTilesPagedToItsTotalAndATitleWithoutReviewsSaysSo()
        {
            Open("204");
            // Series 204 shows 20 tiles first. Reaching the end loads up to its total of 24, and a
            // further End adds none.
            Assert.Same(phone.Page.Resources["VideoGridItemTemplate"], phone.Find<ListBox>("VideoListListBox").ItemTemplate);
            Assert.Equal(20, Items("VideoListListBox"));
            phone.End("VideoListListBox");
            Assert.Equal(24, Items("VideoListListBox"));
            phone.End("VideoListListBox");
            Assert.Equal(24, Items("VideoListListBox"));
            // Pivot item 2 holds the reviews. With none, the no-data grid and its notice are
            // shown.
            phone.Select("DetailPagePivot", 2);
            Assert.True(Shows("NotDataGrid"));
            Assert.Contains("暂无点评", phone.ScreenText());
        }

        [Fact]
        public void ALongReviewExpandsOnATapAndFoldsOnTheNext()
        {
            Open("1701");
            phone.Select("DetailPagePivot", 2);
            // Finds the review's ScrollableTextBlock inside the first item's container before the
            // tap changes it.
            ScrollableTextBlock review = Descendant<ScrollableTextBlock>(phone.Container("WanderfulReviewListBox", 0));
            phone.Tap("WanderfulReviewListBox", 0);
            // The wait lets the expand take effect before Tag and MaxHeight are read.
            phone.Wait(1);
            Assert.Equal("IsExpand", review.Tag);
            Assert.True(review.MaxHeight > Constant.TEXT_NORMAL_MAXHEIGHT);
            phone.Tap("WanderfulReviewListBox", 0);
            phone.Wait(1);
            Assert.Equal("IsNotExpand", review.Tag);
            Assert.Equal(Constant.TEXT_NORMAL_MAXHEIGHT, review.MaxHeight);
        }

        private static T Descendant<T>(DependencyObject root) where T : class
        {
            // Depth-first search of the visual tree. The root itself counts, and the first match
            // found is returned, or null if there is none.
            if (root is T) return root as T;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                T found = Descendant<T>(VisualTreeHelper.GetChild(root, i));
                if (found != null) return found;
            }
            return null;
        }

        [Fact]
        public void ATitleThatMayNotBeDownloadedSaysSoAndDisablesTheCacheButton()
        {
            Open("112");
            Assert.True(Shows("_markTextBlock"));
            Assert.Contains("此视频受版权限制,无法缓存", phone.ScreenText());
            Assert.False(Button(0).IsEnabled);
        }

        [Fact]
        public void RelatedTitlesArePagedUpToTheirCap()
        {
            Open("1701");
            Assert.Equal(10, Items("RecommendListBox"));
            // Two Ends grow the list from 10 to 30. A third End stays at 30, the cap.
            phone.End("RecommendListBox");
            phone.End("RecommendListBox");
            Assert.Equal(30, Items("RecommendListBox"));
            phone.End("RecommendListBox");
            Assert.Equal(30, Items("RecommendListBox"));
        }

        [Fact]
        public void AnUnknownTitleShowsTheNetworkErrorAndLoadsNothing()
        {
            // The wait lets earlier notices settle. Counting Shown then leaves only the notices
            // from this navigation.
            phone.Wait(2);
            int shown = phone.Shown.Count;
            Open("999999");
            Assert.Contains(phone.Shown.Skip(shown), s => s.Contains("无法连接服务器"));
            Assert.Equal(0, Items("VideoListListBox"));
            Assert.Equal(0, Items("RecommendListBox"));
        }

        [Fact]
        public void TappingARelatedTitleReloadsThePageForItWithItsOwnFavouriteAndPinState()
        {
            AddFavourite("101");
            // Once the title is saved, the favourite button is disabled. Menu item 0 pins a tile
            // for the title.
            Assert.False(Button(1).IsEnabled);
            phone.BarMenu(0);
            ShellTile tile = Phone.Tiles().Single(t => t.NavigationUri.ToString() == "/Views/DetailPage.xaml?subjectId=101");
            phone.Select("DetailPagePivot", 3);
            // Selecting a related title reloads DetailPage in place: the pivot returns to 0, and
            // 103 brings its own reviews (none) and its own favourite and pin state. 103 is
            // neither saved nor pinned, so both are enabled.
            phone.Select("RecommendListBox", 1);
            Assert.IsType<DetailPage>(phone.Page);
            Assert.Equal(0, phone.Find<Pivot>("DetailPagePivot").SelectedIndex);
            Assert.Equal("103", VideoViewModel.Instance().CurrentEpisode.subjectId);
            Assert.Contains("雨巷追风", phone.ScreenText());
            Assert.Equal(10, Items("RecommendListBox"));
            Assert.Equal(0, Items("WanderfulReviewListBox"));
            Assert.True(Button(1).IsEnabled);
            Assert.True(((ApplicationBarMenuItem)phone.Page.ApplicationBar.MenuItems[0]).IsEnabled);
            // Removes the tile and the favourite so later tests see neither.
            tile.Delete();
            RemoveFavourites("101");
        }

        [Fact]
        public void FavouritesAddedOnDetailPagesAreListedNewestFirstAndOpenOrPlay()
        {
            AddFavourite("102");
            Assert.Contains(phone.Shown, s => s.Contains("#午夜面包店#已经加入收藏夹"));
            AddFavourite("201");
            phone.Go(Phone.StartPage);
            int count = VideoViewModel.Instance().Favorites.Count;
            // Home shows the favourites count next to its label.
            Assert.Contains("TextBlock \"收藏\" | TextBlock \"" + count + "\"", phone.ScreenText());
            phone.Tap("@2", 1);
            Assert.IsType<FavoritePage>(phone.Page);
            string screen = phone.ScreenText();
            // Newest first: 201 was added after 102, so it is listed above it.
            Assert.True(screen.IndexOf("青石巷人家") < screen.IndexOf("午夜面包店"));
            // Bar button 0 enters selection mode.
            phone.Bar(0);
            phone.Tap("ItemList", 0, "PlayImage");   // in selection mode: selects the row only
            // Back leaves selection mode without leaving the page, so the next tap on row 1 opens
            // the title.
            phone.Back();
            phone.Tap("ItemList", 1);
            Assert.IsType<DetailPage>(phone.Page);
            Assert.Contains("午夜面包店", phone.ScreenText());
            phone.Back();
            // Outside selection mode, tapping the play image plays the title instead of opening
            // it.
            phone.Tap("ItemList", 0, "PlayImage");
            Assert.IsType<VideoPlayerPage>(phone.Page);
            Assert.Equal("201", VideoViewModel.Instance().CurrentVideo.SubjectId);
            phone.Back();
            RemoveFavourites("102", "201");
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void SavingATitleTwiceKeepsOneAndTheDetailPageOffersNoSecondAdd()
        {
            AddFavourite("106");
            int count = VideoViewModel.Instance().Favorites.Count;
            // Saving directly again must not add a second entry.
            phone.Do(() => VideoViewModel.Instance().SaveCurrentItemToFavorite());
            Assert.Equal(count, VideoViewModel.Instance().Favorites.Count);
            Open("106");
            Assert.False(Button(1).IsEnabled);
            RemoveFavourites("106");
        }

        [Fact]
        public void FavouritesAreDeletedBySelectionByHoldOrAllAfterAskingFirst()
        {
            phone.Go("/Views/FavoritePage.xaml");
            // Starts with no favourites. Delete-all on an empty list then shows no box at all,
            // which the unchanged Shown count checks.
            phone.Do(() => VideoViewModel.Instance().DeleteAllFavoriteItem());
            int shown = phone.Shown.Count;
            phone.Bar(1);
            Assert.Equal(shown, phone.Shown.Count);
            AddFavourite("104");
            AddFavourite("105");
            AddFavourite("107");
            phone.Go("/Views/FavoritePage.xaml");
            Assert.Equal(3, Items("ItemList"));

            phone.Bar(0);
            // Checks row 1, the middle entry of 107, 105, 104, in selection mode.
            phone.Check("ItemList", true, 1);
            // The first delete is declined and all 3 remain. The second removes the checked 105.
            phone.Answer(false);
            phone.Bar(2);
            Assert.Equal(3, Items("ItemList"));
            phone.Bar(2);
            Assert.Contains("您确定要删除选中项吗？", phone.Shown.Last());
            Assert.Equal(new[] { "107", "104" }, VideoViewModel.Instance().Favorites.Select(e => e.subjectId));

            // Holding row 0 and choosing menu item 0 removes 107, leaving only 104.
            phone.Hold("ItemList", 0);
            phone.Menu(0);
            Assert.Equal(new[] { "104" }, VideoViewModel.Instance().Favorites.Select(e => e.subjectId));

            // Delete-all is declined first. The next press empties the list, and home then counts
            // 0.
            phone.Answer(false);
            phone.Bar(1);
            Assert.Equal(1, Items("ItemList"));
            phone.Bar(1);
            Assert.Contains("您确定要删除所有项吗？", phone.Shown.Last());
            Assert.Equal(0, Items("ItemList"));
            phone.Go(Phone.StartPage);
            Assert.Contains("TextBlock \"收藏\" | TextBlock \"0\"", phone.ScreenText());
        }
    }
}
