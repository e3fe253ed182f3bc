/*
 * Page for choosing the type, area and year filters of the current channel with three looping
 * selectors. The selectors are filled from VideoViewModel's category arrays, and those arrays are
 * fetched first when all three are null. Done copies the selections into CurrentChannel, sets its
 * flags and opens ChannelPage, while cancel goes back. When the page is left by forward
 * navigation, CurrentChannel is saved in the page State, and a new page instance restores it
 * before filling the selectors. Touching one selector collapses the other two.
 */
using System;
using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;
using TalmeTra.ViewModel;
using TalmeTra.Views.CustomControl;

namespace TalmeTra.Views
{
    public partial class CategoryRetrievePage : PhoneApplicationPage
    {
        private bool isNewInstance = true;

        private string _channelId = string.Empty;
        private string _selectedIndex = string.Empty;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CategoryRetrievePage()
        {
            InitializeComponent();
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
                // The channel is restored before SetData reads it, so the selectors preselect the
                // values saved when the page was left.
                if ( this.State.ContainsKey( "currentChannel" ) )
                    VideoViewModel.Instance().CurrentChannel = (Model.CurrentChannel)this.State[ "currentChannel" ];

                string[] types = VideoViewModel.Instance().TypeNames;
                string[] areas = VideoViewModel.Instance().TypeAreas;
                string[] years = VideoViewModel.Instance().TypeYears;

                // The fetch runs only when all three arrays are null. If any one is present,
                // SetData fills only the selectors whose arrays are non-empty.
                if ( types == null && areas == null && years == null )
                {
                    VideoViewModel.Instance().GetSecondCategoryNames
                    (
                        delegate( string result )
                        {
                            // Any result other than "success" leaves the selectors without data
                            // sources.
                            if ( result == "success" )
                                SetData();
                        }
                    );
                }
                else
                {
                    SetData();
                }
            }
        }

        /// <summary>
        /// 离开跳转
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedFrom( System.Windows.Navigation.NavigationEventArgs e )
        {
            // On Back navigation the page is leaving the stack, so nothing is saved. Other modes,
            // including the Navigate in Done, copy the selections and store the channel.
            if ( e.NavigationMode != System.Windows.Navigation.NavigationMode.Back )
            {
                // A selector with no data source, because its array was null or empty, leaves that
                // channel field unchanged.
                if ( typeSelector.DataSource != null )
                    VideoViewModel.Instance().CurrentChannel.Type = (string)typeSelector.DataSource.SelectedItem;
                if ( areasSelector.DataSource != null )
                    VideoViewModel.Instance().CurrentChannel.Area = (string)areasSelector.DataSource.SelectedItem;
                if ( yearsSelector.DataSource != null )
                    VideoViewModel.Instance().CurrentChannel.Year = (string)yearsSelector.DataSource.SelectedItem;

                this.State[ "currentChannel" ] = VideoViewModel.Instance().CurrentChannel;
            }
        }

        private void ApplicationBarIconButtonDone_Click( object sender, System.EventArgs e )
        {
            // Uses the same copy as OnNavigatedFrom. The forward navigation below then runs
            // OnNavigatedFrom, which stores the same values in State.
            if ( typeSelector.DataSource != null )
                VideoViewModel.Instance().CurrentChannel.Type = (string)typeSelector.DataSource.SelectedItem;
            if ( areasSelector.DataSource != null )
                VideoViewModel.Instance().CurrentChannel.Area = (string)areasSelector.DataSource.SelectedItem;
            if ( yearsSelector.DataSource != null )
                VideoViewModel.Instance().CurrentChannel.Year = (string)yearsSelector.DataSource.SelectedItem;

            // Both flags are set on the shared CurrentChannel before navigation starts.
            VideoViewModel.Instance().CurrentChannel.HaveBeenSet = true;
            VideoViewModel.Instance().CurrentChannel.RemoveBack = true;
            NavigationService.Navigate( new Uri( "/Views/ChannelPage.xaml", UriKind.Relative ) );
        }

        private void ApplicationBarIconButtonCancel_Click( object sender, System.EventArgs e )
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// Each selector gets a new looping source holding its array, with the channel's current
        /// value as the selected item.
        /// </summary>
        private void SetData()
        {
            string[] types = VideoViewModel.Instance().TypeNames;
            string[] areas = VideoViewModel.Instance().TypeAreas;
            string[] years = VideoViewModel.Instance().TypeYears;

            string typeName = VideoViewModel.Instance().CurrentChannel.Type;
            // A null or empty array leaves that selector's existing data source as it was.
            if (types != null && types.Count() > 0)
            {
                typeSelector.DataSource = new ListLoopingDataSource<string>()
                {
                    Items = types,
                    SelectedItem = typeName
                };
            }
            string areaName = VideoViewModel.Instance().CurrentChannel.Area;
            if (areas != null && areas.Count() > 0)
            {
                areasSelector.DataSource = new ListLoopingDataSource<string>()
                {
                    Items = areas,
                    SelectedItem = areaName
                };
            }
            string yearName = VideoViewModel.Instance().CurrentChannel.Year;
            if (years != null && years.Count() > 0)
            {
                yearsSelector.DataSource = new ListLoopingDataSource<string>()
                {
                    Items = years,
                    SelectedItem = yearName
                };
            }
        }

        /// <summary>
        /// Collapsing the other two selectors keeps at most one expanded while the user drags.
        /// </summary>
        private void typeSelector_ManipulationStarted( object sender, System.Windows.Input.ManipulationStartedEventArgs e )
        {
            areasSelector.IsExpanded = false;
            yearsSelector.IsExpanded = false;
        }

        private void areasSelector_ManipulationStarted( object sender, System.Windows.Input.ManipulationStartedEventArgs e )
        {
            typeSelector.IsExpanded = false;
            yearsSelector.IsExpanded = false;
        }

        private void yearsSelector_ManipulationStarted( object sender, System.Windows.Input.ManipulationStartedEventArgs e )
        {
            areasSelector.IsExpanded = false;
            typeSelector.IsExpanded = false;
        }
    }
}
