/*
 * Request message for groups and their entries for one group type and user, with a Password.
 * Unlike RequestGetGroups, it has no DeleteInvalidated flag.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetGroupsAndEntries : Base64Serializable<RequestGetGroupsAndEntries>
	{
		public GroupTypes GroupType { get; set; }
		public String User { get; set; }
		public String Password { get; set; }

		public RequestGetGroupsAndEntries()
		{ }

		public RequestGetGroupsAndEntries(String serialized)
			: base(serialized)
		{ }

		public RequestGetGroupsAndEntries(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		/// <summary>
		/// Copies GroupType, User and Password from t onto this instance.
		/// </summary>
		public override void PopulateDeserializedData(
			RequestGetGroupsAndEntries t)
		{
			this.GroupType = t.GroupType;
			this.User = t.User;
			this.Password = t.Password;
		}
	}
}
