using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Keyboard with a built-in smart card reader, found under USB hub entries.
    /// </summary>
    internal class DeviceDELL_KB813
    : DeviceBase
    {
        /// <summary>
        /// The name starts with an asterisk, as the generic reader names built in this program do.
        /// </summary>
        public static readonly string DEVICE_NAME = @"*Dell Smart Card Reader Keyboard 0";

        public static readonly string DEVICE_VENDOR_ID = "413C";

        public static readonly string DEVICE_PRODUCT_ID = "2101";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.DELL_KB813;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.SmartcardReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_USBHub;

        public override string Name => Resources.Devices.NameDELL_KB813;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.DELL_KB813;

        /// <summary>
        /// Zero, as for the other smart card readers.
        /// </summary>
        public override int Config => 0;

        public DeviceDELL_KB813(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceDELL_KB813(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceDELL_KB813(DeviceID.ToString());
        }
    }
}
