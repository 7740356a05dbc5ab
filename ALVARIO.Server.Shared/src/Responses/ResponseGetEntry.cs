/*
 * Response message returning a single PasswordEntryCompat with Success, Error and ErrorCode. It
 * can be built directly or from a string or byte-array serialized form.
 */
using ALVARIO.PasswordStorage.Entities;
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetEntry : Base64Serializable<ResponseGetEntry>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		/// <summary>
		/// PasswordEntry stays null if it is never assigned, so readers must allow for null.
		/// </summary>
		public PasswordEntryCompat PasswordEntry { get; set; }

		public ResponseGetEntry()
		{ }

		public ResponseGetEntry(String serialized)
			: base(serialized)
		{ }

		public ResponseGetEntry(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseGetEntry t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			this.PasswordEntry = t.PasswordEntry;
		}
	}
}
