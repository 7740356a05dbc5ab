using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// RFID reader found under USB hub entries; shares vendor 0483 with CTA05, so only the product
    /// code tells them apart.
    /// </summary>
    internal class DeviceEDK5X
    : DeviceBase
    {
        public static readonly string DEVICE_NAME = @"EDK5X";

        public static readonly string DEVICE_VENDOR_ID = "0483";

        public static readonly string DEVICE_PRODUCT_ID = "A53C";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.EDK5X;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.RfidReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_USBHub;

        public override string Name => Resources.Devices.NameEDK5X;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.EDK5X;

        /// <summary>
        /// Each RFID reader carries its own Config value; this one is 7 and CTA05 is 6.
        /// </summary>
        public override int Config => 7;

        public DeviceEDK5X(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceEDK5X(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceEDK5X(DeviceID.ToString());
        }
    }
}
