/*
 * Response message for a credential lookup by identity, with Success, Error and ErrorCode status
 * fields, a list of ALVARIOCredentialsCompat and an InvalidPassword flag. It can be built directly
 * or from a string or byte-array serialized form.
 */
using System;
using System.Collections.Generic;
using ALVARIO.CredentialStorage.Entities;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetByIdentity : Base64Serializable<ResponseGetByIdentity>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		/// <summary>
		/// Credentials is null when never set. PopulateDeserializedData assigns the list reference,
		/// so t and this share it.
		/// </summary>
		public IList<ALVARIOCredentialsCompat> Credentials { get; set; }
		public Boolean InvalidPassword { get; set; }

		public ResponseGetByIdentity()
		{ }

		public ResponseGetByIdentity(String serialized)
			: base(serialized)
		{ }

		public ResponseGetByIdentity(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseGetByIdentity t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			this.Credentials = t.Credentials;
			this.InvalidPassword = t.InvalidPassword;
		}
	}
}
