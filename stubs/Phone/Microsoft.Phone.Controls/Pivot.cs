// Stand-in for the phone SDK's Microsoft.Phone.Controls.Pivot and PivotItem: one item selected at a time, LoadedPivotItem on selection.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// This stub handles no gestures: the selection changes only when SelectedIndex or SelectedItem
    /// is set. The phone control also changes it on a horizontal flick or a tap on a header.
    /// </summary>
    public class Pivot : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Pivot), new PropertyMetadata(-1));

        bool loadedOnce;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get
            {
                int i = SelectedIndex;
                return i >= 0 && i < Items.Count ? Items[i] : null;
            }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        /// <summary>
        /// Title and TitleTemplate are only stored and nothing draws them, while the phone control
        /// shows the title above the item headers.
        /// </summary>
        public object Title { get; set; }
        public DataTemplate TitleTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }

        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadingPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadedPivotItem;

        internal override bool IsItemItsOwnContainer(object item)
        {
            return item is PivotItem;
        }

        internal override ContentControl CreateContainer()
        {
            return new PivotItem();
        }

        internal override void PrepareContainer(FrameworkElement container, object item)
        {
            PivotItem pivotItem = container as PivotItem;
            if (pivotItem != null && pivotItem != item && pivotItem.Header == null)
            {
                FrameworkElement header = HeaderTemplate != null ? HeaderTemplate.Build(item, true) : null;
                if (header != null) header.ContextChanged();
                pivotItem.Header = (object)header ?? item;
            }
        }

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (SelectedIndex < 0 && Items.Count > 0)
            {
                SelectedIndex = 0;
            }
            else if (SelectedIndex >= Items.Count)
            {
                SelectedIndex = Items.Count - 1;
            }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != SelectedIndexProperty)
            {
                return;
            }
            int oldIndex = (int)e.OldValue;
            int newIndex = (int)e.NewValue;
            object oldItem = oldIndex >= 0 && oldIndex < Items.Count ? Items[oldIndex] : null;
            object newItem = SelectedItem;
            PivotItem oldContainer = ItemContainerGenerator.ContainerFromIndex(oldIndex) as PivotItem;
            PivotItem newContainer = ItemContainerGenerator.ContainerFromIndex(newIndex) as PivotItem;
            if (oldContainer != null && UnloadingPivotItem != null)
            {
                UnloadingPivotItem(this, new PivotItemEventArgs(oldContainer));
            }
            if (newContainer != null && LoadingPivotItem != null)
            {
                LoadingPivotItem(this, new PivotItemEventArgs(newContainer));
            }
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(oldItem == null ? new object[0] : new object[] { oldItem }, newItem == null ? new object[0] : new object[] { newItem }));
            }
            if (oldContainer != null && UnloadedPivotItem != null)
            {
                UnloadedPivotItem(this, new PivotItemEventArgs(oldContainer));
            }
            if (IsLoaded)
            {
                RaiseLoadedPivotItem();
            }
        }

        void RaiseLoadedPivotItem()
        {
            PivotItem container = ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as PivotItem;
            if (container != null && LoadedPivotItem != null)
            {
                LoadedPivotItem(this, new PivotItemEventArgs(container));
            }
        }

        internal override void OnLoaded()
        {
            base.OnLoaded();
            if (!loadedOnce)
            {
                loadedOnce = true;
                Dispatcher.BeginInvoke(RaiseLoadedPivotItem);
            }
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs()
        {
        }

        public PivotItemEventArgs(PivotItem item)
        {
            Item = item;
        }

        public PivotItem Item { get; private set; }
    }
}
