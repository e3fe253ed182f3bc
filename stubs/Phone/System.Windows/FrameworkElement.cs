// Stand-in for the phone SDK's System.Windows.FrameworkElement: names, data context, resources, logical tree, Loaded.
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;

namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty TagProperty =
            DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));

        ResourceDictionary resources;

        /// <summary>Names registered by the XAML this element is the root of (a page, a user control, a template instance).</summary>
        internal Dictionary<string, object> NameScope;
        internal bool IsLoaded;
        /// <summary>Set on item containers: the item shown and the list that made the container.</summary>
        internal object ContainedItem;
        internal System.Windows.Controls.ItemsControl ItemsOwner;

        public FrameworkElement()
        {
            MaxHeight = double.PositiveInfinity;
            MaxWidth = double.PositiveInfinity;
            IsHitTestVisible = true;
        }

        public string Name { get; set; }
        public DependencyObject Parent { get; internal set; }
        /// <summary>
        /// Style, the min and max sizes, the alignments and FlowDirection are plain properties here
        /// with no registered DependencyProperty, so DependencyProperty.Find gives null for them;
        /// in the phone SDK each of these, like Name, is a dependency property.
        /// </summary>
        public Style Style { get; set; }
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double MaxWidth { get; set; }
        public double MaxHeight { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public FlowDirection FlowDirection { get; set; }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        /// <summary>
        /// No layout pass happens here, so ActualWidth is Width when set, else NaturalSize; in the
        /// phone SDK it is the size the last layout gave, and 0 before any layout.
        /// </summary>
        public double ActualWidth
        {
            get { return double.IsNaN(Width) ? NaturalSize().Width : Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(Height) ? NaturalSize().Height : Height; }
        }

        /// <summary>The size the element takes without Width/Height set (no layout: text only).</summary>
        internal virtual Size NaturalSize()
        {
            return new Size(0, 0);
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (resources == null)
                {
                    resources = new ResourceDictionary();
                }
                return resources;
            }
            set { resources = value; }
        }

        internal bool HasResources
        {
            get { return resources != null; }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        internal override UIElement LogicalParent
        {
            get { return Parent as UIElement; }
        }

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent as FrameworkElement)
            {
                object found;
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out found))
                {
                    return found;
                }
            }
            return null;
        }

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding)
        {
            return BindingExpression.Attach(binding, this, dp.Name, this);
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            BindingExpression b = null;
            if (Bindings != null)
            {
                Bindings.TryGetValue(dp.Name, out b);
            }
            return b;
        }

        /// <summary>The elements below this one in the (logical) tree.</summary>
        internal virtual IEnumerable<DependencyObject> LogicalChildren
        {
            get { return new DependencyObject[0]; }
        }

        internal override object GetDefaultValue(DependencyProperty dp)
        {
            if (dp == DataContextProperty)
            {
                FrameworkElement parent = Parent as FrameworkElement;
                return parent != null ? parent.DataContext : null;
            }
            return base.GetDefaultValue(dp);
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == DataContextProperty)
            {
                foreach (DependencyObject child in LogicalChildren)
                {
                    FrameworkElement fe = child as FrameworkElement;
                    if (fe != null)
                    {
                        fe.ContextChanged();
                    }
                }
            }
        }

        /// <summary>The inherited data context may have changed: bindings here and below are evaluated again.</summary>
        internal void ContextChanged()
        {
            if (Bindings != null)
            {
                foreach (BindingExpression b in new List<BindingExpression>(Bindings.Values))
                {
                    b.Refresh();
                }
            }
            if (HasLocalValue(DataContextProperty))
            {
                return;
            }
            foreach (DependencyObject child in LogicalChildren)
            {
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null)
                {
                    fe.ContextChanged();
                }
            }
        }

        /// <summary>Makes <paramref name="child"/> a logical child of this element.</summary>
        internal void Adopt(object child)
        {
            FrameworkElement fe = child as FrameworkElement;
            if (fe == null)
            {
                return;
            }
            fe.Parent = this;
            fe.ContextChanged();
            if (IsLoaded && !fe.IsLoaded)
            {
                Dispatcher.BeginInvoke(delegate
                {
                    if (fe.Parent == this && IsLoaded)
                    {
                        fe.RaiseLoaded();
                    }
                });
            }
        }

        internal void Disown(object child)
        {
            FrameworkElement fe = child as FrameworkElement;
            if (fe != null && fe.Parent == this)
            {
                fe.Parent = null;
                fe.RaiseUnloaded();
            }
        }

        /// <summary>Raises Loaded here and below (each element once until it is unloaded).</summary>
        internal void RaiseLoaded()
        {
            if (IsLoaded)
            {
                return;
            }
            IsLoaded = true;
            OnLoaded();
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs(this));
            }
            foreach (DependencyObject child in new List<DependencyObject>(LogicalChildren))
            {
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null)
                {
                    fe.RaiseLoaded();
                }
            }
        }

        internal virtual void OnLoaded()
        {
        }

        internal void RaiseUnloaded()
        {
            if (!IsLoaded)
            {
                return;
            }
            IsLoaded = false;
            foreach (DependencyObject child in new List<DependencyObject>(LogicalChildren))
            {
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null)
                {
                    fe.RaiseUnloaded();
                }
            }
            if (Unloaded != null)
            {
                Unloaded(this, new RoutedEventArgs(this));
            }
        }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
        public Size PreviousSize { get; internal set; }
    }
}
