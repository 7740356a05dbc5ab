using System;
using ALVARIO.PasswordStorage.Entities.Enums;

namespace ALVARIO.PasswordManager.Shared.Models
{
	/// <summary>
	/// Tag of a row in the group list.
	/// </summary>
	internal class GroupItemTag
	{
		public GroupTypes GroupType { get; set; }
		public Guid GroupUid { get; set; }

		public GroupItemTag(GroupTypes groupType, Guid groupUid)
		{
			GroupType = groupType;
			GroupUid = groupUid;
		}
	}
}
