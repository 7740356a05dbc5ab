/*
 * Request message naming one group to delete by group type, user and the group's Uid. It can be
 * built directly or from a string or byte-array serialized form.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestDeleteGroup : Base64Serializable<RequestDeleteGroup>
	{
		public GroupTypes GroupType { get; set; }
		public String User { get; set; }
		/// <summary>
		/// Uid is a Guid, so an unset value is Guid.Empty rather than null.
		/// </summary>
		public Guid Uid { get; set; }

		public RequestDeleteGroup()
		{ }

		public RequestDeleteGroup(String serialized)
			: base(serialized)
		{ }

		public RequestDeleteGroup(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestDeleteGroup t)
		{
			this.GroupType = t.GroupType;
			this.User = t.User;
			this.Uid = t.Uid;
		}
	}
}
