/*
 * Response message holding only Success, Error and ErrorCode. It can be built directly or rebuilt
 * from a string or byte-array serialized form through the base class.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseSaveCredentials : Base64Serializable<ResponseSaveCredentials>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }

		public ResponseSaveCredentials()
		{ }

		public ResponseSaveCredentials(String serialized)
			: base(serialized)
		{ }

		public ResponseSaveCredentials(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseSaveCredentials t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
		}
	}
}
