/*
 * Edits the media ID conversion settings that are stored as XML at filePath. The constructor
 * builds the controls, replaces their text with localized resources, fills the format list and
 * then loads the saved model into the controls. That order matters: InitForm sets the combo's
 * SelectedIndex, so the list must already hold its items. Save turns the control values into a new
 * model, writes it, calls the optional callback and closes the form. Reset deletes the file after
 * the user confirms, then reloads the controls through InitForm.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Models;

namespace ALVARIO.Forms
{
    class MediaIdConvertorForm : ALVARIOForm
    {
        #region Properties
        Icon icon;
        string title;
        string filePath;
        /// <summary>
        /// Optional callback, may be null. It is raised only from ButtonSave_Click, after the file
        /// is written.
        /// </summary>
        private event EventHandler<EventArgs> savedHandler;
        #endregion

        #region Controls
        private System.ComponentModel.IContainer components;
        private CheckBox checkBoxRemoveCrLf;
        private CheckBox checkBoxTurnBytes;
        private CheckBox checkBoxReverseBits;
        private NumericUpDown numericUpDownRemoveFromLeft;
        private NumericUpDown numericUpDownRemoveFromRight;
        private Label labelRemoveFromLeft;
        private Label labelRemoveFromRight;
        private NumericUpDown numericUpDownLength;
        private CheckBox checkBoxLength;
        private TextBox textBoxPrefix;
        private Label labelPrefix;
        private Label labelSuffix;
        private TextBox textBoxSuffix;
        private Button buttonSave;
        private Button buttonCancel;
        private CheckBox checkBoxAddCr;
        private CheckBox checkBoxRemoveZeros;
        private ComboBox comboBoxFormat;
        private Label labelFormat;
        private Button buttonReset;
        private CheckBox checkBoxSwapBytes;
        #endregion

        #region Init
        public MediaIdConvertorForm(Icon icon, string title, string filePath, EventHandler<EventArgs> savedHandler = null)
        {
            this.icon = icon;
            this.title = title;
            this.filePath = filePath;
            this.savedHandler = savedHandler;

            InitializeComponent();
            InitializeResources();
            // Must run before InitForm, because setting SelectedIndex on an empty ComboBox throws
            // ArgumentOutOfRangeException.
            InitializeFormatComboBox();
            InitForm();
        }

        private void InitializeResources()
        {
            this.Icon = icon;
            this.Text = title;
            this.checkBoxRemoveCrLf.Text = ALVARIO.Forms.Resources.Labels.RemoveCrLf;
            this.checkBoxAddCr.Text = ALVARIO.Forms.Resources.Labels.AddCr;
            this.checkBoxTurnBytes.Text = ALVARIO.Forms.Resources.Labels.TurnBytes;
            this.checkBoxReverseBits.Text = ALVARIO.Forms.Resources.Labels.ReverseBits;
            this.checkBoxSwapBytes.Text = ALVARIO.Forms.Resources.Labels.SwapBytes;
            this.labelFormat.Text = ALVARIO.Forms.Resources.Labels.Format;
            this.labelRemoveFromLeft.Text = ALVARIO.Forms.Resources.Labels.RemoveFromLeft;
            this.labelRemoveFromRight.Text = ALVARIO.Forms.Resources.Labels.RemoveFromRight;
            this.checkBoxRemoveZeros.Text = ALVARIO.Forms.Resources.Labels.RemoveZeros;
            this.checkBoxLength.Text = ALVARIO.Forms.Resources.Labels.Length;
            this.labelPrefix.Text = ALVARIO.Forms.Resources.Labels.Prefix;
            this.labelSuffix.Text = ALVARIO.Forms.Resources.Labels.Suffix;
            this.buttonSave.Text = ALVARIO.Forms.Resources.Buttons.Save;
            this.buttonReset.Text = ALVARIO.Forms.Resources.Buttons.Reset;
            this.buttonCancel.Text = ALVARIO.Forms.Resources.Buttons.Cancel;
        }

        private void InitializeFormatComboBox()
        {
            this.comboBoxFormat.Enabled = true;
            // The guard stops a second call from adding the five items twice.
            if (this.comboBoxFormat.Items.Count == 0)
            {
                this.comboBoxFormat.Items.Clear();
                // The list position doubles as the MediaIdOutputFormats value, in both directions.
                // InitForm and ButtonSave_Click cast between index and enum, so this order must
                // match the enum's numbers. For example, "Wiegand 26 (site)" is index 3.
                this.comboBoxFormat.Items.Add(new ComboBoxItem("None", ALVARIO.Forms.Resources.Labels.FormatNone));
                this.comboBoxFormat.Items.Add(new ComboBoxItem("DEC", "DEC"));
                this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand26", "Wiegand 26"));
                this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand26_site", "Wiegand 26 (site)"));
                this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand26_3_plus_5", "Wiegand 26 (3+5)"));
            }
        }

        private void InitForm()
        {
            var model = BaseXmlSerializable<MediaIdConvertorModel>.LoadFromXml(filePath);
            checkBoxRemoveCrLf.Checked = model.RemoveCrLf;
            checkBoxAddCr.Checked = model.AddCr;
            // Setting Checked above raises CheckedChanged only when the value actually changes.
            // This line keeps Add CR's enabled state right even when Remove CR LF was already in
            // the loaded state. A disabled Add CR still keeps, and saves, its checked value.
            checkBoxAddCr.Enabled = !checkBoxRemoveCrLf.Checked;
            checkBoxTurnBytes.Checked = model.TurnBytes;
            checkBoxReverseBits.Checked = model.ReverseBits;
            checkBoxSwapBytes.Checked = model.SwapBytes;
            comboBoxFormat.SelectedIndex = (int)model.Format;
            // The designer leaves both spinners at NumericUpDown's default range of 0 to 100. A
            // stored value outside that range makes this assignment throw.
            numericUpDownRemoveFromLeft.Value = model.RemoveFromLeft;
            numericUpDownRemoveFromRight.Value = model.RemoveFromRight;
            checkBoxRemoveZeros.Checked = model.RemoveZeros;
            // A null Length means no fixed code length. The chained assignment ticks the box and
            // shows the spinner in one step, and checking the box also fires
            // CheckBoxLength_CheckedChanged.
            checkBoxLength.Checked = numericUpDownLength.Visible = model.Length != null;
            // When Length is null the hidden spinner still gets 16, so ticking the box later
            // starts from that value.
            numericUpDownLength.Value = model.Length ?? 16;
            textBoxPrefix.Text = model.Prefix;
            textBoxSuffix.Text = model.Suffix;
        }
        #endregion

        #region Event Handlers
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            // Every field comes from the current control state. The unchecked length box saves
            // null whatever the spinner shows, and the format is the list position cast to the
            // enum.
            var model = new MediaIdConvertorModel()
            {
                RemoveCrLf = checkBoxRemoveCrLf.Checked,
                AddCr = checkBoxAddCr.Checked,
                TurnBytes = checkBoxTurnBytes.Checked,
                ReverseBits = checkBoxReverseBits.Checked,
                SwapBytes = checkBoxSwapBytes.Checked,
                Format = (MediaIdOutputFormats)comboBoxFormat.SelectedIndex,
                RemoveFromLeft = (int)numericUpDownRemoveFromLeft.Value,
                RemoveFromRight = (int)numericUpDownRemoveFromRight.Value,
                RemoveZeros = checkBoxRemoveZeros.Checked,
                Length = checkBoxLength.Checked ? (int)numericUpDownLength.Value : (int?)null,
                Prefix = textBoxPrefix.Text,
                Suffix = textBoxSuffix.Text
            };
            BaseXmlSerializable<MediaIdConvertorModel>.SaveToXml(model, filePath);
            // The callback runs only after SaveToXml returns, so a listener reading the file sees
            // the new settings. It receives the button's sender and args.
            this.savedHandler?.Invoke(sender, e);
            this.Close();
        }

        private void ButtonReset_Click(object sender, EventArgs e)
        {
            var result = MessageBox.Show(ALVARIO.Forms.Resources.Labels.ConfirmResetText, ALVARIO.Forms.Resources.Labels.ConfirmReset, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                // After the file is deleted, InitForm shows whatever LoadFromXml yields for the
                // missing path. Nothing is written until Save is pressed.
                BaseXmlSerializable<MediaIdConvertorModel>.DeleteXml(filePath);
                InitForm();
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CheckBoxLength_CheckedChanged(object sender, EventArgs e)
        {
            // Only the spinner's visibility changes. Its value is kept, and ButtonSave_Click
            // ignores it while the box is unchecked.
            this.numericUpDownLength.Visible = checkBoxLength.Checked;
        }

        private void CheckBoxRemoveCrLf_CheckedChanged(object sender, EventArgs e)
        {
            this.checkBoxAddCr.Enabled = !checkBoxRemoveCrLf.Checked;
        }
        #endregion

        #region Designer
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The texts set here are overwritten by InitializeResources, and comboBoxFormat starts
        /// disabled until InitializeFormatComboBox enables it. BeginInit and EndInit bracket the
        /// NumericUpDown setup, and CancelButton makes Esc trigger buttonCancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBoxRemoveCrLf = new CheckBox();
            this.checkBoxTurnBytes = new CheckBox();
            this.checkBoxReverseBits = new CheckBox();
            this.numericUpDownRemoveFromLeft = new NumericUpDown();
            this.numericUpDownRemoveFromRight = new NumericUpDown();
            this.labelRemoveFromLeft = new Label();
            this.labelRemoveFromRight = new Label();
            this.numericUpDownLength = new NumericUpDown();
            this.checkBoxLength = new CheckBox();
            this.textBoxPrefix = new TextBox();
            this.labelPrefix = new Label();
            this.labelSuffix = new Label();
            this.textBoxSuffix = new TextBox();
            this.buttonSave = new Button();
            this.buttonCancel = new Button();
            this.checkBoxAddCr = new CheckBox();
            this.checkBoxRemoveZeros = new CheckBox();
            this.comboBoxFormat = new ComboBox();
            this.labelFormat = new Label();
            this.buttonReset = new Button();
            this.checkBoxSwapBytes = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoveFromLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoveFromRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLength)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBoxRemoveCrLf
            // 
            this.checkBoxRemoveCrLf.AutoSize = true;
            this.checkBoxRemoveCrLf.Location = new Point(39, 23);
            this.checkBoxRemoveCrLf.Name = "checkBoxRemoveCrLf";
            this.checkBoxRemoveCrLf.Size = new Size(99, 17);
            this.checkBoxRemoveCrLf.TabIndex = 0;
            this.checkBoxRemoveCrLf.Text = "Remove CR LF";
            this.checkBoxRemoveCrLf.UseVisualStyleBackColor = true;
            this.checkBoxRemoveCrLf.CheckedChanged += new EventHandler(this.CheckBoxRemoveCrLf_CheckedChanged);
            // 
            // checkBoxTurnBytes
            // 
            this.checkBoxTurnBytes.AutoSize = true;
            this.checkBoxTurnBytes.Location = new Point(39, 69);
            this.checkBoxTurnBytes.Name = "checkBoxTurnBytes";
            this.checkBoxTurnBytes.Size = new Size(77, 17);
            this.checkBoxTurnBytes.TabIndex = 2;
            this.checkBoxTurnBytes.Text = "Turn Bytes";
            this.checkBoxTurnBytes.UseVisualStyleBackColor = true;
            // 
            // checkBoxReverseBits
            // 
            this.checkBoxReverseBits.AutoSize = true;
            this.checkBoxReverseBits.Location = new Point(39, 92);
            this.checkBoxReverseBits.Name = "checkBoxReverseBits";
            this.checkBoxReverseBits.Size = new Size(86, 17);
            this.checkBoxReverseBits.TabIndex = 3;
            this.checkBoxReverseBits.Text = "Reverse Bits";
            this.checkBoxReverseBits.UseVisualStyleBackColor = true;
            // 
            // numericUpDownRemoveFromLeft
            // 
            this.numericUpDownRemoveFromLeft.Location = new Point(39, 165);
            this.numericUpDownRemoveFromLeft.Name = "numericUpDownRemoveFromLeft";
            this.numericUpDownRemoveFromLeft.Size = new Size(120, 20);
            this.numericUpDownRemoveFromLeft.TabIndex = 5;
            // 
            // numericUpDownRemoveFromRight
            // 
            this.numericUpDownRemoveFromRight.Location = new Point(176, 165);
            this.numericUpDownRemoveFromRight.Name = "numericUpDownRemoveFromRight";
            this.numericUpDownRemoveFromRight.Size = new Size(120, 20);
            this.numericUpDownRemoveFromRight.TabIndex = 6;
            // 
            // labelRemoveFromLeft
            // 
            this.labelRemoveFromLeft.AutoSize = true;
            this.labelRemoveFromLeft.Location = new Point(36, 146);
            this.labelRemoveFromLeft.Name = "labelRemoveFromLeft";
            this.labelRemoveFromLeft.Size = new Size(87, 13);
            this.labelRemoveFromLeft.TabIndex = 6;
            this.labelRemoveFromLeft.Text = "Remove from left";
            // 
            // labelRemoveFromRight
            // 
            this.labelRemoveFromRight.AutoSize = true;
            this.labelRemoveFromRight.Location = new Point(173, 146);
            this.labelRemoveFromRight.Name = "labelRemoveFromRight";
            this.labelRemoveFromRight.Size = new Size(93, 13);
            this.labelRemoveFromRight.TabIndex = 7;
            this.labelRemoveFromRight.Text = "Remove from right";
            // 
            // numericUpDownLength
            // 
            this.numericUpDownLength.Location = new Point(238, 260);
            this.numericUpDownLength.Name = "numericUpDownLength";
            this.numericUpDownLength.Size = new Size(58, 20);
            this.numericUpDownLength.TabIndex = 10;
            this.numericUpDownLength.Visible = false;
            // 
            // checkBoxLength
            // 
            this.checkBoxLength.AutoSize = true;
            this.checkBoxLength.Location = new Point(39, 263);
            this.checkBoxLength.Name = "checkBoxLength";
            this.checkBoxLength.Size = new Size(193, 17);
            this.checkBoxLength.TabIndex = 9;
            this.checkBoxLength.Text = "Length of code (adds zeros to start)";
            this.checkBoxLength.UseVisualStyleBackColor = true;
            this.checkBoxLength.CheckedChanged += new EventHandler(this.CheckBoxLength_CheckedChanged);
            // 
            // textBoxPrefix
            // 
            this.textBoxPrefix.Location = new Point(39, 306);
            this.textBoxPrefix.Name = "textBoxPrefix";
            this.textBoxPrefix.Size = new Size(254, 20);
            this.textBoxPrefix.TabIndex = 11;
            // 
            // labelPrefix
            // 
            this.labelPrefix.AutoSize = true;
            this.labelPrefix.Location = new Point(36, 290);
            this.labelPrefix.Name = "labelPrefix";
            this.labelPrefix.Size = new Size(33, 13);
            this.labelPrefix.TabIndex = 11;
            this.labelPrefix.Text = "Prefix";
            // 
            // labelSuffix
            // 
            this.labelSuffix.AutoSize = true;
            this.labelSuffix.Location = new Point(36, 338);
            this.labelSuffix.Name = "labelSuffix";
            this.labelSuffix.Size = new Size(33, 13);
            this.labelSuffix.TabIndex = 13;
            this.labelSuffix.Text = "Suffix";
            // 
            // textBoxSuffix
            // 
            this.textBoxSuffix.Location = new Point(39, 354);
            this.textBoxSuffix.Name = "textBoxSuffix";
            this.textBoxSuffix.Size = new Size(254, 20);
            this.textBoxSuffix.TabIndex = 12;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new Point(28, 397);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(90, 30);
            this.buttonSave.TabIndex = 13;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.ButtonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(220, 397);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(90, 30);
            this.buttonCancel.TabIndex = 15;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);
            // 
            // checkBoxAddCr
            // 
            this.checkBoxAddCr.AutoSize = true;
            this.checkBoxAddCr.Location = new Point(39, 46);
            this.checkBoxAddCr.Name = "checkBoxAddCr";
            this.checkBoxAddCr.Size = new Size(63, 17);
            this.checkBoxAddCr.TabIndex = 1;
            this.checkBoxAddCr.Text = "Add CR";
            this.checkBoxAddCr.UseVisualStyleBackColor = true;
            // 
            // checkBoxRemoveZeros
            // 
            this.checkBoxRemoveZeros.AutoSize = true;
            this.checkBoxRemoveZeros.Location = new Point(39, 234);
            this.checkBoxRemoveZeros.Name = "checkBoxRemoveZeros";
            this.checkBoxRemoveZeros.Size = new Size(140, 17);
            this.checkBoxRemoveZeros.TabIndex = 8;
            this.checkBoxRemoveZeros.Text = "Remove zeros from start";
            this.checkBoxRemoveZeros.UseVisualStyleBackColor = true;
            // 
            // comboBoxFormat
            // 
            this.comboBoxFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxFormat.Enabled = false;
            this.comboBoxFormat.FormattingEnabled = true;
            this.comboBoxFormat.Location = new Point(134, 199);
            this.comboBoxFormat.Name = "comboBoxFormat";
            this.comboBoxFormat.Size = new Size(162, 21);
            this.comboBoxFormat.TabIndex = 7;
            // 
            // labelFormat
            // 
            this.labelFormat.AutoSize = true;
            this.labelFormat.Location = new Point(36, 202);
            this.labelFormat.Name = "labelFormat";
            this.labelFormat.Size = new Size(71, 13);
            this.labelFormat.TabIndex = 16;
            this.labelFormat.Text = "Output format";
            // 
            // buttonReset
            // 
            this.buttonReset.CausesValidation = false;
            this.buttonReset.Location = new Point(124, 397);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new Size(90, 30);
            this.buttonReset.TabIndex = 14;
            this.buttonReset.Text = "Reset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new EventHandler(this.ButtonReset_Click);
            // 
            // checkBoxSwapBytes
            // 
            this.checkBoxSwapBytes.AutoSize = true;
            this.checkBoxSwapBytes.Location = new Point(39, 115);
            this.checkBoxSwapBytes.Name = "checkBoxSwapBytes";
            this.checkBoxSwapBytes.Size = new Size(82, 17);
            this.checkBoxSwapBytes.TabIndex = 4;
            this.checkBoxSwapBytes.Text = "Swap Bytes";
            this.checkBoxSwapBytes.UseVisualStyleBackColor = true;
            // 
            // MediaIdConvertorForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(339, 471);
            this.Controls.Add(this.checkBoxSwapBytes);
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
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ALVARIO.Forms.Resources.Assets.ALVARIO;
            this.MaximizeBox = false;
            this.Name = "MediaIdConvertorForm";
            this.Text = "ALVARIO Forms";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoveFromLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoveFromRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLength)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
