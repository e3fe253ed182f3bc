/*
 * Converts a bool into a background brush for binding: true gives the application resource
 * BelrefenRed_Brush and false gives TransparentBrush. Both brushes must exist in
 * Application.Current.Resources, value must be a boxed bool, and ConvertBack throws
 * NotImplementedException, so only one-way bindings work.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace TalmeTra.Utility
{
    public class CurrentPlayingBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isCurrentPlaying = (bool)value;

            Brush brush = (Brush)System.Windows.Application.Current.Resources["TransparentBrush"];
            if (isCurrentPlaying)
            {
                brush = (Brush)System.Windows.Application.Current.Resources["BelrefenRed_Brush"];
            }

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
