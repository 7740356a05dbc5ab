using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// USB smart card reader for certificate cards.
    /// </summary>
    internal class DeviceGEMALTO_CT30
    : DeviceBase
    {
        /// <summary>
        /// Matched against the reader name the system reports.
        /// </summary>
        public static readonly string DEVICE_NAME = @"Gemalto USB Smart Card Reader 0";

        public static readonly string DEVICE_VENDOR_ID = "08E6";

        public static readonly string DEVICE_PRODUCT_ID = "3437";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.GEMALTO_CT30;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.SmartcardReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_USBHub;

        public override string Name => Resources.Devices.NameGEMALTO_CT30;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.GEMALTO_CT30;

        public override int Config => 0;

        public DeviceGEMALTO_CT30(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceGEMALTO_CT30(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            return new DeviceGEMALTO_CT30(DeviceID.ToString());
        }
    }
}
