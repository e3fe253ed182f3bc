/*
 * Value converter for one-way bindings that shows an element when the bound bool is true and
 * collapses it when false.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace TalmeTra.Utility
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the bound value is null or not a bool.
            bool b = (bool)value;
            Visibility v = Visibility.Visible;
            if (!b)
                v = Visibility.Collapsed;
            return v;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
