/*
 * Shows a result message using the shared message box, with the app icon, the server caption, a
 * top-left description, an optional link and one Close button.
 */
using System.Windows.Forms;
using ALVARIO.Forms;
using ALVARIO.Live.Resources;

namespace ALVARIO.Live
{
	internal class ResultForm : ALVARIOMessageBox
	{
		/// <summary>
		/// Defaults leave the link area null and the URL empty, so callers may pass only a title.
		/// </summary>
		public ResultForm(string title, string description = "", LinkArea? linkArea = null, string linkUrl = "") : base(new ALVARIOMessageBoxContent
		{
			Icon = Assets.ALVARIO,
			Caption = Global.AppTitleServer,
			Title = title,
			Description = description,
			DescriptionLinkArea = linkArea,
			DescriptionAlign = System.Drawing.ContentAlignment.TopLeft,
			DescriptionLinkUrl = linkUrl,
			MiddleButton = Buttons.Close,
		})
		{
		}
	}
}
