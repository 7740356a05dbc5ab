/*
 * Read-only contract for a device: its identity, classification, vendor and product ids, display
 * names and image, and a config value. It also declares port lookup, a connection check and
 * cloning.
 */
using System.Drawing;

using ALVARIO.Devices.Enums;

namespace ALVARIO.Devices.Interfaces
{
    public interface IDeviceBase
    {
        DeviceIdentity DeviceID { get; }
        DeviceTypes DeviceType { get; }
        DeviceUsageTypes UsageType { get; }
        ConnectionTypes ConnectionType { get; }

        string VendorId { get; }
        string ProductId { get; }

        string Name { get; }
        string DeviceName { get; }
        Image DeviceImage { get; }

        int Config { get; }

        string GetPortName();
        bool IsConnected();
        IDeviceBase Clone();
    }
}
