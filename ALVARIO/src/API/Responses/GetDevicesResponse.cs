/*
 * Builds the public reply to a get-devices command and exposes each device found as IDeviceBase.
 */
using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Shared.Responses;
using System.Linq;

namespace ALVARIO.API.Responses
{
    public class GetDevicesResponse : IGetDevicesResponse
    {
        public ResponseStatus Status { get; set; }
        public string Error { get; set; }
        public IDeviceBase[] Devices { get; set; }

        public GetDevicesResponse()
        {
        }

        internal GetDevicesResponse(CommandGetDevicesResponse response)
        {
            this.Status = (ResponseStatus)response.Status;
            this.Error = response.Error;
            // Devices stays null, not empty, when RemoteDevices is null. Otherwise each element of
            // GetRemoteDevices() is cast, which throws InvalidCastException for any element that
            // does not implement IDeviceBase.
            this.Devices = response.RemoteDevices != null ? response.GetRemoteDevices().Select(x => (IDeviceBase)x).ToArray() : null;
        }
    }
}
