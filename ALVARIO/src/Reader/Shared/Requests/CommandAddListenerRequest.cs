/*
 * A command request with no fields of its own. Its constructors chain to BaseCommandRequest, and
 * PopulateDeserializedData, GetHashCode and Equals all defer to that base, so what sets two
 * instances apart is decided there.
 */
namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandAddListenerRequest : BaseCommandRequest<CommandAddListenerRequest>
    {
        public CommandAddListenerRequest() { }

        public CommandAddListenerRequest(string serialized) : base(serialized) { }

        public CommandAddListenerRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        public CommandAddListenerRequest(CommandAddListenerRequest request) : base(request) { }

        public override void PopulateDeserializedData(CommandAddListenerRequest t)
        {
            base.PopulateDeserializedData(t);
        }

        public override int GetHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The base hash is turned into text and hashed again. The field-carrying requests
            // extend this same pattern with their own values.
            sb.Append(base.GetHashCode().ToString());

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandAddListenerRequest other = (CommandAddListenerRequest)obj;
            return base.Equals(other);
        }
    }
}
