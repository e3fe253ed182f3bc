// Stand-in for the phone SDK's Microsoft.Devices.Environment and DeviceType: the app runs on a device, not the emulator.
using System;

namespace Microsoft.Devices
{
    public enum DeviceType
    {
        Emulator,
        Device
    }

    public static class Environment
    {
        public static DeviceType DeviceType
        {
            get { return DeviceType.Device; }
        }
    }
}
