/*
 * Code-behind for a page that lists Episode items in a multiselect list and lets the user play,
 * open or delete them through the shared VideoViewModel singleton. A tap on the play image only
 * sets a flag. The row's own tap handler then reads that flag, so one gesture either plays the
 * episode or opens its details. In selection mode the same tap only toggles the row. App-bar
 * buttons enter and leave selection mode and delete some or all items, and their enabled state is
 * recomputed whenever the selection or the mode changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using TalmeTra.Model;
using TalmeTra.ViewModel;

namespace TalmeTra.Views
{
    public partial class FavoritePage : PhoneApplicationPage
    {
        /// <summary>
        /// Set by PlayImage_Tap and read by ItemContent_Tap for the same gesture, so the play
        /// handler must run first. Every path through ItemContent_Tap clears it, so a later plain
        /// row tap is not taken as play.
        /// </summary>
        private bool PlayImageTapped = false;
        // Constructor
        public FavoritePage()
        {
            InitializeComponent();

            //非常耗时，加载页面时初始化
            this.DataContext = VideoViewModel.Instance();

            // TiltableItems is a static list shared across pages, so the type is added only when
            // absent; otherwise each new page instance would add it again.
            if (!TiltEffect.TiltableItems.Contains(typeof(MultiselectItem)))
            {
                TiltEffect.TiltableItems.Add(typeof(MultiselectItem));
            }
        }

        /// <summary>
        /// In selection mode, Back only leaves that mode and cancels the navigation. Outside it,
        /// the page is left as usual.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            if (ItemList.IsSelectionEnabled)
            {
                ItemList.IsSelectionEnabled = false;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// This handler and the mode-change handler both call the same refresh, so the app bar
        /// follows both the selection count and the mode.
        /// </summary>
        private void ItemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DisableApplicationBarByCurrentState();
        }

        private void ItemList_IsSelectionEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DisableApplicationBarByCurrentState();
        }

        private void PlayImage_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            PlayImageTapped = true;
        }

        private void ItemContent_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Episode item = (sender as FrameworkElement).DataContext as Episode;
            if (ItemList.IsSelectionEnabled)
            {
                // ContainerFromItem gives null when no container exists for the item; the tap then
                // changes nothing.
                MultiselectItem c = ItemList.ItemContainerGenerator.ContainerFromItem(item) as MultiselectItem;
                if (c != null)
                {
                    c.IsSelected = !c.IsSelected;
                }
                // Cleared here too, so that a play-image tap made in selection mode does not carry
                // over into the next normal tap.
                PlayImageTapped = false;
                return;
            }

            // The chosen episode is passed to the next page through the shared singleton, since
            // the target URIs carry no query.
            VideoViewModel.Instance().CurrentEpisode = item;

            if (PlayImageTapped) //点击播放按钮，进入VideoPlayerPage
            {
                // Playing also needs a CurrentVideo, built from the episode before navigating to
                // the player.
                VideoViewModel.Instance().CurrentVideo = CurrentVideo.CreateCurrentVideoWith(item);
                NavigationService.Navigate(new Uri("/Views/VideoPlayerPage.xaml", UriKind.Relative));
            }
            else //点击整行，进入详情页
            {
                NavigationService.Navigate(new Uri("/Views/DetailPage.xaml", UriKind.Relative));
            }

            //恢复PlayImageTapped状态变量
            PlayImageTapped = false;
        }

        private void ApplicationBarEditButton_Click(object sender, EventArgs e)
        {
            ItemList.IsSelectionEnabled = true;
        }

        private void ApplicationBarDeleteAllButton_Click(object sender, EventArgs e)
        {
            IList itemSource = ItemList.ItemsSource as IList;

            // Confirmation is asked only when the bound list holds at least one item. After
            // deleting, selection mode is turned off.
            if (itemSource.Count > 0)
            {
                if (MessageBox.Show("您确定要删除所有项吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    VideoViewModel.Instance().DeleteAllFavoriteItem();
                    ItemList.IsSelectionEnabled = false;
                }
            }
        }

        private void ApplicationBarDeleteButton_Click(object sender, EventArgs e)
        {
            IList itemSource = ItemList.ItemsSource as IList;

            if (ItemList.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("您确定要删除选中项吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The loop ends only because each DeleteFavoriteItem removes the item from the
                    // bound list and so from SelectedItems. Positions are looked up again on each
                    // pass because earlier deletions shift them: with rows 1 and 3 selected,
                    // deleting row 1 moves the other to 2.
                    while (ItemList.SelectedItems.Count > 0)
                    {
                        int index = itemSource.IndexOf(ItemList.SelectedItems[0]);
                        VideoViewModel.Instance().DeleteFavoriteItem(index);
                    }
                    ItemList.IsSelectionEnabled = false;
                }
            }
        }

        private void ApplicationBarCancelButton_Click(object sender, EventArgs e)
        {
            ItemList.IsSelectionEnabled = false;
        }

        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            Episode ep = item.DataContext as Episode;
            // Favorites is the collection DeleteFavoriteItem indexes, so the position is looked up
            // there before asking.
            int index = VideoViewModel.Instance().Favorites.IndexOf(ep);
            if (MessageBox.Show("您确定要删除选中项吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                VideoViewModel.Instance().DeleteFavoriteItem(index);
            }
        }

        private void ListboxItem_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // The menu holds one Delete item; ContextMenu_Click finds the episode through that
            // item's DataContext.
            ContextMenu ctx = new ContextMenu();
            MenuItem itemDelete = new MenuItem();
            itemDelete.Header = "删除";
            itemDelete.Click += new RoutedEventHandler(ContextMenu_Click);
            ctx.Items.Add(itemDelete);
            // A new menu is built and attached on every hold, replacing any earlier one on this
            // element. Attached during the hold, it is opened here.
            ContextMenuService.SetContextMenu(element, ctx);            
            ctx.IsOpen = true;
        }

        /// <summary>
        /// Enables the app-bar buttons that fit the list's state: Edit outside selection mode,
        /// Delete with a selection, Cancel in selection mode; DeleteAll always (its handler
        /// checks for an empty list). The bar's buttons are, in order: Edit, DeleteAll, Delete,
        /// Cancel.
        /// </summary>
        private void DisableApplicationBarByCurrentState()
        {
            // Returns early while either control is null, for example when a selection event
            // arrives before the app bar exists.
            if (ApplicationBar == null || ItemList == null)
            {
                return;
            }
            bool selecting = ItemList.IsSelectionEnabled;
            // Example: in selection mode with two rows picked the flags are false, true, true,
            // true; outside it they are true, true, false, false. The loop stops at the shorter of
            // the flags and the bar's buttons.
            bool[] enabled = { !selecting, true, selecting && ItemList.SelectedItems.Count > 0, selecting };
            for (int i = 0; i < enabled.Length && i < ApplicationBar.Buttons.Count; i++)
            {
                ((Microsoft.Phone.Shell.IApplicationBarMenuItem)ApplicationBar.Buttons[i]).IsEnabled = enabled[i];
            }
        }
    }
}
