/*
 * Pairs a stored value with display text; ToString returns Text, so list controls show the text
 * while Value stays hidden.
 */
namespace ALVARIO.Forms
{
    internal sealed class ComboBoxItem
    {
        public string Value { get; set; }
        public string Text { get; set; }

        public ComboBoxItem() { }

        public ComboBoxItem(string value, string text)
        {
            Value = value;
            Text = text;
        }

        public override string ToString() => Text;
    }
}
