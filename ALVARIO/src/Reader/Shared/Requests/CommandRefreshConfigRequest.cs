/*
 * Command request that carries no payload of its own. All state, hashing and equality come from
 * BaseCommandRequest, and the string, byte-array and copy constructors pass straight to the base
 * class. Instances differ only in what the base class stores.
 */
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandRefreshConfigRequest : BaseCommandRequest<CommandRefreshConfigRequest>
    {
        public CommandRefreshConfigRequest()
        {
        }

        public CommandRefreshConfigRequest(string serialized) : base(serialized)
        {
        }

        public CommandRefreshConfigRequest(byte[] serializedByteArray) : base(serializedByteArray)
        {
        }

        public CommandRefreshConfigRequest(CommandRefreshConfigRequest request) : base(request)
        {
        }

        public override void PopulateDeserializedData(CommandRefreshConfigRequest t)
        {
            base.PopulateDeserializedData(t);
        }

        public override int GetHashCode()
        {
            // The hash is the hash of the base hash's text, so it changes only when the base state
            // changes.
            StringBuilder sb = new StringBuilder();
            sb.Append(base.GetHashCode().ToString());
            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandRefreshConfigRequest request = (CommandRefreshConfigRequest)obj;
            return base.Equals(request);
        }
    }
}
