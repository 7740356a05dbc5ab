using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    internal class DeviceOMNIKEY_3121
    : DeviceBase
    {
        /// <summary>
        /// Matched against the reader name the system reports.
        /// </summary>
        public static readonly string DEVICE_NAME = @"HID Global OMNIKEY 3x21 Smart Card Reader 0";

        public static readonly string DEVICE_VENDOR_ID = "076B";

        public static readonly string DEVICE_PRODUCT_ID = "3031";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.OMNIKEY_3121;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.SmartcardReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_USBHub;

        public override string Name => Resources.Devices.NameOMNIKEY_3121;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.OMNIKEY_3121;

        /// <summary>
        /// Zero, as for the other smart card readers.
        /// </summary>
        public override int Config => 0;

        public DeviceOMNIKEY_3121(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceOMNIKEY_3121(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceOMNIKEY_3121(DeviceID.ToString());
        }
    }
}
