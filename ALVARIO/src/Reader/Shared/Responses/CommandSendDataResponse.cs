/*
 * The response to sending data to a device. It names the device and keeps the bytes sent as
 * OriginData and the bytes returned as Data. It can be built from those values with or without an
 * explicit status and error, from an exception plus the failed request, by copy, or from
 * serialized form. Hashing decodes both byte arrays as UTF-8 text, and equality compares them
 * through CompareHelper.
 */
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Helpers;
using System.Text;

namespace ALVARIO.Reader.Shared.Responses
{
    internal class CommandSendDataResponse : BaseCommandResponse<CommandSendDataResponse>
    {
        public string DeviceID { get; set; }
        public byte[] Data { get; set; }
        public byte[] OriginData { get; set; }

        public CommandSendDataResponse() { }

        public CommandSendDataResponse(string serialized) : base(serialized) { }

        public CommandSendDataResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        /// <summary>
        /// With a request, the failed response still names the device and keeps the request's bytes
        /// as OriginData, while Data is null. Without a request, all three stay null.
        /// </summary>
        public CommandSendDataResponse(System.Exception e, CommandSendDataRequest request = null) : base(e) { if (request != null) { this.DeviceID = request.DeviceID; this.Data = null; this.OriginData = request.Data; } }

        /// <summary>
        /// The copy constructor shares both byte arrays with the source; neither is cloned.
        /// </summary>
        public CommandSendDataResponse(CommandSendDataResponse response) : base(response) { this.DeviceID = response.DeviceID; this.OriginData = response.OriginData; this.Data = response.Data; }

        public CommandSendDataResponse(string deviceID, byte[] originData, byte[] data)
        {
            this.DeviceID = deviceID;
            this.OriginData = originData;
            this.Data = data;
        }

        /// <summary>
        /// Passes status and error to the base first, then sets the three data fields just as the
        /// plain value constructor does.
        /// </summary>
        public CommandSendDataResponse(ResponseStatus status, string error, string deviceID, byte[] originData, byte[] data) : base(status, error)
        {
            this.DeviceID = deviceID;
            this.OriginData = originData;
            this.Data = data;
        }

        public override void PopulateDeserializedData(CommandSendDataResponse t)
        {
            base.PopulateDeserializedData(t);

            this.DeviceID = t.DeviceID;
            this.OriginData = t.OriginData;
            this.Data = t.Data;
        }

        public override int GetHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine(base.GetHashCode().ToString());
            // A null DeviceID adds only a newline. A null array is skipped entirely, while an
            // empty array adds an empty line, so null and empty hash to different text.
            sb.AppendLine(this.DeviceID);
            if (this.OriginData != null)
            {
                sb.AppendLine(System.Text.Encoding.UTF8.GetString(this.OriginData));
            }
            if (this.Data != null)
            {
                sb.AppendLine(System.Text.Encoding.UTF8.GetString(this.Data));
            }

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandSendDataResponse other = (CommandSendDataResponse)obj;
            // DeviceID is compared with ==, which compares string contents and accepts null on
            // either side, unlike the Equals calls used in the request types.
            return base.Equals(other) &&
                this.DeviceID == other.DeviceID &&
                CompareHelper.CompareArrays<byte>(this.OriginData, other.OriginData) &&
                CompareHelper.CompareArrays<byte>(this.Data, other.Data);
        }
    }
}
