/*
 * Request message for the password entries of one group, chosen by group type, user and GroupUid,
 * with a Password field. It can be built directly or from a string or byte-array serialized form.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetEntries : Base64Serializable<RequestGetEntries>
	{
		public GroupTypes GroupType { get; set; }
		public String User { get; set; }
		/// <summary>
		/// An unset GroupUid is Guid.Empty, since Guid is a value type.
		/// </summary>
		public Guid GroupUid { get; set; }
		public String Password { get; set; }

		public RequestGetEntries()
		{ }

		public RequestGetEntries(String serialized)
			: base(serialized)
		{ }

		public RequestGetEntries(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetEntries t)
		{
			this.GroupType = t.GroupType;
			this.User = t.User;
			this.GroupUid = t.GroupUid;
			this.Password = t.Password;
		}
	}
}
