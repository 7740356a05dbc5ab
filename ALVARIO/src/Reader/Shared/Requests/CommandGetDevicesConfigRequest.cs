/*
 * Command request with no fields of its own. Construction, deserialization, hashing and equality
 * are all forwarded to BaseCommandRequest, so two instances are equal exactly when the base says
 * so. The constructors take nothing, a serialized string, a serialized byte array, or another
 * request to copy.
 */
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandGetDevicesConfigRequest : BaseCommandRequest<CommandGetDevicesConfigRequest>
    {
        public CommandGetDevicesConfigRequest()
        {
        }

        public CommandGetDevicesConfigRequest(string serialized) : base(serialized)
        {
        }

        public CommandGetDevicesConfigRequest(byte[] serializedByteArray) : base(serializedByteArray)
        {
        }

        public CommandGetDevicesConfigRequest(CommandGetDevicesConfigRequest request) : base(request)
        {
        }

        public override void PopulateDeserializedData(CommandGetDevicesConfigRequest t)
        {
            base.PopulateDeserializedData(t);
        }

        public override int GetHashCode()
        {
            // Hashes the decimal text of the base hash. This follows the same pattern as the
            // requests that append their own fields.
            StringBuilder sb = new StringBuilder();
            sb.Append(base.GetHashCode().ToString());
            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandGetDevicesConfigRequest request = (CommandGetDevicesConfigRequest)obj;
            return base.Equals(request);
        }
    }
}
