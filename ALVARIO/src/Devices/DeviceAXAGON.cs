using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Smart card reader found under USB hub entries by vendor 0BDA and product 0169.
    /// </summary>
    internal class DeviceAXAGON
    : DeviceBase
    {
        public static readonly string DEVICE_NAME = @"Generic Smart Card Reader Interface 0";

        /// <summary>
        /// The generic reader search skips this vendor and product pair, so this class claims it
        /// instead.
        /// </summary>
        public static readonly string DEVICE_VENDOR_ID = "0BDA";

        public static readonly string DEVICE_PRODUCT_ID = "0169";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.AXAGON;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.SmartcardReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_USBHub;

        public override string Name => Resources.Devices.NameAXAGON;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.AXAGON;

        /// <summary>
        /// Zero, as for the other smart card readers.
        /// </summary>
        public override int Config => 0;

        public DeviceAXAGON(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceAXAGON(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceAXAGON(DeviceID.ToString());
        }
    }
}
