// Stand-in for the phone SDK's System.Windows.Data bindings: a Path on the inherited DataContext, converters, TwoWay write-back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3
    }

    public class Binding
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public Binding(string path)
            : this()
        {
            Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public string ElementName { get; set; }
        public object Source { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        public string StringFormat { get; set; }
    }

    public class BindingExpressionBase
    {
    }

    /// <summary>A binding at work: evaluated when the data context or a source along the path changes.</summary>
    public sealed class BindingExpression : BindingExpressionBase
    {
        readonly DependencyObject target;
        readonly string property;
        readonly FrameworkElement context;
        readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        readonly List<DependencyObject> watchedElements = new List<DependencyObject>();
        object leaf;
        PropertyInfo leafProperty;
        bool updating;

        BindingExpression(Binding binding, DependencyObject target, string property, FrameworkElement context)
        {
            ParentBinding = binding;
            this.target = target;
            this.property = property;
            this.context = context;
        }

        public Binding ParentBinding { get; private set; }

        public object DataItem { get; private set; }

        /// <summary>Binds <paramref name="property"/> of <paramref name="target"/>; <paramref name="context"/> gives the DataContext (the target or the element it belongs to).</summary>
        internal static BindingExpression Attach(Binding binding, DependencyObject target, string property, FrameworkElement context)
        {
            BindingExpression b = new BindingExpression(binding, target, property, context);
            if (target.Bindings == null)
            {
                target.Bindings = new Dictionary<string, BindingExpression>();
            }
            BindingExpression old;
            if (target.Bindings.TryGetValue(property, out old))
            {
                old.Unwatch();
            }
            target.Bindings[property] = b;
            if (context != null && context != target)
            {
                if (context.Bindings == null)
                {
                    context.Bindings = new Dictionary<string, BindingExpression>();
                }
                context.Bindings["\u0001" + property + "@" + target.GetHashCode()] = b;
            }
            b.Refresh();
            return b;
        }

        public void UpdateSource()
        {
            TargetChanged(PhoneStub.XamlValues.GetMember(target, property));
        }

        object Root()
        {
            if (ParentBinding.Source != null)
            {
                return ParentBinding.Source;
            }
            if (ParentBinding.ElementName != null)
            {
                return context == null ? null : context.FindName(ParentBinding.ElementName);
            }
            if (context == null)
            {
                return null;
            }
            if (property == "DataContext" && target == context)
            {
                FrameworkElement parent = context.Parent as FrameworkElement;
                return parent == null ? null : parent.DataContext;
            }
            return context.DataContext;
        }

        void Unwatch()
        {
            foreach (INotifyPropertyChanged n in watched)
            {
                n.PropertyChanged -= SourceChanged;
            }
            watched.Clear();
            foreach (DependencyObject d in watchedElements)
            {
                d.Watchers -= ElementChanged;
            }
            watchedElements.Clear();
        }

        /// <summary>
        /// Any PropertyChanged from a watched object re-evaluates the whole path, whatever property
        /// it names. The phone's binding engine refreshes only when the named property, or an empty
        /// name meaning all of them, lies on the path.
        /// </summary>
        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (target.CheckAccess())
            {
                Refresh();
            }
            else
            {
                target.Dispatcher.BeginInvoke(Refresh);
            }
        }

        /// <summary>Evaluates the path again and sets the target (an unresolved path leaves the target alone, as the phone does).</summary>
        internal void Refresh()
        {
            Unwatch();
            object value = Root();
            leaf = null;
            leafProperty = null;
            string[] parts = ParentBinding.Path == null || string.IsNullOrEmpty(ParentBinding.Path.Path) || ParentBinding.Path.Path == "."
                ? new string[0]
                : ParentBinding.Path.Path.Split('.');
            bool resolved = value != null;
            for (int i = 0; i < parts.Length && resolved; i++)
            {
                Watch(value);
                leaf = value;
                string name = parts[i];
                int bracket = name.IndexOf('[');
                string index = null;
                if (bracket >= 0)
                {
                    index = name.Substring(bracket + 1).TrimEnd(']');
                    name = name.Substring(0, bracket);
                }
                if (name.Length > 0)
                {
                    PropertyInfo p = FindProperty(value.GetType(), name);
                    if (p == null)
                    {
                        resolved = false;
                        break;
                    }
                    leafProperty = p;
                    value = p.GetValue(value, null);
                }
                if (index != null && value != null)
                {
                    value = Index(value, index);
                    leafProperty = null;
                }
                if (value == null && i < parts.Length - 1)
                {
                    resolved = false;
                }
            }
            DataItem = leaf;
            if (!resolved)
            {
                if (ParentBinding.FallbackValue != null)
                {
                    Set(ParentBinding.FallbackValue);
                }
                return;
            }
            try
            {
                Type targetType = PhoneStub.XamlValues.MemberType(target, property) ?? typeof(object);
                if (ParentBinding.Converter != null)
                {
                    value = ParentBinding.Converter.Convert(value, targetType, ParentBinding.ConverterParameter, ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
                }
                if (value == null && ParentBinding.TargetNullValue != null)
                {
                    value = ParentBinding.TargetNullValue;
                }
                if (value != null && ParentBinding.StringFormat != null)
                {
                    value = string.Format(CultureInfo.CurrentCulture, ParentBinding.StringFormat.IndexOf('{') >= 0 ? ParentBinding.StringFormat : "{0:" + ParentBinding.StringFormat + "}", value);
                }
                Set(value);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("Binding " + ParentBinding.Path + " on " + target.GetType().Name + "." + property + ": " + e.Message);
            }
        }

        void Set(object value)
        {
            updating = true;
            try
            {
                PhoneStub.XamlValues.SetMember(target, property, value);
            }
            finally
            {
                updating = false;
            }
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            try
            {
                return type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            }
            catch (AmbiguousMatchException)
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (p != null)
                    {
                        return p;
                    }
                }
                return null;
            }
        }

        static object Index(object value, string index)
        {
            int i;
            IList list = value as IList;
            if (list != null && int.TryParse(index, out i))
            {
                return i >= 0 && i < list.Count ? list[i] : null;
            }
            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                return dictionary.Contains(index) ? dictionary[index] : null;
            }
            return null;
        }

        void Watch(object source)
        {
            INotifyPropertyChanged n = source as INotifyPropertyChanged;
            if (n != null)
            {
                n.PropertyChanged += SourceChanged;
                watched.Add(n);
            }
            else if (source is DependencyObject)
            {
                ((DependencyObject)source).Watchers += ElementChanged;
                watchedElements.Add((DependencyObject)source);
            }
        }

        /// <summary>
        /// Any dependency property change on a watched element refreshes the binding in this stub,
        /// not only a change to the property the path reads as on the phone.
        /// </summary>
        void ElementChanged(DependencyProperty dp)
        {
            SourceChanged(null, null);
        }

        /// <summary>The target property changed: a TwoWay binding writes the value back to its source.</summary>
        internal void TargetChanged(object value)
        {
            if (updating || ParentBinding.Mode != BindingMode.TwoWay || leaf == null || leafProperty == null || !leafProperty.CanWrite)
            {
                return;
            }
            if (ParentBinding.Converter != null)
            {
                value = ParentBinding.Converter.ConvertBack(value, leafProperty.PropertyType, ParentBinding.ConverterParameter, ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
            }
            leafProperty.SetValue(leaf, PhoneStub.XamlValues.Convert(value, leafProperty.PropertyType), null);
        }
    }

    public class CollectionViewSource : DependencyObject
    {
        object source;
        ICollectionView view;

        public object Source
        {
            get { return source; }
            set
            {
                source = value;
                view = value == null ? null : new PhoneStub.CollectionView((IEnumerable)value);
            }
        }

        public ICollectionView View
        {
            get { return view; }
        }
    }
}
