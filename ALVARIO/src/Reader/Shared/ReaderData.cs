using ALVARIO.Reader.Shared.Enums;
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace ALVARIO.Reader.Shared
{
    internal class ReaderData : Base64Serializable<ReaderData>
    {
        #region Properties

        public string DeviceID { get; set; }

        public byte[] Data { get; set; }

        public string Tag { get; set; }
        public bool WaitForResponse { get; set; }

        #endregion

        #region Constructors

        public ReaderData() { }

        public ReaderData(string serialized) : base(serialized) { }

        /// <summary>
        /// Rebuilds an instance from serialized bytes, not from a string.
        /// </summary>
        public ReaderData(byte[] serializedByteArray) : base(serializedByteArray) { }

        /// <summary>
        /// Shares the source's Data array.
        /// </summary>
        public ReaderData(ReaderData readerData)
        {
            this.DeviceID = readerData.DeviceID;
            this.Data = readerData.Data;
            this.Tag = readerData.Tag;
            this.WaitForResponse = readerData.WaitForResponse;
        }

        /// <summary>
        /// If omitted, the tag is null and waitForResponse is true.
        /// </summary>
        public ReaderData(string deviceID, byte[] data, string tag = null, bool waitForResponse = true)
        {
            this.DeviceID = deviceID;
            this.Data = data;
            this.Tag = tag;
            this.WaitForResponse = waitForResponse;
        }

        #endregion

        #region IBase64Serializable Override

        /// <summary>
        /// Copies all four properties. A property left out here is lost on deserialization.
        /// </summary>
        public override void PopulateDeserializedData(ReaderData t)
        {
            this.DeviceID = t.DeviceID;
            this.Data = t.Data;
            this.Tag = t.Tag;
            this.WaitForResponse = t.WaitForResponse;
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Hashes the same four fields that Equals compares, each on its own line.
        /// </summary>
        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(this.DeviceID);
            sb.AppendLine(Encoding.UTF8.GetString(this.Data));
            sb.AppendLine(this.Tag);
            sb.AppendLine(this.WaitForResponse.ToString());

            var result = sb.ToString().GetHashCode();

            return result;
        }

        /// <summary>
        /// WaitForResponse also takes part, so identical data with a different wait flag counts as
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var arg = (ReaderData)obj;
            var result = (this.DeviceID.Equals(arg.DeviceID)) &&
                          (this.Data.SequenceEqual(arg.Data)) &&
                          (string.Equals(this.Tag, arg.Tag)) &&
                          (this.WaitForResponse.Equals(arg.WaitForResponse));

            return result;
        }

        #endregion
    }
}
