/*
 * Three one-way XAML binding converters: one formats a TimeSpan as two-digit hours, minutes and
 * seconds, one shows an element only when a count is not positive, and one wraps a non-empty
 * episode count in a fixed Chinese label. None supports converting back, and each ConvertBack
 * throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace TalmeTra.Utility
{
    public class ProgressTextConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the bound value is not a TimeSpan. Hours excludes whole days, so
            // 1 day 2:03:04 shows as 02:03:04.
            TimeSpan position = (TimeSpan)value;
            return string.Format("{0:00}:{1:00}:{2:00}", position.Hours, position.Minutes, position.Seconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public class CountToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int count = (int)value;
            Visibility visibility = System.Windows.Visibility.Visible;

            // Any positive count collapses the element, while zero or a negative count leaves it
            // Visible, so 3 gives Collapsed and 0 gives Visible.
            if (count > 0)
            {
                visibility = System.Windows.Visibility.Collapsed;
            }

            return visibility;


        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }



    public class OriginalItemTotalConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            string totalNow = value as string;
            // A non-string value becomes null through 'as' and, like the empty string, yields an
            // empty label instead of throwing; "5" becomes the label for episode 5.
            if (totalNow != null && totalNow != "")
            {
                return string.Format("集数：更新至{0}集", totalNow);
            }
            else
                return "";
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
