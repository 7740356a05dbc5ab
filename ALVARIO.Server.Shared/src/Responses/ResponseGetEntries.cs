/*
 * Response message returning a List of PasswordEntryCompat with Success, Error and ErrorCode
 * status fields. It can be built directly or from a string or byte-array serialized form.
 */
using ALVARIO.PasswordStorage.Entities;
using System;
using System.Collections.Generic;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetEntries : Base64Serializable<ResponseGetEntries>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		public List<PasswordEntryCompat> PasswordEntries { get; set; }

		public ResponseGetEntries()
		{ }

		public ResponseGetEntries(String serialized)
			: base(serialized)
		{ }

		public ResponseGetEntries(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseGetEntries t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			// The list reference is shared with t, not copied. PasswordEntries stays null if it
			// was never set.
			this.PasswordEntries = t.PasswordEntries;
		}
	}
}
