// Stand-in for the phone SDK's Microsoft.Phone.Info (DeviceExtendedProperties, DeviceStatus): one fixed made-up device.
using System;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        static readonly byte[] deviceUniqueId =
        {
            0x54, 0x61, 0x6C, 0x6D, 0x65, 0x54, 0x72, 0x61, 0x2D, 0x53,
            0x74, 0x61, 0x6E, 0x64, 0x2D, 0x49, 0x6E, 0x2D, 0x30, 0x31
        };

        /// <summary>"DeviceUniqueId" gives the device's fixed 20-byte id, "DeviceManufacturer" and "DeviceName" its names.</summary>
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            switch (propertyName)
            {
                case "DeviceUniqueId":
                    propertyValue = (byte[])deviceUniqueId.Clone();
                    return true;
                case "DeviceManufacturer":
                    propertyValue = DeviceStatus.DeviceManufacturer;
                    return true;
                case "DeviceName":
                    propertyValue = DeviceStatus.DeviceName;
                    return true;
                // Names the phone also answers, such as DeviceTotalMemory, give false in this
                // stub.
                default:
                    propertyValue = null;
                    return false;
            }
        }
    }

    public static class DeviceStatus
    {
        /// <summary>
        /// Fixed in this stub; the phone reports its real maker and model.
        /// </summary>
        public static string DeviceManufacturer
        {
            get { return "PhoneStub"; }
        }

        public static string DeviceName
        {
            get { return "StandIn7"; }
        }
    }
}
