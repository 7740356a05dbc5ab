/*
 * Request message for entries from several groups in one call. It carries a group type, a user, a
 * Password and a list of group Guids.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using System;
using System.Collections.Generic;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetEntriesByGroups : Base64Serializable<RequestGetEntriesByGroups>
	{
		public GroupTypes GroupType { get; set; }
		public String User { get; set; }
		/// <summary>
		/// GroupUids is a List and can be null or empty; this class checks neither case.
		/// </summary>
		public List<Guid> GroupUids { get; set; }
		public String Password { get; set; }

		public RequestGetEntriesByGroups()
		{ }

		public RequestGetEntriesByGroups(String serialized)
			: base(serialized)
		{ }

		public RequestGetEntriesByGroups(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetEntriesByGroups t)
		{
			this.GroupType = t.GroupType;
			this.User = t.User;
			// Assigns the same list reference, so t and this share one list afterwards.
			this.GroupUids = t.GroupUids;
			this.Password = t.Password;
		}
	}
}
