/*
 * Converts the reader's reply to the refresh-configuration command into the public response, which
 * carries only the Status, cast by number to ResponseStatus, and the Error text.
 */
using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using ALVARIO.Reader.Shared.Responses;
using System;

namespace ALVARIO.API.Responses
{
    public class RefreshConfigurationResponse : IRefreshConfigurationResponse
    {
        public ResponseStatus Status { get; set; }
        public String Error { get; set; }

        public RefreshConfigurationResponse()
        {
        }

        internal RefreshConfigurationResponse(CommandRefreshConfigResponse response)
        {
            this.Status = (ResponseStatus)response.Status;
            this.Error = response.Error;
        }
    }
}
