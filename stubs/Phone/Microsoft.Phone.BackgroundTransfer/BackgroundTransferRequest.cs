// Stand-in for the phone SDK's Microsoft.Phone.BackgroundTransfer request, its event args and enums.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.BackgroundTransfer
{
    public enum TransferStatus
    {
        None,
        Transferring,
        Waiting,
        WaitingForWiFi,
        WaitingForExternalPower,
        WaitingForExternalPowerDueToBatterySaverMode,
        WaitingForNonVoiceBlockingNetwork,
        Paused,
        Completed,
        Unknown
    }

    [Flags]
    public enum TransferPreferences
    {
        None = 0,
        AllowCellular = 1,
        AllowBattery = 2,
        AllowCellularAndBattery = 3
    }

    public sealed class BackgroundTransferEventArgs : EventArgs
    {
        internal BackgroundTransferEventArgs(BackgroundTransferRequest request)
        {
            Request = request;
        }

        public BackgroundTransferRequest Request { get; private set; }
    }

    /// <summary>
    /// A download the phone carries out in the background (see BackgroundTransferService). Its state
    /// changes, and its events are raised, on the UI thread. Dispose detaches the handlers attached so
    /// far: the app disposes the requests it listed before listing them again.
    /// </summary>
    public sealed class BackgroundTransferRequest : IDisposable
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public BackgroundTransferRequest(Uri requestUri)
        {
            if (requestUri == null)
            {
                throw new ArgumentNullException("requestUri");
            }
            RequestUri = requestUri;
            RequestId = Guid.NewGuid().ToString();
            Method = "GET";
            TransferStatus = TransferStatus.None;
        }

        public Uri RequestUri { get; private set; }

        public string RequestId { get; private set; }

        public string Method { get; set; }

        public IDictionary<string, string> Headers
        {
            get { return headers; }
        }

        public Uri DownloadLocation { get; set; }

        public string Tag { get; set; }

        public TransferPreferences TransferPreferences { get; set; }

        public TransferStatus TransferStatus { get; internal set; }

        public long StatusCode { get; internal set; }

        public long BytesReceived { get; internal set; }

        public long TotalBytesToReceive { get; internal set; }

        public Exception TransferError { get; internal set; }

        public event EventHandler<BackgroundTransferEventArgs> TransferStatusChanged;
        public event EventHandler<BackgroundTransferEventArgs> TransferProgressChanged;

        public void Dispose()
        {
            TransferStatusChanged = null;
            TransferProgressChanged = null;
        }

        internal void RaiseStatusChanged()
        {
            EventHandler<BackgroundTransferEventArgs> handler = TransferStatusChanged;
            if (handler != null)
            {
                handler(this, new BackgroundTransferEventArgs(this));
            }
        }

        internal void RaiseProgressChanged()
        {
            EventHandler<BackgroundTransferEventArgs> handler = TransferProgressChanged;
            if (handler != null)
            {
                handler(this, new BackgroundTransferEventArgs(this));
            }
        }
    }
}
