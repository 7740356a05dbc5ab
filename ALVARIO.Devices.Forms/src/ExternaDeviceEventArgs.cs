/*
 * Carries a device identifier together with a host and port, set one by one or through the
 * three-argument constructor.
 */
namespace ALVARIO.Devices.Forms
{
    internal class ExternaDeviceEventArgs
    {
        public string DeviceID { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public ExternaDeviceEventArgs()
        {
        }

        public ExternaDeviceEventArgs(string deviceID, string host, int port)
        {
            this.DeviceID = deviceID;
            this.Host = host;
            this.Port = port;
        }
    }
}
