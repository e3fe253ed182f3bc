/*
 * Converts a bound long to double, turning 0 into 1 so the result is never zero, e.g. 0 gives 1.0
 * and 250 gives 250.0; ConvertBack truncates the double back to long.
 */
using System;
using System.Windows.Data;

namespace TalmeTra.Utility
{
    public class LongToDoubleMaximumConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            long num = (long)value;
            if (num == 0)
            {
                num = 1;
            }

            return (double)num;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double num = (double)value;
            return (long)num;
        }

        #endregion
    }
}
