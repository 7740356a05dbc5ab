/*
 * Command request with no fields beyond BaseCommandRequest. It only wires the serialized, copy and
 * deserialization paths to the base class, and equality and hashing depend on base state alone.
 */
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandRemoveListenerRequest : BaseCommandRequest<CommandRemoveListenerRequest>
    {
        public CommandRemoveListenerRequest()
        {
        }

        public CommandRemoveListenerRequest(string serialized) : base(serialized)
        {
        }

        public CommandRemoveListenerRequest(byte[] serializedByteArray) : base(serializedByteArray)
        {
        }

        public CommandRemoveListenerRequest(CommandRemoveListenerRequest request) : base(request)
        {
        }

        public override void PopulateDeserializedData(CommandRemoveListenerRequest t)
        {
            base.PopulateDeserializedData(t);
        }

        public override int GetHashCode()
        {
            // Hashes the base hash's text, so equal base state gives equal hashes, as Equals
            // requires.
            StringBuilder sb = new StringBuilder();
            sb.Append(base.GetHashCode().ToString());
            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandRemoveListenerRequest request = (CommandRemoveListenerRequest)obj;
            return base.Equals(request);
        }
    }
}
