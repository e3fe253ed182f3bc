// Stand-in for the phone SDK's System.Windows.UIElement: visibility, opacity and the input events the app handles.
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        /// <summary>
        /// IsHitTestVisible, Projection, RenderTransform, RenderTransformOrigin and CacheMode are
        /// plain properties here; in the phone SDK each is a dependency property.
        /// </summary>
        public bool IsHitTestVisible { get; set; }
        public Projection Projection { get; set; }
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public CacheMode CacheMode { get; set; }

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        internal virtual UIElement LogicalParent
        {
            get { return null; }
        }

        /// <summary>
        /// Empty here, so no layout runs; in the phone SDK UpdateLayout forces pending measure and
        /// arrange to happen at once.
        /// </summary>
        public void UpdateLayout()
        {
        }

        /// <summary>Host: a tap on this element; Tap bubbles up the tree (a tap inside a list item also selects it, a button is clicked).</summary>
        public void RaiseTap()
        {
            GestureEventArgs e = new GestureEventArgs();
            e.OriginalSource = this;
            RaiseGotFocus();
            for (UIElement element = this; element != null; element = element.LogicalParent)
            {
                FrameworkElement container = element as FrameworkElement;
                if (container != null && container.ItemsOwner != null)
                {
                    container.ItemsOwner.OnContainerTapped(container.ContainedItem);
                    break;
                }
            }
            for (UIElement element = this; element != null && !e.Handled; element = element.LogicalParent)
            {
                element.OnTap(e);
            }
        }

        /// <summary>Host: a tap and hold on this element (Hold bubbles up the tree).</summary>
        public void RaiseHold()
        {
            GestureEventArgs e = new GestureEventArgs();
            e.OriginalSource = this;
            for (UIElement element = this; element != null && !e.Handled; element = element.LogicalParent)
            {
                element.OnHold(e);
            }
        }

        /// <summary>Host: a key pressed and released while this element has the focus (KeyDown and KeyUp bubble up the tree).</summary>
        public void RaiseKey(Key key)
        {
            KeyEventArgs down = new KeyEventArgs(key);
            down.OriginalSource = this;
            for (UIElement element = this; element != null && !down.Handled; element = element.LogicalParent)
            {
                if (element.KeyDown != null)
                {
                    element.KeyDown(element, down);
                }
            }
            KeyEventArgs up = new KeyEventArgs(key);
            up.OriginalSource = this;
            for (UIElement element = this; element != null && !up.Handled; element = element.LogicalParent)
            {
                if (element.KeyUp != null)
                {
                    element.KeyUp(element, up);
                }
            }
        }

        /// <summary>Host: a finger comes onto the element (MouseEnter) or leaves it (MouseLeave).</summary>
        public void RaiseMouse(bool enter)
        {
            MouseEventHandler handler = enter ? MouseEnter : MouseLeave;
            if (handler != null)
            {
                handler(this, new MouseEventArgs());
            }
        }

        /// <summary>Host: the element gets the focus (GotFocus), as a tap into it does.</summary>
        public void RaiseGotFocus()
        {
            if (this is System.Windows.Controls.Control)
            {
                FocusManager.Focused = this;
            }
            // GotFocus is raised on this element only; in the phone SDK it is a routed event that
            // bubbles up to the ancestors.
            if (GotFocus != null)
            {
                GotFocus(this, new RoutedEventArgs(this));
            }
        }

        /// <summary>Host: the element loses the focus (LostFocus).</summary>
        public void RaiseLostFocus()
        {
            if (LostFocus != null)
            {
                LostFocus(this, new RoutedEventArgs(this));
            }
        }

        internal virtual void OnTap(GestureEventArgs e)
        {
            if (Tap != null)
            {
                Tap(this, e);
            }
        }

        internal virtual void OnHold(GestureEventArgs e)
        {
            if (Hold != null)
            {
                Hold(this, e);
            }
        }
    }
}
