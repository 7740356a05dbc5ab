/*
 * One drop-down entry holding an identifier, text, image and colour. ToString returns the text, so
 * a control showing items by ToString displays it.
 */
using System.Drawing;

namespace ALVARIO.PasswordManager.Shared
{
	internal sealed class DropDownItem
	{
		public string ID { get; set; }
		public string Text { get; set; }
		public Image Image { get; set; }
		public Color Color { get; set; }

		public DropDownItem() { }
		public DropDownItem(string id, string text, Image image, Color color)
		{
			ID = id;
			Text = text;
			Image = image;
			Color = color;
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
