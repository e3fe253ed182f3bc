// Stand-in for the phone SDK's Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation: the radios as the host sets them, kept (as the phone keeps them) in a file of the phone's storage.
using System;
using System.IO;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public sealed class NetworkNotificationEventArgs : EventArgs
    {
        internal NetworkNotificationEventArgs()
        {
        }
    }

    /// <summary>On a new phone Wi-Fi and cellular data are on; the host changes them with <see cref="SetNetwork"/>, and they stay so across starts.</summary>
    public static class DeviceNetworkInformation
    {
        static readonly object gate = new object();
        static readonly string Radios = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Radios.txt");
        static readonly string saved = File.Exists(Radios) ? File.ReadAllText(Radios) : "wifi cell";
        static bool wiFi = saved.Contains("wifi");
        static bool cellular = saved.Contains("cell");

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
                Directory.CreateDirectory(Path.GetDirectoryName(Radios));
                File.WriteAllText(Radios, (wiFi ? "wifi " : "") + (cellular ? "cell" : ""));
            }
            EventHandler<NetworkNotificationEventArgs> handler = NetworkAvailabilityChanged;
            if (handler != null)
            {
                handler(null, new NetworkNotificationEventArgs());
            }
        }
    }
}
