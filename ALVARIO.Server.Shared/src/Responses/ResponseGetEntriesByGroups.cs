/*
 * Response message returning entries in a dictionary from a String key to a List of
 * PasswordEntryCompat, with Success, Error and ErrorCode status fields.
 */
using ALVARIO.PasswordStorage.Entities;
using System;
using System.Collections.Generic;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetEntriesByGroups : Base64Serializable<ResponseGetEntriesByGroups>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		public Dictionary<String, List<PasswordEntryCompat>> PasswordEntriesByGroups { get; set; }

		public ResponseGetEntriesByGroups()
		{ }

		public ResponseGetEntriesByGroups(String serialized)
			: base(serialized)
		{ }

		public ResponseGetEntriesByGroups(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseGetEntriesByGroups t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			// The dictionary and its inner lists are reference types, and this line passes the
			// same dictionary object from t to this instance.
			this.PasswordEntriesByGroups = t.PasswordEntriesByGroups;
		}
	}
}
