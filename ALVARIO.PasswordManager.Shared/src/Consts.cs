/*
 * Fixed colours for group, enabled-user, disabled-user and inherited-group entries, and the blue
 * selection highlight.
 */
using System.Drawing;

namespace ALVARIO.PasswordManager.Shared
{
	internal static class Consts
	{
		public static readonly Color COLOR_GROUP_OF_USERS = Color.Blue;
		public static readonly Color COLOR_USER_ENABLED = Color.Black;
		public static readonly Color COLOR_USER_DISABLED = Color.Red;
		public static readonly Color COLOR_GROUP_INHERITED = Color.Gray;

		public static readonly Color COLOR_SELECTION = ColorTranslator.FromHtml("#0078d7");
	}
}
