/*
 * Maps an Episode to the picture path used for a vertical large image in one-way data binding: it
 * picks verBigPic, then verSmallPic, then smallPic, skipping null or empty values, and returns
 * null for a null value. ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TalmeTra.Model;

namespace TalmeTra.Utility
{
    public class VerticalBigImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            var episode = (Episode)value;
            string verImg = episode.verBigPic;
            if (verImg == null || verImg == "")
            {
                verImg = episode.verSmallPic;
            }
            if (verImg == null || verImg == "")
            {
                verImg = episode.smallPic;
            }
            return verImg;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
