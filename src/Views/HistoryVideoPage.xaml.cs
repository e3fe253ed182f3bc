/*
 * Shows the viewing-history list held by the shared VideoViewModel and lets the user play,
 * multi-select and delete entries. A tap on a row either toggles its selection in selection mode
 * or builds a CurrentVideo from the entry and navigates to the player page, offering a network
 * fallback when the entry's local file is missing. The app-bar buttons and the hold menu all send
 * deletions through VideoViewModel.DeleteHistoryVideo. Arriving on the page, selection changes,
 * mode changes and a finished refresh each call DisableApplicationBarByCurrentState so the bar's
 * enabled buttons follow the list's mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TalmeTra.Model;
using TalmeTra.Utility;
using TalmeTra.ViewModel;

namespace TalmeTra.Views
{
    public partial class HistoryVideoPage : PhoneApplicationPage
    {
        // Constructor
        public HistoryVideoPage()
        {
            InitializeComponent();
            // The page binds to the singleton, so its lists are the same instances SearchPage and
            // the player flow read and change.
            this.DataContext = VideoViewModel.Instance();

            // TiltableItems is a static list shared by every page, so the check keeps a second
            // construction of this page from adding MultiselectItem twice.
            if (!TiltEffect.TiltableItems.Contains(typeof(MultiselectItem)))
            {
                TiltEffect.TiltableItems.Add(typeof(MultiselectItem));
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            DisableApplicationBarByCurrentState();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // In selection mode the back key only leaves that mode; cancelling the event keeps the
            // page from being left.
            if (ItemList.IsSelectionEnabled)
            {
                ItemList.IsSelectionEnabled = false;
                e.Cancel = true;
                return;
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
            // The row's entry is taken from DataContext here to find its container, while the play
            // branch below reads it from Tag.
            var item = (sender as FrameworkElement).DataContext as HistoryVideo;
            if (ItemList.IsSelectionEnabled)
            {
                // ContainerFromItem gives null for a row with no generated container, and then the
                // tap changes nothing.
                MultiselectItem multiselectItem =
                    ItemList.ItemContainerGenerator.ContainerFromItem(item) as MultiselectItem;
                if (multiselectItem != null)
                    multiselectItem.IsSelected = !multiselectItem.IsSelected;
            }
            else
            {
                HistoryVideo hv = (sender as FrameworkElement).Tag as HistoryVideo;
                bool goning = true;
                if (hv.IsLocal)
                {
                    if (!CommonUtility.ISFileExists(hv.LocalLocation))
                    {
                        // The entry is marked non-local before asking, so even if the user
                        // cancels, the next tap skips the file check and goes straight to the
                        // network.
                        hv.IsLocal = false;
                        var mb = MessageBox.Show("缓存文件已被删除，是否从网络观看？", "提示", MessageBoxButton.OKCancel);
                        if (mb != MessageBoxResult.OK)
                        {
                            goning = false;
                        }
                    }

                }
                if (goning)
                {
                    // CurrentVideo is set on the shared view model before Navigate is called.
                    VideoViewModel.Instance().CurrentVideo = Model.CurrentVideo.CreateCurrentVideoWith(hv);
                    NavigationService.Navigate(new Uri("/Views/VideoPlayerPage.xaml", UriKind.Relative));
                }
            }
        }

        private void ApplicationBarEditButton_Click(object sender, EventArgs e)
        {
            ItemList.IsSelectionEnabled = true;
        }

        private void ApplicationBarDeleteAllButton_Click(object sender, EventArgs e)
        {
            // ItemsSource must implement IList<HistoryVideo>; the cast yields null otherwise.
            var itemSource = ItemList.ItemsSource as IList<HistoryVideo>;
            if (itemSource.Count > 0)
            {
                var res = MessageBox.Show("您确定要删除所有项吗？", "提示", MessageBoxButton.OKCancel);
                if (res == MessageBoxResult.OK)
                {
                    // The entries are copied into a separate list, so DeleteHistoryVideo gets a
                    // list that is not the bound source itself.
                    IList<HistoryVideo> deleteLst = new List<HistoryVideo>();
                    for (int i = 0; i < itemSource.Count(); i++)
                    {
                        HistoryVideo hv = itemSource[i];
                        deleteLst.Add(hv);
                    }
                    VideoViewModel.Instance().DeleteHistoryVideo(deleteLst);
                    // Turning selection mode off raises IsSelectionEnabledChanged, which refreshes
                    // the app bar.
                    ItemList.IsSelectionEnabled = false;
                }
            }
        }

        private void ApplicationBarDeleteButton_Click(object sender, EventArgs e)
        {
            // SelectedItems is copied into a new list before deletion, so the delete call gets a
            // snapshot rather than the live selection.
            int i = ItemList.SelectedItems.Count;
            if (i > 0)
            {
                var res = MessageBox.Show("您确定要删除选中项吗？", "提示", MessageBoxButton.OKCancel);
                if (res == MessageBoxResult.OK)
                {
                    IList<HistoryVideo> deleteLst = new List<HistoryVideo>();
                    for (int j = 0; j < i; j++)
                    {
                        HistoryVideo hv = ItemList.SelectedItems[j] as HistoryVideo;
                        deleteLst.Add(hv);
                    }
                    VideoViewModel.Instance().DeleteHistoryVideo(deleteLst);
                    ItemList.IsSelectionEnabled = false;
                }
            }
        }

        private void ApplicationBarCancelButton_Click(object sender, EventArgs e)
        {
            ItemList.IsSelectionEnabled = false;
        }

        private void ApplicationBarRefreshButton_Click(object sender, EventArgs e)
        {
            CommonUtility.ShowSystemTrayProgressIndicater(true);
            // The progress indicator is hidden in the callback itself, while the app-bar update is
            // marshalled to the UI thread through the Dispatcher.
            VideoViewModel.Instance().GetHistoryVideos(true, result =>
                {
                    CommonUtility.ShowSystemTrayProgressIndicater(false);
                    Dispatcher.BeginInvoke(() =>
                        {
                            DisableApplicationBarByCurrentState();
                        });
                });
        }

        /// <summary>
        /// A new menu is attached and opened on every hold. Its item's DataContext is expected to be
        /// the held row's HistoryVideo, which ContextMenu_Click reads.
        /// </summary>
        private void ListboxItem_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Grid g = sender as Grid;
            ContextMenu cm = new ContextMenu();
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "删除";
            menuItem.Click += new RoutedEventHandler(ContextMenu_Click);
            cm.Items.Add(menuItem);
            ContextMenuService.SetContextMenu(g, cm);
            cm.IsOpen = true;
        }

        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            // The entry comes from the menu item's DataContext; the list is built before asking,
            // and Cancel just drops it.
            HistoryVideo hv = mi.DataContext as HistoryVideo;
            IList<HistoryVideo> temp = new List<HistoryVideo>();
            temp.Add(hv);
            var res = MessageBox.Show("您确定要删除选中项吗？", "提示", MessageBoxButton.OKCancel);
            if (res == MessageBoxResult.OK)
            {
                VideoViewModel.Instance().DeleteHistoryVideo(temp);
            }
        }

        /// <summary>
        /// Enables the app-bar buttons that fit the list's state: Edit and Refresh outside
        /// selection mode, Delete with a selection, Cancel in selection mode; DeleteAll always (its
        /// handler checks for an empty list). The bar's buttons are, in order: Edit, DeleteAll,
        /// Delete, Cancel; its first menu item is Refresh.
        /// </summary>
        private void DisableApplicationBarByCurrentState()
        {
            // The handlers can fire before the app bar or the list exist, so the method does
            // nothing until both are present.
            if (ApplicationBar == null || ItemList == null)
            {
                return;
            }
            bool selecting = ItemList.IsSelectionEnabled;
            // Worked example: in selection mode with two rows selected this gives {false, true,
            // true, true}; outside selection mode it gives {true, true, false, false}.
            bool[] enabled = { !selecting, true, selecting && ItemList.SelectedItems.Count > 0, selecting };
            // The loop stops at the shorter of the two lengths, so a bar with fewer buttons is not
            // indexed past its end.
            for (int i = 0; i < enabled.Length && i < ApplicationBar.Buttons.Count; i++)
            {
                ((IApplicationBarMenuItem)ApplicationBar.Buttons[i]).IsEnabled = enabled[i];
            }
            if (ApplicationBar.MenuItems.Count > 0)
            {
                ((IApplicationBarMenuItem)ApplicationBar.MenuItems[0]).IsEnabled = !selecting;
            }
        }
    }
}
