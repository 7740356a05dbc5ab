using System;
using ALVARIO.PasswordStorage.Entities.Enums;

namespace ALVARIO.PasswordManager.Shared.Models
{
	/// <summary>
	/// Tag of a row in the entry list; a search header row has Guid.Empty as EntryUid.
	/// </summary>
	internal class EntryItemTag
	{
		public GroupTypes GroupType { get; set; }
		public Guid GroupUid { get; set; }
		public Guid EntryUid { get; set; }

		public EntryItemTag(GroupTypes groupType, Guid groupUid, Guid entryUid)
		{
			GroupType = groupType;
			GroupUid = groupUid;
			EntryUid = entryUid;
		}
	}
}
