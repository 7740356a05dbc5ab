/*
 * Response message with a Guid Uid and Success, Error and ErrorCode. Its shape matches
 * ResponseSaveEntry field for field, and an unset Uid reads as Guid.Empty.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseSaveGroup : Base64Serializable<ResponseSaveGroup>
	{
		public Guid Uid { get; set; }
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }

		public ResponseSaveGroup()
		{ }

		public ResponseSaveGroup(String serialized)
			: base(serialized)
		{ }

		public ResponseSaveGroup(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseSaveGroup t)
		{
			this.Uid = t.Uid;
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
		}
	}
}
