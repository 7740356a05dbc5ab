/*
 * A command request with no payload of its own. It serializes through the base, and its hash and
 * equality come from BaseCommandRequest alone. To add a field, append it in GetHashCode, AND it
 * into Equals and copy it in PopulateDeserializedData, as CommandAddExternalDeviceRequest does.
 */
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandGetFingerprintTemplateFormatRequest : BaseCommandRequest<CommandGetFingerprintTemplateFormatRequest>
    {
        public CommandGetFingerprintTemplateFormatRequest() { }

        public CommandGetFingerprintTemplateFormatRequest(string serialized) : base(serialized) { }

        public CommandGetFingerprintTemplateFormatRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        public CommandGetFingerprintTemplateFormatRequest(CommandGetFingerprintTemplateFormatRequest request) : base(request) { }

        public override void PopulateDeserializedData(CommandGetFingerprintTemplateFormatRequest t)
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
            // The cast throws InvalidCastException if obj is of another type. A null obj casts to
            // null and goes on to the base check.
            CommandGetFingerprintTemplateFormatRequest other = (CommandGetFingerprintTemplateFormatRequest)obj;
            return base.Equals(other);
        }
    }
}
