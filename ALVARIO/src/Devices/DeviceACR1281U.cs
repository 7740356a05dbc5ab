using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// MIFARE reader found under USB hub entries by vendor 072F and product 8003.
    /// </summary>
    internal class DeviceACR1281U
    : DeviceBase
    {
        /// <summary>
        /// Matched against the interface name the system reports, including the trailing interface
        /// index.
        /// </summary>
        public static readonly string DEVICE_NAME = @"ACS ACR1281U PICC Interface 0";

        public static readonly string DEVICE_VENDOR_ID = "072F";

        public static readonly string DEVICE_PRODUCT_ID = "8003";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.ACR1281U;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.MifareReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_USBHub;

        public override string Name => Resources.Devices.NameACR1281U;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.ACR1281U;

        /// <summary>
        /// Zero here, while the RFID readers use their own nonzero values.
        /// </summary>
        public override int Config => 0;

        public DeviceACR1281U(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceACR1281U(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceACR1281U(DeviceID.ToString());
        }
    }
}
