/*
 * Converts a bound long to double and back, for two-way bindings.
 */
using System;
using System.Windows.Data;

namespace TalmeTra.Utility
{
    public class LongToDoubleValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            long l = (long) value;
            double v = l;
            return v;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double v = (double) value;
            // The cast truncates toward zero, so 2.9 comes back as 2 and -2.9 as -2.
            long l = (long)v;
            return l;
        }
    }
}
