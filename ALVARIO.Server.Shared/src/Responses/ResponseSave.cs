/*
 * Response message with Success, Error and ErrorCode plus two strings, Id and SubKey. Both strings
 * stay null unless the sender sets them.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseSave : Base64Serializable<ResponseSave>
	{
		public String Id { get; set; }
		public String SubKey { get; set; }
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }

		public ResponseSave()
		{ }

		public ResponseSave(String serialized)
			: base(serialized)
		{ }

		public ResponseSave(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseSave t)
		{
			this.Id = t.Id;
			this.SubKey = t.SubKey;
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
		}
	}
}
