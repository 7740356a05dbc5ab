/*
 * Converts the reader's reply to a remove-external-device command into the public response.
 * Besides Status, cast by number to ResponseStatus, and Error, it carries the reader's Success
 * flag.
 */
using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using ALVARIO.Reader.Shared.Responses;
using System;

namespace ALVARIO.API.Responses
{
    public class RemoveExternalDeviceResponse : IRemoveExternalDeviceResponse
    {
        public ResponseStatus Status { get; set; }
        public string Error { get; set; }
        public Boolean Success { get; set; }

        public RemoveExternalDeviceResponse()
        {
        }

        internal RemoveExternalDeviceResponse(CommandRemoveExternalDeviceResponse response)
        {
            this.Status = (ResponseStatus)response.Status;
            this.Error = response.Error;
            this.Success = response.Success;
        }
    }
}
