using ALVARIO.Forms;
using ALVARIO.PasswordManager.Shared.Resources;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Interfaces;
using ALVARIO.PasswordStorage.Results;
using System;
using System.Drawing;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ALVARIO.PasswordManager.Shared
{
    /// <summary>
    /// Shown when groups of this type are stored under another password (the Windows password
    /// has changed): converts them with the old password to the current one, or deletes them.
    /// The password-storage twin of the Credential Manager's form.
    /// </summary>
    internal partial class PasswordChangedForm : ALVARIOForm
    {
        private readonly IStorage storage;
        private readonly NetworkCredential networkCredentials;
        private readonly GroupTypes groupType;

        public PasswordChangedForm(IStorage storage, NetworkCredential credentials, GroupTypes groupType)
        {
            this.storage = storage;
            this.networkCredentials = credentials;
            this.groupType = groupType;
            InitializeComponent();

            this.InitializeResources();
            this.radioButtonConvert.Checked = true;
            this.SelectConvertOption();
        }

        private string User => this.networkCredentials.Domain + "\\" + this.networkCredentials.UserName;

        private void InitializeResources()
        {
            this.Icon = Assets.ALVARIO;
            this.Text = Global.AppTitle;
            this.labelTitle.Text = PwdChanged.TitleLabel;
            this.radioButtonConvert.Text = PwdChanged.OptionConvert;
            this.radioButtonDelete.Text = PwdChanged.OptionDelete;
            this.labelConvert.Text = PwdChanged.ConvertLabel;
            this.labelDelete.Text = PwdChanged.DeleteLabel;
            this.labelPassword.Text = PwdChanged.PasswordLabel;
            this.buttonProceed.Text = PwdChanged.ConvertButton;
        }

        private void SelectConvertOption()
        {
            this.labelConvert.ForeColor = Color.Black;
            this.labelPassword.ForeColor = Color.Black;
            this.textboxPassword.Enabled = true;
            this.textboxPassword.Focus();

            this.labelDelete.ForeColor = Color.Gray;

            this.buttonProceed.Text = PwdChanged.ConvertButton;
        }

        private void SelectDeleteOption()
        {
            this.labelConvert.ForeColor = Color.Gray;
            this.labelPassword.ForeColor = Color.Gray;
            this.textboxPassword.Enabled = false;

            this.labelDelete.ForeColor = Color.Red;

            this.buttonProceed.Text = PwdChanged.DeleteButton;
        }

        private void RadioButtonConvert_CheckedChanged(object sender, EventArgs e)
        {
            this.SelectConvertOption();
        }

        private void RadioButtonDelete_CheckedChanged(object sender, EventArgs e)
        {
            this.TextboxPassword_TextChanged(null, EventArgs.Empty);
            this.SelectDeleteOption();
        }

        private void ButtonProceed_Click(object sender, EventArgs e)
        {
            if (this.radioButtonConvert.Checked)
            {
                this.DoConvert();
            }
            else if (this.radioButtonDelete.Checked &&
                        MessageBox.Show(PwdChanged.DeleteConfirm, PwdChanged.MessageDeleteTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                this.DoDelete();
            }
        }

        /// <summary>
        /// Reads the groups and entries that open with the old password and saves them again
        /// under the current one. Nothing opening with the old password means it is wrong.
        /// </summary>
        private void DoConvert()
        {
            if (!this.IsPasswordValid())
            {
                return;
            }

            string oldPassword = this.textboxPassword.Text;

            Cursor.Current = Cursors.WaitCursor;
            ResultGetGroupsAndEntries oldResult = Task.Run(async () => await this.storage.GetGroupsAndEntriesAsync(this.User, this.groupType, oldPassword)).Result;
            Cursor.Current = Cursors.Default;

            if (!oldResult.Success)
            {
                MessageBox.Show(oldResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (oldResult.PasswordGroups == null || oldResult.PasswordGroups.Count == 0)
            {
                MessageBox.Show(PwdChanged.InvalidPasswordText, PwdChanged.InvalidPasswordTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            ResultSaveGroupsAndEntries saveResult = Task.Run(async () => await this.storage.SaveGroupsAndEntriesAsync(this.User, oldResult.PasswordGroups, oldResult.PasswordEntriesByGroups, this.groupType, this.networkCredentials.Password)).Result;
            Cursor.Current = Cursors.Default;

            if (!saveResult.Success)
            {
                MessageBox.Show(saveResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            this.Close();
        }

        /// <summary>
        /// Reading with deleteInvalidated removes every group the current password does not open.
        /// </summary>
        private void DoDelete()
        {
            Cursor.Current = Cursors.WaitCursor;
            ResultGetGroups result = Task.Run(async () => await this.storage.GetGroupsAsync(this.User, this.groupType, this.networkCredentials.Password, true)).Result;
            Cursor.Current = Cursors.Default;

            if (!result.Success)
            {
                MessageBox.Show(result.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            this.Close();
        }

        private void TextboxPassword_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.errorProviderPassword.GetError(this.labelPassword)))
            {
                this.TextboxPassword_Validated(sender, e);
            }
        }

        private void TextboxPassword_Validated(object sender, EventArgs e)
        {
            if (this.radioButtonConvert.Checked && !this.IsPasswordValid())
            {
                this.errorProviderPassword.SetError(this.labelPassword, PwdChanged.PasswordRequired);
            }
            else
            {
                this.errorProviderPassword.SetError(this.labelPassword, string.Empty);
            }
        }

        private bool IsPasswordValid()
        {
            return this.textboxPassword.Text.Length > 0;
        }
    }
}
