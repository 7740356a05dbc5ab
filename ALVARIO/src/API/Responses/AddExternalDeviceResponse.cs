/*
 * Turns the reader's reply to an add-external-device command into the public response given to the
 * caller's callback, with Status cast by number to ResponseStatus and DeviceID copied across.
 */
using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using ALVARIO.Reader.Shared.Responses;

namespace ALVARIO.API.Responses
{
    public class AddExternalDeviceResponse : IAddExternalDeviceResponse
    {
        public ResponseStatus Status { get; set; }
        public string Error { get; set; }
        public string DeviceID { get; set; }

        public AddExternalDeviceResponse()
        {
        }


        internal AddExternalDeviceResponse(CommandAddExternalDeviceResponse response)
        {
            this.Status = (ResponseStatus)response.Status;
            this.Error = response.Error;
            this.DeviceID = response.DeviceID;
        }
    }
}
