/*
 * Response message returning a List of PasswordGroupCompat and a dictionary from String to a List
 * of PasswordEntryCompat, plus the status fields. The dictionary has the same shape as in
 * ResponseGetEntriesByGroups.
 */
using ALVARIO.PasswordStorage.Entities;
using System;
using System.Collections.Generic;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetGroupsAndEntries : Base64Serializable<ResponseGetGroupsAndEntries>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		public List<PasswordGroupCompat> PasswordGroups { get; set; }
		public Dictionary<String, List<PasswordEntryCompat>> PasswordEntriesByGroups { get; set; }

		public ResponseGetGroupsAndEntries()
		{ }

		public ResponseGetGroupsAndEntries(String serialized)
			: base(serialized)
		{ }

		public ResponseGetGroupsAndEntries(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		/// <summary>
		/// Both collections are assigned by reference from t, so this instance and t share the same
		/// list and dictionary objects.
		/// </summary>
		public override void PopulateDeserializedData(
			ResponseGetGroupsAndEntries t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			this.PasswordGroups = t.PasswordGroups;
			this.PasswordEntriesByGroups = t.PasswordEntriesByGroups;
		}
	}
}
