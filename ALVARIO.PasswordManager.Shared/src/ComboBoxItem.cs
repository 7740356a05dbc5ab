/*
 * Pairs display text with any value. ToString returns the text, which list controls show.
 */
namespace ALVARIO.PasswordManager.Shared
{
	public class ComboBoxItem
	{
		public string Text { get; set; }
		public object Value { get; set; }

		public ComboBoxItem() { }
		public ComboBoxItem(string text, object value)
		{
			Text = text;
			Value = value;
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
