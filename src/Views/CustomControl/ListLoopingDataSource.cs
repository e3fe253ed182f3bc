using System.Collections.Generic;

namespace TalmeTra.Views.CustomControl
{
    /// <summary>
    /// A looping selector source over a list: after the last item comes the first again, and
    /// before the first the last. Items reads back as a LinkedList&lt;T&gt;.
    /// </summary>
    public class ListLoopingDataSource<T> : LoopingDataSourceBase
    {
        private LinkedList<T> _linkedList = new LinkedList<T>();

        public ListLoopingDataSource()
        {
        }

        public IEnumerable<T> Items
        {
            get
            {
                return _linkedList;
            }
            set
            {
                _linkedList = value == null ? new LinkedList<T>() : new LinkedList<T>(value);
            }
        }

        /// <summary>
        /// The item after relativeTo, wrapping to the first; null when relativeTo is not in the
        /// list.
        /// </summary>
        public override object GetNext(object relativeTo)
        {
            LinkedListNode<T> node = FindNode(relativeTo);
            if (node == null)
            {
                return null;
            }
            LinkedListNode<T> next = node.Next ?? _linkedList.First;
            return next.Value;
        }

        /// <summary>
        /// The item before relativeTo, wrapping to the last; null when relativeTo is not in the
        /// list.
        /// </summary>
        public override object GetPrevious(object relativeTo)
        {
            LinkedListNode<T> node = FindNode(relativeTo);
            if (node == null)
            {
                return null;
            }
            LinkedListNode<T> previous = node.Previous ?? _linkedList.Last;
            return previous.Value;
        }

        private LinkedListNode<T> FindNode(object relativeTo)
        {
            if (relativeTo == null && default(T) != null)
            {
                return null;
            }
            if (relativeTo != null && !(relativeTo is T))
            {
                return null;
            }
            return _linkedList.Find((T)relativeTo);
        }
    }
}
