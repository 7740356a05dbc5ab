/*
 * Response message with only the Success, Error and ErrorCode status fields. RequestHello, by
 * contrast, has no fields at all.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseHello : Base64Serializable<ResponseHello>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }

		public ResponseHello()
		{ }

		public ResponseHello(String serialized)
			: base(serialized)
		{ }

		public ResponseHello(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseHello t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
		}
	}
}
