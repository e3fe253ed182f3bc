// Stand-in for the phone SDK's System.Windows.Controls.Control, ContentControl, UserControl and Page.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(null));

        public Control()
        {
            FontSize = 20;
            IsTabStop = true;
        }

        /// <summary>
        /// Only this control's own value counts in this stub, whereas on the phone a disabled
        /// parent also disables the controls inside it.
        /// </summary>
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontStretch FontStretch { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
        public ControlTemplate Template { get; set; }
        public int TabIndex { get; set; }
        public bool IsTabStop { get; set; }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        /// <summary>
        /// This stub always raises GotFocus and returns true, while the phone's Control.Focus
        /// returns false without focusing when the control cannot take focus, for example when it
        /// is disabled or not a tab stop.
        /// </summary>
        public bool Focus()
        {
            RaiseGotFocus();
            return true;
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsEnabledProperty && IsEnabledChanged != null)
            {
                IsEnabledChanged(this, e);
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null));

        FrameworkElement generated;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate { get; set; }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get
            {
                DependencyObject child = Content as UIElement ?? generated;
                return child != null ? new DependencyObject[] { child } : new DependencyObject[0];
            }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContentProperty)
            {
                Disown(e.OldValue);
                if (generated != null)
                {
                    Disown(generated);
                    generated = null;
                }
                if (e.NewValue is UIElement)
                {
                    Adopt(e.NewValue);
                }
                else if (e.NewValue != null && ContentTemplate != null)
                {
                    generated = ContentTemplate.LoadContent() as FrameworkElement;
                    if (generated != null)
                    {
                        generated.DataContext = e.NewValue;
                        Adopt(generated);
                    }
                }
                OnContentChanged(e.OldValue, e.NewValue);
            }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Content != null ? new DependencyObject[] { Content } : new DependencyObject[0]; }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContentProperty)
            {
                Disown(e.OldValue);
                Adopt(e.NewValue);
            }
        }
    }

    public class Page : UserControl
    {
        public NavigationContext NavigationContext { get; internal set; }
        public NavigationService NavigationService { get; internal set; }
        public string Title { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        internal void CallNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void CallNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void CallNavigatingFrom(NavigatingCancelEventArgs e)
        {
            OnNavigatingFrom(e);
        }
    }
}
