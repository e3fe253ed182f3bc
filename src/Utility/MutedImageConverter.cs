/*
 * Maps a bool mute flag to a volume icon path: false gives play_volume.png and true gives
 * play_volume1.png. There is no reverse conversion.
 */
using System;
using System.Windows.Data;

namespace TalmeTra.Utility
{
    public class MutedImageConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // The value must be a boxed bool; unboxing null or any other type throws.
            bool IsMuted = (bool)value;
            string imagePath;
            if ( !IsMuted )
            {
                imagePath = "/Resources/play/play_volume.png";
            }
            else
            {
                imagePath = "/Resources/play/play_volume1.png";
            }
            return imagePath;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
