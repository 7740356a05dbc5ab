/*
 * Converts the reader's reply to a set-devices-configuration command into the public response,
 * which holds only the Status, cast by number to ResponseStatus, and the Error text.
 */
using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using ALVARIO.Reader.Shared.Responses;

namespace ALVARIO.API.Responses
{
    public class SetDevicesConfigurationResponse : ISetDevicesConfigurationResponse
    {
        public ResponseStatus Status { get; set; }
        public string Error { get; set; }

        public SetDevicesConfigurationResponse()
        {
        }

        internal SetDevicesConfigurationResponse(CommandSetDevicesConfigResponse response)
        {
            this.Status = (ResponseStatus)response.Status;
            this.Error = response.Error;
        }
    }
}
