/*
 * Event data carrying an array of device identifier strings; the parameterless constructor leaves
 * it null.
 */
using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices
{
    public class DevicesEventArgs : IDevicesEventArgs
    {
        public string[] DeviceIDs { get; set; }

        public DevicesEventArgs() { }

        public DevicesEventArgs(string[] deviceIDs)
        {
            this.DeviceIDs = deviceIDs;
        }
    }
}
