/*
 * Runs the video search: while the box has focus, typed text fetches suggestions from
 * VideoViewModel.GetKeyWords into an animated drop-down list, and Enter, a chosen suggestion or a
 * hot-word button starts VideoViewModel.Search on page 1. Each search callback shows the result
 * pivot and AdjustPivotItem picks the tab that has results. ListBox_Loaded hooks the result list's
 * ScrollViewer visual states so that pulling past the bottom asks for the next page, and scrolling
 * again hides the end-of-results marker. The _isTyping flag gates suggestion lookups, and the
 * query text survives leaving the page through the page State dictionary.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TalmeTra.Model;
using TalmeTra.ViewModel;
using TalmeTra.Utility;
using System.Windows.Controls.Primitives;

namespace TalmeTra.Views
{
    public partial class SearchPage : PhoneApplicationPage
    {
        /// <summary>
        /// Scroll parts of the most recently loaded result list, looked up in ListBox_Loaded.
        /// </summary>
        ScrollBar sb;
        ScrollViewer sv;
        public SearchPage()
        {
            InitializeComponent();
            this.DataContext = VideoViewModel.Instance();
        }

        bool isNewInstance = true;
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (isNewInstance)
            {
                // State holds the text that OnNavigatedFrom saved, so returning to the page puts
                // the last query back in the box.
                if (this.State.ContainsKey("searchText"))
                {
                    this.searchTextBox.Text = (string)this.State["searchText"];
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Clearing the flag first means the Text assignment in OnNavigatedTo on return raises
            // TextChanged without fetching suggestions.
            _isTyping = false;
            // A Back navigation leaves the page for good, so the text is only saved when
            // navigating forward, for example to DetailPage.
            if (e.NavigationMode != NavigationMode.Back)
            {
                State["searchText"] = this.searchTextBox.Text;
            }
        }

        public void AdjustPivotItem()
        {
            // The no-results label is only shown here; each search path collapses it again before
            // it starts.
            if (VideoViewModel.Instance().SearchMovies.Count == 0 && VideoViewModel.Instance().SearchEntertainments.Count == 0)
            {
                serachResult.Visibility = Visibility.Visible;
            }
            // Movies win over entertainment: with 0 movies and 3 entertainment results the pivot
            // goes to tab 1, and with none at all it stays on tab 0.
            if (VideoViewModel.Instance().SearchMovies.Count > 0)
            {
                searchPivot.SelectedIndex = 0;
            }
            else if (VideoViewModel.Instance().SearchEntertainments.Count > 0)
            {
                searchPivot.SelectedIndex = 1;
            }
            else
            {
                searchPivot.SelectedIndex = 0;
            }
        }

        private bool _isTyping = false;
        private void onTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Selecting all the text lets the user's first keystroke replace the old query.
            tb.Select(0, tb.Text.Length);
            _isTyping = true;
            loadingGrid.Visibility = Visibility.Collapsed;

            // Suggestions that are already loaded reappear on focus without a new lookup.
            if (VideoViewModel.Instance().KeyWords.Count > 0)
            {
                ShowKeywordList();
            }
        }

        private void onSearchTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            HideKeywordList();
            _isTyping = false;

            // Hot words come back only when the box is left empty; otherwise the last results keep
            // the space.
            if (string.IsNullOrEmpty(searchTextBox.Text.Trim()))
            {
                hotWordsListBox.Visibility = Visibility.Visible;
            }
        }

        private void ShowKeywordList()
        {
            // Returning when already visible keeps the open animation from restarting from zero.
            if(keywordList.Visibility == Visibility.Visible)
                return;

            // The list is made visible and the hot words are hidden before the height grows from 0
            // to 180 over 300 ms.
            keywordList.Visibility = Visibility.Visible;
            hotWordsListBox.Visibility = Visibility.Collapsed;
            Storyboard s = new Storyboard();
            DoubleAnimation a = new DoubleAnimation
            {
                From = 0,
                To = 180,
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };
            Storyboard.SetTarget(a, keywordList);
            Storyboard.SetTargetProperty(a, new PropertyPath("Height"));
            s.Children.Add(a);
            s.Completed += (o, e) => { };
            s.Begin();
        }

        private void HideKeywordList()
        {
            if(keywordList.Visibility == Visibility.Collapsed)
                return;

            // Starting from ActualHeight lets a half-open list shrink from where it is; Visibility
            // is collapsed only in Completed, so the list stays shown while it shrinks.
            Storyboard s = new Storyboard();
            DoubleAnimation a = new DoubleAnimation
            {
                From = keywordList.ActualHeight,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };
            Storyboard.SetTarget(a, keywordList);
            Storyboard.SetTargetProperty(a, new PropertyPath("Height"));
            s.Children.Add(a);
            s.Completed += (o, e) => { keywordList.Visibility = Visibility.Collapsed; };
            s.Begin();
        }


        #region normal list load
        void vgroup_CurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            // With no results at all there is nothing to page, so the bottom pull is ignored.
            if (VideoViewModel.Instance().SearchMovies.Count() < 1 && VideoViewModel.Instance().SearchEntertainments.Count() < 1)
            {
                return;
            }
            if (e.NewState.Name == "CompressionBottom")
            {
                // A total that is an exact multiple of SearchCount means the last page came back
                // full, so more may exist; for example, if SearchCount were 20 and 15 movies plus
                // 25 entertainment results were loaded, 40 % 20 == 0 and page 40 / 20 + 1 = 3 is
                // requested, while a total of 35 is taken as the last page.
                if ((VideoViewModel.Instance().SearchMovies.Count() + VideoViewModel.Instance().SearchEntertainments.Count()) % VideoViewModel.SearchCount == 0)
                {
                    VideoViewModel.Instance().Search((VideoViewModel.Instance().SearchMovies.Count() + VideoViewModel.Instance().SearchEntertainments.Count()) / VideoViewModel.SearchCount + 1, searchTextBox.Text, result => GettingMore.Visibility = Visibility.Collapsed);
                    GettingMore.Visibility = Visibility.Visible;
                    GettingMoreProgressBar.IsIndeterminate = true;
                }
                else
                {
                    LoadOver.Visibility = base.Visibility;
                }
            }
        }

        void group_CurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            // Any new scrolling hides the end-of-results marker shown at the bottom.
            if (e.NewState.Name == "Scrolling")
            {
                this.LoadOver.Visibility = Visibility.Collapsed;
            }
        }

        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Both parts are searched in the list's visual tree; either is null if its template
            // has no such element.
            sb = Utility.CommonUtility.FindElementRecursive((ListBox)sender, typeof(ScrollBar)) as ScrollBar;
            sv = Utility.CommonUtility.FindElementRecursive((ListBox)sender, typeof(ScrollViewer)) as ScrollViewer;
            if (sv != null)
            {
                FrameworkElement scrollViewerLayoutElement = null;
                try
                {
                    scrollViewerLayoutElement = VisualTreeHelper.GetChild(sv, 0) as FrameworkElement;
                }
                // Sometimes silverlight throws a catchable Access Violation Exception in the above call to
                // GetChild, don't crash but continue without hooking the events
                catch (Exception)
                {
                }

                // Verify that the layout root is not null, this can happen if the ScrollViewer's
                // template is changed or removed
                if (scrollViewerLayoutElement != null)
                {
                    // ScrollStates gives the Scrolling state and VerticalCompression gives
                    // CompressionBottom when the list is pulled past its end; a template without
                    // either group just leaves that handler unhooked.
                    VisualStateGroup sGroup = CommonUtility.FindVisualState(scrollViewerLayoutElement, "ScrollStates");

                    if (sGroup != null)
                    {
                        sGroup.CurrentStateChanging -= group_CurrentStateChanging;   // Loaded comes again on each return: each handler is added once
                        sGroup.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(group_CurrentStateChanging);
                    }

                    VisualStateGroup vGroup = CommonUtility.FindVisualState(scrollViewerLayoutElement, "VerticalCompression");
                    if (vGroup != null)
                    {
                        vGroup.CurrentStateChanging -= vgroup_CurrentStateChanging;
                        vGroup.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(vgroup_CurrentStateChanging);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// press enter to do search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onSearchTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The no-results label is hidden before each new search and set again by
                // AdjustPivotItem afterwards.
                serachResult.Visibility = Visibility.Collapsed;
                e.Handled = true;
                if (!string.IsNullOrEmpty(searchTextBox.Text.Trim()))
                {
                    // Disabling and re-enabling the box takes focus from it, which closes the
                    // keyboard and runs onSearchTextBoxLostFocus.
                    searchTextBox.IsEnabled = false;
                    searchTextBox.IsEnabled = true;
                    loadingGrid.Visibility = Visibility.Visible;
                    HideKeywordList();

                    searchPivot.Visibility = Visibility.Collapsed;
                    LoadOver.Visibility = Visibility.Collapsed;
                    _isTyping = false;
                    // Page 1 starts a fresh search; the callback hides the loading view and lets
                    // AdjustPivotItem choose the tab.
                    VideoViewModel.Instance().Search(1, searchTextBox.Text, result => 
                        {
                            loadingGrid.Visibility = Visibility.Collapsed;
                            searchPivot.Visibility = Visibility.Visible;
                            HideKeywordList();
                            GettingMore.Visibility = Visibility.Collapsed;
                            _isTyping = false;
                            hotWordsListBox.Visibility = Visibility.Collapsed;
                            AdjustPivotItem();
                        });
                }
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            if (lb.SelectedIndex == -1)
                return;
            // ItemsSource must be an ObservableCollection<Episode>; the chosen episode is put on
            // the shared view model before going to DetailPage.
            VideoViewModel.Instance().CurrentEpisode = ((ObservableCollection<Episode>)lb.ItemsSource)[lb.SelectedIndex];
            NavigationService.Navigate(new Uri("/Views/DetailPage.xaml", UriKind.Relative));
            // Clearing the selection lets the same item be tapped again; this raises the handler
            // once more, which returns at the -1 check.
            lb.SelectedIndex = -1;
        }

        private void onSearchTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Suggestions are fetched only while _isTyping is set, so text set by code after focus
            // is lost does not trigger a lookup.
            if (searchTextBox.Text.Length >= 0 && _isTyping)
            {
                searchPivot.Visibility = Visibility.Collapsed;
                VideoViewModel.Instance().GetKeyWords(searchTextBox.Text, result => 
                    {
                        // The drop-down opens only when the callback reports the exact string
                        // "success".
                        if (result == "success")
                        {
                            ShowKeywordList();
                        }
                    });
            }
        }

        private void keywordListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            if (lb.SelectedIndex == -1)
                return;
            searchPivot.Visibility = Visibility.Collapsed;
            HideKeywordList();
            loadingGrid.Visibility = Visibility.Visible;
            LoadOver.Visibility = Visibility.Collapsed;
            serachResult.Visibility = Visibility.Collapsed;
            _isTyping = false;
            // _isTyping is cleared before Text is replaced below, so the suggestion's own
            // TextChanged does not start another lookup.
            searchTextBox.IsEnabled = false;
            searchTextBox.IsEnabled = true;
            // The bounds check guards the read; if it fails the search runs with whatever text is
            // already in the box.
            if (((ObservableCollection<KeyWord>)lb.ItemsSource).Count > lb.SelectedIndex && lb.SelectedIndex >= 0)
            {
                searchTextBox.Text = ((ObservableCollection<KeyWord>)lb.ItemsSource)[lb.SelectedIndex].keyword;
            }

            VideoViewModel.Instance().Search(1, searchTextBox.Text, result =>
            {
                loadingGrid.Visibility = Visibility.Collapsed;
                searchPivot.Visibility = Visibility.Visible;
                HideKeywordList();
                GettingMore.Visibility = Visibility.Collapsed;
                _isTyping = false;
                hotWordsListBox.Visibility = Visibility.Collapsed;
                AdjustPivotItem();
            });
            // Clearing the selection lets the same suggestion be picked again; the re-raised event
            // stops at the -1 check.
            lb.SelectedIndex = -1;
        }

        private void hotWordsButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Button btn = sender as Button;
            TalmeTra.Model.HotWord hw = btn.DataContext as TalmeTra.Model.HotWord;
            // The hot word's name is taken from the button's DataContext, which must be a HotWord.
            string text = hw.name;
            searchTextBox.Text = text;

            searchPivot.Visibility = Visibility.Collapsed;
            loadingGrid.Visibility = Visibility.Visible;
            LoadOver.Visibility = Visibility.Collapsed;
            serachResult.Visibility = Visibility.Collapsed;

            VideoViewModel.Instance().Search(1, text, result =>
            {
                loadingGrid.Visibility = Visibility.Collapsed;
                searchPivot.Visibility = Visibility.Visible;
                GettingMore.Visibility = Visibility.Collapsed;
                hotWordsListBox.Visibility = Visibility.Collapsed;
                AdjustPivotItem();
            });
        }

        private void searchPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The no-results label follows the chosen tab: tab 0 checks movies, tab 1 checks
            // entertainment, and any other tab hides it.
            if (searchPivot.SelectedIndex == 0)
            {
                if (VideoViewModel.Instance().SearchMovies.Count() < 1)
                {
                    serachResult.Visibility = Visibility.Visible;
                }
                else
                {
                    serachResult.Visibility = Visibility.Collapsed;
                }
            }
            else if (searchPivot.SelectedIndex == 1)
            {
                if (VideoViewModel.Instance().SearchEntertainments.Count() < 1)
                {
                    serachResult.Visibility = Visibility.Visible;
                }
                else
                {
                    serachResult.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                serachResult.Visibility = Visibility.Collapsed;
            }
        }
    }
}
