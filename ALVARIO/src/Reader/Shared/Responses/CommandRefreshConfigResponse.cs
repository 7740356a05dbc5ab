/*
 * A command response with no fields beyond those of BaseCommandResponse. It can be created empty,
 * from serialized data, from an exception, or as a copy. Its PopulateDeserializedData, GetHashCode
 * and Equals pass straight to the base, so any status or error state is handled there.
 */
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.Reader.Shared.Responses
{
    internal class CommandRefreshConfigResponse : BaseCommandResponse<CommandRefreshConfigResponse>
    {
        public CommandRefreshConfigResponse() { }

        public CommandRefreshConfigResponse(string serialized) : base(serialized) { }

        public CommandRefreshConfigResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public CommandRefreshConfigResponse(System.Exception e, CommandRefreshConfigRequest request = null) : base(e) { }

        public CommandRefreshConfigResponse(CommandRefreshConfigResponse response) : base(response) { }

        public override void PopulateDeserializedData(CommandRefreshConfigResponse t)
        {
            base.PopulateDeserializedData(t);
        }

        public override int GetHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // The base hash becomes one line of text that is hashed again, so equal base hashes
            // always give equal results here.
            sb.AppendLine(base.GetHashCode().ToString());

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandRefreshConfigResponse other = (CommandRefreshConfigResponse)obj;
            return base.Equals(other);
        }
    }
}
