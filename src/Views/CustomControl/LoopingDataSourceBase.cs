/*
 * Base for a looping selector's data source. Subclasses supply an item's neighbours through
 * GetNext and GetPrevious. This class stores the selection and raises SelectionChanged, with the
 * old and new item each wrapped in a one-element array, whenever the selection changes.
 */
using System;
using System.Windows.Controls;


using Microsoft.Phone.Controls.Primitives;


namespace TalmeTra.Views.CustomControl
{
    public abstract class LoopingDataSourceBase : ILoopingSelectorDataSource
    {
        private object selectedItem;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public abstract object GetNext(object relativeTo);

        public abstract object GetPrevious(object relativeTo);

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                // object.Equals handles null on either side, and assigning an equal value raises
                // no event.
                if (!object.Equals(selectedItem, value))
                {
                    var temp = selectedItem;
                    selectedItem = value;
                    OnSelectionChanged(temp, selectedItem); 
                }
            }
        }

        protected virtual void OnSelectionChanged(object oldSelectedItem, object newSelectedItem)
        {
            // The handler is copied first, so a listener removed between the null check and the
            // call cannot cause a call through null.
            var handler = SelectionChanged;
            if (handler != null)
                handler(this, new SelectionChangedEventArgs(new[] { oldSelectedItem }, new[] { newSelectedItem })); 
        }
    }

    
}
