// Stand-in for the phone toolkit's (2011) Microsoft.Phone.Controls.LongListSelector: grouped list with headers, footers and a group view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class LongListSelector : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(LongListSelector), new PropertyMetadata(null));

        readonly Entries list;
        readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();
        object selectedItem;
        DataTemplate itemTemplate;
        GroupView groupView;
        PhoneApplicationPage page;

        public LongListSelector()
        {
            list = new Entries(this);
            Adopt(list);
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
                if (itemTemplate == value) return;   // as a dependency property: no change, no redraw
                itemTemplate = value;
                Rebuild();
            }
        }

        public DataTemplate GroupHeaderTemplate { get; set; }
        public DataTemplate GroupFooterTemplate { get; set; }
        public DataTemplate GroupItemTemplate { get; set; }
        public DataTemplate ListHeaderTemplate { get; set; }
        public DataTemplate ListFooterTemplate { get; set; }
        /// <summary>
        /// Only stored here: the group view is a plain ItemsControl that never applies this panel,
        /// unlike the toolkit control, which lays out the group items with it.
        /// </summary>
        public ItemsPanelTemplate GroupItemsPanel { get; set; }
        public bool IsFlatList { get; set; }
        public bool DisplayAllGroups { get; set; }
        /// <summary>
        /// Only stored here, because Rebuild makes a row for every entry at once; the toolkit
        /// control uses it to size the buffer of rows it keeps ready off screen.
        /// </summary>
        public double BufferSize { get; set; }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Equals(selectedItem, value))
                {
                    return;
                }
                object old = selectedItem;
                selectedItem = value;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new object[0] : new object[] { old }, value == null ? new object[0] : new object[] { value }));
                }
            }
        }

        /// <summary>The list as shown: group headers, items and footers in order (for the host and the tree).</summary>
        public ItemsControl Presenter
        {
            get { return list; }
        }

        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<GroupViewOpenedEventArgs> GroupViewOpened;
        public event EventHandler<GroupViewClosingEventArgs> GroupViewClosing;

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return groupView != null ? new DependencyObject[] { list, groupView } : new DependencyObject[] { list }; }
        }

        /// <summary>
        /// Empty in this stub, so the list never moves; the toolkit control scrolls until the item
        /// is in view.
        /// </summary>
        public void ScrollTo(object item)
        {
        }

        /// <summary>
        /// Also empty here: when GroupPicked runs for a group from the group view, or for none
        /// after Back, the view closes but the list stays where it was. The toolkit control brings
        /// the picked group into view.
        /// </summary>
        public void ScrollToGroup(object group)
        {
        }

        /// <summary>Host: opens the group view (a tap on a group header does this on the phone).</summary>
        public void OpenGroupView()
        {
            if (groupView != null || IsFlatList || ItemsSource == null)
            {
                return;
            }
            groupView = new GroupView(this);
            groupView.ItemTemplate = GroupItemTemplate;
            groupView.ItemsSource = ItemsSource;
            Adopt(groupView);
            // The open group view takes the page's Back key: Back closes it (as a pick of no group) and the page stays.
            for (FrameworkElement p = this; p != null && page == null; p = p.Parent as FrameworkElement)
            {
                page = p as PhoneApplicationPage;
            }
            if (page != null)
            {
                page.BackKeyPress += CloseOnBack;
            }
            if (GroupViewOpened != null)
            {
                GroupViewOpened(this, new GroupViewOpenedEventArgs(groupView));
            }
        }

        public void CloseGroupView()
        {
            if (groupView != null)
            {
                Disown(groupView);
                groupView = null;
            }
            if (page != null)
            {
                page.BackKeyPress -= CloseOnBack;
                page = null;
            }
        }

        void CloseOnBack(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            GroupPicked(null);
        }

        void GroupPicked(object group)
        {
            GroupViewClosingEventArgs e = new GroupViewClosingEventArgs(groupView, group);
            if (GroupViewClosing != null)
            {
                GroupViewClosing(this, e);
            }
            if (!e.Cancel)
            {
                ScrollToGroup(group);
                CloseGroupView();
            }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ItemsSourceProperty)
            {
                Rebuild();
            }
        }

        void Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CheckAccess())
            {
                Rebuild();
            }
            else
            {
                Dispatcher.BeginInvoke(Rebuild);
            }
        }

        void Watch(object source)
        {
            INotifyCollectionChanged n = source as INotifyCollectionChanged;
            if (n != null)
            {
                n.CollectionChanged += Changed;
                watched.Add(n);
            }
        }

        void Rebuild()
        {
            foreach (INotifyCollectionChanged n in watched)
            {
                n.CollectionChanged -= Changed;
            }
            watched.Clear();
            List<object> entries = new List<object>();
            IEnumerable source = ItemsSource;
            if (source != null)
            {
                Watch(source);
                if (ListHeaderTemplate != null)
                {
                    entries.Add(new Entry(null, ListHeaderTemplate, false));
                }
                foreach (object groupOrItem in source)
                {
                    IEnumerable group = groupOrItem as IEnumerable;
                    if (IsFlatList || group == null || groupOrItem is string)
                    {
                        entries.Add(new Entry(groupOrItem, ItemTemplate, true));
                        continue;
                    }
                    Watch(group);
                    bool any = false;
                    foreach (object item in group)
                    {
                        if (!any)
                        {
                            any = true;
                            if (GroupHeaderTemplate != null)
                            {
                                entries.Add(new Entry(groupOrItem, GroupHeaderTemplate, false));
                            }
                        }
                        entries.Add(new Entry(item, ItemTemplate, true));
                    }
                    if (!any && DisplayAllGroups && GroupHeaderTemplate != null)
                    {
                        entries.Add(new Entry(groupOrItem, GroupHeaderTemplate, false));
                    }
                    if ((any || DisplayAllGroups) && GroupFooterTemplate != null)
                    {
                        entries.Add(new Entry(groupOrItem, GroupFooterTemplate, false));
                    }
                }
                if (ListFooterTemplate != null)
                {
                    entries.Add(new Entry(null, ListFooterTemplate, false));
                }
            }
            // One change, so the rows still shown keep their containers (and their state), as on the phone.
            list.Items.List.Clear();
            list.Items.List.AddRange(entries);
            list.OnItemsChanged();
        }

        /// <summary>One row of the list: the data it shows and the template that shows it.</summary>
        sealed class Entry
        {
            public readonly object Data;
            public readonly DataTemplate Template;
            public readonly bool IsItem;

            public Entry(object data, DataTemplate template, bool isItem)
            {
                Data = data;
                Template = template;
                IsItem = isItem;
            }

            public override bool Equals(object obj)
            {
                Entry other = obj as Entry;
                return other != null && Equals(other.Data, Data) && other.Template == Template;
            }

            public override int GetHashCode()
            {
                return Data == null ? 0 : Data.GetHashCode();
            }
        }

        sealed class Entries : ItemsControl
        {
            readonly LongListSelector owner;

            public Entries(LongListSelector owner)
            {
                this.owner = owner;
            }

            internal override bool Scrolls
            {
                get { return true; }
            }

            internal override bool IsItemItsOwnContainer(object item)
            {
                return false;
            }

            internal override DataTemplate TemplateFor(object item)
            {
                return ((Entry)item).Template;
            }

            internal override object DataFor(object item)
            {
                return ((Entry)item).Data;
            }

            internal override void OnContainerTapped(object item)
            {
                Entry entry = (Entry)item;
                if (entry.IsItem)
                {
                    owner.SelectedItem = entry.Data;
                }
            }
        }

        sealed class GroupView : ItemsControl
        {
            readonly LongListSelector owner;

            public GroupView(LongListSelector owner)
            {
                this.owner = owner;
            }

            internal override void OnContainerTapped(object item)
            {
                Dispatcher.BeginInvoke(delegate { owner.GroupPicked(item); });
            }
        }
    }

    public class GroupViewOpenedEventArgs : EventArgs
    {
        internal GroupViewOpenedEventArgs(ItemsControl itemsControl)
        {
            ItemsControl = itemsControl;
        }

        public ItemsControl ItemsControl { get; private set; }
    }

    public class GroupViewClosingEventArgs : CancelEventArgs
    {
        internal GroupViewClosingEventArgs(ItemsControl itemsControl, object selectedGroup)
        {
            ItemsControl = itemsControl;
            SelectedGroup = selectedGroup;
        }

        public ItemsControl ItemsControl { get; private set; }
        public object SelectedGroup { get; private set; }
    }
}
