using ALVARIO.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ALVARIO.CredentialManager
{
    /// <summary>
    /// The name part of the certificate and fingerprint detail forms, as InfoCardForm does it for
    /// cards: the name is required and must not be one of the existing names; Save raises the
    /// saved event when creating or when the name changed, and otherwise just closes.
    /// </summary>
    internal abstract class InfoNameForm : ALVARIOForm
    {
        /// <summary>
        /// Fixed at construction: true means every valid Save raises the saved event, even if the
        /// name is unchanged.
        /// </summary>
        private readonly bool create;
        private readonly string nameRequiredError;
        private readonly string nameExistsError;
        protected readonly IList<string> existingNames;
        protected IContainer components;
        protected Button buttonSave;
        protected Button buttonCancel;
        protected Label labelName;
        protected TextBox textBoxName;
        protected ErrorProvider errorProviderName;

        /// <param name="create">Set to <c>True</c> if new credentials are being created</param>
        /// <param name="existingNames">List of all credentials names, used for uniqueness validation.</param>
        /// <param name="top">Height of the form's own controls above the name.</param>
        protected InfoNameForm(bool create, IList<string> existingNames, string nameLabel, string nameRequiredError, string nameExistsError, int top)
        {
            this.create = create;
            this.existingNames = existingNames;
            this.nameRequiredError = nameRequiredError;
            this.nameExistsError = nameExistsError;
            InitializeComponent(top);

            Icon = Resources.Assets.ALVARIO;
            Text = Resources.Global.AppTitleCredential;
            labelName.Text = nameLabel;
            buttonSave.Text = Resources.Buttons.Save;
            buttonCancel.Text = Resources.Buttons.Cancel;
        }

        /// <summary>The name stored in the credentials.</summary>
        protected abstract string CredentialsName { get; }

        /// <summary>Stores the new name (and the form's other choices) and raises the saved event.</summary>
        protected abstract void Saved(object sender, string name);

        /// <summary>Fills the name in and starts validating it as the user types.</summary>
        protected void ShowName()
        {
            textBoxName.Text = CredentialsName;
            textBoxName.TextChanged += TextBoxName_TextChanged;
            textBoxName.Validated += TextBoxName_Validated;
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            ValidateForm();

            if (IsFormValid())
            {
                string name = textBoxName.Text;

                // When editing with the name unchanged, the form just closes without raising the
                // event. On the event path the form is not closed here.
                if (create || CredentialsName != name)
                {
                    Saved(sender, name);
                }
                else
                {
                    Close();
                }
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void TextBoxName_TextChanged(object sender, EventArgs e)
        {
            // Re-validates while typing only once an error is showing.
            if (!string.IsNullOrEmpty(errorProviderName.GetError(labelName)))
            {
                TextBoxName_Validated(sender, e);
            }
        }

        private void TextBoxName_Validated(object sender, EventArgs e)
        {
            if (!IsValidName())
            {
                errorProviderName.SetError(labelName, nameRequiredError);
            }
            else if (!IsUniqueName())
            {
                errorProviderName.SetError(labelName, nameExistsError);
            }
            else
            {
                errorProviderName.SetError(labelName, string.Empty);
            }
        }

        private bool IsValidName()
        {
            return !string.IsNullOrEmpty(textBoxName.Text);
        }

        private bool IsUniqueName()
        {
            return !existingNames.Contains(textBoxName.Text);
        }

        private void ValidateForm()
        {
            TextBoxName_Validated(null, EventArgs.Empty);
        }

        private bool IsFormValid()
        {
            return IsValidName() && IsUniqueName();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent(int top)
        {
            this.components = new Container();
            this.buttonSave = new Button();
            this.buttonCancel = new Button();
            this.labelName = new Label();
            this.textBoxName = new TextBox();
            this.errorProviderName = new ErrorProvider(this.components);
            ((ISupportInitialize)(this.errorProviderName)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new Point(23, top + 81);
            this.buttonSave.Margin = new Padding(4);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(160, 37);
            this.buttonSave.TabIndex = 12;
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.ButtonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(191, top + 81);
            this.buttonCancel.Margin = new Padding(4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(160, 37);
            this.buttonCancel.TabIndex = 13;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(23, top + 17);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(197, 17);
            this.labelName.TabIndex = 10;
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new Point(23, top + 45);
            this.textBoxName.MaxLength = 255;
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new Size(328, 22);
            this.textBoxName.TabIndex = 11;
            // 
            // errorProviderName
            // 
            this.errorProviderName.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProviderName.ContainerControl = this;
            // 
            // InfoNameForm
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(372, top + 138);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = GetType().Name;
            ((ISupportInitialize)(this.errorProviderName)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
