/*
 * Maps a fold state string to a button label: "fold" gives "查看更多" and "unfold" gives "收起". Any
 * other string, and null, gives an empty string. There is no reverse conversion.
 */
using System;
using System.Windows.Data;

namespace TalmeTra.Utility
{
    public class FoldOrUnfoldConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            string foldStatus = (string)value;
            string str = string.Empty;

            if ( foldStatus == "fold" )
                str = "查看更多";
            else if ( foldStatus == "unfold" )
                str = "收起";

            return str;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
