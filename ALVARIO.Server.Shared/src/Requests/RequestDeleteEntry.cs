/*
 * Request message naming one entry to delete by group type, user, the entry's Uid and the GroupUid
 * it belongs to. Serialized forms go to the base constructors.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestDeleteEntry : Base64Serializable<RequestDeleteEntry>
	{
		public GroupTypes GroupType { get; set; }
		public String User { get; set; }
		public Guid Uid { get; set; }
		public Guid GroupUid { get; set; }

		public RequestDeleteEntry()
		{ }

		public RequestDeleteEntry(String serialized)
			: base(serialized)
		{ }

		public RequestDeleteEntry(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		/// <summary>
		/// Copies all four properties from t onto this instance. A property added later must also
		/// be copied here, or it is not carried over.
		/// </summary>
		public override void PopulateDeserializedData(
			RequestDeleteEntry t)
		{
			this.GroupType = t.GroupType;
			this.User = t.User;
			this.Uid = t.Uid;
			this.GroupUid = t.GroupUid;
		}
	}
}
