/*
 * Response message with only Success, Error and ErrorCode. An unset instance reads as Success
 * false, Error null and ErrorCode 0.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseImAlive : Base64Serializable<ResponseImAlive>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }

		public ResponseImAlive()
		{ }

		public ResponseImAlive(String serialized)
			: base(serialized)
		{ }

		public ResponseImAlive(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseImAlive t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
		}
	}
}
