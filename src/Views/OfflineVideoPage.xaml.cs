/*
 * Drives a pivot whose item 0 lists downloads in progress and whose item 1 lists finished
 * downloads, each in a multiselect list bound to the shared video view model. A tap plays a
 * finished video or, in selection mode, toggles the item; a hold opens a menu to delete or
 * prioritise an entry. App-bar buttons switch the current list in and out of selection mode and
 * delete the selected items or all of them. Each change of selection or mode refreshes which
 * buttons are enabled, and the pivot index is kept in page State across deactivation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.BackgroundTransfer;
using System.Collections.ObjectModel;

using TalmeTra.ViewModel;
using TalmeTra.Utility;
using TalmeTra.Model;


namespace TalmeTra.Views
{
    public partial class OfflineVideoPage : PhoneApplicationPage
    {
        /// <summary>
        /// Stays true until the first OnNavigatedTo, so the pivot index is set only once per page
        /// instance and not on every return to the page.
        /// </summary>
        private bool isNewInstance = true;

        public OfflineVideoPage()
        {
            InitializeComponent();

            // All bindings on the page resolve against the shared video view model.
            base.DataContext = VideoViewModel.Instance();

            // TiltableItems is a static list, so this check stops each new page from adding the
            // type again.
            if (!TiltEffect.TiltableItems.Contains(typeof(MultiselectItem)))
            {
                TiltEffect.TiltableItems.Add(typeof(MultiselectItem));
            }
        }

        /// <summary>  
        /// Performs additional actions when the page is being viewed.  
        /// </summary>  
        /// <param name="e">Event data for the event.</param>  
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (isNewInstance)
            {
                // The page defaults to the finished-downloads item; an index saved in State
                // overrides it.
                this.OfflineVideoPivot.SelectedIndex = 1;

                //当程序被挂起然后dormant出现又继续运行后，state对象就存储在 State property中。
                if (this.State.ContainsKey("selectedIndex"))
                {
                    this.OfflineVideoPivot.SelectedIndex = (int)this.State["selectedIndex"];
                }

                isNewInstance = false;
            }
        }

        /// <summary>  
        /// Executes additional actions when navigating away from the page.  
        /// </summary>  
        /// <param name="e">Provides data for navigation methods and event handlers.</param>  
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            //当操作程序的时候，或者页面跳转的时候会触发该函数
            if ((e.NavigationMode != System.Windows.Navigation.NavigationMode.Back))
            {
                // The save is skipped on Back, because the page is then left; other modes,
                // including leaving the app, store the index for OnNavigatedTo.
                this.State["selectedIndex"] = this.OfflineVideoPivot.SelectedIndex;
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // Back first leaves selection mode on the shown list and cancels the navigation, so
            // only a second Back leaves the page.
            if (this.OfflineVideoPivot.SelectedIndex == 0)
            {
                if (this.DownloadingItemList.IsSelectionEnabled)
                {
                    this.DownloadingItemList.IsSelectionEnabled = false;
                    e.Cancel = true;
                }
            }
            else if (this.OfflineVideoPivot.SelectedIndex == 1)
            {
                if (this.DownloadedItemList.IsSelectionEnabled)
                {
                    this.DownloadedItemList.IsSelectionEnabled = false;
                    e.Cancel = true;
                }
            }
        }

        private void ItemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DisableApplicationBarByCurrentState();
        }

        private void ItemList_IsSelectionEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DisableApplicationBarByCurrentState();
        }

        private void ItemContent_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The tapped element's DataContext is the bound OfflineVideo.
            OfflineVideo offlineVideo = (sender as FrameworkElement).DataContext as OfflineVideo;

            MultiselectList itemList = null;

            if (this.OfflineVideoPivot.SelectedIndex == 0)
            {
                itemList = CommonUtility.FindChildOfType<MultiselectList>(DownloadingContentPanel, 0);

                if (itemList.IsSelectionEnabled)
                {
                    // ContainerFromItem returns null when no container exists for the item, hence
                    // the null check.
                    MultiselectItem tempItem = itemList.ItemContainerGenerator.ContainerFromItem(offlineVideo) as MultiselectItem;

                    if (tempItem != null)
                    {
                        tempItem.IsSelected = !tempItem.IsSelected;
                    }
                }
            }
            else if (this.OfflineVideoPivot.SelectedIndex == 1)
            {
                itemList = CommonUtility.FindChildOfType<MultiselectList>(DownloadedContentPanel, 0);

                if (itemList.IsSelectionEnabled)
                {
                    MultiselectItem tempItem = itemList.ItemContainerGenerator.ContainerFromItem(offlineVideo) as MultiselectItem;

                    if (tempItem != null)
                    {
                        tempItem.IsSelected = !tempItem.IsSelected;
                    }
                }
                else
                {
                    // Outside selection mode only completed videos play; taps on other entries do
                    // nothing.
                    if (offlineVideo.TransferStatus == TransferStatus.Completed)
                    {
                        // If the local file is gone, the user may choose to watch from the
                        // network, and the video is then flagged IsLocal false.
                        if (CommonUtility.ISFileExists(offlineVideo.LocalLocation) == false)
                        {
                            MessageBoxResult selectResult = MessageBox.Show("缓存文件已被删除，是否从网络观看？", "提示", MessageBoxButton.OKCancel);

                            if (selectResult == MessageBoxResult.OK)
                            {
                                VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(offlineVideo);
                                VideoViewModel.Instance().CurrentVideo.IsLocal = false;

                                this.NavigationService.Navigate(new System.Uri("/Views/VideoPlayerPage.xaml", UriKind.RelativeOrAbsolute));
                            }
                        }
                        else
                        {
                            // The file exists, so the video is played exactly as
                            // CreateCurrentVideoWith builds it from the offline entry.
                            VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(offlineVideo);

                            this.NavigationService.Navigate(new System.Uri("/Views/VideoPlayerPage.xaml", UriKind.RelativeOrAbsolute));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the list on the current pivot item into selection mode.
        /// </summary>
        private void ApplicationBarEditButton_Click(object sender, EventArgs e)
        {
            MultiselectList itemList = null;

            if (this.OfflineVideoPivot.SelectedIndex == 0)
            {
                itemList = CommonUtility.FindChildOfType<MultiselectList>(DownloadingContentPanel, 0);
            }
            else if (this.OfflineVideoPivot.SelectedIndex == 1)
            {
                itemList = CommonUtility.FindChildOfType<MultiselectList>(DownloadedContentPanel, 0);
            }

            itemList.IsSelectionEnabled = true;
        }

        /// <summary>
        /// Clears the current tab's list through the view model, passing the download type that
        /// matches the tab. An empty list gets no prompt and nothing happens.
        /// </summary>
        private void ApplicationBarDeleteAllButton_Click(object sender, EventArgs e)
        {
            MultiselectList itemList = null;

            VideoDownloadType type = VideoDownloadType.VideoDownloading;

            if (this.OfflineVideoPivot.SelectedIndex == 0)
            {
                itemList = CommonUtility.FindChildOfType<MultiselectList>(DownloadingContentPanel, 0);

                type = VideoDownloadType.VideoDownloading;
            }
            else if (this.OfflineVideoPivot.SelectedIndex == 1)
            {
                itemList = CommonUtility.FindChildOfType<MultiselectList>(DownloadedContentPanel, 0);
                
                type = VideoDownloadType.VideoDownloaded;
            }

            ObservableCollection<OfflineVideo> itemListSource = itemList.ItemsSource as ObservableCollection<OfflineVideo>;
            
            if (itemListSource.Count > 0)
            {
                MessageBoxResult result = MessageBox.Show("您确定要删除所有项吗？", "提示", MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    VideoViewModel.Instance().RemoveAllDownloadList(type);

                    itemList.IsSelectionEnabled = false;
                }
            }
        }

        /// <summary>
        /// Deletes every selected item after a single confirmation, then leaves selection mode.
        /// </summary>
        private void ApplicationBarDeleteButton_Click(object sender, EventArgs e)
        {
            MultiselectList itemList = null;

            if (this.OfflineVideoPivot.SelectedIndex == 0)
            {
                itemList = CommonUtility.FindChildOfType<MultiselectList>(DownloadingContentPanel, 0);
            }
            else if (this.OfflineVideoPivot.SelectedIndex == 1)
            {
                itemList = CommonUtility.FindChildOfType<MultiselectList>(DownloadedContentPanel, 0);
            }

            ObservableCollection<OfflineVideo> itemListSource = itemList.ItemsSource as ObservableCollection<OfflineVideo>;

            if (itemList.SelectedItems.Count > 0)
            {
                MessageBoxResult result = MessageBox.Show("您确定要删除选中项吗？", "提示", MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    
                    // Each pass removes the first selected item through the view model, so the
                    // loop ends only if each removal also takes that item out of SelectedItems.
                    while (itemList.SelectedItems.Count > 0)
                    {
                        int selectedIndex = itemListSource.IndexOf(itemList.SelectedItems[0] as OfflineVideo);

                        VideoViewModel.Instance().RemoveFromDownloadList(itemListSource[selectedIndex]);
                    }

                    itemList.IsSelectionEnabled = false;
                }
            }
        }

        /// <summary>
        /// Leaves selection mode on the current list.
        /// </summary>
        private void ApplicationBarCancelButton_Click(object sender, EventArgs e)
        {
            MultiselectList itemList = null;

            if (this.OfflineVideoPivot.SelectedIndex == 0)
            {
                itemList = CommonUtility.FindChildOfType<MultiselectList>(DownloadingContentPanel, 0);
            }
            else if (this.OfflineVideoPivot.SelectedIndex == 1)
            {
                itemList = CommonUtility.FindChildOfType<MultiselectList>(DownloadedContentPanel, 0);
            }

            itemList.IsSelectionEnabled = false;
        }

        /// <summary>
        /// Sets the bar's buttons once the page has loaded.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            DisableApplicationBarByCurrentState();
        }

        /// <summary>
        /// Switching pivot items ends selection mode on both lists, so the new tab starts in browse
        /// mode; the bar is then refreshed for that tab.
        /// </summary>
        private void OfflineVideoPivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            this.DownloadingItemList.IsSelectionEnabled = false;
            this.DownloadedItemList.IsSelectionEnabled = false;

            DisableApplicationBarByCurrentState();
        }

        /// <summary>
        /// The context-menu delete asks for confirmation, then removes the one video whose entry
        /// was held.
        /// </summary>
        private void OnClinkDeleteItem(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            OfflineVideo offlineVideo = (sender as FrameworkElement).DataContext as OfflineVideo;

            
            if (MessageBox.Show("您确定要删除该项吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                VideoViewModel.Instance().RemoveFromDownloadList(offlineVideo);
            }
        }

        /// <summary>
        /// The context-menu priority entry asks the view model to move the waiting video to index
        /// 0.
        /// </summary>
        private void OnClinkFisrtDownloading(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            OfflineVideo offlineVideo = (sender as FrameworkElement).DataContext as OfflineVideo;

            VideoViewModel.Instance().AdjustWaitingItemIndex(offlineVideo, 0);
        }

        /// <summary>
        /// A new menu is built on each hold. The priority entry is added only for videos in the
        /// waiting state, and delete is always the last entry. The menu is attached to the held
        /// panel.
        /// </summary>
        private void ListBoxItem_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            StackPanel gridIemInfo = sender as StackPanel;

            OfflineVideo offlineVideo = (sender as FrameworkElement).DataContext as OfflineVideo;

            ContextMenu selectContextMenu = new ContextMenu();

            if (offlineVideo.DownloadState == VideoDownloadState.VideoDownloadWaiting)
            {
                MenuItem firstDownloadingItem = new MenuItem();
                firstDownloadingItem.Header = "优先缓存";
                firstDownloadingItem.Click += new RoutedEventHandler(OnClinkFisrtDownloading);
                selectContextMenu.Items.Add(firstDownloadingItem);
            }

            MenuItem deleteItem = new MenuItem();
            deleteItem.Header = "删除";
            deleteItem.Click += new RoutedEventHandler(OnClinkDeleteItem);
            selectContextMenu.Items.Add(deleteItem);

            ContextMenuService.SetContextMenu(gridIemInfo, selectContextMenu);
            // Attached during the hold, the menu is opened here.
            selectContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Enables the app-bar buttons that fit the shown list's state (downloading on pivot item
        /// 0, downloaded on 1): Edit outside selection mode, Delete with a selection, Cancel in
        /// selection mode; DeleteAll always (its handler checks for an empty list). The bar's
        /// buttons are, in order: Edit, DeleteAll, Delete, Cancel.
        /// </summary>
        private void DisableApplicationBarByCurrentState()
        {
            // Any index other than 0 is treated as the finished-downloads list.
            MultiselectList itemList = this.OfflineVideoPivot.SelectedIndex == 0 ? this.DownloadingItemList : this.DownloadedItemList;
            // There is nothing to set until both the bar and the list exist.
            if (ApplicationBar == null || itemList == null)
            {
                return;
            }
            bool selecting = itemList.IsSelectionEnabled;
            // For example, in selection mode with two items selected this gives {false, true,
            // true, true}, and in browse mode {true, true, false, false}.
            bool[] enabled = { !selecting, true, selecting && itemList.SelectedItems.Count > 0, selecting };
            // The loop is bounded by both lengths, so a bar with fewer than four buttons sets only
            // the buttons it has.
            for (int i = 0; i < enabled.Length && i < ApplicationBar.Buttons.Count; i++)
            {
                ((Microsoft.Phone.Shell.IApplicationBarMenuItem)ApplicationBar.Buttons[i]).IsEnabled = enabled[i];
            }
        }
    }
}
