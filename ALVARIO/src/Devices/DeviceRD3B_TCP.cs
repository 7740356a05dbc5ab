using System.Drawing;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Network reader; it uses fixed IDs 0000 and 0001, which are labels rather than USB codes.
    /// </summary>
    internal class DeviceRD3B_TCP
    : DeviceBase
    {
        public static readonly string DEVICE_NAME = @"RD3B-TCP";

        /// <summary>
        /// Only a key for this reader type; the connection itself is set by the external device
        /// registry values.
        /// </summary>
        public static readonly string DEVICE_VENDOR_ID = "0000";

        public static readonly string DEVICE_PRODUCT_ID = "0001";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.RD3B_TCP;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.TcpReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_PnPEntity;

        public override string Name => Resources.Devices.NameRD3B_TCP;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.RD3B_TCP;

        public override int Config => 0;

        public DeviceRD3B_TCP(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceRD3B_TCP(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceRD3B_TCP(DeviceID.ToString());
        }
    }
}
