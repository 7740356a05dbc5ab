using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace ALVARIO.Reader.Shared
{
    /// <summary>
    /// Service-side response for one device, with a status, the original request bytes, the reply
    /// bytes and a tag.
    /// </summary>
    internal class ResponseEventArgs : Base64Serializable<ResponseEventArgs>, IServiceResponseArgs
    {
        #region Properties

        public ResponseStatus Status { get; set; }
        public string DeviceID { get; set; }

        public byte[] Data { get; set; }
        public byte[] OriginData { get; set; }

        public string Tag { get; set; }

        #endregion

        #region Constructors

        public ResponseEventArgs() { }

        public ResponseEventArgs(string serialized) : base(serialized) { }

        /// <summary>
        /// Both byte arrays are shared with the source, not copied.
        /// </summary>
        public ResponseEventArgs(ResponseEventArgs dataEventArgs)
        {
            this.Status = dataEventArgs.Status;
            this.DeviceID = dataEventArgs.DeviceID;
            this.OriginData = dataEventArgs.OriginData;
            this.Data = dataEventArgs.Data;
            this.Tag = dataEventArgs.Tag;
        }

        public ResponseEventArgs(ResponseStatus status, string deviceID, byte[] originData, byte[] data, string tag)
        {
            this.Status = status;
            this.DeviceID = deviceID;
            this.OriginData = originData;
            this.Data = data;
            this.Tag = tag;
        }

        #endregion

        #region IBase64Serializable Override

        /// <summary>
        /// All five properties must be copied here. Any property left out keeps its default after
        /// deserialization.
        /// </summary>
        public override void PopulateDeserializedData(ResponseEventArgs t)
        {
            this.Status = t.Status;
            this.DeviceID = t.DeviceID;
            this.OriginData = t.OriginData;
            this.Data = t.Data;
            this.Tag = t.Tag;
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Each field goes on its own line before hashing, which keeps adjacent fields from running
        /// together. This uses the same five fields as Equals.
        /// </summary>
        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(this.Status.ToString());
            sb.AppendLine(this.DeviceID);
            sb.AppendLine(this.OriginData == null ? null : Encoding.UTF8.GetString(this.OriginData));
            sb.AppendLine(this.Data == null ? null : Encoding.UTF8.GetString(this.Data));
            sb.AppendLine(this.Tag);

            var result = sb.ToString().GetHashCode();

            return result;
        }

        /// <summary>
        /// Byte arrays are compared by content, and strings and the status by value. All five
        /// fields must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var arg = (ResponseEventArgs)obj;
            var result = (this.Status.Equals(arg.Status)) &&
                         (this.DeviceID.Equals(arg.DeviceID)) &&
                         (this.OriginData.SequenceEqual(arg.OriginData)) &&
                         (this.Data.SequenceEqual(arg.Data)) &&
                         (string.Equals(this.Tag, arg.Tag));

            return result;
        }

        #endregion
    }
}
