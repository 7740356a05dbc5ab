/*
 * Response message with status fields, a credentials list and an Int64 Timestamp. Its Timestamp
 * has the same type as RequestGetByStamp.Timestamp.
 */
using System;
using System.Collections.Generic;
using ALVARIO.CredentialStorage.Entities;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetByStamp : Base64Serializable<ResponseGetByStamp>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		public IList<ALVARIOCredentialsCompat> Credentials { get; set; }
		public Int64 Timestamp { get; set; }

		public ResponseGetByStamp()
		{ }

		public ResponseGetByStamp(String serialized)
			: base(serialized)
		{ }

		public ResponseGetByStamp(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseGetByStamp t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			// Shares the Credentials list reference with t rather than copying it.
			this.Credentials = t.Credentials;
			this.Timestamp = t.Timestamp;
		}
	}
}
