// Stand-in for the phone SDK's System.Windows resources, styles and templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public class ResourceDictionary : DependencyObject, IDictionary
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        readonly List<ResourceDictionary> merged = new List<ResourceDictionary>();

        public object this[object key]
        {
            get
            {
                object value;
                if (items.TryGetValue(key, out value))
                {
                    return value;
                }
                // Merged dictionaries are searched first to last here, so the earliest one holding
                // the key wins; the phone SDK searches them in reverse, letting the last added one
                // win.
                foreach (ResourceDictionary d in merged)
                {
                    if (d.Contains(key))
                    {
                        return d[key];
                    }
                }
                return null;
            }
            set { items[key] = value; }
        }

        public IList<ResourceDictionary> MergedDictionaries
        {
            get { return merged; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(object key, object value)
        {
            items.Add(key, value);
        }

        public bool Contains(object key)
        {
            if (items.ContainsKey(key))
            {
                return true;
            }
            foreach (ResourceDictionary d in merged)
            {
                if (d.Contains(key))
                {
                    return true;
                }
            }
            return false;
        }

        public void Remove(object key)
        {
            items.Remove(key);
        }

        public void Clear()
        {
            items.Clear();
        }

        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        bool IDictionary.IsReadOnly
        {
            get { return false; }
        }

        ICollection IDictionary.Keys
        {
            get { return items.Keys; }
        }

        ICollection IDictionary.Values
        {
            get { return items.Values; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return items; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        public Style()
        {
            Setters = new SetterBaseCollection();
        }

        public Style(Type targetType)
            : this()
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get; private set; }
    }

    public sealed class SetterBaseCollection : List<SetterBase>
    {
    }

    public abstract class SetterBase : DependencyObject
    {
    }

    /// <summary>
    /// Property is typed object here and holds a name as XAML writes it; the phone SDK's
    /// Setter.Property is a DependencyProperty.
    /// </summary>
    public sealed class Setter : SetterBase
    {
        /// <summary>The property's name as written (e.g. "Foreground" or "Grid.Row").</summary>
        public object Property { get; set; }
        public object Value { get; set; }
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>The template's XAML and where it was written, kept to build an instance per use.</summary>
        internal XElement Xaml;
        internal PhoneStub.XamlContext Context;

        internal FrameworkElement Build(object dataContext, bool setContext)
        {
            if (Xaml == null)
            {
                return null;
            }
            return PhoneStub.XamlLoader.BuildTemplate(this, dataContext, setContext);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return Build(null, false);
        }
    }

    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public sealed class ItemsPanelTemplate : FrameworkTemplate
    {
    }

    public sealed class PropertyPath : DependencyObject
    {
        public PropertyPath(object parameter)
        {
            DependencyProperty dp = parameter as DependencyProperty;
            Path = dp != null ? dp.Name : Convert.ToString(parameter);
        }

        public PropertyPath(string path, params object[] pathParameters)
        {
            // pathParameters is ignored here and Path keeps the text as written; the phone SDK
            // uses these parameters to resolve indexed parts such as (0) in the path.
            Path = path;
        }

        public string Path { get; private set; }
    }
}
