using System;
using System.Linq;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices
{
    internal static class DeviceBaseExtensions
    {
        /// <summary>
        /// Is the sign out supportable?
        /// </summary>
        /// <param name="deviceBase"></param>
        public static bool IsSignOutSupportingDevice(this IDeviceBase deviceBase) {
            // List membership alone is not enough for RD5; only the RH5MC device name qualifies.
            bool isSignOutSupported = Configuration.SIGNOUT_SUPPORT_READERS.Contains(deviceBase.DeviceType);

            // Any other RD5 device name is refused even though RD5 is in the list.
            if (isSignOutSupported && deviceBase.DeviceType == DeviceTypes.RD5) {
                if (deviceBase.DeviceName == DeviceRD5.DEVICE_NAME_RH5MC) {
                    isSignOutSupported = true;
                } else {
                    isSignOutSupported = false;
                }
            }

            return isSignOutSupported;
        }
    }
}
