using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// RFID reader of the RD3 line on a serial USB port; it has the LED/beeper and the output
    /// format settings (config 3), like the plain RD5.
    /// </summary>
    internal class DeviceRD3
    : DeviceBase
    {
        public static readonly string DEVICE_NAME = @"RD3";

        /// <summary>
        /// The IDs the DFU helper names as its example device.
        /// </summary>
        public static readonly string DEVICE_VENDOR_ID = "2047";

        public static readonly string DEVICE_PRODUCT_ID = "0E66";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.RD3;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.RfidReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_USBHub;

        public override string Name => Resources.Devices.NameRD3;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.RD3;

        public override int Config => 3;

        public DeviceRD3(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceRD3(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            return new DeviceRD3(DeviceID.ToString());
        }
    }
}
