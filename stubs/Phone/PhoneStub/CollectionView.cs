// Stand-in plumbing of the phone SDK's collection views (CollectionViewSource.View): the source filtered on enumeration.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace PhoneStub
{
    internal sealed class CollectionView : ICollectionView
    {
        readonly IEnumerable source;
        Predicate<object> filter;

        public CollectionView(IEnumerable source)
        {
            this.source = source;
            INotifyCollectionChanged changing = source as INotifyCollectionChanged;
            if (changing != null)
            {
                changing.CollectionChanged += delegate { Refresh(); };
            }
        }

        public Predicate<object> Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                Refresh();
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void Refresh()
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Filters afresh on each enumeration; unlike the platform's collection views, this one has
        /// no sorting, grouping or current item.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            List<object> items = new List<object>();
            foreach (object item in source)
            {
                if (filter == null || filter(item))
                {
                    items.Add(item);
                }
            }
            return items.GetEnumerator();
        }
    }
}
