/*
 * The response to setting the devices configuration, carrying no data of its own. Every
 * constructor hands off to BaseCommandResponse, including the exception constructor, which passes
 * only the exception. Deserialization, hashing and equality all defer to the base as well.
 */
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.Reader.Shared.Responses
{
    internal class CommandSetDevicesConfigResponse : BaseCommandResponse<CommandSetDevicesConfigResponse>
    {
        public CommandSetDevicesConfigResponse() { }

        public CommandSetDevicesConfigResponse(string serialized) : base(serialized) { }

        public CommandSetDevicesConfigResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public CommandSetDevicesConfigResponse(System.Exception e, CommandSetDevicesConfigRequest request = null) : base(e) { }

        public CommandSetDevicesConfigResponse(CommandSetDevicesConfigResponse response) : base(response) { }

        public override void PopulateDeserializedData(CommandSetDevicesConfigResponse t)
        {
            base.PopulateDeserializedData(t);
        }

        public override int GetHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // The base hash is written as one line and hashed again, so two instances agree here
            // exactly when their base hashes agree.
            sb.AppendLine(base.GetHashCode().ToString());

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandSetDevicesConfigResponse other = (CommandSetDevicesConfigResponse)obj;
            return base.Equals(other);
        }
    }
}
