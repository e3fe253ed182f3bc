// Stand-in for the phone SDK's System.Windows.DependencyObject and dependency property system.
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public struct DependencyPropertyChangedEventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
            : this()
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
            : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; set; }
        public PropertyChangedCallback PropertyChangedCallback { get; set; }
    }

    public class DependencyProperty
    {
        static readonly Dictionary<string, DependencyProperty> registered = new Dictionary<string, DependencyProperty>();

        public static readonly object UnsetValue = new object();

        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
            IsAttached = attached;
            if (Metadata.DefaultValue == null && propertyType.IsValueType)
            {
                Metadata.DefaultValue = Activator.CreateInstance(propertyType);
            }
        }

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool IsAttached { get; private set; }

        public PropertyMetadata GetMetadata(Type forType)
        {
            return Metadata;
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        static DependencyProperty Add(DependencyProperty dp)
        {
            lock (registered)
            {
                registered[dp.OwnerType.FullName + "." + dp.Name] = dp;
            }
            return dp;
        }

        /// <summary>The property named <paramref name="name"/> registered by <paramref name="type"/> or one of its bases.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registered)
                {
                    DependencyProperty dp;
                    if (registered.TryGetValue(t.FullName + "." + name, out dp))
                    {
                        return dp;
                    }
                }
            }
            return null;
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        internal Dictionary<string, BindingExpression> Bindings;
        /// <summary>Raised after a property changed: bindings that read this object (ElementName) listen.</summary>
        internal event Action<DependencyProperty> Watchers;

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UiDispatcher; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (values.TryGetValue(dp, out value))
            {
                return value;
            }
            return GetDefaultValue(dp);
        }

        internal virtual object GetDefaultValue(DependencyProperty dp)
        {
            return dp.Metadata.DefaultValue;
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return values.ContainsKey(dp);
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// No thread check here: a call from any thread stores the value, whereas the phone SDK
        /// throws UnauthorizedAccessException when SetValue is called off the UI thread.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            Changed(dp, old, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            object old = GetValue(dp);
            values.Remove(dp);
            Changed(dp, old, GetValue(dp));
        }

        void Changed(DependencyProperty dp, object old, object value)
        {
            if (Equals(old, value))
            {
                return;
            }
            DependencyPropertyChangedEventArgs e = new DependencyPropertyChangedEventArgs(dp, old, value);
            OnPropertyChanged(e);
            if (dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, e);
            }
            BindingExpression binding;
            if (Bindings != null && Bindings.TryGetValue(dp.Name, out binding))
            {
                binding.TargetChanged(value);
            }
            if (Watchers != null)
            {
                Watchers(dp);
            }
        }

        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
