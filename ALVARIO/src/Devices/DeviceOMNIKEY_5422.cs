using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// One reader that shows two interfaces, contactless and contact, under the same vendor and
    /// product codes.
    /// </summary>
    internal class DeviceOMNIKEY_5422
    : DeviceBase
    {
        public static readonly string DEVICE_NAME_MIFARE = @"HID Global OMNIKEY 5422CL Smartcard Reader 0";

        public static readonly string DEVICE_NAME_SMARTCARD = @"HID Global OMNIKEY 5422 Smartcard Reader 0";

        public static readonly string DEVICE_VENDOR_ID = "076B";

        public static readonly string DEVICE_PRODUCT_ID = "5422";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.OMNIKEY_5422;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.CombinedMifareSmartcardReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_USBHub;

        public override string Name => Resources.Devices.NameOMNIKEY_5422;

        /// <summary>
        /// Both interface names joined with a semicolon, so readers of this value must split it to
        /// match either one.
        /// </summary>
        public override string DeviceName => DEVICE_NAME_MIFARE + ";" + DEVICE_NAME_SMARTCARD;

        public override Image DeviceImage => Assets.OMNIKEY_5x21;

        public override int Config => 0;

        public DeviceOMNIKEY_5422(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceOMNIKEY_5422(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceOMNIKEY_5422(DeviceID.ToString());
        }
    }
}
