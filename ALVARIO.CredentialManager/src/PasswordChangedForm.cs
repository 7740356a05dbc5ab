/*
 * A dialog for when stored credentials no longer open with the user's current credentials; it lets
 * the user either convert them using an old password or delete them. The constructor captures the
 * storage instance and the current credentials, then styles the form for the convert option.
 * Proceed dispatches on the checked radio button: convert reads the stored items with the typed
 * old password (also from a separate local store when the main storage is network-based), sets
 * each item's Password to the current password and saves it back; delete calls GetByIdentityAsync
 * with the current password and a true flag. The storage instance is disposed when the form
 * closes.
 */
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.CredentialStorage.Results;
using ALVARIO.Forms;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Results;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ALVARIO.CredentialManager
{
    internal partial class PasswordChangedForm : ALVARIOForm
    {
        /// <summary>
        /// Obtained once in the constructor and disposed in OnClosing, so it must not be used after
        /// the form starts closing.
        /// </summary>
        private readonly IStorage storage = null;
        /// <summary>
        /// Its Password is the value written into every converted item and the one passed when
        /// deleting.
        /// </summary>
        private readonly NetworkCredential networkCredentials;

        public PasswordChangedForm(NetworkCredential credentials)
        {
            this.storage = Storage.GetInstance();
            this.networkCredentials = credentials;
            // Must run before InitializeResources, which overwrites the designer texts on controls
            // created here.
            InitializeComponent();

            this.InitializeResources();
            // Only restyles the controls for convert mode: black labels, enabled and focused
            // password box, convert button text.
            this.SelectConvertOption();
        }

        private void InitializeResources()
        {
            this.Icon = Resources.Assets.ALVARIO;
            this.Text = Resources.Global.AppTitleCredential;
            this.labelTitle.Text = Resources.PwdChanged.TitleLabel;
            this.radioButtonConvert.Text = Resources.PwdChanged.OptionConvert;
            this.radioButtonDelete.Text = Resources.PwdChanged.OptionDelete;
            this.labelConvert.Text = Resources.PwdChanged.ConvertLabel;
            this.labelDelete.Text = Resources.PwdChanged.DeleteLabel;
            this.labelPassword.Text = Resources.PwdChanged.PasswordLabel;
            this.buttonProceed.Text = Resources.PwdChanged.ConvertButton;
        }

        private void SelectConvertOption()
        {
            this.labelConvert.ForeColor = Color.Black;
            this.labelPassword.ForeColor = Color.Black;
            this.textboxPassword.Enabled = true;
            this.textboxPassword.Focus();

            this.labelDelete.ForeColor = Color.Gray;

            this.buttonProceed.Text = Resources.PwdChanged.ConvertButton;
        }
  
        private void SelectDeleteOption()
        {
            this.labelConvert.ForeColor = Color.Gray;
            this.labelPassword.ForeColor = Color.Gray;
            this.textboxPassword.Enabled = false;

            this.labelDelete.ForeColor = Color.Red;

            this.buttonProceed.Text = Resources.PwdChanged.DeleteButton;
        }

        private void RadioButtonConvert_CheckedChanged(object sender, EventArgs e)
        {
            this.SelectConvertOption();
        }

        private void RadioButtonDelete_CheckedChanged(object sender, EventArgs e)
        {
            // When a password error icon is showing, this re-runs validation, which clears the
            // icon whenever convert is not checked.
            this.TextboxPassword_TextChanged(null, EventArgs.Empty);
            this.SelectDeleteOption();
        }

        private void ButtonProceed_Click(object sender, EventArgs e)
        {
            // Deletion runs only after the user answers Yes to the warning box; No leaves the form
            // open and unchanged.
            if (this.radioButtonConvert.Checked)
            {
                this.DoConvert();
            }
            else if (this.radioButtonDelete.Checked &&
                        MessageBox.Show(Resources.PwdChanged.DeleteConfirm, Resources.PwdChanged.MessageDeleteTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                this.DoDelete();
            }
        }

        private void DoConvert()
        {
            // With an empty box nothing happens here; the missing-password icon comes from the
            // Validated handler instead.
            if (this.IsPasswordValid())
            {
                StorageLocal storageLocal = new StorageLocal();
                // Stays an empty default result unless the storage is network-based; it is only
                // iterated in the network branch.
                ResultGetByIdentity oldResultLocal = new ResultGetByIdentity();

                string oldPassword = this.textboxPassword.Text;

                Cursor.Current = Cursors.WaitCursor;
                // The async call runs on the thread pool and the UI thread blocks on Result under
                // the wait cursor, so the await inside needs no UI thread to resume.
                var oldResult = Task.Run(async () =>
                {
                    return await this.storage.GetByIdentityAsync(new ALVARIOCredentialIdentity(this.networkCredentials), oldPassword, false);
                }).Result;
               
                // A network-based store also has local copies, read with the same old password and
                // EntityTypes.Local.
                if (this.storage.StorageType == StorageTypes.Network)
                {
                    oldResultLocal = Task.Run(async () =>
                    {
                        return await storageLocal.GetByIdentityAsync(new ALVARIOCredentialIdentity(this.networkCredentials), oldPassword, false, EntityTypes.Local);
                    }).Result;
                }

                Cursor.Current = Cursors.Default;

                if (oldResult.Success)
                {
                    // The read itself worked but the old password did not match; the form stays
                    // open so the user can try another.
                    if (oldResult.InvalidPassword)
                    {
                        MessageBox.Show(Resources.PwdChanged.InvalidPasswordText, Resources.PwdChanged.InvalidPasswordTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        string error = null;

                        Cursor.Current = Cursors.WaitCursor;
                        // For local storage the items are written through the new StorageLocal
                        // with EntityTypes.Local, not through this.storage.
                        if (this.storage.StorageType == StorageTypes.Local)
                        {
                            foreach (IRDXCredentialsBase credentialItem in oldResult.Credentials)
                            {
                                credentialItem.Password = this.networkCredentials.Password;

                                var resultLocal = Task.Run(async () =>
                                {
                                    return await storageLocal.SaveAsync(credentialItem, EntityTypes.Local);
                                }).Result;

                                if (!resultLocal.Success)
                                {
                                    // Only the most recent failure is kept and the loop goes on;
                                    // if items 1 and 3 fail, error holds item 3's message.
                                    error = resultLocal.Error;
                                }
                            }
                        }

                        if (this.storage.StorageType == StorageTypes.Network)
                        {
                            foreach (IRDXCredentialsBase credentialItem in oldResult.Credentials)
                            {
                                credentialItem.Password = this.networkCredentials.Password;

                                var result = Task.Run(async () =>
                                {
                                    return await this.storage.SaveAsync(credentialItem);
                                }).Result;

                                if (!result.Success)
                                {
                                    error = result.Error;
                                }
                            }

                            // The local copies read earlier are rewritten the same way, through
                            // storageLocal.SaveAsync without an entity type argument.
                            foreach (IRDXCredentialsBase credentialItem in oldResultLocal.Credentials)
                            {
                                credentialItem.Password = this.networkCredentials.Password;

                                var resultLocal = Task.Run(async () =>
                                {
                                    return await storageLocal.SaveAsync(credentialItem);
                                }).Result;

                                if (!resultLocal.Success)
                                {
                                    error = resultLocal.Error;
                                }
                            }
                        }

                        Cursor.Current = Cursors.Default;

                        if(!string.IsNullOrEmpty(error))
                        {
                            MessageBox.Show(error, Resources.Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        // The form closes even when a save failed, after the error box is
                        // dismissed.
                        this.Close();
                    }
                }
                else
                {
                    // A failed read keeps the form open so the user can retry or switch to delete.
                    MessageBox.Show(oldResult.Error, Resources.Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void DoDelete()
        {
            Cursor.Current = Cursors.WaitCursor;
            ResultGetByIdentity result = Task.Run(async () =>
            {
                // Unlike convert, this uses the current password and passes true as the third
                // argument.
                return await this.storage.GetByIdentityAsync(new ALVARIOCredentialIdentity(this.networkCredentials), this.networkCredentials.Password, true);
            }).Result;

            if (this.storage.StorageType == StorageTypes.Network)
            {
                StorageLocal storageLocal = new StorageLocal();
                ResultGetByIdentity resultLocal = Task.Run(async () =>
                {
                    return await storageLocal.GetByIdentityAsync(new ALVARIOCredentialIdentity(this.networkCredentials), this.networkCredentials.Password, true);
                }).Result;
            }

            Cursor.Current = Cursors.Default;

            if (!result.Success)
            {
                MessageBox.Show(result.Error, Resources.Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
                
            // Closes after both success and a reported failure.
            this.Close();
        }

        private void TextboxPassword_TextChanged(object sender, EventArgs e)
        {
            // The error is attached to labelPassword rather than the box, so the check reads it
            // there; re-validating only while an error shows means typing never raises a new one.
            if (!string.IsNullOrEmpty(this.errorProviderPassword.GetError(this.labelPassword)))
            {
                this.TextboxPassword_Validated(sender, e);
            }
        }

        private void TextboxPassword_Validated(object sender, EventArgs e)
        {
            // In delete mode an empty box is never flagged, since no password is needed.
            if (this.radioButtonConvert.Checked && !this.IsPasswordValid())
            {
                this.errorProviderPassword.SetError(this.labelPassword, Resources.PwdChanged.PasswordRequired);
            }
            else
            {
                this.errorProviderPassword.SetError(this.labelPassword, string.Empty);
            }
        }

        private bool IsPasswordValid()
        {
            // Any non-empty text passes, including spaces; the designer caps the length at 50
            // characters.
            return this.textboxPassword.Text.Length > 0;
        }

        #region Close

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Releases the storage instance obtained in the constructor once the base closing
            // logic has run.
            this.storage.Dispose();
        }
        #endregion
    }
}
