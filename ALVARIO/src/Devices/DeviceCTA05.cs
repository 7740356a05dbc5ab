using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// RFID reader found under USB hub entries; shares vendor 0483 with EDK5X, so only the product
    /// code tells them apart.
    /// </summary>
    internal class DeviceCTA05
    : DeviceBase
    {
        public static readonly string DEVICE_NAME = @"CTA05";

        public static readonly string DEVICE_VENDOR_ID = "0483";

        public static readonly string DEVICE_PRODUCT_ID = "A494";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.CTA05;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.RfidReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_USBHub;

        public override string Name => Resources.Devices.NameCTA05;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.CTA05;

        /// <summary>
        /// Each RFID reader carries its own Config value; this one is 6 and EDK5X is 7.
        /// </summary>
        public override int Config => 6;

        public DeviceCTA05(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceCTA05(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceCTA05(DeviceID.ToString());
        }
    }
}
