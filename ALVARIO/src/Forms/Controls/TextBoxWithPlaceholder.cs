/*
 * Shows a gray placeholder in an empty text box by putting the placeholder string into the
 * control's own text while it is unfocused. GotFocusPlaceholder removes a shown placeholder and
 * restores black text, and LostFocusPlaceholder puts it back when the text is blank. Focus events,
 * the Text setter and the Placeholder setter all drive these two helpers, while the Text getter
 * hides the placeholder from callers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ALVARIO.Forms.Controls
{
    internal class TextBoxWithPlaceholder : TextBox
    {
        #region Properties
        
        private string placeholder;
        public string Placeholder
        {
            get
            {
                return this.placeholder;
            }
            set
            {
                // The old placeholder is removed before the new value is stored, otherwise its
                // string would remain as if typed, because LostFocusPlaceholder only fills blank
                // text.
                if (!this.Focused) GotFocusPlaceholder();
                this.placeholder = value;
                if (!this.Focused) LostFocusPlaceholder();
            }
        }
        
        public override string Text
        {
            get { 
                string value = string.Empty;
                try
                {
                    value = base.Text;
                }
                catch { /* invalid cross-thread call */ }
                // Any text equal to the placeholder reads as empty, so with placeholder "Name" a
                // box showing "Name" returns "".
                if(!string.IsNullOrEmpty(this.placeholder) && this.placeholder.Equals(value)) return string.Empty;
                return value;
            }
            set
            {
                base.Text = value;
                if (!this.Focused)
                {
                    // An empty value lets LostFocusPlaceholder show the placeholder again while
                    // the control is unfocused.
                    if (!string.IsNullOrEmpty(value)) GotFocusPlaceholder();
                    else LostFocusPlaceholder();
                }
            }
        }

        #endregion

        #region Events

        protected override void OnGotFocus(EventArgs e)
        {
            this.GotFocusPlaceholder();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            this.LostFocusPlaceholder();
            base.OnLostFocus(e);
        }

        #endregion

        #region Methods

        private void GotFocusPlaceholder()
        {
            try
            {
                if (!string.IsNullOrEmpty(this.placeholder))
                {
                    if (base.Text.Equals(this.placeholder))
                    {
                        base.Text = " ";
                        base.Text = "";
                    }

                    this.ForeColor = Color.Black;
                }
            }
            catch { /* invalid cross-thread call */ }
        }

        private void LostFocusPlaceholder()
        {
            try
            {
                // Whitespace-only text counts as blank, so "  " is also replaced by the gray
                // placeholder.
                if (!string.IsNullOrEmpty(this.placeholder) && string.IsNullOrWhiteSpace(base.Text))
                {
                    base.Text = this.placeholder;
                    this.ForeColor = Color.Gray;
                }
            }
            catch { /* invalid cross-thread call */ }
        }

        #endregion
    }
}
