using System;

using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Device identity split into device, product and serial parts.
    /// </summary>
    public class DeviceIdentity
    : IDeviceIdentity
    {
        public string Device { get; set; }

        public ProductIdentity Product { get; set; }

        public string SerialNumber { get; set; }

        public DeviceIdentity()
        {
        }

        public DeviceIdentity(string deviceID)
        {
            // Expects exactly five backslash-separated parts; parts 1 and 3 are dropped, and any
            // other count throws.
            var parts = deviceID.Split('\\');
            if (parts.Length != 5)
            {
                throw new Exception("Invalid DeviceID.");
            }

            Device = parts[0];
            Product = new ProductIdentity(parts[2]);
            SerialNumber = parts[4];
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            // Joins the parts with a double backslash, so the text it returns cannot be parsed
            // back by the string constructor.
            return Device + @"\\" + Product.ToString() + @"\\" + SerialNumber;
        }

        public override bool Equals(object obj)
        {
            // Equality goes by the hash of the text form, so two different identities whose hashes
            // collide count as equal.
            return obj is DeviceIdentity && GetHashCode() == ((DeviceIdentity)obj).GetHashCode();
        }
    }
}
