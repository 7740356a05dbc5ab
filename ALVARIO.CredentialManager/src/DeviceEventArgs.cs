using ALVARIO.Devices;
using System;

namespace ALVARIO.CredentialManager
{
    /// <summary>
    /// The reader picked in <see cref="ChooseDeviceForm"/>.
    /// </summary>
    internal class DeviceEventArgs : EventArgs
    {
        public DeviceIdentity DeviceID { get; set; }

        public DeviceEventArgs(DeviceIdentity deviceID)
        {
            DeviceID = deviceID;
        }
    }
}
