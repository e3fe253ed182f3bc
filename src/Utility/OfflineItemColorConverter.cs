/*
 * Binding converter that turns a video download state into a color name. It returns "Gray" for
 * items that are waiting, downloading or downloaded, and "White" for any other state. Conversion
 * back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TalmeTra.Utility
{
    public class OfflineItemColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                    CultureInfo culture)
        {
            VideoDownloadState state = (VideoDownloadState)value;
            // Every state not listed in the test below keeps the default White.
            string b = "White";
            if ((state == VideoDownloadState.VideoDownloadWaiting)
                || (state == VideoDownloadState.VideoDownloading)
                || (state == VideoDownloadState.VideoDownloaded))
            {
                b = "Gray";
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
