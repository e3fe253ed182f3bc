/*
 * Maps a background-transfer TransferStatus to an image path for binding. None, Paused, every
 * Waiting status listed and Transferring all return the same string "invalidpath". Completed
 * returns the download-play icon under /Resources/download, and any status not listed returns the
 * empty string. value must be a boxed TransferStatus, and ConvertBack throws
 * NotImplementedException.
 */
using System;
using System.Windows.Data;
using Microsoft.Phone.BackgroundTransfer;

namespace TalmeTra.Utility
{
    public class OfflineImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TransferStatus status = (TransferStatus)value;
            string imagePath = string.Empty;

            if (status == TransferStatus.None || status == TransferStatus.Waiting || status == TransferStatus.WaitingForExternalPower
                || status == TransferStatus.WaitingForExternalPowerDueToBatterySaverMode || status == TransferStatus.WaitingForNonVoiceBlockingNetwork
                || status == TransferStatus.WaitingForWiFi || status == TransferStatus.Paused)
            {
                imagePath = "invalidpath";
            }
            else if (status == TransferStatus.Transferring)
            {
                imagePath = "invalidpath";
            }
            else if (status == TransferStatus.Completed)
            {
                imagePath = "/Resources/download/download_play.png";
            }

            return imagePath;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
