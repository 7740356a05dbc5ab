namespace ALVARIO.Forms
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Content of an <see cref="ALVARIOMessageBox"/>; a button, the title or the checkbox is shown
	/// only when its text is set.
	/// </summary>
	internal class ALVARIOMessageBoxContent
	{
		public Icon Icon { get; set; }

		public string Caption { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public ContentAlignment? DescriptionAlign { get; set; }

		public LinkArea? DescriptionLinkArea { get; set; }

		public string DescriptionLinkUrl { get; set; }

		public string Checkbox { get; set; }

		public string LeftButton { get; set; }

		public string MiddleButton { get; set; }

		public string RightButton { get; set; }
	}
}
