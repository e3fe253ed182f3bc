// Stand-in for the phone SDK's System.ComponentModel.ICollectionView: a filtered view of a collection.
using System;
using System.Collections;
using System.Collections.Specialized;

namespace System.ComponentModel
{
    public interface ICollectionView : IEnumerable, INotifyCollectionChanged
    {
        Predicate<object> Filter { get; set; }

        void Refresh();
    }
}
