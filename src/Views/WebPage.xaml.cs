/*
 * Shows a web page given by the navigation query. On arrival it sets the title from "Title" and
 * loads "Uri" in the browser. When a navigation completes, the progress bar is hidden and the
 * browser shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

namespace TalmeTra.Views
{
    public partial class WebPage : PhoneApplicationPage
    {
        public WebPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Indexing QueryString throws if the key is missing, and new Uri throws on a malformed
            // string.
            var title = NavigationContext.QueryString["Title"];
            PageTitle.Text = title;

            var uri = NavigationContext.QueryString["Uri"];
            Browser.Navigate(new Uri(uri));
        }

        private void Browser_Navigated(object sender, NavigationEventArgs e)
        {
            ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            Browser.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
