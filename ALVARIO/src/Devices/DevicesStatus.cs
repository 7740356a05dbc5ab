/*
 * Groups DeviceStatus values for the card, finger and certificate devices and gives the group
 * value equality, so snapshots can be compared whole.
 */
using System.Text;
using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices
{
    public class DevicesStatus : IDevicesStatus
    {
        public DeviceStatus CardDevice { get; set; }

        public DeviceStatus FingerDevice { get; set; }

        public DeviceStatus CertificateDevice { get; set; }

        /// <summary>
        /// Fills every slot with an all-false status, so GetHashCode can call into each slot
        /// without a null check.
        /// </summary>
        public DevicesStatus()
        {
            this.CardDevice = new DeviceStatus();
            this.FingerDevice = new DeviceStatus();
            this.CertificateDevice = new DeviceStatus();
        }

        /// <summary>
        /// Stores the slots as given; GetHashCode needs all three non-null, while Equals also
        /// accepts nulls.
        /// </summary>
        public DevicesStatus(DeviceStatus cardDevice, DeviceStatus fingerDevice, DeviceStatus certificateDevice)
        {
            this.CardDevice = cardDevice;
            this.FingerDevice = fingerDevice;
            this.CertificateDevice = certificateDevice;
        }

        /// <summary>
        /// Joins the three slot hashes one per line and hashes that text. Card found and connected,
        /// finger found only and no certificate device give 11, 1 and 0. Without the line breaks,
        /// 1, 10, 0 and 11, 0, 0 would both read 1100.
        /// </summary>
        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(this.CardDevice.GetHashCode().ToString());
            sb.AppendLine(this.FingerDevice.GetHashCode().ToString());
            sb.AppendLine(this.CertificateDevice.GetHashCode().ToString());
            return sb.ToString().GetHashCode();
        }

        /// <summary>
        /// Equal when obj is a DevicesStatus whose three slots equal these slot by slot; a null obj
        /// or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            DevicesStatus other = obj as DevicesStatus;
            return other != null
                && object.Equals(this.CardDevice, other.CardDevice)
                && object.Equals(this.FingerDevice, other.FingerDevice)
                && object.Equals(this.CertificateDevice, other.CertificateDevice);
        }
    }
}
