/*
 * Shows a small dialog for naming a credentials card, used both for creating a new card and for
 * renaming an existing one. The constructor builds the controls, replaces their placeholder texts
 * with localized resources, and fills the text box from the card, proposing a numbered default
 * name if the card has none. Validation rejects empty names and names found in the caller's list
 * of existing names, and shows the error next to the label. Save writes the new name into the card
 * object passed in, then raises the handler the caller supplied.
 */
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ALVARIO.CredentialManager
{
    /// <summary>
    /// Form for credentials/card details view and editing
    /// </summary>
    internal class InfoCardForm : ALVARIOForm
    {
        /// <summary>
        /// When true, Save always raises the handler, even if the name is unchanged.
        /// </summary>
        private readonly bool create;
        private readonly IRDXCredentialsCard alvarioCredentials;
        /// <summary>
        /// Names checked by IsUniqueName and skipped by GetDefaultCardName.
        /// </summary>
        private readonly IList<string> existingNames;
        private IContainer components;
        private Button buttonSave;
        private Button buttonCancel;
        private Label labelName;
        private TextBox textBoxName;
        private ErrorProvider errorProviderName;
        /// <summary>
        /// Receives the card after Save succeeds. The form only closes itself when nothing changed.
        /// </summary>
        private event EventHandler<InfoCardEventArgs> savedHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoCardForm"/> class
        /// </summary>
        /// <param name="create">Set to <c>True<c/> if new card is being created</param>
        /// <param name="alvarioCredentials">
        /// ALVARIO credentials data (from the card/database)
        /// </param>
        /// <param name="existingNames">
        /// List of all credentials names, already stored in the database.
        /// Used for uniqueness validation.
        /// </param>
        /// <param name="savedHandler">Eventhandler to be called on <c>Save</c> button click</param>
        public InfoCardForm(bool create, IRDXCredentialsCard alvarioCredentials, IList<string> existingNames, EventHandler<InfoCardEventArgs> savedHandler)
        {
            this.create = create;
            this.alvarioCredentials = alvarioCredentials;
            this.existingNames = existingNames;
            this.savedHandler = savedHandler;
            InitializeComponent();
            // This must run after InitializeComponent, because it overwrites the designer's
            // placeholder texts.
            InitializeResources();

            if (string.IsNullOrEmpty(this.alvarioCredentials.Name))
            {
                // This writes into the caller's card object, not a copy.
                this.alvarioCredentials.Name = GetDefaultCardName(this.existingNames);
            }

            // Fill ALVARIO data
            textBoxName.Text = this.alvarioCredentials.Name;
        }

        private void InitializeResources()
        {
            Icon = ALVARIO.CredentialManager.Resources.Assets.ALVARIO;
            Text = Resources.Global.AppTitleCredential;

            labelName.Text = Resources.Labels.CardName;
            buttonSave.Text = Resources.Buttons.Save;
            buttonCancel.Text = Resources.Buttons.Cancel;
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            // Validation runs first so the error icon reflects the current text before the outcome
            // is decided.
            ValidateForm();

            if (IsFormValid())
            {
                string name = textBoxName.Text;

                // An edit that keeps the same name raises no event and only closes the dialog.
                if (create || alvarioCredentials.Name != name)
                {
                    alvarioCredentials.Name = name;

                    InfoCardEventArgs ea = new InfoCardEventArgs(alvarioCredentials);
                    this.savedHandler?.Invoke(sender, ea);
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
            // The name is re-checked while typing only when an error is already shown, so the
            // error updates or clears live but doesn't appear on the first keystroke.
            if (!string.IsNullOrEmpty(errorProviderName.GetError(labelName)))
            {
                TextBoxName_Validated(sender, e);
            }
        }

        private void TextBoxName_Validated(object sender, EventArgs e)
        {
            // Emptiness is checked before uniqueness, so an empty box reports "required" rather
            // than "already exists".
            if (!IsValidName())
            {
                errorProviderName.SetError(labelName, Resources.Errors.CardNameRequired);
            }
            else if (!IsUniqueName())
            {
                errorProviderName.SetError(labelName, Resources.Errors.CardNameAlreadyExists);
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

        private string GetDefaultCardName(IList<string> existingNames)
        {
            // An empty result means "not found yet" and keeps the loop going.
            var result = string.Empty;
            var count = 1;
            while (string.IsNullOrEmpty(result))
            {
                // For example, if the format gives "Card 1" and "Card 2" and both exist, count
                // reaches 3 and "Card 3" is returned.
                result = string.Format(Resources.Labels.DefaultCardName, count.ToString());

                if (existingNames.Contains(result))
                {
                    result = string.Empty;
                    count++;
                }
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // components owns errorProviderName, so it is disposed here too.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Cancel has CausesValidation off, so leaving the text box for Cancel doesn't run
        /// validation.
        /// </summary>
        private void InitializeComponent()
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
            this.buttonSave.Location = new Point(23, 81);
            this.buttonSave.Margin = new Padding(4);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(160, 37);
            this.buttonSave.TabIndex = 2;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.ButtonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(191, 81);
            this.buttonCancel.Margin = new Padding(4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(160, 37);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(23, 17);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(161, 17);
            this.labelName.TabIndex = 0;
            this.labelName.Text = "Enter name of your card";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new Point(23, 45);
            this.textBoxName.MaxLength = 255;
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new Size(328, 22);
            this.textBoxName.TabIndex = 1;
            // 
            // errorProviderName
            // 
            this.errorProviderName.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProviderName.ContainerControl = this;
            // 
            // InfoCardForm
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(372, 138);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "InfoCardForm";
            this.Text = "InfoCardForm";
            ((ISupportInitialize)(this.errorProviderName)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
