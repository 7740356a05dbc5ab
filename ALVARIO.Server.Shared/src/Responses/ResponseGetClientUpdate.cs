/*
 * Response message with status fields, a FileName, FileData held as a String, and the BlockIndex
 * and BlockSize pair that also appears in RequestGetClientUpdate.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetClientUpdate : Base64Serializable<ResponseGetClientUpdate>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		public String FileName { get; set; }
		/// <summary>
		/// FileData is a String rather than a byte array, so any binary content has to travel as
		/// text.
		/// </summary>
		public String FileData { get; set; }
		public Int32 BlockIndex { get; set; }
		public Int32 BlockSize { get; set; }

		public ResponseGetClientUpdate()
		{ }

		public ResponseGetClientUpdate(String serialized)
			: base(serialized)
		{ }

		public ResponseGetClientUpdate(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		/// <summary>
		/// Copies all seven properties from t. A new property must be added here to be carried
		/// over.
		/// </summary>
		public override void PopulateDeserializedData(
			ResponseGetClientUpdate t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			this.FileName = t.FileName;
			this.FileData = t.FileData;
			this.BlockIndex = t.BlockIndex;
			this.BlockSize = t.BlockSize;
		}
	}
}
