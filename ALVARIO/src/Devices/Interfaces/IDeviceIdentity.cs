/*
 * Mutable identity combining a device string, a product identity and a serial number.
 */
namespace ALVARIO.Devices.Interfaces
{
    public interface IDeviceIdentity
    {
        string Device { get; set; }
        ProductIdentity Product { get; set; }
        string SerialNumber { get; set; }

        int GetHashCode();
        string ToString();
        bool Equals(object obj);
    }
}
