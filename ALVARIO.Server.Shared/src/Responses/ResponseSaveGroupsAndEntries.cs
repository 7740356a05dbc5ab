/*
 * Response message holding only Success, Error and ErrorCode. PopulateDeserializedData copies
 * exactly those three from the deserialized instance onto this one.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseSaveGroupsAndEntries : Base64Serializable<ResponseSaveGroupsAndEntries>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }

		public ResponseSaveGroupsAndEntries()
		{ }

		public ResponseSaveGroupsAndEntries(String serialized)
			: base(serialized)
		{ }

		public ResponseSaveGroupsAndEntries(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseSaveGroupsAndEntries t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
		}
	}
}
