/*
 * Maps a background-transfer status to an area's visibility in bindings. The area is collapsed
 * once the transfer is Completed and visible for every other status. The converter is one-way, so
 * ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

using Microsoft.Phone.BackgroundTransfer;

namespace TalmeTra.Utility
{
   public class OfflineByteAreaVisibilityConverter:IValueConverter
    {
       #region IValueConverter Members

       public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
       {
           // The bound value must be a TransferStatus; anything else, null included, makes this
           // cast throw.
           TransferStatus downloadState = (TransferStatus)value;

           Visibility areaVisibility = Visibility.Visible;

           if (downloadState == TransferStatus.Completed)
           {
               areaVisibility = Visibility.Collapsed;
           }

           return areaVisibility;
       }

       public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
       {
           throw new NotSupportedException();
       }

       #endregion
    }
}
