/*
 * A command response with no payload, used for refreshing fingerprint template formats. Every
 * constructor chains to BaseCommandResponse, and the exception constructor passes only the
 * exception on. The three overrides defer to the base, so the base alone decides what two
 * responses share or differ on.
 */
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.Reader.Shared.Responses
{
    internal class CommandRefreshFingerprintTemplateFormatsResponse : BaseCommandResponse<CommandRefreshFingerprintTemplateFormatsResponse>
    {
        public CommandRefreshFingerprintTemplateFormatsResponse() { }

        public CommandRefreshFingerprintTemplateFormatsResponse(string serialized) : base(serialized) { }

        public CommandRefreshFingerprintTemplateFormatsResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public CommandRefreshFingerprintTemplateFormatsResponse(System.Exception e, CommandRefreshFingerprintTemplateFormatsRequest request = null) : base(e) { }

        public CommandRefreshFingerprintTemplateFormatsResponse(CommandRefreshFingerprintTemplateFormatsResponse response) : base(response) { }

        public override void PopulateDeserializedData(CommandRefreshFingerprintTemplateFormatsResponse t)
        {
            base.PopulateDeserializedData(t);
        }

        public override int GetHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // To add a field, append it after this line and compare it in Equals, as
            // CommandRemoveExternalDeviceResponse does with Success.
            sb.AppendLine(base.GetHashCode().ToString());

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandRefreshFingerprintTemplateFormatsResponse other = (CommandRefreshFingerprintTemplateFormatsResponse)obj;
            return base.Equals(other);
        }
    }
}
