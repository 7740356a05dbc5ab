/*
 * Lets the user pick local or network credential storage, set the remote IP address and port, test
 * that remote endpoint, and turn auto switch and auto save on or off. The constructor builds the
 * controls, applies localized texts, creates three configuration handlers and then calls Build.
 * Build copies the stored settings into the private fields and the controls. Those fields keep the
 * values as loaded, so the save handler can compare against them and write only settings that
 * changed. Saving runs the onSave callback and closes the form only if every needed write
 * succeeds; otherwise it shows an error and the form stays open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using ALVARIO.CredentialStorage;
using ALVARIO.Forms;
using ALVARIO.License;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialManager
{
    /// <summary>
    /// Configuration form to configure credential stoage.
    /// </summary>
    internal class StorageConfigForm : ALVARIOForm
    {
        /// <summary>
        /// Configuration handler to read and write the storage configuration.
        /// </summary>
        private readonly StorageConfig storageConfig;

        /// <summary>
        /// Configuration handler to read and write the storage client configuration.
        /// </summary>
        private readonly StorageClientConfig storageClientConfig;

        /// <summary>
        /// Configuration handler to read and write the server configuration.
        /// </summary>
        private readonly ServerConfig serverConfig;

        /// <summary>
        /// Current storage config type.
        /// </summary>
        private StorageTypes storageType;

        /// <summary>
        /// Current storage config host.
        /// </summary>
        private string storageHost;

        /// <summary>
        /// Current storage config port.
        /// </summary>
        private string storagePort;

        /// <summary>
        /// Current auto switch config option.
        /// </summary>
        private bool storageAutoSwitch;

        /// <summary>
        /// Current autosave option.
        /// </summary>
        private bool storageAutoSave;

        /// <summary>
        /// Event to be triggered when an storage configuration is done, 'onSave' event.
        /// </summary>
        private EventHandler save;

        private IContainer components;
        private RadioButton radioButtonLocal;
        private RadioButton radioButtonRemote;
        /// <summary>
        /// Enabled only while the network option is selected. MaxLength 50 caps what the user can
        /// type.
        /// </summary>
        private TextBox textBoxHost;
        /// <summary>
        /// MaxLength 5 fits the largest valid port, 65535. The range itself is checked in the test
        /// and save handlers.
        /// </summary>
        private TextBox textBoxPort;
        private Label labelHost;
        private Label labelPort;
        private Button buttonTest;
        private Button buttonCancel;
        private Button buttonSave;
        private Label labelLocalDescription;
        private Label labelNetworkDescription;
        private Label labelTesting;
        private Label labelLicenseRequired;
        private CheckBox checkBoxAutoSwitch;
        private CheckBox checkBoxAutoSave;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="onSave">Event to be triggered on save operations.</param>
        public StorageConfigForm(EventHandler onSave)
        {
            // Must run first: InitializeResources and Build write to controls that only exist
            // after this call.
            InitializeComponent();

            // Replaces the placeholder Text values set in InitializeComponent with localized
            // resource strings.
            InitializeResources();

            // The handlers must exist before Build, which reads the current settings from all
            // three of them.
            storageConfig = new StorageConfig();
            storageClientConfig = new StorageClientConfig();
            serverConfig = new ServerConfig();
            // Stored callback. It is invoked with the null-conditional operator, so passing null
            // just skips the notification.
            save = onSave;

            // Setting a radio button's Checked value inside Build raises its CheckedChanged event.
            // That event enables or disables the host, port, test and checkbox controls to match
            // the loaded storage type.
            Build();
        }

        /// <summary>
        /// Translate components to the selected language.
        /// </summary>
        private void InitializeResources()
        {
            Icon = Resources.Assets.ALVARIO;

            Text = Resources.Global.AppTitleStorage;

            labelLocalDescription.Text = Resources.Storage.DescriptionLocal;
            labelNetworkDescription.Text = Resources.Storage.DescriptionRemote;

            radioButtonLocal.Text = Resources.Storage.LabelLocal;
            radioButtonRemote.Text = Resources.Storage.LabelRemote;

            labelLicenseRequired.Text = Resources.Storage.LicenseRequired;

            labelHost.Text = Resources.Storage.LabelRemoteHost;
            labelPort.Text = Resources.Storage.LabelRemotePort;

            buttonTest.Text = Resources.Storage.ButtonTest;
            labelTesting.Text = Resources.Storage.LabelRemoteTesting;

            checkBoxAutoSwitch.Text = Resources.Storage.LabelAutoSwitch;
            checkBoxAutoSave.Text = Resources.Storage.LabelAutoSave;

            buttonSave.Text = Resources.Buttons.Save;
            buttonCancel.Text = Resources.Buttons.Cancel;
        }

        /// <summary>
        /// Domain logic and concreate data transformations.
        /// </summary>
        private void Build()
        {
            // Set current config

            storageType = storageClientConfig.GetStorageType();
            // The settings come from three handlers: host and port from serverConfig, the type
            // from storageClientConfig, and the two flags from storageConfig.
            storageHost = serverConfig.GetStorageHost();
            storagePort = serverConfig.GetStoragePort();
            storageAutoSwitch = storageConfig.GetStorageAutoSwitch();
            storageAutoSave = storageConfig.GetStorageAutoSave();

            // A missing host becomes an empty string, so an untouched empty text box compares
            // equal to it on save and is not seen as a change.
            if (storageHost == null) storageHost = string.Empty;
            // A missing port falls back to the default server port as a string. If the user saves
            // without editing the port box, port equals storagePort and SetStoragePort is skipped.
            if (storagePort == null) storagePort = ALVARIO.Server.Shared.Configuration.DEFAULT_SERVER_PORT.ToString();

            // Check license

            using (var licenseInfo = new LicenseInfo(autoRefresh: false))
            {
                // The remote option needs "Server" in the licensed module list. Without it the
                // remote radio button and both checkboxes are disabled and the license notice is
                // shown. The LicenseInfo instance is disposed right after this check.
                if (licenseInfo.GetModules().Contains("Server") == false)
                {
                    radioButtonRemote.Enabled = false;
                    labelLicenseRequired.Visible = true;
                    checkBoxAutoSwitch.Enabled = false;
                    checkBoxAutoSave.Enabled = false;
                }
            }

            // Update GUI with data

            switch (storageType)
            {
                // The switch has no default case, so any other storage type leaves both radio
                // buttons unchecked.
                case StorageTypes.Local:
                    radioButtonLocal.Checked = true;
                    break;

                case StorageTypes.Network:
                    radioButtonRemote.Checked = true;
                    break;
            }

            // The host and port boxes are filled whatever the storage type, so switching to
            // network later shows the stored values.
            textBoxHost.Text = storageHost;
            textBoxPort.Text = storagePort;

            checkBoxAutoSwitch.Checked = storageAutoSwitch;
            checkBoxAutoSave.Checked = storageAutoSave;
        }

        /// <summary>
        /// Triggered when "test" button is pressed.
        /// </summary>
        private void ButtonTest_Click(object sender, EventArgs e)
        {
            // Get GUI data

            var host = textBoxHost.Text.Trim();
            // Both values are trimmed, so spaces around them do not break parsing. The host must
            // parse as an IPv4 or IPv6 literal, so a host name fails and shows the host error.
            var port = textBoxPort.Text.Trim();

            // Validate GUI data

            if (IPAddress.TryParse(host, out var _))
            {
                // The port must be an integer from 1 to 65535. For example, "0", "70000" or "abc"
                // all show the port error, and no connection is attempted.
                if (int.TryParse(port, out var numberPort) && numberPort >= 1 && numberPort <= 65535)
                {
                    // The remote client is disposed when this using block ends, after the result
                    // message has been shown.
                    using (var storage = new StorageRemote(host, numberPort))
                    {
                        // Update GUI

                        labelTesting.Visible = true;

                        // Every input and button is disabled while the test runs, so the user
                        // cannot change values or start a second test. The same set is re-enabled
                        // after the call returns.
                        radioButtonLocal.Enabled = false;
                        radioButtonRemote.Enabled = false;
                        textBoxHost.Enabled = false;
                        textBoxPort.Enabled = false;
                        buttonTest.Enabled = false;
                        buttonSave.Enabled = false;
                        buttonCancel.Enabled = false;
                        checkBoxAutoSwitch.Enabled = false;
                        checkBoxAutoSave.Enabled = false;

                        // The wait cursor is shown because the UI thread blocks on the test below.
                        Cursor.Current = Cursors.WaitCursor;

                        // HelloAsync runs on a thread-pool task, and .Result blocks the UI thread
                        // until it finishes. Running it through Task.Run means its continuations
                        // do not need the blocked UI thread's synchronization context.
                        var result = Task.Run<ResultHello>(
                            async () => await storage.HelloAsync()
                        ).Result;

                        // The default cursor is restored before the result is shown.
                        Cursor.Current = Cursors.Default;

                        // Update GUI

                        labelTesting.Visible = false;

                        radioButtonLocal.Enabled = true;
                        radioButtonRemote.Enabled = true;
                        textBoxHost.Enabled = true;
                        textBoxPort.Enabled = true;
                        buttonTest.Enabled = true;
                        buttonSave.Enabled = true;
                        buttonCancel.Enabled = true;
                        checkBoxAutoSwitch.Enabled = true;
                        checkBoxAutoSave.Enabled = true;

                        // Handle resutls

                        if (result.Success)
                        {
                            // A success message only confirms that the Hello call succeeded.
                            // Nothing is saved here.
                            MessageBox.Show(
                                Resources.Storage.TestSuccess,
                                Resources.Storage.TestSuccessTitle,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information
                            );
                        }
                        else
                        {
                            // On failure, the text returned in result.Error is shown directly as
                            // the message body.
                            MessageBox.Show(
                                result.Error,
                                Resources.Errors.ErrorTitle,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error
                            );
                        }
                    }
                }
                else
                {
                    // The port failed the integer or 1–65535 range check.
                    MessageBox.Show(
                        Resources.Errors.ErrorStoragePort,
                        Resources.Errors.ErrorTitle,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }
            }
            else
            {
                // The host was not an IP address literal.
                MessageBox.Show(
                    Resources.Errors.ErrorStorageHost,
                    Resources.Errors.ErrorTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Triggered when "save" button is pressed.
        /// </summary>
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            // Get GUI data

            var type = radioButtonRemote.Checked ? StorageTypes.Network : StorageTypes.Local;
            // Anything other than the remote radio button being checked counts as Local, including
            // neither button being checked.
            var host = textBoxHost.Text.Trim();
            var port = textBoxPort.Text.Trim();
            var autoswitch = checkBoxAutoSwitch.Checked;
            var autosave = checkBoxAutoSave.Checked;

            // Validate GUI data

            if (type == StorageTypes.Local)
            {
                // On the local path only the storage type is written; host, port and flag edits
                // are discarded. If the type did not change, the form closes without calling
                // onSave.
                if (type != storageType)
                {
                    var result = true;

                    // Changed the storage type

                    if (result && type != storageType)
                    {
                        // SetStorageType reports failure with false. That shows the save error and
                        // keeps the form open.
                        if (!storageClientConfig.SetStorageType(type))
                        {
                            result = false;
                        }
                    }

                    // Result

                    if (result)
                    {
                        // Reset the login history queue
                        Task.Run(() => LoginHistoryQueue.DeleteAsync().ConfigureAwait(false));

                        // The login history deletion just above is started without being awaited,
                        // so the callback runs and the form closes before the deletion finishes.
                        // The callback gets a null sender.
                        save?.Invoke(null, EventArgs.Empty);
                        Close();
                    }
                    else
                    {
                        MessageBox.Show(
                            Resources.Errors.ErrorStorageSave,
                            Resources.Errors.ErrorTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                        );
                    }
                }
                else
                {
                    // Nothing changed, so the form closes without calling onSave.
                    Close();
                }
            }

            // This is a separate if rather than an else, but the local branch leaves type as
            // Local, so at most one of the two branches runs.
            if (type == StorageTypes.Network)
            {
                // Any single difference starts full validation. For example, toggling only auto
                // save still requires a valid IP address and port in the boxes.
                if (type != storageType || host != storageHost || port != storagePort || autoswitch != storageAutoSwitch || autosave != storageAutoSave)
                {
                    if (IPAddress.TryParse(host, out var _))
                    {
                        if (int.TryParse(port, out var numberPort) && numberPort >= 1 && numberPort <= 65535)
                        {
                            // Writes run in order: host, port, type, auto switch, auto save. Each
                            // runs only if its value changed and all earlier writes succeeded. For
                            // example, if the host is saved and the port write fails, the new host
                            // stays stored, the later writes are skipped and the error is shown.
                            var result = true;

                            // Changed the IP address

                            if (result && host != storageHost)
                            {
                                // A false return from the host setter stops all later writes.
                                if (!serverConfig.SetStorageHost(host))
                                {
                                    result = false;
                                }
                            }

                            // Changed the port

                            if (result && port != storagePort)
                            {
                                // The trimmed text is stored, not the parsed number. For example,
                                // "08080" passes validation as 8080 but is saved as "08080".
                                if (!serverConfig.SetStoragePort(port))
                                {
                                    result = false;
                                }
                            }

                            // Changed the storage type

                            if (result && type != storageType)
                            {
                                // The type is switched to Network only after the host and port
                                // writes have succeeded.
                                if (!storageClientConfig.SetStorageType(type))
                                {
                                    result = false;
                                }
                            }

                            // Changed the auto switch option

                            if (result && autoswitch != storageAutoSwitch)
                            {
                                // The flags are written last, so a failure in an earlier write
                                // leaves them unchanged.
                                if (!storageConfig.SetStorageAutoSwitch(autoswitch))
                                {
                                    result = false;
                                }
                            }

                            // Changed the auto save option

                            if (result && autosave != storageAutoSave)
                            {
                                if (!storageConfig.SetStorageAutoSave(autosave))
                                {
                                    result = false;
                                }
                            }

                            // Result

                            if (result)
                            {
                                // Reached only when every attempted write succeeded. The callback
                                // runs before the form closes.
                                save?.Invoke(null, EventArgs.Empty);
                                Close();
                            }
                            else
                            {
                                // Shown when any write failed. Writes made before the failure are
                                // not rolled back.
                                MessageBox.Show(
                                    Resources.Errors.ErrorStorageSave,
                                    Resources.Errors.ErrorTitle,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error
                                );
                            }
                        }
                        else
                        {
                            MessageBox.Show(
                                Resources.Errors.ErrorStoragePort,
                                Resources.Errors.ErrorTitle,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error
                            );
                        }
                    }
                    else
                    {
                        MessageBox.Show(
                            Resources.Errors.ErrorStorageHost,
                            Resources.Errors.ErrorTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                        );
                    }
                }
                else
                {
                    // No network setting differs from the loaded values, so the form closes
                    // without writing anything or calling onSave.
                    Close();
                }
            }
        }

        /// <summary>
        /// Triggered when "close" button is pressed.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Closes without writing anything. The button is also the form's CancelButton with
            // DialogResult.Cancel, so the Escape key takes the same path.
            Close();
        }

        /// <summary>
        /// Called when an radio button value is changed.
        /// </summary>
        private void RadioButton_CheckedChanged()
        {
            // Both radio buttons call this method, so one switch runs it twice: once for the
            // button being unchecked and once for the one being checked. The outcome depends only
            // on radioButtonLocal.Checked.
            if (radioButtonLocal.Checked)
            {
                textBoxHost.Enabled = false;
                textBoxPort.Enabled = false;
                buttonTest.Enabled = false;
                checkBoxAutoSwitch.Enabled = false;
                checkBoxAutoSave.Enabled = false;
            }
            else
            {
                textBoxHost.Enabled = true;
                textBoxPort.Enabled = true;
                buttonTest.Enabled = true;
                checkBoxAutoSwitch.Enabled = true;
                checkBoxAutoSave.Enabled = true;

                // When network storage is chosen, focus moves to the host box so the IP address
                // can be typed straight away.
                textBoxHost.Focus();
            }
        }

        /// <summary>
        /// Triggered when the local radio button is pressed.
        /// </summary>
        private void RadioButtonLocal_CheckedChanged(object sender, EventArgs e)
        {
            // Delegates to the shared handler, which reads the current radio state instead of the
            // sender.
            RadioButton_CheckedChanged();
        }

        /// <summary>
        /// Triggered when the remote radio button is pressed.
        /// </summary>
        private void RadioButtonRemote_CheckedChanged(object sender, EventArgs e)
        {
            // Same shared handler as the local button, so either event gives the same control
            // state.
            RadioButton_CheckedChanged();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only if it was created, and only on an explicit
            // Dispose call rather than finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base form disposes its controls and window handle after the container.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the form controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.radioButtonLocal = new RadioButton();
            this.radioButtonRemote = new RadioButton();
            this.textBoxHost = new TextBox();
            this.textBoxPort = new TextBox();
            this.labelHost = new Label();
            this.labelPort = new Label();
            this.buttonTest = new Button();
            this.buttonCancel = new Button();
            this.buttonSave = new Button();
            this.labelLocalDescription = new Label();
            this.labelNetworkDescription = new Label();
            this.labelTesting = new Label();
            this.labelLicenseRequired = new Label();
            this.checkBoxAutoSwitch = new CheckBox();
            this.checkBoxAutoSave = new CheckBox();
            this.SuspendLayout();
            //
            // radioButtonLocal
            //
            this.radioButtonLocal.AutoSize = true;
            this.radioButtonLocal.Location = new Point(26, 20);
            this.radioButtonLocal.Margin = new Padding(2);
            this.radioButtonLocal.Name = "radioButtonLocal";
            this.radioButtonLocal.Size = new Size(89, 17);
            this.radioButtonLocal.TabIndex = 1;
            this.radioButtonLocal.TabStop = true;
            this.radioButtonLocal.Text = "Local storage";
            this.radioButtonLocal.UseVisualStyleBackColor = true;
            this.radioButtonLocal.CheckedChanged += new EventHandler(this.RadioButtonLocal_CheckedChanged);
            //
            // radioButtonRemote
            //
            this.radioButtonRemote.AutoSize = true;
            this.radioButtonRemote.Location = new Point(26, 95);
            this.radioButtonRemote.Margin = new Padding(2);
            this.radioButtonRemote.Name = "radioButtonRemote";
            this.radioButtonRemote.Size = new Size(103, 17);
            this.radioButtonRemote.TabIndex = 2;
            this.radioButtonRemote.TabStop = true;
            this.radioButtonRemote.Text = "Network storage";
            this.radioButtonRemote.UseVisualStyleBackColor = true;
            this.radioButtonRemote.CheckedChanged += new EventHandler(this.RadioButtonRemote_CheckedChanged);
            //
            // textBoxHost
            //
            this.textBoxHost.Enabled = false;
            this.textBoxHost.Location = new Point(33, 197);
            this.textBoxHost.Margin = new Padding(2);
            this.textBoxHost.MaxLength = 50;
            this.textBoxHost.Name = "textBoxHost";
            this.textBoxHost.Size = new Size(161, 20);
            this.textBoxHost.TabIndex = 3;
            //
            // textBoxPort
            //
            this.textBoxPort.Enabled = false;
            this.textBoxPort.Location = new Point(197, 197);
            this.textBoxPort.Margin = new Padding(2);
            this.textBoxPort.MaxLength = 5;
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new Size(72, 20);
            this.textBoxPort.TabIndex = 4;
            //
            // labelHost
            //
            this.labelHost.AutoSize = true;
            this.labelHost.Location = new Point(33, 178);
            this.labelHost.Margin = new Padding(2, 0, 2, 0);
            this.labelHost.Name = "labelHost";
            this.labelHost.Size = new Size(57, 13);
            this.labelHost.TabIndex = 4;
            this.labelHost.Text = "IP address";
            //
            // labelPort
            //
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new Point(195, 178);
            this.labelPort.Margin = new Padding(2, 0, 2, 0);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new Size(26, 13);
            this.labelPort.TabIndex = 5;
            this.labelPort.Text = "Port";
            //
            // buttonTest
            //
            this.buttonTest.Enabled = false;
            this.buttonTest.Location = new Point(148, 225);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new Size(120, 30);
            this.buttonTest.TabIndex = 5;
            this.buttonTest.Text = "Test connection";
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Click += new EventHandler(this.ButtonTest_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(148, 352);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(120, 30);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);
            //
            // buttonSave
            //
            this.buttonSave.Location = new Point(22, 352);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(120, 30);
            this.buttonSave.TabIndex = 8;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.ButtonSave_Click);
            //
            // labelLocalDescription
            //
            this.labelLocalDescription.AutoSize = true;
            this.labelLocalDescription.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.labelLocalDescription.ForeColor = Color.Gray;
            this.labelLocalDescription.Location = new Point(44, 43);
            this.labelLocalDescription.Margin = new Padding(2, 0, 2, 0);
            this.labelLocalDescription.MaximumSize = new Size(218, 41);
            this.labelLocalDescription.MinimumSize = new Size(218, 41);
            this.labelLocalDescription.Name = "labelLocalDescription";
            this.labelLocalDescription.Size = new Size(218, 41);
            this.labelLocalDescription.TabIndex = 9;
            this.labelLocalDescription.Text = "Local description";
            //
            // labelNetworkDescription
            //
            this.labelNetworkDescription.AutoSize = true;
            this.labelNetworkDescription.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.labelNetworkDescription.ForeColor = Color.Gray;
            this.labelNetworkDescription.Location = new Point(44, 117);
            this.labelNetworkDescription.Margin = new Padding(2, 0, 2, 0);
            this.labelNetworkDescription.MaximumSize = new Size(218, 41);
            this.labelNetworkDescription.MinimumSize = new Size(218, 41);
            this.labelNetworkDescription.Name = "labelNetworkDescription";
            this.labelNetworkDescription.Size = new Size(218, 41);
            this.labelNetworkDescription.TabIndex = 10;
            this.labelNetworkDescription.Text = "Network description";
            //
            // labelTesting
            //
            this.labelTesting.AutoSize = true;
            this.labelTesting.ForeColor = Color.FromArgb(0, 192, 0);
            this.labelTesting.Location = new Point(33, 230);
            this.labelTesting.Margin = new Padding(2, 0, 2, 0);
            this.labelTesting.Name = "labelTesting";
            this.labelTesting.Size = new Size(110, 13);
            this.labelTesting.TabIndex = 11;
            this.labelTesting.Text = "Testing connection ...";
            this.labelTesting.Visible = false;
            //
            // labelLicenseRequired
            //
            this.labelLicenseRequired.AutoSize = true;
            this.labelLicenseRequired.ForeColor = Color.LightCoral;
            this.labelLicenseRequired.Location = new Point(44, 161);
            this.labelLicenseRequired.Name = "labelLicenseRequired";
            this.labelLicenseRequired.Size = new Size(85, 13);
            this.labelLicenseRequired.TabIndex = 12;
            this.labelLicenseRequired.Text = "License required";
            this.labelLicenseRequired.Visible = false;
            //
            // checkBoxAutoSwitch
            //
            this.checkBoxAutoSwitch.AutoSize = true;
            this.checkBoxAutoSwitch.CheckAlign = ContentAlignment.TopLeft;
            this.checkBoxAutoSwitch.Enabled = false;
            this.checkBoxAutoSwitch.ImageAlign = ContentAlignment.TopLeft;
            this.checkBoxAutoSwitch.Location = new Point(33, 268);
            this.checkBoxAutoSwitch.MaximumSize = new Size(231, 34);
            this.checkBoxAutoSwitch.MinimumSize = new Size(231, 34);
            this.checkBoxAutoSwitch.Name = "checkBoxAutoSwitch";
            this.checkBoxAutoSwitch.Size = new Size(231, 34);
            this.checkBoxAutoSwitch.TabIndex = 6;
            this.checkBoxAutoSwitch.Text = "Auto switch";
            this.checkBoxAutoSwitch.TextAlign = ContentAlignment.TopLeft;
            this.checkBoxAutoSwitch.UseVisualStyleBackColor = true;
            //
            // checkBoxAutoSave
            //
            this.checkBoxAutoSave.AutoSize = true;
            this.checkBoxAutoSave.CheckAlign = ContentAlignment.TopLeft;
            this.checkBoxAutoSave.Enabled = false;
            this.checkBoxAutoSave.ImageAlign = ContentAlignment.TopLeft;
            this.checkBoxAutoSave.Location = new Point(33, 309);
            this.checkBoxAutoSave.MaximumSize = new Size(231, 34);
            this.checkBoxAutoSave.MinimumSize = new Size(231, 34);
            this.checkBoxAutoSave.Name = "checkBoxAutoSave";
            this.checkBoxAutoSave.Size = new Size(231, 34);
            this.checkBoxAutoSave.TabIndex = 7;
            this.checkBoxAutoSave.Text = "Auto save";
            this.checkBoxAutoSave.TextAlign = ContentAlignment.TopLeft;
            this.checkBoxAutoSave.UseVisualStyleBackColor = true;
            //
            // StorageConfigForm
            //
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(290, 396);
            this.Controls.Add(this.checkBoxAutoSave);
            this.Controls.Add(this.checkBoxAutoSwitch);
            this.Controls.Add(this.labelLicenseRequired);
            this.Controls.Add(this.labelTesting);
            this.Controls.Add(this.labelNetworkDescription);
            this.Controls.Add(this.labelLocalDescription);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.radioButtonRemote);
            this.Controls.Add(this.radioButtonLocal);
            this.Controls.Add(this.textBoxHost);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.labelHost);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Margin = new Padding(2);
            this.MinimizeBox = false;
            this.Name = "StorageConfigForm";
            this.Text = "StorageConfigForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
