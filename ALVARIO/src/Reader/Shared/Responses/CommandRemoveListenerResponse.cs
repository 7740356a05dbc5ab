/*
 * The response to removing a listener, with no data of its own. Its constructors cover empty,
 * serialized, exception and copy creation, each handing off to BaseCommandResponse, and its
 * overrides forward deserialization, hashing and equality to that base.
 */
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.Reader.Shared.Responses
{
    internal class CommandRemoveListenerResponse : BaseCommandResponse<CommandRemoveListenerResponse>
    {
        public CommandRemoveListenerResponse() { }

        public CommandRemoveListenerResponse(string serialized) : base(serialized) { }

        public CommandRemoveListenerResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public CommandRemoveListenerResponse(System.Exception e, CommandRemoveListenerRequest request = null) : base(e) { }

        public CommandRemoveListenerResponse(CommandRemoveListenerResponse response) : base(response) { }

        public override void PopulateDeserializedData(CommandRemoveListenerResponse t)
        {
            base.PopulateDeserializedData(t);
        }

        public override int GetHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine(base.GetHashCode().ToString());

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // obj must be a CommandRemoveListenerResponse or null for the cast. Any other type
            // throws InvalidCastException before the base check runs.
            CommandRemoveListenerResponse other = (CommandRemoveListenerResponse)obj;
            return base.Equals(other);
        }
    }
}
