using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ALVARIO.Forms.Controls
{
    /// <summary>
    /// Rich text box whose inserted links raise <see cref="RichTextBox.LinkClicked"/> with the link
    /// text. The links are kept as text ranges and drawn blue and underlined, so no Windows-only
    /// text format is needed.
    /// </summary>
    internal class RichTextBoxWithLinks : RichTextBox
    {
        private readonly List<KeyValuePair<int, string>> links = new List<KeyValuePair<int, string>>();

        #region Methods

        /// <summary>
        /// Appends the text at the end as a link.
        /// </summary>
        public void InsertLink(string text)
        {
            int start = this.TextLength;
            this.AppendText(text);
            this.Select(start, text.Length);
            this.SelectionColor = Color.Blue;
            this.SelectionFont = new Font(this.Font, FontStyle.Underline);
            this.Select(this.TextLength, 0);
            this.SelectionColor = this.ForeColor;
            this.SelectionFont = this.Font;
            this.links.Add(new KeyValuePair<int, string>(start, text));
        }

        /// <summary>
        /// The link at a character index, or null; a range whose text has since changed (e.g. after
        /// Clear) is no link any more.
        /// </summary>
        private string GetLinkAt(int index)
        {
            string text = this.Text;
            foreach (var link in this.links)
            {
                if (index >= link.Key && index < link.Key + link.Value.Length &&
                    link.Key + link.Value.Length <= text.Length && text.Substring(link.Key, link.Value.Length) == link.Value)
                {
                    return link.Value;
                }
            }
            return null;
        }

        #endregion

        #region Events

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            string link = e.Button == MouseButtons.Left ? this.GetLinkAt(this.GetCharIndexFromPosition(e.Location)) : null;
            if (link != null)
            {
                this.OnLinkClicked(new LinkClickedEventArgs(link));
            }
        }

        #endregion
    }
}
