/*
 * Mutable flags recording whether a device was found and is connected.
 */
namespace ALVARIO.Devices.Interfaces
{
    public interface IDeviceStatus
    {
        bool Found { get; set; }
        bool Connected { get; set; }

        int GetHashCode();
        bool Equals(object obj);
    }
}
