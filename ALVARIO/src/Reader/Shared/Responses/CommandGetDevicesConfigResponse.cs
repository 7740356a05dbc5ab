/*
 * A command response that lists device id strings. It can be built from an id array, copied from
 * another response, restored from serialized data, or created from an exception; in that last case
 * only the base receives the exception and DeviceIDs stays null. Hashing adds each id as a line
 * after the base hash, and equality compares the arrays through CompareHelper.
 */
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Helpers;

namespace ALVARIO.Reader.Shared.Responses
{
    internal class CommandGetDevicesConfigResponse : BaseCommandResponse<CommandGetDevicesConfigResponse>
    {
        public string[] DeviceIDs { get; set; }

        public CommandGetDevicesConfigResponse() { }

        public CommandGetDevicesConfigResponse(string serialized) : base(serialized) { }

        public CommandGetDevicesConfigResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public CommandGetDevicesConfigResponse(System.Exception e, CommandGetDevicesConfigRequest request = null) : base(e) { }

        /// <summary>
        /// The copy constructor shares the DeviceIDs array with the source response rather than
        /// cloning it.
        /// </summary>
        public CommandGetDevicesConfigResponse(CommandGetDevicesConfigResponse response) : base(response) { this.DeviceIDs = response.DeviceIDs; }

        public CommandGetDevicesConfigResponse(string[] deviceIDs)
        {
            this.DeviceIDs = deviceIDs;
        }

        public override void PopulateDeserializedData(CommandGetDevicesConfigResponse t)
        {
            base.PopulateDeserializedData(t);

            this.DeviceIDs = t.DeviceIDs;
        }

        public override int GetHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // The base hash is added with AppendLine, so a newline separates it from the first id.
            // For example, ids "a" and "b" give three lines: the base digits, "a" and "b". A null
            // array adds nothing after the base line, while a null id inside it adds an empty
            // line.
            sb.AppendLine(base.GetHashCode().ToString());
            if (this.DeviceIDs != null)
            {
                foreach (var id in this.DeviceIDs)
                {
                    sb.AppendLine(id);
                }
            }

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandGetDevicesConfigResponse other = (CommandGetDevicesConfigResponse)obj;
            return base.Equals(other) &&
                CompareHelper.CompareArrays<string>(this.DeviceIDs, other.DeviceIDs);
        }
    }
}
