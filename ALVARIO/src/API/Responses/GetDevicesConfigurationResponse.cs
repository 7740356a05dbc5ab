/*
 * Converts the reader's reply to a get-devices-configuration command into the public response.
 * Status is cast by number to ResponseStatus, and DeviceIDs is taken as the reply returns it.
 */
using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using ALVARIO.Reader.Shared.Responses;

namespace ALVARIO.API.Responses
{
    public class GetDevicesConfigurationResponse : IGetDevicesConfigurationResponse
    {
        public ResponseStatus Status { get; set; }
        public string Error { get; set; }
        public string[] DeviceIDs { get; set; }

        public GetDevicesConfigurationResponse()
        {
        }

        internal GetDevicesConfigurationResponse(CommandGetDevicesConfigResponse response)
        {
            this.Status = (ResponseStatus)response.Status;
            this.Error = response.Error;
            this.DeviceIDs = response.DeviceIDs;
        }
    }
}
