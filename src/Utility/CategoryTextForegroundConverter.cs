/*
 * Binding converter that picks a text brush from a looping list source. Text is white by default
 * and gray when the items are a linked list with one entry or none. Conversion back is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using TalmeTra.Views.CustomControl;

namespace TalmeTra.Utility
{
    public class CategoryTextForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                    CultureInfo culture)
        {
            Brush b = new SolidColorBrush(Colors.White);
            // This is a direct cast, so a value of another type throws; a null value gives white.
            ListLoopingDataSource<string> loop = (ListLoopingDataSource<string>)value;
            // Items held in any other collection type also leave the brush white.
            if (loop != null && loop.Items is LinkedList<string>)
            {
                int loopCount = (loop.Items as LinkedList<string>).Count;
                if (loopCount <= 1)
                {
                    b = new SolidColorBrush(Colors.Gray);
                }
            }

            return b;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
