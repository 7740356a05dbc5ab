using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Smart card reader found as a Plug and Play entity, not under a USB hub.
    /// </summary>
    internal class DeviceAKASA
    : DeviceBase
    {
        /// <summary>
        /// The generic reader search skips this vendor and product pair, so this class claims it
        /// instead.
        /// </summary>
        public static readonly string DEVICE_NAME = @"Generic EMV Smartcard Reader 0";

        public static readonly string DEVICE_VENDOR_ID = "058F";

        public static readonly string DEVICE_PRODUCT_ID = "9540";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.AKASA;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.SmartcardReader;
        
        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_PnPEntity;

        public override string Name => Resources.Devices.NameAKASA;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.AKASA;

        /// <summary>
        /// Zero, as for the other smart card readers.
        /// </summary>
        public override int Config => 0;

        public DeviceAKASA(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceAKASA(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceAKASA(DeviceID.ToString());
        }
    }
}
