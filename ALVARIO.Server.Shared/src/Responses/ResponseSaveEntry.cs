/*
 * Response message with the status fields and a Guid Uid. An unset Uid is Guid.Empty rather than
 * null, since Guid is a value type.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseSaveEntry : Base64Serializable<ResponseSaveEntry>
	{
		public Guid Uid { get; set; }
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }

		public ResponseSaveEntry()
		{ }

		public ResponseSaveEntry(String serialized)
			: base(serialized)
		{ }

		public ResponseSaveEntry(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseSaveEntry t)
		{
			this.Uid = t.Uid;
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
		}
	}
}
