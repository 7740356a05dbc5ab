/*
 * A command response that reports through Success whether an external device was removed. Success
 * is set by the bool constructor and copied by the copy constructor and PopulateDeserializedData.
 * The exception constructor passes only the exception to the base, so Success stays false there.
 * Hash and equality add Success to the base results.
 */
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.Reader.Shared.Responses
{
    internal class CommandRemoveExternalDeviceResponse : BaseCommandResponse<CommandRemoveExternalDeviceResponse>
    {
        public bool Success { get; set; }

        public CommandRemoveExternalDeviceResponse() { }

        public CommandRemoveExternalDeviceResponse(string serialized) : base(serialized) { }

        public CommandRemoveExternalDeviceResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public CommandRemoveExternalDeviceResponse(System.Exception e, CommandRemoveExternalDeviceRequest request = null) : base(e) { }

        public CommandRemoveExternalDeviceResponse(CommandRemoveExternalDeviceResponse response) : base(response) { this.Success = response.Success; }

        public CommandRemoveExternalDeviceResponse(bool success)
        {
            this.Success = success;
        }

        public override void PopulateDeserializedData(CommandRemoveExternalDeviceResponse t)
        {
            base.PopulateDeserializedData(t);

            this.Success = t.Success;
        }

        public override int GetHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine(base.GetHashCode().ToString());
            // bool.ToString gives "True" or "False", so the two outcomes differ by one line in the
            // hashed text, for example the base digits followed by "True".
            sb.AppendLine(this.Success.ToString());

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandRemoveExternalDeviceResponse other = (CommandRemoveExternalDeviceResponse)obj;
            return base.Equals(other) &&
                this.Success.Equals(other.Success);
        }
    }
}
