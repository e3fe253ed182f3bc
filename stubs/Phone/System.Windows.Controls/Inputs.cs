// Stand-in for the phone SDK's System.Windows.Controls input controls: TextBox, PasswordBox, Button, CheckBox, Slider, ProgressBar.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(""));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }

        public TextWrapping TextWrapping { get; set; }
        public bool AcceptsReturn { get; set; }
        public bool IsReadOnly { get; set; }
        public int MaxLength { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public InputScope InputScope { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }

        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// This stub stores start and length unchecked, while the phone's TextBox throws on
        /// negative values and keeps the selection within the text.
        /// </summary>
        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
        }

        public void SelectAll()
        {
            Select(0, Text.Length);
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextProperty && TextChanged != null)
            {
                TextChanged(this, new TextChangedEventArgs());
            }
        }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata(""));

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value ?? ""); }
        }

        public int MaxLength { get; set; }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class Slider : RangeBase
    {
        public Orientation Orientation { get; set; }
    }

    public class ProgressBar : RangeBase
    {
        public bool IsIndeterminate { get; set; }
    }
}
