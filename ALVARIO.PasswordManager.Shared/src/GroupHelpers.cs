using ALVARIO.PasswordManager.Shared.Resources;
using ALVARIO.PasswordStorage.Entities.Enums;

namespace ALVARIO.PasswordManager.Shared
{
	internal static class GroupHelpers
	{
		/// <summary>
		/// The name of a group type as the group-type selector shows it.
		/// </summary>
		public static string GetGroupName(GroupTypes groupType)
		{
			switch (groupType)
			{
				case GroupTypes.Remote:
					return Resources.Menu.GroupTypeOnline;
				case GroupTypes.Server:
					return Resources.Menu.GroupTypeServerTheme;
				default:
					return Resources.Menu.GroupTypeLocal;
			}
		}
	}
}
