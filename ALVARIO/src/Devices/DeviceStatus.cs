using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Two flags for one device slot.
    /// </summary>
    public class DeviceStatus : IDeviceStatus
    {
        public bool Found { get; set; }

        public bool Connected { get; set; }

        public DeviceStatus() { }

        public DeviceStatus(bool found, bool connected)
        {
            this.Found = found;
            this.Connected = connected;
        }

        /// <summary>
        /// Unique code for each flag pair: Found adds 1 and Connected adds 10, so the result is 0,
        /// 1, 10 or 11.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0;
            if (this.Found)
            {
                result++;
            }
            if (this.Connected)
            {
                result += 10;
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            // Exact equality, because the hash is unique per flag pair; a null obj or another type
            // gives false.
            return obj is DeviceStatus && this.GetHashCode() == ((DeviceStatus)obj).GetHashCode();
        }
    }
}
