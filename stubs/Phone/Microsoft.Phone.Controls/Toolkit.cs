// Stand-in for the phone toolkit's Microsoft.Phone.Controls controls: MultiselectList, ContextMenu, MenuItem, PhoneTextBox, TiltEffect, WebBrowser.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public class MultiselectList : ItemsControl
    {
        public static readonly DependencyProperty IsSelectionEnabledProperty =
            DependencyProperty.Register("IsSelectionEnabled", typeof(bool), typeof(MultiselectList), new PropertyMetadata(false));

        readonly List<object> selectedItems = new List<object>();

        public bool IsSelectionEnabled
        {
            get { return (bool)GetValue(IsSelectionEnabledProperty); }
            set { SetValue(IsSelectionEnabledProperty, value); }
        }

        public IList SelectedItems
        {
            get { return selectedItems; }
        }

        /// <summary>
        /// Only stored: nothing here reads it, unlike the toolkit list, which shows this template
        /// beside each item.
        /// </summary>
        public DataTemplate ItemInfoTemplate { get; set; }

        public event SelectionChangedEventHandler SelectionChanged;
        public event DependencyPropertyChangedEventHandler IsSelectionEnabledChanged;

        internal override bool Scrolls
        {
            get { return true; }
        }

        internal override bool IsItemItsOwnContainer(object item)
        {
            return item is MultiselectItem;
        }

        internal override ContentControl CreateContainer()
        {
            return new MultiselectItem();
        }

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            List<object> gone = selectedItems.FindAll(delegate(object item) { return !Items.Contains(item); });
            if (gone.Count > 0)
            {
                selectedItems.RemoveAll(delegate(object item) { return gone.Contains(item); });
                RaiseSelectionChanged(gone, new object[0]);
            }
        }

        internal void ItemSelectionChanged(MultiselectItem container, bool selected)
        {
            object item = container.ContainedItem;
            if (selected && !selectedItems.Contains(item))
            {
                selectedItems.Add(item);
                if (!IsSelectionEnabled)
                {
                    IsSelectionEnabled = true;
                }
                RaiseSelectionChanged(new object[0], new object[] { item });
            }
            else if (!selected && selectedItems.Remove(item))
            {
                RaiseSelectionChanged(new object[] { item }, new object[0]);
            }
        }

        void RaiseSelectionChanged(IList removed, IList added)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(removed, added));
            }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != IsSelectionEnabledProperty)
            {
                return;
            }
            if (!(bool)e.NewValue)
            {
                foreach (FrameworkElement container in Containers)
                {
                    MultiselectItem item = container as MultiselectItem;
                    if (item != null)
                    {
                        item.IsSelected = false;
                    }
                }
            }
            if (IsSelectionEnabledChanged != null)
            {
                IsSelectionEnabledChanged(this, e);
            }
        }
    }

    public class MultiselectItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(MultiselectItem), new PropertyMetadata(false));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public object ContentInfo { get; set; }
        public DataTemplate ContentInfoTemplate { get; set; }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            MultiselectList owner = ItemsOwner as MultiselectList;
            if (e.Property == IsSelectedProperty && owner != null)
            {
                owner.ItemSelectionChanged(this, (bool)e.NewValue);
            }
        }
    }

    public class ContextMenu : MenuBase
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenu), new PropertyMetadata(false));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Only stored: the menu here draws and animates nothing, unlike the toolkit menu, which
        /// can zoom and fade the page behind it.
        /// </summary>
        public bool IsZoomEnabled { get; set; }
        public bool IsFadeEnabled { get; set; }

        /// <summary>The element the menu is attached to (ContextMenuService.ContextMenu).</summary>
        internal FrameworkElement Owner;

        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;
        PhoneApplicationPage page;

        void CloseOnBack(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Deployment.Current.Dispatcher.BeginInvoke(() => IsOpen = false);
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != IsOpenProperty)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                // The open menu takes the page's Back key: it closes (Unloaded comes later, as in Silverlight) and the page stays.
                for (FrameworkElement p = Owner; p != null; p = p.Parent as FrameworkElement)
                {
                    if (p is PhoneApplicationPage)
                    {
                        page = (PhoneApplicationPage)p;
                        page.BackKeyPress += CloseOnBack;
                        break;
                    }
                }
                RaiseLoaded();
                if (Opened != null)
                {
                    Opened(this, new RoutedEventArgs());
                }
            }
            else
            {
                if (page != null)
                {
                    page.BackKeyPress -= CloseOnBack;
                    page = null;
                }
                RaiseUnloaded();
                if (Closed != null)
                {
                    Closed(this, new RoutedEventArgs());
                }
            }
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), new PropertyMetadata(null, Attach));

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return (ContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        static void Attach(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement owner = d as FrameworkElement;
            ContextMenu menu = e.NewValue as ContextMenu;
            if (owner == null || menu == null)
            {
                return;
            }
            menu.Owner = owner;
            menu.Parent = owner;
            menu.ContextChanged();
            owner.Hold += delegate
            {
                if (GetContextMenu(owner) == menu)
                {
                    menu.IsOpen = true;
                }
            };
        }
    }

    public class MenuItem : HeaderedItemsControl
    {
        public event RoutedEventHandler Click;

        /// <summary>Host: clicks the item (also done by a tap); an open context menu closes.</summary>
        public void RaiseClick()
        {
            if (!IsEnabled)
            {
                return;
            }
            if (Click != null)
            {
                Click(this, new RoutedEventArgs(this));
            }
            for (DependencyObject p = Parent; p != null; p = p is FrameworkElement ? ((FrameworkElement)p).Parent : null)
            {
                ContextMenu menu = p as ContextMenu;
                if (menu != null)
                {
                    menu.IsOpen = false;
                    break;
                }
            }
        }

        internal override void OnTap(GestureEventArgs e)
        {
            base.OnTap(e);
            RaiseClick();
            e.Handled = true;
        }
    }

    public class PhoneTextBox : TextBox
    {
        /// <summary>
        /// Hint, LengthIndicatorVisible and DisplayedMaxLength are only stored: no hint text or
        /// length counter is shown, unlike the toolkit box.
        /// </summary>
        public string Hint { get; set; }
        public bool LengthIndicatorVisible { get; set; }
        public int DisplayedMaxLength { get; set; }
    }

    /// <summary>
    /// Setting these properties tilts nothing in this stub; the toolkit effect tilts a pressed
    /// element of a TiltableItems type under an element where IsTiltEnabled is true.
    /// </summary>
    public class TiltEffect : DependencyObject
    {
        public static readonly DependencyProperty IsTiltEnabledProperty =
            DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), new PropertyMetadata(false));
        public static readonly DependencyProperty SuppressTiltProperty =
            DependencyProperty.RegisterAttached("SuppressTilt", typeof(bool), typeof(TiltEffect), new PropertyMetadata(false));

        static readonly List<Type> tiltableItems = new List<Type> { typeof(ButtonBase), typeof(ListBoxItem) };

        public static List<Type> TiltableItems
        {
            get { return tiltableItems; }
        }

        public static bool GetIsTiltEnabled(DependencyObject source)
        {
            return (bool)source.GetValue(IsTiltEnabledProperty);
        }

        public static void SetIsTiltEnabled(DependencyObject source, bool value)
        {
            source.SetValue(IsTiltEnabledProperty, value);
        }

        public static bool GetSuppressTilt(DependencyObject source)
        {
            return (bool)source.GetValue(SuppressTiltProperty);
        }

        public static void SetSuppressTilt(DependencyObject source, bool value)
        {
            source.SetValue(SuppressTiltProperty, value);
        }
    }

    public sealed class WebBrowser : Control
    {
        /// <summary>
        /// Setting Source only records it here, while on the phone it navigates to that address;
        /// only Navigate makes the screen entry and raises the events.
        /// </summary>
        public Uri Source { get; set; }
        public bool IsScriptEnabled { get; set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;

        /// <summary>Shows the page (recorded on the phone's screen); Navigated follows on the dispatcher.</summary>
        public void Navigate(Uri uri)
        {
            Source = uri;
            PhoneStub.Screen.Show("WebBrowser: " + uri);
            // Cancel set by a Navigating handler is not checked here, so Navigated still follows;
            // on the phone a cancelled navigation does not go ahead.
            if (Navigating != null)
            {
                Navigating(this, new NavigatingEventArgs(uri));
            }
            Dispatcher.BeginInvoke(delegate
            {
                if (Source == uri && Navigated != null)
                {
                    Navigated(this, new NavigationEventArgs(this, uri, NavigationMode.New, true));
                }
            });
        }
    }

    public class NavigatingEventArgs : System.ComponentModel.CancelEventArgs
    {
        internal NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }
}
