/*
 * Wraps the reader's reply to the refresh-template-formats command for the caller, keeping only
 * the status, cast by number to ResponseStatus, and the error text.
 */
using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using ALVARIO.Reader.Shared.Responses;
using System;

namespace ALVARIO.API.Responses
{
    public class RefreshFingerprintTemplateFormatsResponse : IRefreshFingerprintTemplateFormatsResponse
    {
        public ResponseStatus Status { get; set; }
        public String Error { get; set; }

        public RefreshFingerprintTemplateFormatsResponse()
        {
        }

        internal RefreshFingerprintTemplateFormatsResponse(CommandRefreshFingerprintTemplateFormatsResponse response)
        {
            this.Status = (ResponseStatus)response.Status;
            this.Error = response.Error;
        }
    }
}
