using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace TalmeTra.Utility
{
    public class MultiSelectItemCheckBoxBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            // The value must be a bool or the cast throws. True picks the BelrefenRed_Brush app
            // resource, and false gives a new white brush.
            bool canBeSelected = (bool)value;

            Brush bg = new SolidColorBrush((Colors.White));
            if (canBeSelected == true)
                bg = (Brush)Application.Current.Resources["BelrefenRed_Brush"];
            return bg;
        }
        public object ConvertBack(object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }
    }
}
