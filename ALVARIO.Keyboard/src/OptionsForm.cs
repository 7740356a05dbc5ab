/*
 * Shows a dialog for editing the keyboard options, filling its controls from the stored XML file
 * and writing a new file when the user saves. The constructor fills the labels and the format list
 * before loading values. Save, reset and cancel then each work on that same file, and only save
 * notifies the caller through the handler passed in. The format list is matched to OutputFormat
 * purely by position, and a few controls are enabled or shown depending on other checkboxes.
 */
using System;
using System.Windows.Forms;
using ALVARIO.Forms;
using ALVARIO.Keyboard.Resources;

namespace ALVARIO.Keyboard
{
    internal partial class OptionsForm : ALVARIOForm
    {
        /// <summary>
        /// Callback from the creator, invoked once Save has stored the options and before the form
        /// closes.
        /// </summary>
        private event EventHandler<EventArgs> savedHandler;

        /// <summary>
        /// Controls exist only after InitializeComponent, and the format items must be present
        /// before InitForm sets SelectedIndex, hence this order.
        /// </summary>
        public OptionsForm(EventHandler<EventArgs> savedHandler)
        {
            this.savedHandler = savedHandler;
            InitializeComponent();
            InitializeResources();
            InitializeFormatComboBox();
            InitForm();
        }

        private void InitializeResources()
        {
            Icon = Assets.ALVARIO;
            Text = Global.AppTitle;

            checkBoxRemoveCrLf.Text = Labels.RemoveCrLf;
            checkBoxAddCr.Text = Labels.AddCr;
            checkBoxTurnBytes.Text = Labels.TurnBytes;
            checkBoxReverseBits.Text = Labels.ReverseBits;
            labelFormat.Text = Labels.Format;
            labelRemoveFromLeft.Text = Labels.RemoveFromLeft;
            labelRemoveFromRight.Text = Labels.RemoveFromRight;
            checkBoxRemoveZeros.Text = Labels.RemoveZeros;
            checkBoxLength.Text = Labels.Length;
            labelPrefix.Text = Labels.Prefix;
            labelSuffix.Text = Labels.Suffix;
            buttonSave.Text = Buttons.Save;
            buttonReset.Text = Buttons.Reset;
            buttonCancel.Text = Buttons.Cancel;
        }

        private void InitializeFormatComboBox()
        {
            // The designer creates the box disabled, so it becomes usable only once the items are
            // set up here.
            comboBoxFormat.Enabled = true;

            // The guard keeps the five items from being added twice if this runs again.
            if (comboBoxFormat.Items.Count == 0)
            {
                comboBoxFormat.Items.Clear();

                comboBoxFormat.Items.Add(new ComboBoxItem("None", Labels.FormatNone));
                comboBoxFormat.Items.Add(new ComboBoxItem("DEC", "DEC"));
                comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand26", "Wiegand 26"));
                comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand26_site", "Wiegand 26 (site)"));
                comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand26_3_plus_5", "Wiegand 26 (3+5)"));
            }
        }

        private void InitForm()
        {
            // A missing or unreadable file returns default options, so the controls always receive
            // values.
            var options = BaseSerializableOptions<KeyboardOptions>.LoadFromXml("Options.xml");
            checkBoxRemoveCrLf.Checked = options.RemoveCrLf;
            checkBoxAddCr.Checked = options.AddCr;
            // Add CR only matters when line endings are kept, so it is disabled while Remove CR LF
            // is checked.
            checkBoxAddCr.Enabled = !checkBoxRemoveCrLf.Checked;
            checkBoxTurnBytes.Checked = options.TurnBytes;
            checkBoxReverseBits.Checked = options.ReverseBits;
            // The index order matches the OutputFormat enum, e.g. Wiegand26 is index 2.
            comboBoxFormat.SelectedIndex = (int)options.Format;
            // NumericUpDown throws if Value falls outside its Minimum to Maximum range, which the
            // designer leaves at the control defaults.
            numericUpDownRemoveFromLeft.Value = options.RemoveFromLeft;
            numericUpDownRemoveFromRight.Value = options.RemoveFromRight;
            checkBoxRemoveZeros.Checked = options.RemoveZeros;
            // The same flag ticks the checkbox and shows the number box; with no stored length,
            // the box still gets 16 as a starting value.
            checkBoxLength.Checked = numericUpDownLength.Visible = options.Length.HasValue;
            numericUpDownLength.Value = options.Length ?? 16;
            textBoxPrefix.Text = options.Prefix;
            textBoxSuffix.Text = options.Suffix;
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            // Builds a fresh object from the controls instead of editing the loaded one; Length is
            // stored only when its checkbox is ticked, so an unticked box saves null and padding
            // is turned off.
            var options = new KeyboardOptions
            {
                RemoveCrLf = checkBoxRemoveCrLf.Checked,
                AddCr = checkBoxAddCr.Checked,
                TurnBytes = checkBoxTurnBytes.Checked,
                ReverseBits = checkBoxReverseBits.Checked,
                Format = (OutputFormat)comboBoxFormat.SelectedIndex,
                RemoveFromLeft = (int)numericUpDownRemoveFromLeft.Value,
                RemoveFromRight = (int)numericUpDownRemoveFromRight.Value,
                RemoveZeros = checkBoxRemoveZeros.Checked,
                Length = checkBoxLength.Checked ? (int?)numericUpDownLength.Value : null,
                Prefix = textBoxPrefix.Text,
                Suffix = textBoxSuffix.Text
            };
            BaseSerializableOptions<KeyboardOptions>.SaveToXml(options, "Options.xml");
            // SaveToXml logs errors instead of throwing them, so this call is reached either way.
            savedHandler(sender, e);
            Close();
        }

        private void ButtonReset_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Labels.ConfirmResetText, Labels.ConfirmReset, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // Deleting the file makes the following reload fall back to constructor defaults;
                // the caller's handler is not invoked here.
                BaseSerializableOptions<KeyboardOptions>.DeleteXml("Options.xml");
                InitForm();
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void CheckBoxLength_CheckedChanged(object sender, EventArgs e)
        {
            numericUpDownLength.Visible = checkBoxLength.Checked;
        }

        private void CheckBoxRemoveCrLf_CheckedChanged(object sender, EventArgs e)
        {
            // Applies the same rule as InitForm while the user edits.
            checkBoxAddCr.Enabled = !checkBoxRemoveCrLf.Checked;
        }
    }

    internal partial class OptionsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBoxRemoveCrLf = new System.Windows.Forms.CheckBox();
            this.checkBoxTurnBytes = new System.Windows.Forms.CheckBox();
            this.checkBoxReverseBits = new System.Windows.Forms.CheckBox();
            this.numericUpDownRemoveFromLeft = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownRemoveFromRight = new System.Windows.Forms.NumericUpDown();
            this.labelRemoveFromLeft = new System.Windows.Forms.Label();
            this.labelRemoveFromRight = new System.Windows.Forms.Label();
            this.numericUpDownLength = new System.Windows.Forms.NumericUpDown();
            this.checkBoxLength = new System.Windows.Forms.CheckBox();
            this.textBoxPrefix = new System.Windows.Forms.TextBox();
            this.labelPrefix = new System.Windows.Forms.Label();
            this.labelSuffix = new System.Windows.Forms.Label();
            this.textBoxSuffix = new System.Windows.Forms.TextBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkBoxAddCr = new System.Windows.Forms.CheckBox();
            this.checkBoxRemoveZeros = new System.Windows.Forms.CheckBox();
            this.comboBoxFormat = new System.Windows.Forms.ComboBox();
            this.labelFormat = new System.Windows.Forms.Label();
            this.buttonReset = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoveFromLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoveFromRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLength)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBoxRemoveCrLf
            // 
            this.checkBoxRemoveCrLf.AutoSize = true;
            this.checkBoxRemoveCrLf.Location = new System.Drawing.Point(39, 23);
            this.checkBoxRemoveCrLf.Name = "checkBoxRemoveCrLf";
            this.checkBoxRemoveCrLf.Size = new System.Drawing.Size(99, 17);
            this.checkBoxRemoveCrLf.TabIndex = 0;
            this.checkBoxRemoveCrLf.Text = "Remove CR LF";
            this.checkBoxRemoveCrLf.UseVisualStyleBackColor = true;
            this.checkBoxRemoveCrLf.CheckedChanged += new System.EventHandler(this.CheckBoxRemoveCrLf_CheckedChanged);
            // 
            // checkBoxTurnBytes
            // 
            this.checkBoxTurnBytes.AutoSize = true;
            this.checkBoxTurnBytes.Location = new System.Drawing.Point(39, 69);
            this.checkBoxTurnBytes.Name = "checkBoxTurnBytes";
            this.checkBoxTurnBytes.Size = new System.Drawing.Size(77, 17);
            this.checkBoxTurnBytes.TabIndex = 2;
            this.checkBoxTurnBytes.Text = "Turn Bytes";
            this.checkBoxTurnBytes.UseVisualStyleBackColor = true;
            // 
            // checkBoxReverseBits
            // 
            this.checkBoxReverseBits.AutoSize = true;
            this.checkBoxReverseBits.Location = new System.Drawing.Point(39, 92);
            this.checkBoxReverseBits.Name = "checkBoxReverseBits";
            this.checkBoxReverseBits.Size = new System.Drawing.Size(86, 17);
            this.checkBoxReverseBits.TabIndex = 3;
            this.checkBoxReverseBits.Text = "Reverse Bits";
            this.checkBoxReverseBits.UseVisualStyleBackColor = true;
            // 
            // numericUpDownRemoveFromLeft
            // 
            this.numericUpDownRemoveFromLeft.Location = new System.Drawing.Point(39, 139);
            this.numericUpDownRemoveFromLeft.Name = "numericUpDownRemoveFromLeft";
            this.numericUpDownRemoveFromLeft.Size = new System.Drawing.Size(120, 20);
            this.numericUpDownRemoveFromLeft.TabIndex = 4;
            // 
            // numericUpDownRemoveFromRight
            // 
            this.numericUpDownRemoveFromRight.Location = new System.Drawing.Point(176, 139);
            this.numericUpDownRemoveFromRight.Name = "numericUpDownRemoveFromRight";
            this.numericUpDownRemoveFromRight.Size = new System.Drawing.Size(120, 20);
            this.numericUpDownRemoveFromRight.TabIndex = 5;
            // 
            // labelRemoveFromLeft
            // 
            this.labelRemoveFromLeft.AutoSize = true;
            this.labelRemoveFromLeft.Location = new System.Drawing.Point(36, 120);
            this.labelRemoveFromLeft.Name = "labelRemoveFromLeft";
            this.labelRemoveFromLeft.Size = new System.Drawing.Size(87, 13);
            this.labelRemoveFromLeft.TabIndex = 6;
            this.labelRemoveFromLeft.Text = "Remove from left";
            // 
            // labelRemoveFromRight
            // 
            this.labelRemoveFromRight.AutoSize = true;
            this.labelRemoveFromRight.Location = new System.Drawing.Point(173, 120);
            this.labelRemoveFromRight.Name = "labelRemoveFromRight";
            this.labelRemoveFromRight.Size = new System.Drawing.Size(93, 13);
            this.labelRemoveFromRight.TabIndex = 7;
            this.labelRemoveFromRight.Text = "Remove from right";
            // 
            // numericUpDownLength
            // 
            this.numericUpDownLength.Location = new System.Drawing.Point(238, 234);
            this.numericUpDownLength.Name = "numericUpDownLength";
            this.numericUpDownLength.Size = new System.Drawing.Size(58, 20);
            this.numericUpDownLength.TabIndex = 9;
            this.numericUpDownLength.Visible = false;
            // 
            // checkBoxLength
            // 
            this.checkBoxLength.AutoSize = true;
            this.checkBoxLength.Location = new System.Drawing.Point(39, 237);
            this.checkBoxLength.Name = "checkBoxLength";
            this.checkBoxLength.Size = new System.Drawing.Size(193, 17);
            this.checkBoxLength.TabIndex = 8;
            this.checkBoxLength.Text = "Length of code (adds zeros to start)";
            this.checkBoxLength.UseVisualStyleBackColor = true;
            this.checkBoxLength.CheckedChanged += new System.EventHandler(this.CheckBoxLength_CheckedChanged);
            // 
            // textBoxPrefix
            // 
            this.textBoxPrefix.Location = new System.Drawing.Point(39, 280);
            this.textBoxPrefix.Name = "textBoxPrefix";
            this.textBoxPrefix.Size = new System.Drawing.Size(254, 20);
            this.textBoxPrefix.TabIndex = 10;
            // 
            // labelPrefix
            // 
            this.labelPrefix.AutoSize = true;
            this.labelPrefix.Location = new System.Drawing.Point(36, 264);
            this.labelPrefix.Name = "labelPrefix";
            this.labelPrefix.Size = new System.Drawing.Size(33, 13);
            this.labelPrefix.TabIndex = 11;
            this.labelPrefix.Text = "Prefix";
            // 
            // labelSuffix
            // 
            this.labelSuffix.AutoSize = true;
            this.labelSuffix.Location = new System.Drawing.Point(36, 312);
            this.labelSuffix.Name = "labelSuffix";
            this.labelSuffix.Size = new System.Drawing.Size(33, 13);
            this.labelSuffix.TabIndex = 13;
            this.labelSuffix.Text = "Suffix";
            // 
            // textBoxSuffix
            // 
            this.textBoxSuffix.Location = new System.Drawing.Point(39, 328);
            this.textBoxSuffix.Name = "textBoxSuffix";
            this.textBoxSuffix.Size = new System.Drawing.Size(254, 20);
            this.textBoxSuffix.TabIndex = 11;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(28, 371);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(90, 30);
            this.buttonSave.TabIndex = 12;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(220, 371);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(90, 30);
            this.buttonCancel.TabIndex = 14;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // checkBoxAddCr
            // 
            this.checkBoxAddCr.AutoSize = true;
            this.checkBoxAddCr.Location = new System.Drawing.Point(39, 46);
            this.checkBoxAddCr.Name = "checkBoxAddCr";
            this.checkBoxAddCr.Size = new System.Drawing.Size(63, 17);
            this.checkBoxAddCr.TabIndex = 1;
            this.checkBoxAddCr.Text = "Add CR";
            this.checkBoxAddCr.UseVisualStyleBackColor = true;
            // 
            // checkBoxRemoveZeros
            // 
            this.checkBoxRemoveZeros.AutoSize = true;
            this.checkBoxRemoveZeros.Location = new System.Drawing.Point(39, 208);
            this.checkBoxRemoveZeros.Name = "checkBoxRemoveZeros";
            this.checkBoxRemoveZeros.Size = new System.Drawing.Size(140, 17);
            this.checkBoxRemoveZeros.TabIndex = 7;
            this.checkBoxRemoveZeros.Text = "Remove zeros from start";
            this.checkBoxRemoveZeros.UseVisualStyleBackColor = true;
            // 
            // comboBoxFormat
            // 
            this.comboBoxFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFormat.Enabled = false;
            this.comboBoxFormat.FormattingEnabled = true;
            this.comboBoxFormat.Location = new System.Drawing.Point(134, 173);
            this.comboBoxFormat.Name = "comboBoxFormat";
            this.comboBoxFormat.Size = new System.Drawing.Size(162, 21);
            this.comboBoxFormat.TabIndex = 6;
            // 
            // labelFormat
            // 
            this.labelFormat.AutoSize = true;
            this.labelFormat.Location = new System.Drawing.Point(36, 176);
            this.labelFormat.Name = "labelFormat";
            this.labelFormat.Size = new System.Drawing.Size(71, 13);
            this.labelFormat.TabIndex = 16;
            this.labelFormat.Text = "Output format";
            // 
            // buttonReset
            // 
            this.buttonReset.CausesValidation = false;
            this.buttonReset.Location = new System.Drawing.Point(124, 371);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(90, 30);
            this.buttonReset.TabIndex = 13;
            this.buttonReset.Text = "Reset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.ButtonReset_Click);
            // 
            // OptionsForm
            // 
            this.AcceptButton = base.AcceptButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(339, 435);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.labelFormat);
            this.Controls.Add(this.comboBoxFormat);
            this.Controls.Add(this.checkBoxRemoveZeros);
            this.Controls.Add(this.checkBoxAddCr);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.labelSuffix);
            this.Controls.Add(this.textBoxSuffix);
            this.Controls.Add(this.labelPrefix);
            this.Controls.Add(this.textBoxPrefix);
            this.Controls.Add(this.checkBoxLength);
            this.Controls.Add(this.numericUpDownLength);
            this.Controls.Add(this.labelRemoveFromRight);
            this.Controls.Add(this.labelRemoveFromLeft);
            this.Controls.Add(this.numericUpDownRemoveFromRight);
            this.Controls.Add(this.numericUpDownRemoveFromLeft);
            this.Controls.Add(this.checkBoxReverseBits);
            this.Controls.Add(this.checkBoxTurnBytes);
            this.Controls.Add(this.checkBoxRemoveCrLf);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = Resources.Assets.ALVARIO;
            this.MaximizeBox = false;
            this.Name = "OptionsForm";
            this.Text = "ALVARIO Keyboard";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoveFromLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoveFromRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLength)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.CheckBox checkBoxRemoveCrLf;
        private System.Windows.Forms.CheckBox checkBoxTurnBytes;
        private System.Windows.Forms.CheckBox checkBoxReverseBits;
        private System.Windows.Forms.NumericUpDown numericUpDownRemoveFromLeft;
        private System.Windows.Forms.NumericUpDown numericUpDownRemoveFromRight;
        private System.Windows.Forms.Label labelRemoveFromLeft;
        private System.Windows.Forms.Label labelRemoveFromRight;
        /// <summary>
        /// Hidden until Length is ticked; its value is used only while that checkbox is checked.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownLength;
        private System.Windows.Forms.CheckBox checkBoxLength;
        private System.Windows.Forms.TextBox textBoxPrefix;
        private System.Windows.Forms.Label labelPrefix;
        private System.Windows.Forms.Label labelSuffix;
        private System.Windows.Forms.TextBox textBoxSuffix;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.CheckBox checkBoxAddCr;
        private System.Windows.Forms.CheckBox checkBoxRemoveZeros;
        private System.Windows.Forms.ComboBox comboBoxFormat;
        private System.Windows.Forms.Label labelFormat;
        private System.Windows.Forms.Button buttonReset;
    }

    /// <summary>
    /// Item for the format combo box; the list shows Text through ToString, while the selection is
    /// read by index rather than by Value.
    /// </summary>
    internal sealed class ComboBoxItem
    {
        public string Value { get; set; }
        public string Text { get; set; }

        public ComboBoxItem()
        {

        }

        public ComboBoxItem(string value, string text)
        {
            Value = value;
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
