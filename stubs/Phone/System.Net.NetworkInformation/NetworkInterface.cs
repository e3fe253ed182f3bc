// Stand-in for the phone SDK's System.Net.NetworkInformation.NetworkInterface: the phone has a network while a radio is on (the host sets them).
using Microsoft.Phone.Net.NetworkInformation;

namespace System.Net.NetworkInformation
{
    public class NetworkInterface
    {
        public static bool GetIsNetworkAvailable()
        {
            return DeviceNetworkInformation.IsNetworkAvailable;
        }
    }
}
