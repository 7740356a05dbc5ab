using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Fingerprint reader shown as RD3F; it shares that name with RD3F2 but uses vendor 225D and
    /// product 000A.
    /// </summary>
    internal class DeviceRD3F3
    : DeviceBase
    {
        /// <summary>
        /// The same name as RD3F2, so only the vendor and product codes tell the two apart.
        /// </summary>
        public static readonly string DEVICE_NAME = @"RD3F";

        public static readonly string DEVICE_VENDOR_ID = "225D";

        public static readonly string DEVICE_PRODUCT_ID = "000A";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.RD3F3;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.FingerprintReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_USBHub;

        public override string Name => Resources.Devices.NameRD3F;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.RD3F;

        public override int Config => 0;

        public DeviceRD3F3(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceRD3F3(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceRD3F3(DeviceID.ToString());
        }
    }
}
