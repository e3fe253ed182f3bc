/*
 * Shows the topic list in a pivot bound to VideoViewModel. On the first navigation to a page
 * instance it chooses the starting pivot item. An index saved in State is used first. Otherwise it
 * uses the position of the topic whose id matches the "id" query parameter. The pivot index is
 * saved when the page is left by forward navigation, and an app bar button opens the search page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace TalmeTra.Views
{
    public partial class TopicsPage : PhoneApplicationPage
    {
        private bool isNewInstance = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        public TopicsPage()
        {
            InitializeComponent();
            // Bindings read from the shared view model, so every instance of the page shows the
            // same topic list.
            this.DataContext = ViewModel.VideoViewModel.Instance();
        }



        /// <summary>
        /// 页面跳转
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo( System.Windows.Navigation.NavigationEventArgs e )
        {
            base.OnNavigatedTo( e );

            if ( isNewInstance )
            {
                // The page needs an "id" query parameter; the query string indexer throws when it
                // is absent.
                string tsId = this.NavigationContext.QueryString[ "id" ];
                if ( this.State.ContainsKey( "selectedIndex" ) )
                {
                    TopicsPivot.SelectedIndex = (int)this.State[ "selectedIndex" ];
                }
                else if ( ViewModel.VideoViewModel.Instance().Topics != null )
                {
                    // The header tapped on the home page names the topic to show first.
                    TopicsPivot.SelectedIndex = Math.Max( 0, ViewModel.VideoViewModel.Instance().Topics.ToList().FindIndex( topic => topic.id == tsId ) );
                }

                // A return to this same instance skips the selection above, so the pivot stays
                // where the user left it.
                isNewInstance = false;
            }
        }

        /// <summary>
        /// 离开跳转
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedFrom( System.Windows.Navigation.NavigationEventArgs e )
        {
            if ( e.NavigationMode != System.Windows.Navigation.NavigationMode.Back )
            {
                // Only the index is kept, and only for forward navigation; on Back the page is
                // leaving the stack.
                this.State[ "selectedIndex" ] = TopicsPivot.SelectedIndex;
            }
        }
        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationBarIconButton_Click( object sender, EventArgs e )
        {
            this.NavigationService.Navigate( new Uri( "/Views/SearchPage.xaml", UriKind.Relative ) );
        }
    }
}
