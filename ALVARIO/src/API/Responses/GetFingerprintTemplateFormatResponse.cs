/*
 * Converts the reader's reply holding the current fingerprint template format into the public
 * response. Status and TemplateFormat are both cast by number, so the API enums must keep the
 * reader's numeric values.
 */
using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using ALVARIO.Reader.Shared.Responses;

namespace ALVARIO.API.Responses
{
    public class GetFingerprintTemplateFormatResponse : IGetFingerprintTemplateFormatResponse
    {
        public ResponseStatus Status { get; set; }
        public string Error { get; set; }
        public FingerprintTemplateFormat TemplateFormat { get; set; }

        public GetFingerprintTemplateFormatResponse()
        {
        }

        internal GetFingerprintTemplateFormatResponse(CommandGetFingerprintTemplateFormatResponse response)
        {
            this.Status = (ResponseStatus)response.Status;
            this.Error = response.Error;
            this.TemplateFormat = (FingerprintTemplateFormat)response.TemplateFormat;
        }
    }
}
