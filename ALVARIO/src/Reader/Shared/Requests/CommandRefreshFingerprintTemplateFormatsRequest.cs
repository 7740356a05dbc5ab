/*
 * A command request that carries no data and only triggers a refresh of fingerprint template
 * formats. Its constructors, deserialization copy, hash and equality all pass through to
 * BaseCommandRequest, which keeps it in the same shape as the field-carrying request types.
 */
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandRefreshFingerprintTemplateFormatsRequest : BaseCommandRequest<CommandRefreshFingerprintTemplateFormatsRequest>
    {
        public CommandRefreshFingerprintTemplateFormatsRequest() { }

        public CommandRefreshFingerprintTemplateFormatsRequest(string serialized) : base(serialized) { }

        public CommandRefreshFingerprintTemplateFormatsRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        /// <summary>
        /// Copying needs no field work here. The source goes only to the base copy constructor.
        /// </summary>
        public CommandRefreshFingerprintTemplateFormatsRequest(CommandRefreshFingerprintTemplateFormatsRequest request) : base(request) { }

        public override void PopulateDeserializedData(CommandRefreshFingerprintTemplateFormatsRequest t)
        {
            base.PopulateDeserializedData(t);
        }

        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.GetHashCode().ToString());

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandRefreshFingerprintTemplateFormatsRequest other = (CommandRefreshFingerprintTemplateFormatsRequest)obj;
            return base.Equals(other);
        }
    }
}
