/*
 * Drives the search page opened from the home app bar: typed hints, results split between movies
 * and entertainment, paging to the end, blank and unmatched queries, hot words and the search
 * history. Search types text and presses Enter, and results are read from the SearchMovies and
 * SearchEntertainments collections of VideoViewModel.Instance().
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using PhoneHost;
using TalmeTra.ViewModel;
using TalmeTra.Views;
using Xunit;

namespace TalmeTra.Tests
{
    [Collection("app")]
    public class SearchTests
    {
        private readonly Phone phone;
        private static VideoViewModel Vm { get { return VideoViewModel.Instance(); } }

        public SearchTests(AppFixture app) { phone = app.Phone; }

        private void OpenSearch()
        {
            phone.Go(Phone.StartPage);
            phone.Bar(0);
            Assert.IsType<SearchPage>(phone.Page);
        }

        private void Search(string text)
        {
            phone.Type("searchTextBox", text);
            phone.Enter("searchTextBox");
        }

        [Fact]
        public void SearchShowsHintsSplitsResultsPagesAndOpensOne()
        {
            OpenSearch();
            // Typing one character, without Enter, fills keywordList with hints that include a
            // full title.
            phone.Type("searchTextBox", "星");
            Assert.Contains("星河彼岸", phone.Find<ListBox>("keywordList").Items.Cast<Model.KeyWord>().Select(k => k.keyword));
            phone.Enter("searchTextBox");
            // The first page brings 20 results across both lists, and no item with categoryId "7"
            // lands in SearchMovies.
            Assert.Equal(20, Vm.SearchMovies.Count + Vm.SearchEntertainments.Count);
            Assert.Contains(Vm.SearchEntertainments, e => e.subjectTitle == "星秀场");
            Assert.DoesNotContain(Vm.SearchMovies, e => e.categoryId == "7");

            // The next page adds only 2 and hides GettingMore; one more End shows LoadOver.
            phone.End("@1");
            Assert.Equal(22, Vm.SearchMovies.Count + Vm.SearchEntertainments.Count);
            Assert.Equal(Visibility.Collapsed, phone.Find<Grid>("GettingMore").Visibility);
            phone.End("@1");
            Assert.Equal(Visibility.Visible, phone.Find<Grid>("LoadOver").Visibility);

            phone.Tap("@1", 0);
            Assert.IsType<DetailPage>(phone.Page);
            Assert.Contains("星河彼岸", phone.ScreenText());
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void ABlankQueryDoesNothingAndNoMatchShowsTheNotice()
        {
            OpenSearch();
            // A whitespace-only query starts no search, so neither the pivot nor the loading grid
            // appears.
            Search("   ");
            Assert.Equal(Visibility.Collapsed, phone.Find<Pivot>("searchPivot").Visibility);
            Assert.Equal(Visibility.Collapsed, phone.Find<Grid>("loadingGrid").Visibility);

            // An unmatched query leaves both lists empty and shows the notice.
            Search("无此影片");
            Assert.Empty(Vm.SearchMovies);
            Assert.Empty(Vm.SearchEntertainments);
            Assert.Equal(Visibility.Visible, phone.Find<TextBlock>("serachResult").Visibility);
        }

        [Fact]
        public void AHotWordOrAHintSearchesAtOnce()
        {
            OpenSearch();
            // Tapping a hot word fills the box with it and searches at once.
            phone.Tap("纸");
            Assert.Equal("纸", phone.Find<TextBox>("searchTextBox").Text);
            Assert.Contains(Vm.SearchMovies, e => e.subjectTitle == "纸船舰队");

            phone.Type("searchTextBox", "厨");
            // Picking hint 0 fills the full title, searches, and switches the pivot to index 1,
            // where the single entertainment result sits.
            phone.Select("keywordList", 0);
            Assert.Equal("谁是厨神", phone.Find<TextBox>("searchTextBox").Text);
            Assert.Equal(1, phone.Find<Pivot>("searchPivot").SelectedIndex);
            Assert.Single(Vm.SearchEntertainments);
        }

        [Fact]
        public void HistoryKeepsTheLatestSearchesFirstWithoutRepeatsUpToItsCap()
        {
            OpenSearch();
            // Twelve distinct searches leave 词11 down to 词2 newest first; repeating 词5 moves it to
            // the front without a copy, so the list reads 词5, 词11, 词10 … 词2, ten entries with 词0
            // and 词1 dropped.
            for (int i = 0; i < 12; i++) Search("词" + i);
            Search("词5");
            // Tapping the empty box shows the history in keywordList.
            phone.Tap("searchTextBox");
            var shown = phone.Find<ListBox>("keywordList").Items.Cast<Model.KeyWord>().Select(k => k.keyword).ToList();
            Assert.Equal(Visibility.Visible, phone.Find<ListBox>("keywordList").Visibility);
            Assert.Equal(new[] { "词5", "词11", "词10" }, shown.Take(3));
            Assert.Single(shown, "词5");
            Assert.Equal(10, shown.Count);   // 只能存放十条
            Assert.DoesNotContain("词0", shown);
        }
    }
}
