// Stand-in for the phone SDK's System.Windows.Controls.ItemsControl family: items, item containers built from ItemTemplate, ListBox, ScrollViewer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    /// <summary>The items of an ItemsControl: its own when no ItemsSource is set, else a mirror of the source.</summary>
    public sealed class ItemCollection : IList
    {
        readonly ItemsControl owner;
        internal readonly List<object> List = new List<object>();

        internal ItemCollection(ItemsControl owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return List.Count; }
        }

        public object this[int index]
        {
            get { return List[index]; }
            set
            {
                Writable();
                List[index] = value;
                owner.OnItemsChanged();
            }
        }

        public int Add(object value)
        {
            Writable();
            List.Add(value);
            owner.OnItemsChanged();
            return List.Count - 1;
        }

        public void Insert(int index, object value)
        {
            Writable();
            List.Insert(index, value);
            owner.OnItemsChanged();
        }

        public void Remove(object value)
        {
            Writable();
            List.Remove(value);
            owner.OnItemsChanged();
        }

        public void RemoveAt(int index)
        {
            Writable();
            List.RemoveAt(index);
            owner.OnItemsChanged();
        }

        public void Clear()
        {
            Writable();
            List.Clear();
            owner.OnItemsChanged();
        }

        public bool Contains(object value)
        {
            return List.Contains(value);
        }

        public int IndexOf(object value)
        {
            return List.IndexOf(value);
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }

        void Writable()
        {
            if (owner.ItemsSource != null)
            {
                throw new InvalidOperationException("Operation not supported while ItemsSource is in use.");
            }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return List; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)List).CopyTo(array, index);
        }
    }

    public sealed class ItemContainerGenerator
    {
        readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        public DependencyObject ContainerFromItem(object item)
        {
            int index = owner.Items.IndexOf(item);
            return ContainerFromIndex(index);
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < owner.Containers.Count ? owner.Containers[index] : null;
        }

        public object ItemFromContainer(DependencyObject container)
        {
            int index = IndexFromContainer(container);
            return index >= 0 ? owner.Items[index] : null;
        }

        public int IndexFromContainer(DependencyObject container)
        {
            return owner.Containers.IndexOf(container as FrameworkElement);
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null));

        readonly ItemCollection items;
        readonly ItemContainerGenerator generator;
        internal readonly List<FrameworkElement> Containers = new List<FrameworkElement>();
        readonly Panel host = new StackPanel();
        ScrollViewer scroller;
        DataTemplate itemTemplate;
        INotifyCollectionChanged watched;

        public ItemsControl()
        {
            items = new ItemCollection(this);
            generator = new ItemContainerGenerator(this);
            if (Scrolls)
            {
                scroller = new ScrollViewer();
                scroller.Content = host;
                Adopt(scroller);
            }
            else
            {
                Adopt(host);
            }
        }

        public ItemCollection Items
        {
            get { return items; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                foreach (FrameworkElement container in Containers)
                {
                    host.Children.Remove(container);
                }
                Containers.Clear();
                Generate();
            }
        }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get { return generator; }
        }

        public ItemsPanelTemplate ItemsPanel { get; set; }
        public Style ItemContainerStyle { get; set; }
        /// <summary>
        /// This stub stores these three properties but never reads them. Containers always show the
        /// item itself rather than the value at this path, no item container style is applied, and
        /// items always sit in a StackPanel.
        /// </summary>
        public string DisplayMemberPath { get; set; }

        /// <summary>Whether the items sit in a ScrollViewer (as in the templates of ListBox and the toolkit lists).</summary>
        internal virtual bool Scrolls
        {
            get { return false; }
        }

        internal ScrollViewer ScrollHost
        {
            get { return scroller; }
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return new DependencyObject[] { (DependencyObject)scroller ?? host }; }
        }

        /// <summary>Host: the list is scrolled to its end and pulled past it (ScrollStates "Scrolling", then VerticalCompression "CompressionBottom").</summary>
        public void RaiseScrolledToEnd()
        {
            ScrollViewer sv = scroller ?? VisualTreeHelper.FindDescendant<ScrollViewer>(this);
            if (sv != null)
            {
                sv.RaiseScrolledToEnd();
            }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ItemsSourceProperty)
            {
                if (watched != null)
                {
                    watched.CollectionChanged -= SourceChanged;
                }
                watched = e.NewValue as INotifyCollectionChanged;
                if (watched != null)
                {
                    watched.CollectionChanged += SourceChanged;
                }
                Mirror();
            }
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This stub moves changes raised off the UI thread onto the dispatcher, while the
            // phone's ItemsControl fails with an invalid cross-thread access.
            if (CheckAccess())
            {
                Mirror();
            }
            else
            {
                Dispatcher.BeginInvoke(Mirror);
            }
        }

        void Mirror()
        {
            items.List.Clear();
            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                {
                    items.List.Add(item);
                }
            }
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged()
        {
            Generate();
        }

        /// <summary>Brings the containers in line with the items, keeping the containers of items still there.</summary>
        void Generate()
        {
            List<FrameworkElement> old = new List<FrameworkElement>(Containers);
            List<FrameworkElement> now = new List<FrameworkElement>();
            foreach (object item in items.List)
            {
                FrameworkElement container = null;
                for (int i = 0; i < old.Count; i++)
                {
                    if (old[i] != null && Equals(old[i].ContainedItem, item))
                    {
                        container = old[i];
                        old[i] = null;
                        break;
                    }
                }
                if (container == null)
                {
                    container = MakeContainer(item);
                }
                now.Add(container);
            }
            Containers.Clear();
            Containers.AddRange(now);
            bool same = host.Children.Count == now.Count;
            for (int i = 0; same && i < now.Count; i++)
            {
                same = host.Children[i] == now[i];
            }
            if (!same)
            {
                host.Children.Clear();
                foreach (FrameworkElement container in now)
                {
                    host.Children.Add(container);
                }
            }
        }

        FrameworkElement MakeContainer(object item)
        {
            FrameworkElement container;
            if (IsItemItsOwnContainer(item))
            {
                container = (FrameworkElement)item;
            }
            else
            {
                ContentControl c = CreateContainer();
                object data = DataFor(item);
                c.DataContext = data;
                c.ContentTemplate = TemplateFor(item);
                c.Content = data;
                container = c;
            }
            container.ContainedItem = item;
            container.ItemsOwner = this;
            PrepareContainer(container, item);
            return container;
        }

        internal virtual bool IsItemItsOwnContainer(object item)
        {
            return item is UIElement;
        }

        internal virtual ContentControl CreateContainer()
        {
            return new ContentControl();
        }

        internal virtual DataTemplate TemplateFor(object item)
        {
            return itemTemplate;
        }

        internal virtual object DataFor(object item)
        {
            return item;
        }

        internal virtual void PrepareContainer(FrameworkElement container, object item)
        {
        }

        /// <summary>A tap landed inside the container of <paramref name="item"/>.</summary>
        internal virtual void OnContainerTapped(object item)
        {
        }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public object Header { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
    }

    public class ListBox : Selector
    {
        internal override bool Scrolls
        {
            get { return true; }
        }

        /// <summary>
        /// This does nothing in this stub, while the phone's ListBox scrolls until the item's
        /// container is in view.
        /// </summary>
        public void ScrollIntoView(object item)
        {
        }

        internal override bool IsItemItsOwnContainer(object item)
        {
            return item is ListBoxItem;
        }

        internal override ContentControl CreateContainer()
        {
            return new ListBoxItem();
        }

        internal override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            foreach (FrameworkElement container in Containers)
            {
                ListBoxItem item = container as ListBoxItem;
                if (item != null)
                {
                    item.IsSelected = Equals(container.ContainedItem, SelectedItem) && SelectedItem != null;
                }
            }
            base.OnSelectionChanged(e);
        }
    }

    public class ListBoxItem : SelectorItem
    {
        /// <summary>
        /// Only the ListBox sets this. In this stub, setting it does not change the ListBox's
        /// selection, unlike the phone's ListBoxItem, whose IsSelected does change it.
        /// </summary>
        public bool IsSelected { get; set; }
    }

    public sealed class ScrollViewer : ContentControl
    {
        readonly Grid root = new Grid();

        /// <summary>The state groups are those the app's ScrollViewer style declares in its template, else the phone's own ScrollStates.</summary>
        public ScrollViewer()
        {
            IList groups = VisualStateManager.GetVisualStateGroups(root);
            Style style = Application.Current == null ? null : Application.Current.Resources[typeof(ScrollViewer)] as Style;
            Setter template = style == null ? null : style.Setters.Find(s => s is Setter && "Template".Equals(((Setter)s).Property)) as Setter;
            FrameworkElement styled = template == null ? null : ((ControlTemplate)template.Value).Build(null, false);
            foreach (object group in styled == null ? new object[] { new VisualStateGroup("ScrollStates", "NotScrolling", "Scrolling") } : VisualStateManager.GetVisualStateGroups(styled))
            {
                groups.Add(group);
            }
            root.Children.Add(new ScrollBar());
            Adopt(root);
        }

        public double VerticalOffset { get; private set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }

        public void ScrollToVerticalOffset(double offset)
        {
            // This stub stores the offset as given, even a negative one or one past the end, and
            // nothing moves. The phone's ScrollViewer keeps the offset within the scrollable
            // range.
            VerticalOffset = offset;
        }

        /// <summary>
        /// This has an empty body in this stub, while the phone's ScrollViewer scrolls sideways and
        /// updates HorizontalOffset.
        /// </summary>
        public void ScrollToHorizontalOffset(double offset)
        {
        }

        /// <summary>Host: scrolled to the end and pulled past it (the states the app's paging code listens for, where the template has them).</summary>
        public void RaiseScrolledToEnd()
        {
            foreach (string state in new[] { "Scrolling", "CompressionBottom", "NoVerticalCompression", "NotScrolling" })
            {
                VisualStateManager.GoToState(this, state, true);
            }
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return new DependencyObject[] { root }; }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ContentProperty)
            {
                if (e.OldValue is UIElement)
                {
                    root.Children.Remove((UIElement)e.OldValue);
                }
                if (e.NewValue is UIElement)
                {
                    root.Children.Insert(0, (UIElement)e.NewValue);
                }
                return;
            }
            base.OnPropertyChanged(e);
        }
    }

    /// <summary>The place of a ScrollViewer's content in its template.</summary>
    public sealed class ScrollContentPresenter : FrameworkElement
    {
    }

    public enum ScrollBarVisibility
    {
        Disabled,
        Auto,
        Hidden,
        Visible
    }
}
