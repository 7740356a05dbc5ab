/*
 * A login window that controls access to the main credential form. The constructor builds the
 * controls, applies the localized texts and runs the license check. Login refreshes and reads the
 * reader list for the credential-provider application type. It then asks for Windows credentials,
 * validates them and opens one main form that the other handlers share. Saving storage settings
 * closes that form, and saving reader settings refreshes its buttons. The window also comes to the
 * front when another instance sends its message.
 */
using ALVARIO.Forms;
using ALVARIO.Reader.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ALVARIO.Reader.Config;
using ALVARIO.App;
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Forms;

namespace ALVARIO.CredentialManager
{
    /// <summary>
    /// Login form for authentication
    /// </summary>
    internal partial class LoginForm : ALVARIOForm
    {
        /// <summary>
        /// Created in the constructor and read only by the login handler, which refreshes the
        /// default devices and then loads the device list.
        /// </summary>
        private readonly IRDXReaderConfig config;
        /// <summary>
        /// Holds at most one main form. Login reuses it while it is alive. The storage and device
        /// save callbacks check it for null and for disposal before touching it.
        /// </summary>
        private MainForm mainForm;
        private IContainer components;
        private PictureBox pictureBoxALVARIO;
        private Label labelTitle;
        private Button buttonLogin;
        private Button buttonClose;
        private Button buttonConfiguration;
        private Label labelDescription;
        private ALVARIOStatusBar alvarioStatusBar1;
        private Button buttonStorage;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginForm"/> class
        /// </summary>
        public LoginForm()
        {
            // Must run first, because InitializeResources writes to controls that only exist after
            // this call.
            InitializeComponent();
            InitializeResources();
            // Clicking the reader status on the status bar opens the same configuration as the
            // button.
            this.alvarioStatusBar1.ReaderStatusClick += this.ButtonConfiguration_Click;
            this.config = new ALVARIOReaderConfig();

            //WARNING! 
            //LicenseCheck must be performed ONLY here, before MainForm is shown (any of the following actions). 
            LicenseCheck.Perform("Login", null);
        }

        private void InitializeResources()
        {
            // Replaces the fixed icon and texts set by the designer code with values from the
            // localized resources.
            Icon = ALVARIO.CredentialManager.Resources.Assets.ALVARIO;
            Text = Resources.Global.AppTitleLogin;

            labelTitle.Text = Resources.Labels.LoginTitle;
            labelDescription.Text = Resources.Labels.LoginDescription;
            buttonLogin.Text = Resources.Buttons.Login;
            buttonClose.Text = Resources.Buttons.Close;
            buttonConfiguration.Text = Resources.Buttons.Configuration;
            buttonStorage.Text = Resources.Buttons.Storage;
        }

        /// <summary>
        /// The steps are: reuse an open main form, warn on auto-logon, then load devices. Only then
        /// does it ask for credentials, so no prompt appears without a configured reader.
        /// </summary>
        private void ButtonLogin_Click(object sender, EventArgs e)
        {
            // Show MainForm without checking the login
            if (this.mainForm != null && !this.mainForm.IsDisposed)
            {
                // Restores a minimized main form, so a second click neither asks for credentials
                // again nor opens a second form.
                this.mainForm.WindowState = FormWindowState.Normal;
                this.mainForm.Focus();
                return;
            }
            
            // Auto-logon only triggers a warning. The login continues.
            if (CredentialsDialog.AutoAdminLogon())
            {
                MessageBox.Show(
                    Resources.Errors.WarningAutoLogon,
                    Resources.Errors.WarningTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            // Defaults are refreshed before reading, so the read below sees them.
            this.config.TryToUpdateDefaultAppTypeDevices(AppTypes.CredentialProvider);

            // A failed read and an empty device list get different messages. Both stop before the
            // credential prompt.
            if (!this.config.TryToGet(
                    AppTypes.CredentialProvider,
                    out var devices))
            {
                MessageBox.Show(
                    Resources.Errors.UnknownExceptionLoadDevices,
                    Resources.Errors.ErrorTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                // Returns before the form is disabled, so no re-enable is needed on this path.
                return;
            }

            // A successful read can still return null or an empty list. Both cases count as having
            // no reader.
            if (devices == null || devices.Count == 0)
            {
                MessageBox.Show(
                    Resources.Errors.ErrorNoDeviceDescription,
                    Resources.Errors.ErrorNoDeviceTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            // Kept disabled while the dialog is open and credentials are checked. Every path below
            // re-enables it: cancel, failure and success.
            Enabled = false;

            var credential = CredentialsDialog.GetCredentials(
                Resources.Labels.CredentialBoxTitle,
                Resources.Labels.CredentialBoxText,
                true);

            // Null means the dialog was dismissed without credentials.
            if (credential != null)
            {
                // winError is only looked up when validation fails.
                if (CredentialsDialog.ValidateCredentials(
                    credential.UserName,
                    credential.Password,
                    credential.Domain,
                    out int winError))
                {
                    // The reference is stored even when the new form has already disposed itself.
                    // The next click then sees IsDisposed and prompts again.
                    mainForm = new MainForm(this, credential);
                    // Show only if the main form did not close itself while being built.
                    if (!mainForm.IsDisposed)
                    {
                        mainForm.Show();
                    }

                    Enabled = true;
                }
                else
                {
                    // Known Windows logon error codes map to a specific message. Any other code
                    // gets the default text.
                    if (CredentialsDialog.LOGON_USER_ERRORS.TryGetValue(winError, out var lastError))
                    {
                        // This overload shows no icon, unlike the fallback message below.
                        MessageBox.Show(
                        lastError,
                        Resources.Errors.ErrorTitle);
                    }
                    else
                    {
                        MessageBox.Show(
                            CredentialsDialog.DEFAULT_LOGON_ERROR,
                            Resources.Errors.ErrorTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }

                    Enabled = true;
                }
            }
            else
            {
                Enabled = true;
            }
        }

        private void ButtonStorage_Click(object sender, EventArgs e)
        {
            // The storage dialog gets StorageForm_Save as its save callback. The using block
            // disposes the dialog after ShowDialog returns, because WinForms does not dispose a
            // modal form when it closes.
            using (var storageForm = new StorageConfigForm(StorageForm_Save))
            {
                storageForm.ShowDialog();
            }
        }

        private void StorageForm_Save(object sender, EventArgs e)
        {
            // Saving storage settings closes an open main form, so the user must log in again.
            if (this.mainForm != null && !mainForm.IsDisposed)
            {
                this.mainForm.Close();
            }
        }

        /// <summary>
        /// Opens the reader configuration of this application; saving it refreshes the buttons of
        /// an open main form.
        /// </summary>
        public void ButtonConfiguration_Click(object sender, EventArgs e)
        {
            // Opens the device settings for the credential-provider application type with any
            // device type allowed. DeviceForm_Save is passed as the save callback. The method is
            // public and is also wired to the status bar's reader-status click.
            using (var deviceForm = new DeviceForm(AppTypes.CredentialProvider, new[] { DeviceTypes.Any }, DeviceForm_Save, ".", Resources.Assets.ALVARIO))
            {
                deviceForm.ShowDialog();
            }
        }

        private void DeviceForm_Save(object sender, DevicesEventArgs e)
        {
            if (this.mainForm != null && !mainForm.IsDisposed)
            {
                // Rebuilds the main form's buttons so they match the reader settings that were
                // just saved.
                this.mainForm.InitializeButtons();
            }
        }

        /// <summary>
        /// buttonClose is also the form's CancelButton, so pressing Escape runs this handler and
        /// exits the application as well.
        /// </summary>
        private void ButtonClose_Click(object sender, EventArgs e)
        {
            // Exits the whole application, including an open main form, not just this window.
            Application.Exit();
        }

        // From SingleInstance.cs
        protected override void WndProc(ref Message message)
        {
            // Another instance asks this one to come forward. The base handler still runs for
            // every message.
            if (message.Msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                // Restores and activates this window when a second launch signals it.
                ShowWindow();
            }
            base.WndProc(ref message);
        }

        // Bring the window to the front
        public void ShowWindow()
        {
            // TopMost is set and then cleared, which forces the window to the front without
            // leaving it always on top.
            this.TopMost = true;
            // Restoring before Show brings a minimized window back at its normal size.
            this.WindowState = FormWindowState.Normal;
            this.Show();
            WinApi.BringToFront(this.Handle);
            this.TopMost = false;
            this.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            // components is only disposed when it has been set and the call comes from Dispose(),
            // not from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style layout. The buttons tab in the order Login, Configuration, Storage, Close
        /// (TabIndex 1 to 4). The fixed single border and the disabled maximize box keep the client
        /// area at 685 by 380. The status bar is docked to the bottom and shows service, license
        /// and reader status.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LoginForm));
            this.pictureBoxALVARIO = new PictureBox();
            this.labelTitle = new Label();
            this.buttonLogin = new Button();
            this.buttonClose = new Button();
            this.buttonConfiguration = new Button();
            this.labelDescription = new Label();
            this.alvarioStatusBar1 = new ALVARIOStatusBar();
            this.buttonStorage = new Button();
            ((ISupportInitialize)(this.pictureBoxALVARIO)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxALVARIO
            // 
            this.pictureBoxALVARIO.BackgroundImageLayout = ImageLayout.Center;
            this.pictureBoxALVARIO.Image = ALVARIO.CredentialManager.Resources.Assets.LoginScreen;
            this.pictureBoxALVARIO.Location = new Point(51, 40);
            this.pictureBoxALVARIO.Margin = new Padding(4);
            this.pictureBoxALVARIO.Name = "pictureBoxALVARIO";
            this.pictureBoxALVARIO.Size = new Size(269, 270);
            this.pictureBoxALVARIO.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBoxALVARIO.TabIndex = 0;
            this.pictureBoxALVARIO.TabStop = false;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.labelTitle.Location = new Point(368, 41);
            this.labelTitle.Margin = new Padding(4, 0, 4, 0);
            this.labelTitle.MaximumSize = new Size(269, 0);
            this.labelTitle.MinimumSize = new Size(269, 0);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(269, 20);
            this.labelTitle.TabIndex = 1;
            this.labelTitle.Text = "ALVARIO Login Manager";
            this.labelTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // buttonLogin
            // 
            this.buttonLogin.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.buttonLogin.Location = new Point(407, 126);
            this.buttonLogin.Margin = new Padding(4);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new Size(187, 37);
            this.buttonLogin.TabIndex = 1;
            this.buttonLogin.Text = "Login";
            this.buttonLogin.UseVisualStyleBackColor = true;
            this.buttonLogin.Click += new EventHandler(this.ButtonLogin_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(407, 277);
            this.buttonClose.Margin = new Padding(4);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(187, 37);
            this.buttonClose.TabIndex = 4;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.ButtonClose_Click);
            // 
            // buttonConfiguration
            // 
            this.buttonConfiguration.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.buttonConfiguration.Location = new Point(407, 187);
            this.buttonConfiguration.Margin = new Padding(4);
            this.buttonConfiguration.Name = "buttonConfiguration";
            this.buttonConfiguration.Size = new Size(187, 37);
            this.buttonConfiguration.TabIndex = 2;
            this.buttonConfiguration.Text = "Reader Configuration";
            this.buttonConfiguration.UseVisualStyleBackColor = true;
            this.buttonConfiguration.Click += new EventHandler(this.ButtonConfiguration_Click);
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.labelDescription.Location = new Point(348, 68);
            this.labelDescription.Margin = new Padding(4, 0, 4, 0);
            this.labelDescription.MaximumSize = new Size(309, 0);
            this.labelDescription.MinimumSize = new Size(309, 38);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new Size(309, 38);
            this.labelDescription.TabIndex = 4;
            this.labelDescription.Text = "For credential management please login using your username and password.";
            this.labelDescription.TextAlign = ContentAlignment.TopCenter;
            // 
            // alvarioStatusBar1
            // 
            this.alvarioStatusBar1.BackColor = SystemColors.Control;
            this.alvarioStatusBar1.Dock = DockStyle.Bottom;
            this.alvarioStatusBar1.GripStyle = ToolStripGripStyle.Hidden;
            this.alvarioStatusBar1.ImageScalingSize = new Size(20, 20);
            this.alvarioStatusBar1.Location = new Point(0, 351);
            this.alvarioStatusBar1.Name = "alvarioStatusBar1";
            this.alvarioStatusBar1.Padding = new Padding(4, 1, 4, 1);
            this.alvarioStatusBar1.Size = new Size(685, 29);
            this.alvarioStatusBar1.TabIndex = 5;
            this.alvarioStatusBar1.Text = "alvarioStatusBar1";
            this.alvarioStatusBar1.ShowServiceStatus = true;
            this.alvarioStatusBar1.ShowLicenseStatus = true;
            this.alvarioStatusBar1.ShowReaderStatus = true;
            // 
            // buttonStorage
            // 
            this.buttonStorage.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.buttonStorage.Location = new Point(407, 232);
            this.buttonStorage.Margin = new Padding(4);
            this.buttonStorage.Name = "buttonStorage";
            this.buttonStorage.Size = new Size(187, 37);
            this.buttonStorage.TabIndex = 3;
            this.buttonStorage.Text = "Storage Configuration";
            this.buttonStorage.UseVisualStyleBackColor = true;
            this.buttonStorage.Click += new EventHandler(this.ButtonStorage_Click);
            // 
            // LoginForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(685, 380);
            this.Controls.Add(this.buttonStorage);
            this.Controls.Add(this.alvarioStatusBar1);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.buttonConfiguration);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.pictureBoxALVARIO);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.Name = "LoginForm";
            this.Text = "ALVARIO Login Manager";
            ((ISupportInitialize)(this.pictureBoxALVARIO)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
