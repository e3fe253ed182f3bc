/*
 * Colors text by length for binding: a string longer than Constant.REVIEWTEXT_MAXLENGTH gets the
 * BelrefenRed_Brush resource and any other gets a new white SolidColorBrush. A string exactly at
 * the limit stays white, a null value throws, and ConvertBack throws NotImplementedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace TalmeTra.Utility
{
    public class TextLenghIndicatorForgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string comment = (string)value;

            Brush foreground = new SolidColorBrush(Colors.White);

            if (comment.Length > Constant.REVIEWTEXT_MAXLENGTH)
            {
                foreground = (Brush)System.Windows.Application.Current.Resources["BelrefenRed_Brush"];
            }

            return foreground;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
