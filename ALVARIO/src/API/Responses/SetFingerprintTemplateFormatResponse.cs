using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using ALVARIO.Reader.Shared.Responses;

namespace ALVARIO.API.Responses
{
    /// <summary>
    /// Encapsulates response from the tranport layer to REST API.
    /// </summary>
    public class SetFingerprintTemplateFormatResponse : ISetFingerprintTemplateFormatResponse, IResponseStatus
    {
        /// <summary>
        /// Gets/sets the response status <see cref="ResponseStatus"/>.
        /// </summary>
        public ResponseStatus Status { get; set; }

        /// <summary>
        /// Gets/sets the optional error message.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Constructor.
        /// Default constructor for the DataContractSerializer.
        /// </summary>
        public SetFingerprintTemplateFormatResponse()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="response">The internal response.</param>
        internal SetFingerprintTemplateFormatResponse(CommandSetFingerprintTemplateFormatResponse response)
        {
            // The numeric cast assumes both status enums share the same underlying values;
            // reordering either enum silently changes the mapped status.
            Status = (ResponseStatus)response.Status;
            Error = response.Error;
        }
    }
}
