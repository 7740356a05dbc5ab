/*
 * Loads the signed-in identity's settings from the injected storage once the form is shown, shows
 * them in two checkboxes and a command box, and on Save writes back only the values that changed.
 * Server-side G_ flags can lock the auto-signout option and force both checkboxes on. The save
 * goes to the network store when the storage type is Network, and always to a local store that the
 * form creates itself. That local store lives as long as the form and is disposed on close.
 */
namespace ALVARIO.CredentialManager {
    using ALVARIO.CredentialManager.Resources;
    using ALVARIO.CredentialStorage;
    using ALVARIO.CredentialStorage.Entities;
    using ALVARIO.CredentialStorage.Entities.Interfaces;
    using ALVARIO.CredentialStorage.Interfaces;
    using ALVARIO.CredentialStorage.Results;
    using ALVARIO.Server.Shared.Enums;
    using ALVARIO.Server.Shared.Models;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public partial class SettingsForm : Form {
        private readonly IStorage storage;
        private readonly StorageLocal storageLocal;
        private readonly ALVARIOCredentialIdentity identity;
        /// <summary>
        /// Assigned only when BuildSetting succeeds. ButtonSave_Click maps this object into the
        /// model it saves, so Save builds on the loaded values.
        /// </summary>
        private ResultGetUserSettings currentSettings;

        internal SettingsForm(IStorage storage, ALVARIOCredentialIdentity identity) {
            this.identity = identity;
            this.storage = storage;
            this.storageLocal = new StorageLocal();

            InitializeComponent();
            InitializeResources();
        }

        /// <summary>
        /// Loading runs after the form is displayed, so a failed load shows its error over a
        /// visible form and then closes it.
        /// </summary>
        protected override void OnShown(EventArgs e) {
            base.OnShown(e);
            BuildSetting();
        }

        private void InitializeResources() {
            this.Icon = Assets.ALVARIO;
            this.Text = Global.AppTitleSettings;
            this.groupBoxLogin.Text = Labels.SettingsGroupLogin;
            this.groupBoxLogout.Text = Labels.SettingsGroupLogout;
            this.labelCmd.Text = Labels.CmdTitle;
            this.labelCmdDescription.Text = Labels.CmdDescription;
            this.checkBoxAutoSignout.Text = Settings.AutoSignoutTitle;
            this.checkBoxFullSignout.Text = Settings.FullSignoutTitle;
            this.labelNotice.Text = Settings.ServerSettingNotice;
            this.buttonSave.Text = Buttons.Save;
            this.buttonCancel.Text = Buttons.Cancel;
        }

        private void BuildSetting() {
            // Blocks the UI thread on .Result until the call finishes. Task.Run puts the await on
            // the thread pool, so its continuation does not need the blocked UI thread.
            var settingsResult = Task.Run(async () => await this.storage
                .GetUserSettingsAsync(this.identity)
            ).Result;
            if (settingsResult.Success) {
                this.currentSettings = settingsResult;
                this.buttonSave.Enabled = true;

                // A server-set auto-signout locks that checkbox and shows the notice. The
                // full-signout box stays editable only if the server has not also set full
                // sign-out. For example, G_AutoSignout true, G_FullSignout false and FullSignout
                // true gives a checked, disabled auto box and a checked, enabled full box.
                if (this.currentSettings.G_AutoSignout) {
                    this.checkBoxAutoSignout.Enabled = false;
                    this.labelNotice.Visible = true;
                    if (this.currentSettings.G_FullSignout) {
                        this.checkBoxFullSignout.Enabled = false;
                    }
                    else {
                        this.checkBoxFullSignout.Enabled = true;
                    }
                }
                else {
                    this.checkBoxAutoSignout.Enabled = true;
                    this.checkBoxFullSignout.Enabled = true;
                    this.labelNotice.Visible = false;
                }

                // The user and server flags are ORed, so a server flag always shows as checked
                // even when the user's own value is false.
                this.checkBoxAutoSignout.Checked = this.currentSettings.AutoSignout || this.currentSettings.G_AutoSignout;
                if (this.currentSettings.G_AutoSignout) {
                    this.checkBoxFullSignout.Checked = this.currentSettings.FullSignout || this.currentSettings.G_FullSignout;
                }
                else {
                    this.checkBoxFullSignout.Checked = this.currentSettings.FullSignout;
                }

                this.textBoxCmd.Text = this.currentSettings.OnLoginCmd;
            }
            else {
                MessageBox.Show(settingsResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        private void ButtonSave_Click(object sender, EventArgs e) {
            SettingsUserModel model = CredentialStorage.Mapper.Map(this.currentSettings);
            bool changed = false;
            // Disabled checkboxes are skipped, so server-forced values are never copied into the
            // user's model.
            if (this.checkBoxAutoSignout.Enabled &&
                model.AutoSignout != this.checkBoxAutoSignout.Checked
            ) {
                model.AutoSignout = this.checkBoxAutoSignout.Checked;
                changed = true;
            }
            if (this.checkBoxFullSignout.Enabled &&
                model.FullSignout != this.checkBoxFullSignout.Checked
            ) {
                model.FullSignout = this.checkBoxFullSignout.Checked;
                changed = true;
            }
            if (model.OnLoginCmd != this.textBoxCmd.Text) {
                model.OnLoginCmd = this.textBoxCmd.Text;
                changed = true;
            }

            if (changed) {
                model.Updated = 0;
                bool success = false;
                bool successLocal = false;
                // For any storage type other than Network, the network step counts as successful,
                // so only the local write decides the outcome.
                if (this.storage.StorageType == StorageTypes.Network) {
                    success = Task.Run(async () => await this.storage
                        .SaveUserSettingsAsync(this.identity, model)
                    ).Result.Success;
                }
                else {
                    success = true;
                }
                successLocal = Task.Run(async () => await this.storageLocal
                    .SaveUserSettingsAsync(this.identity, model)
                ).Result.Success;
                // The form closes either way. On failure the error message appears first.
                if (success && successLocal) {
                    this.Close();
                }
                else {
                    MessageBox.Show(Errors.ErrorStorageSave, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.Close();
                }
            }
            else {
                // No changes made
                this.Close();
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Runs on every close path, including the close after a failed load, so the local store is
        /// released exactly when the form goes away.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            this.storageLocal.Dispose();
            base.OnClosing(e);
        }
    }
}
