/*
 * Maps a background transfer's TransferStatus to a Visibility value. The bound element shows only
 * while the status is Transferring or Completed and is collapsed for every other status.
 * Converting back is not supported.
 */
using System;
using System.Windows.Data;
using Microsoft.Phone.BackgroundTransfer;
using System.Windows;

namespace TalmeTra.Utility
{
    public class OfflineByteAndTotalAreaVisibilityConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TransferStatus status = (TransferStatus)value;
            Visibility vb = Visibility.Collapsed;
            if (status == TransferStatus.Transferring || status == TransferStatus.Completed)
                vb = Visibility.Visible;
            return vb;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
