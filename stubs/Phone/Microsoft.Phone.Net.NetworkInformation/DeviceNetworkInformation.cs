// Stand-in for the phone SDK's Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation: the radios as the host sets them.
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public sealed class NetworkNotificationEventArgs : EventArgs
    {
        internal NetworkNotificationEventArgs()
        {
        }
    }

    /// <summary>Wi-Fi and cellular data start on; the host changes them with <see cref="SetNetwork"/>.</summary>
    public static class DeviceNetworkInformation
    {
        static readonly object gate = new object();
        static bool wiFi = true;
        static bool cellular = true;

        public static bool IsWiFiEnabled
        {
            get
            {
                lock (gate)
                {
                    return wiFi;
                }
            }
        }

        public static bool IsCellularDataEnabled
        {
            get
            {
                lock (gate)
                {
                    return cellular;
                }
            }
        }

        public static bool IsNetworkAvailable
        {
            get
            {
                lock (gate)
                {
                    return wiFi || cellular;
                }
            }
        }

        public static string CellularMobileOperator
        {
            get { return "StandIn Mobile"; }
        }

        public static event EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged;

        /// <summary>
        /// Host: switches Wi-Fi and cellular data on or off (both off = no network) and raises
        /// NetworkAvailabilityChanged on the calling thread when anything changed.
        /// </summary>
        public static void SetNetwork(bool wiFiEnabled, bool cellularDataEnabled)
        {
            lock (gate)
            {
                if (wiFi == wiFiEnabled && cellular == cellularDataEnabled)
                {
                    return;
                }
                wiFi = wiFiEnabled;
                cellular = cellularDataEnabled;
            }
            EventHandler<NetworkNotificationEventArgs> handler = NetworkAvailabilityChanged;
            if (handler != null)
            {
                handler(null, new NetworkNotificationEventArgs());
            }
        }
    }
}
