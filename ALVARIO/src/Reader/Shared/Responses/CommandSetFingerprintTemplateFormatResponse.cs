/*
 * The response to setting a fingerprint template format, with no fields beyond those of
 * BaseCommandResponse. It can be created empty, from a serialized string or bytes, from an
 * exception, or as a copy of another response. PopulateDeserializedData, GetHashCode and Equals
 * each call the base and add nothing, so the base decides equality.
 */
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.Reader.Shared.Responses
{
    internal class CommandSetFingerprintTemplateFormatResponse : BaseCommandResponse<CommandSetFingerprintTemplateFormatResponse>
    {
        public CommandSetFingerprintTemplateFormatResponse() { }

        public CommandSetFingerprintTemplateFormatResponse(string serialized) : base(serialized) { }

        public CommandSetFingerprintTemplateFormatResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public CommandSetFingerprintTemplateFormatResponse(System.Exception e, CommandSetFingerprintTemplateFormatRequest request = null) : base(e) { }

        public CommandSetFingerprintTemplateFormatResponse(CommandSetFingerprintTemplateFormatResponse response) : base(response) { }

        public override void PopulateDeserializedData(CommandSetFingerprintTemplateFormatResponse t)
        {
            base.PopulateDeserializedData(t);
        }

        public override int GetHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Unlike the request types, the base hash is written with AppendLine, so the hashed
            // text ends with a newline after the digits.
            sb.AppendLine(base.GetHashCode().ToString());

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The cast throws InvalidCastException for another type, so callers must compare only
            // instances of this response type.
            CommandSetFingerprintTemplateFormatResponse other = (CommandSetFingerprintTemplateFormatResponse)obj;
            return base.Equals(other);
        }
    }
}
