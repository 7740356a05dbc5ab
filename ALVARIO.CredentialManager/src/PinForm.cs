/*
 * A dialog that loads the user's settings from the IStorage and lets the user turn PIN use on or
 * off and set a new numeric PIN. OnShown calls BuildSetting, which fetches the settings and sets
 * up the form. If G_PinUse is set, the checkbox is locked and the notice is shown. If a hash is
 * already stored, both PIN boxes get a read-only placeholder until one of them is entered.
 * ButtonSave_Click checks the input and hashes the PIN. Only if PinUse or the hash changed does it
 * write the model to the network storage, when that is the storage type, and then to a
 * StorageLocal that is disposed when the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using ALVARIO.CredentialManager.Resources;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.CredentialStorage.Results;
using ALVARIO.Server.Shared.Results;
using ALVARIO.Server.Shared.Models;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Utils.Cryptography;

namespace ALVARIO.CredentialManager
{
    /// <summary>
    /// This is a Form User Interface class that displays a PIN Setting form to 
    /// set the optional PIN of at least four digits 
    /// for the credential's identifier access.
    /// </summary>
    public class PinForm : Form
    {
        private Button buttonCancel;
        private Button buttonSave;

        private Label labelNotice;
        private CheckBox checkBoxPinUse;
        private Label labelPinNew;
        private TextBox textBoxPinNew;
        private TextBox textBoxPinConfirm;
        private Label labelPinConfirm;
        private Label labelDescription;

        /// <summary>
        /// Settings are read from this storage, and written back to it only when its StorageType is
        /// Network.
        /// </summary>
        private readonly IStorage storage;
        /// <summary>
        /// Created per form instance and disposed in OnClosing, so it cannot be used after the form
        /// starts closing.
        /// </summary>
        private readonly StorageLocal storageLocal;
        private readonly ALVARIOCredentialIdentity identity;
        /// <summary>
        /// Assigned only when loading succeeds; on failure the form closes without it being set.
        /// </summary>
        private ResultGetUserSettings currentSettings;
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="PinForm"/> class.
        /// <para>
        /// The required arguments initialize the class fields for the 
        /// corresponding server communication and the current user identifier data.
        /// </para>
        /// </summary>
        /// <param name="storage">The storage connection instance of <see cref="IStorage"/>.</param>
        /// <param name="identity">The user identifier instance of <see cref="ALVARIOCredentialIdentity"/>.</param>
        internal PinForm(IStorage storage, ALVARIOCredentialIdentity identity)
        {
            this.identity = identity;
            this.storage = storage;
            this.storageLocal = new StorageLocal();
            // InitializeComponent must run first because it creates the controls whose text
            // InitializeResources sets.
            this.InitializeComponent();
            this.InitializeResources();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Form.Shown" /> event.
        /// Call the BuildSetting method after all the initialization operations.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Runs on Shown rather than in the constructor, so the Focus calls below act on
            // visible controls and the failure path can Close a displayed form.
            this.BuildSetting();
        }

        private void InitializeResources()
        {
            this.Icon = ALVARIO.CredentialManager.Resources.Assets.ALVARIO;
            this.Text = ALVARIO.CredentialManager.Resources.Global.AppTitlePin;

            // The label's count argument is the literal 4, separate from
            // Configuration.PIN_MIN_LEN, which the save check uses.
            this.labelPinNew.Text = String.Format(ALVARIO.CredentialManager.Resources.Settings.PinNew, 4);
            this.labelPinConfirm.Text = ALVARIO.CredentialManager.Resources.Settings.PinConfirm;
            this.checkBoxPinUse.Text = ALVARIO.CredentialManager.Resources.Settings.PinUseTitle;
            this.labelNotice.Text = ALVARIO.CredentialManager.Resources.Settings.ServerSettingNotice;
            this.labelDescription.Text = ALVARIO.CredentialManager.Resources.Settings.SetPinDescription;

            this.buttonSave.Text = ALVARIO.CredentialManager.Resources.Buttons.Save;
            this.buttonCancel.Text = ALVARIO.CredentialManager.Resources.Buttons.Cancel;
        }

        private void BuildSetting()
        {
            // Task.Run(...).Result blocks the UI thread until the settings arrive. Running the
            // await on a pool thread keeps its continuation from needing the blocked UI thread.
            var resSettings = Task.Run(async () =>
            {
                return await this.storage.GetUserSettingsAsync(this.identity);
            }).Result;

            if (resSettings.Success)
            {
                currentSettings = resSettings;

                if (currentSettings.G_PinUse)
                {
                    checkBoxPinUse.Enabled = false;
                    labelNotice.Visible = true;
                }
                else
                {
                    checkBoxPinUse.Enabled = true;
                    labelNotice.Visible = false;
                }
                // Checked if either flag is set. For example, G_PinUse true and PinUse false shows
                // a checked but disabled box.
                checkBoxPinUse.Checked = currentSettings.G_PinUse || currentSettings.PinUse;

                // The existing PIN is never shown. The boxes get a fixed placeholder, and the
                // digit filters are attached only in this branch, so with no stored hash, typed
                // input is checked only by the regex in ButtonSave_Click.
                if (!string.IsNullOrEmpty(currentSettings.PinHash))
                {
                    if (currentSettings.G_PinUse)
                    {
                        buttonSave.Focus();
                    }
                    else
                    {
                        checkBoxPinUse.Focus();
                    }

                    // While the box is ReadOnly, ButtonSave_Click reads it as empty, so this
                    // placeholder is never hashed or saved.
                    textBoxPinNew.Text = "00000000";
                    textBoxPinNew.ReadOnly = true;
                    textBoxPinNew.BackColor = Color.LightGray;
                    textBoxPinNew.Enter += new System.EventHandler(this.TextBoxPin_Enter);

                    textBoxPinConfirm.Text = "00000000";
                    textBoxPinConfirm.ReadOnly = true;
                    textBoxPinConfirm.BackColor = Color.LightGray;
                    textBoxPinConfirm.Enter += new System.EventHandler(this.TextBoxPin_Enter);

                    textBoxPinNew.KeyPress += new KeyPressEventHandler(this.TextBoxNumeric_KeyPress);
                    textBoxPinNew.TextChanged += new EventHandler(this.TextBoxNumeric_TextChanged);
                    textBoxPinConfirm.KeyPress += new KeyPressEventHandler(this.TextBoxNumeric_KeyPress);
                    textBoxPinConfirm.TextChanged += new EventHandler(this.TextBoxNumeric_TextChanged);
                }
                else
                {
                    textBoxPinNew.Focus();
                }
            }
            else
            {
                // Any failed load ends the dialog, leaving the user no way to edit.
                MessageBox.Show(String.Format("{0}", resSettings.Error), ALVARIO.CredentialManager.Resources.Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        // On entry, if read-only textbox clean it up for data input
        private void TextBoxPin_Enter(object sender, EventArgs e)
        {
            // Entering either box clears and unlocks both, because they are read as a pair in
            // ButtonSave_Click. Removing a new delegate for the same method and target detaches
            // the handler, so this runs only on the first entry.
            textBoxPinNew.Text = "";
            textBoxPinNew.ReadOnly = false;
            textBoxPinNew.BackColor = Color.White;
            textBoxPinNew.Enter -= new System.EventHandler(this.TextBoxPin_Enter);

            textBoxPinConfirm.Text = "";
            textBoxPinConfirm.ReadOnly = false;
            textBoxPinConfirm.BackColor = Color.White;
            textBoxPinConfirm.Enter -= new System.EventHandler(this.TextBoxPin_Enter);
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            // Edits go into model, while the comparisons below still read the loaded values from
            // currentSettings.
            var model = CredentialStorage.Mapper.Map(currentSettings);
            string pinNew, pinConfirm;
            // If read-only textboxes hold the placeholder, don't use it
            pinNew = (textBoxPinNew.ReadOnly) ? String.Empty : textBoxPinNew.Text;
            pinConfirm = (textBoxPinConfirm.ReadOnly) ? String.Empty : textBoxPinConfirm.Text;

            // IF PIN is being forced require it. If no existing stored hash, or entering a new one
            if (currentSettings.G_PinUse || checkBoxPinUse.Checked)
            {
                // Blocks the save only when there is neither a stored hash nor a new PIN. If the
                // box is checked and a hash exists but the placeholder is untouched, pinNew is
                // empty, the check passes and the old hash is kept.
                if (string.IsNullOrEmpty(model.PinHash) && string.IsNullOrEmpty(pinNew))
                {
                    MessageBox.Show(Settings.ErrorPinRequired, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    textBoxPinNew.Focus();
                    return;
                }
            }

            if (!string.IsNullOrEmpty(pinNew))
            {
                // Digits only. In .NET, \d also matches Unicode decimal digits beyond 0–9.
                if (!Regex.IsMatch(pinNew, "^\\d+$"))
                {
                    MessageBox.Show(Settings.ErrorPinInvalid, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    textBoxPinNew.Focus();
                    return;
                }

                if (pinNew.Length < ALVARIO.Server.Shared.Configuration.PIN_MIN_LEN)
                {
                    MessageBox.Show(String.Format(Settings.ErrorPinShort, ALVARIO.Server.Shared.Configuration.PIN_MIN_LEN), Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    textBoxPinNew.Focus();
                    return;
                }

                if (string.IsNullOrEmpty(pinConfirm))
                {
                    MessageBox.Show(String.Format(Settings.ErrorPinConfirmEmpty, 4), Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    textBoxPinConfirm.Focus();
                    return;
                }

                // Comparing with the box text directly matches pinConfirm here, because both boxes
                // leave read-only mode together.
                if (pinNew != textBoxPinConfirm.Text)
                {
                    MessageBox.Show(String.Format(Settings.ErrorPinConfirmDoesntMatch, 4), Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    textBoxPinConfirm.Focus();
                    return;
                }
            }

            bool isChanged = false;

            // Update setting if changed
            if (!currentSettings.G_PinUse && model.PinUse != checkBoxPinUse.Checked)
            {
                model.PinUse = checkBoxPinUse.Checked;
                isChanged = true;
            }

            if (!string.IsNullOrEmpty(pinNew))
            {
                var hashProvider = new HashProvider();
                var hash = hashProvider.ComputeHash(pinNew);

                // Re-entering the same PIN as the stored one makes CompareHash match, so nothing
                // is marked as changed and no save happens.
                if (string.IsNullOrEmpty(currentSettings.PinHash) || !hashProvider.CompareHash(currentSettings.PinHash, hash))
                {
                    model.PinHash = hash;
                    isChanged = true;
                }
            }

            if (isChanged)
            {
                // Set update time and save in local storage
                model.Updated = 0;
                var remoteSaved = false;
                var localSaved = false;

                // The remote save runs first; non-network storage counts as saved. The local save
                // is attempted even if the remote save failed.
                if (this.storage.StorageType == StorageTypes.Network)
                {
                    remoteSaved = Task.Run(async () =>
                    {
                        return await this.storage.SaveUserSettingsAsync(this.identity, model);
                    }).Result.Success;
                }
                else
                {
                    remoteSaved = true;
                }
                localSaved = Task.Run(async () =>
                {
                    return await this.storageLocal.SaveUserSettingsAsync(this.identity, model);
                }).Result.Success;

                // The form closes in both cases. On failure an error is shown first and the
                // entered values are discarded, with no retry.
                if (remoteSaved && localSaved)
                {
                    Close();
                }
                else
                {
                    MessageBox.Show(Errors.ErrorStorageSave, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }

        private void TextBoxNumeric_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Rejects typed characters that are neither digits nor control keys, so Backspace and
            // clipboard shortcuts still work.
            if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void TextBoxNumeric_TextChanged(object sender, EventArgs e)
        {
            var txt = sender as TextBox;

            // Catches text that bypasses KeyPress, such as a paste. For example, "12a3" becomes
            // "123" with the caret at the end. Setting Text raises this event again, but the
            // cleaned text matches and the handler stops.
            if (!Regex.IsMatch(txt.Text, "^\\d*$"))
            {
                txt.Text = Regex.Replace(txt.Text, @"[^\d]", "");
                txt.SelectionStart = txt.Text.Length;
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Disposes the local storage before the base closing logic, on every close path,
            // including after a failed save.
            storageLocal.Dispose();
            base.OnClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container only on explicit disposal, not during
            // finalization.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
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
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.labelNotice = new System.Windows.Forms.Label();
            this.checkBoxPinUse = new System.Windows.Forms.CheckBox();
            this.labelPinNew = new System.Windows.Forms.Label();
            this.textBoxPinNew = new System.Windows.Forms.TextBox();
            this.textBoxPinConfirm = new System.Windows.Forms.TextBox();
            this.labelPinConfirm = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(196, 309);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(120, 30);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(70, 309);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(120, 30);
            this.buttonSave.TabIndex = 4;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // labelNotice
            // 
            this.labelNotice.AutoSize = true;
            this.labelNotice.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelNotice.Location = new System.Drawing.Point(30, 265);
            this.labelNotice.MaximumSize = new System.Drawing.Size(330, 0);
            this.labelNotice.MinimumSize = new System.Drawing.Size(0, 32);
            this.labelNotice.Name = "labelNotice";
            this.labelNotice.Size = new System.Drawing.Size(330, 32);
            this.labelNotice.TabIndex = 15;
            this.labelNotice.Text = "Properties are set on the server side by the administrator and cannot be changed." +
    "";
            this.labelNotice.Visible = false;
            // 
            // checkBoxPinUse
            // 
            this.checkBoxPinUse.AutoSize = true;
            this.checkBoxPinUse.Enabled = false;
            this.checkBoxPinUse.Location = new System.Drawing.Point(33, 235);
            this.checkBoxPinUse.MaximumSize = new System.Drawing.Size(330, 100);
            this.checkBoxPinUse.Name = "checkBoxPinUse";
            this.checkBoxPinUse.Size = new System.Drawing.Size(250, 17);
            this.checkBoxPinUse.TabIndex = 3;
            this.checkBoxPinUse.Text = "Require a PIN when logging in with my identifier";
            this.checkBoxPinUse.UseVisualStyleBackColor = true;
            // 
            // labelPinNew
            // 
            this.labelPinNew.AutoSize = true;
            this.labelPinNew.Location = new System.Drawing.Point(30, 113);
            this.labelPinNew.Name = "labelPinNew";
            this.labelPinNew.Size = new System.Drawing.Size(50, 13);
            this.labelPinNew.TabIndex = 16;
            this.labelPinNew.Text = "New PIN";
            // 
            // textBoxPinNew
            // 
            this.textBoxPinNew.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.textBoxPinNew.Location = new System.Drawing.Point(33, 130);
            this.textBoxPinNew.MaxLength = 50;
            this.textBoxPinNew.Name = "textBoxPinNew";
            this.textBoxPinNew.Size = new System.Drawing.Size(313, 29);
            this.textBoxPinNew.TabIndex = 1;
            this.textBoxPinNew.UseSystemPasswordChar = true;
            // 
            // textBoxPinConfirm
            // 
            this.textBoxPinConfirm.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.textBoxPinConfirm.Location = new System.Drawing.Point(33, 189);
            this.textBoxPinConfirm.MaxLength = 50;
            this.textBoxPinConfirm.Name = "textBoxPinConfirm";
            this.textBoxPinConfirm.Size = new System.Drawing.Size(313, 29);
            this.textBoxPinConfirm.TabIndex = 2;
            this.textBoxPinConfirm.UseSystemPasswordChar = true;
            // 
            // labelPinConfirm
            // 
            this.labelPinConfirm.AutoSize = true;
            this.labelPinConfirm.Location = new System.Drawing.Point(30, 172);
            this.labelPinConfirm.Name = "labelPinConfirm";
            this.labelPinConfirm.Size = new System.Drawing.Size(63, 13);
            this.labelPinConfirm.TabIndex = 18;
            this.labelPinConfirm.Text = "Confirm PIN";
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(33, 13);
            this.labelDescription.MaximumSize = new System.Drawing.Size(310, 0);
            this.labelDescription.MinimumSize = new System.Drawing.Size(310, 0);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(310, 13);
            this.labelDescription.TabIndex = 19;
            this.labelDescription.Text = "Description";
            // 
            // PinForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(382, 352);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.textBoxPinConfirm);
            this.Controls.Add(this.labelPinConfirm);
            this.Controls.Add(this.textBoxPinNew);
            this.Controls.Add(this.labelPinNew);
            this.Controls.Add(this.labelNotice);
            this.Controls.Add(this.checkBoxPinUse);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "PinForm";
            this.Text = "PinForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
