/*
 * Request message for groups of one group type for a user, with a Password and a DeleteInvalidated
 * flag. RequestGetByIdentity carries the same Password and DeleteInvalidated pair.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetGroups : Base64Serializable<RequestGetGroups>
	{
		public GroupTypes GroupType { get; set; }
		public String User { get; set; }
		public String Password { get; set; }
		/// <summary>
		/// DeleteInvalidated is a Boolean and reads as false when unset.
		/// </summary>
		public Boolean DeleteInvalidated { get; set; }

		public RequestGetGroups()
		{ }

		public RequestGetGroups(String serialized)
			: base(serialized)
		{ }

		public RequestGetGroups(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetGroups t)
		{
			this.GroupType = t.GroupType;
			this.User = t.User;
			this.Password = t.Password;
			this.DeleteInvalidated = t.DeleteInvalidated;
		}
	}
}
