/*
 * Command request that sends a raw byte payload to one device, with a flag saying whether the
 * caller waits for a response. Hashing and equality both cover the base state, DeviceID, the
 * payload bytes and the flag. Payload bytes are compared by content through CompareHelper, not by
 * reference.
 */
using ALVARIO.Reader.Shared.Helpers;
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandSendDataRequest : BaseCommandRequest<CommandSendDataRequest>
    {
        public string DeviceID { get; set; }

        public byte[] Data { get; set; }

        public bool WaitForResponse { get; set; }

        public CommandSendDataRequest()
        {
        }

        public CommandSendDataRequest(string serialized) : base(serialized)
        {
        }

        public CommandSendDataRequest(byte[] serializedByteArray) : base(serializedByteArray)
        {
        }

        /// <summary>
        /// Data is an array, so the copy refers to the same array as the source request. Changing
        /// its bytes affects both requests.
        /// </summary>
        public CommandSendDataRequest(CommandSendDataRequest request) : base(request)
        {
            this.DeviceID = request.DeviceID;
            this.Data = request.Data;
            this.WaitForResponse = request.WaitForResponse;
        }

        /// <summary>
        /// When called through this constructor, waitForResponse defaults to true. The
        /// parameterless constructor leaves it false.
        /// </summary>
        public CommandSendDataRequest(string deviceID, byte[] data, bool waitForResponse = true)
        {
            this.DeviceID = deviceID;
            this.Data = data;
            this.WaitForResponse = waitForResponse;
        }

        public override void PopulateDeserializedData(CommandSendDataRequest t)
        {
            base.PopulateDeserializedData(t);
            this.DeviceID = t.DeviceID;
            this.Data = t.Data;
            this.WaitForResponse = t.WaitForResponse;
        }

        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(base.GetHashCode().ToString());
            sb.AppendLine(this.DeviceID);

            // The payload goes into the hash as decoded UTF-8 text. Equal arrays always give equal
            // text, which keeps the hash consistent with Equals. A null payload adds nothing.
            if (this.Data != null)
            {
                sb.AppendLine(Encoding.UTF8.GetString(this.Data));
            }

            sb.AppendLine(this.WaitForResponse.ToString());

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandSendDataRequest request = (CommandSendDataRequest)obj;
            return base.Equals(request) &&
                   this.DeviceID == request.DeviceID &&
                   CompareHelper.CompareArrays(this.Data, request.Data) &&
                   this.WaitForResponse.Equals(request.WaitForResponse);
        }
    }
}
