/*
 * Lists items from the shared OriginalListViewModel. Tapping one opens the detail page, and the
 * app bar button opens search.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TalmeTra.Model.OriginalChannel;
using TalmeTra.ViewModel;
using System.Windows.Input;
using TalmeTra.Utility;

namespace TalmeTra.Views
{
    public partial class OriginalListPage : PhoneApplicationPage
    {
        public OriginalListPage()
        {
            InitializeComponent();
            DataContext = OriginalListViewModel.Instance();
        }

        private void GridItemButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var button = sender as Button;
            OriginalItem originalItem = button.DataContext as OriginalItem;

            // The tapped button's OriginalItem is wrapped in an Episode and stored as the shared
            // CurrentEpisode. The episode travels through the view model, because the detail page
            // URI carries no parameters.
            VideoViewModel.Instance().CurrentEpisode = new Model.Episode(originalItem);

            var rootVisual = Application.Current.RootVisual;

            NavigationService.Navigate(new Uri("/Views/DetailPage.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/SearchPage.xaml", UriKind.Relative));
        }


    }
}
