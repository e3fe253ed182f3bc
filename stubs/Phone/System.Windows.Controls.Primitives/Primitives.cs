// Stand-in for the phone SDK's System.Windows.Controls.Primitives: buttons, toggles, ranges, popups, selectors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>Host: a click (a tap on the button raises it too).</summary>
        public void RaiseClick()
        {
            if (!IsEnabled)
            {
                return;
            }
            OnClick();
        }

        protected virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs(this));
            }
        }

        internal override void OnTap(GestureEventArgs e)
        {
            base.OnTap(e);
            RaiseClick();
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        protected override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsCheckedProperty)
            {
                // A change to null raises Unchecked in this stub, while the phone's ToggleButton
                // raises its Indeterminate event for null, and this stub has no such event.
                RoutedEventHandler handler = (bool?)e.NewValue == true ? Checked : Unchecked;
                if (handler != null)
                {
                    handler(this, new RoutedEventArgs(this));
                }
            }
        }
    }

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            // Any value is stored as set, where the phone's RangeBase coerces Value into the range
            // from Minimum to Maximum.
            set { SetValue(ValueProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Minimum { get; set; }
        public double SmallChange { get; set; }
        public double LargeChange { get; set; }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ValueProperty && ValueChanged != null)
            {
                ValueChanged(this, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue));
            }
        }
    }

    public sealed class ScrollBar : RangeBase
    {
        public Orientation Orientation { get; set; }
    }

    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false));

        UIElement child;

        public UIElement Child
        {
            get { return child; }
            set
            {
                Disown(child);
                child = value;
                Adopt(value);
            }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }

        public event EventHandler Opened;
        public event EventHandler Closed;

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return child != null ? new DependencyObject[] { child } : new DependencyObject[0]; }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsOpenProperty)
            {
                if ((bool)e.NewValue)
                {
                    PhoneStub.Screen.Show("Popup opened" + (Name != null ? ": " + Name : ""));
                    if (Opened != null)
                    {
                        Opened(this, EventArgs.Empty);
                    }
                }
                else if (Closed != null)
                {
                    Closed(this, EventArgs.Empty);
                }
            }
        }
    }

    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1));
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null));

        bool syncing;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (syncing || (e.Property != SelectedIndexProperty && e.Property != SelectedItemProperty))
            {
                return;
            }
            object oldItem;
            object newItem;
            syncing = true;
            try
            {
                if (e.Property == SelectedIndexProperty)
                {
                    int index = (int)e.NewValue;
                    oldItem = SelectedItem;
                    newItem = index >= 0 && index < Items.Count ? Items[index] : null;
                    SelectedItem = newItem;
                }
                else
                {
                    oldItem = e.OldValue;
                    newItem = e.NewValue;
                    SelectedIndex = newItem == null ? -1 : Items.IndexOf(newItem);
                }
            }
            finally
            {
                syncing = false;
            }
            OnSelectionChanged(new SelectionChangedEventArgs(oldItem == null ? new object[0] : new object[] { oldItem }, newItem == null ? new object[0] : new object[] { newItem }));
        }

        internal virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            object selected = SelectedItem;
            if (selected != null && Items.IndexOf(selected) < 0)
            {
                SelectedItem = null;
            }
            else if (selected != null && Items.IndexOf(selected) != SelectedIndex)
            {
                syncing = true;
                SelectedIndex = Items.IndexOf(selected);
                syncing = false;
            }
        }

        internal override void OnContainerTapped(object item)
        {
            SelectedItem = item;
        }
    }

    public abstract class SelectorItem : ContentControl
    {
    }
}
