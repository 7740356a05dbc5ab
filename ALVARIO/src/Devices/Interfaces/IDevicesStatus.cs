/*
 * Holds separate status values for the card device and the fingerprint device.
 */
namespace ALVARIO.Devices.Interfaces
{
    public interface IDevicesStatus
    {
        DeviceStatus CardDevice { get; set; }
        DeviceStatus FingerDevice { get; set; }

        int GetHashCode();
        bool Equals(object obj);
    }
}
