/*
 * Reads a device's firmware version over a reader client, shows it, and reflashes the device from
 * either an online catalog download or a local file. On first activation the form checks the
 * device and sends "#"; the reply fills the title, image and version label and reveals the tabs.
 * The online path checks the catalog, downloads into the temp folder and sends "$DFU\r\n"; the
 * file path sends the same command for a chosen file. Both reply callbacks run the flash through
 * Dfu.FlashDfuAsync using the device's vendor and product IDs, then recreate the reader client and
 * read the version again. Reader replies may arrive off the UI thread, so every UI-touching
 * callback marshals itself with Invoke.
 */
using Programming = ALVARIO.Devices.Programming;
using Dfu = ALVARIO.Devices.Programming.Dfu;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Models = ALVARIO.Devices.Models;
using Interfaces = ALVARIO.Devices.Interfaces;
using Forms = ALVARIO.Devices.Forms;
using Resources = ALVARIO.Devices.Forms.Resources;
using ALVARIO.Devices.Forms.Helpers;
using ALVARIO.Devices.Helpers;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;

namespace ALVARIO.Devices.Forms
{
    /// <summary>
    /// Device firmware form class.
    /// </summary>
    internal partial class DeviceFirmwareForm : Form
    {
        #region Fields

        /// <summary>
        /// Not readonly because a successful flash replaces it with a fresh client from the factory
        /// before the version is reread.
        /// </summary>
        private IRDXReaderClient reader;
        private readonly string serverName;
        private readonly string deviceID;
        private readonly AppTypes appType;
        /// <summary>
        /// Looked up once in the constructor; PopulateForm uses it for the image, and both flash
        /// callbacks read its VendorId and ProductId.
        /// </summary>
        private Interfaces.IDeviceBase device;
        /// <summary>
        /// Device reply to "#" with CR and LF stripped; set by both version callbacks and parsed by
        /// the catalog helper during the online check.
        /// </summary>
        private string version;

        /// <summary>
        /// Set only when the online check finds a version that is not the latest; cleared at the
        /// start of every check, and read by the online update handler and its DFU callback to
        /// rebuild the same temp file path.
        /// </summary>
        private Models.FirmwareVersion latestFirmware;

        /// <summary>
        /// Guards OnActivated so the initial device read happens once, not each time the form
        /// regains focus.
        /// </summary>
        private bool isActivated;
        
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeviceFirmwareForm(AppTypes appType, string deviceID, string serverName = ".")
        {
            // Must run before InitializeResources, which writes text into controls created here.
            InitializeComponent();
            InitializeResources();
            this.serverName = serverName;
            this.appType = appType;
            // Validation happens after the UI is built but before any device lookup or client
            // creation; both null and empty IDs throw.
            if (String.IsNullOrEmpty(deviceID)) { throw new ArgumentNullException("deviceID"); }
            this.deviceID = deviceID;
            this.device = DeviceUtils.GetDevice(deviceID);
            // The same factory call is repeated after each successful flash, so any change to
            // these arguments belongs in both places.
            this.reader = ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Default, ReaderTypes.All, serverName);
        }

        #endregion

        #region Methods

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Activated fires every time the window is focused; without the flag each focus would
            // send another version request.
            if (!isActivated)
            {
                isActivated = true;
                Read();
            }
        }

        /// <summary>
        /// Initialize resources.
        /// </summary>
        private void InitializeResources()
        {
            this.Icon = Forms.Resources.Assets.ALVARIO;
            this.Text = Resources.FormFirmware.Caption;
            labelReader.Text = Forms.Resources.FormGlobal.ReaderUnknown;
            tabPageOnline.Text = Forms.Resources.FormFirmware.TabOnline;
            tabPageFromFile.Text = Forms.Resources.FormFirmware.TabFromFile;
            buttonOnlineCheck.Text = Forms.Resources.FormFirmware.ButtonCheck;
            labelFileTitle.Text = Forms.Resources.FormFirmware.FirmwareFileTitle;
            buttonFileSelect.Text = Forms.Resources.FormFirmware.ButtonSelectFile;
            buttonOnlineUpdate.Text = Forms.Resources.FormFirmware.ButtonUpdate;
            buttonFileUpdate.Text = Forms.Resources.FormFirmware.ButtonUpdate;
            buttonExit.Text = Forms.Resources.FormFirmware.ButtonExit;
            // Clears the designer placeholder so the label stays empty until the first online
            // check.
            labelNewVersion.Text = "";
        }

        /// <summary>
        /// Read the first values from a device.
        /// </summary>
        private void Read()
        {
            ReadVersion();
        }

        /// <summary>
        /// Read the firmware version from a device.
        /// </summary>
        private void ReadVersion()
        {
            // Shown in red while loading; PopulateTitle later replaces it in black once a version
            // arrives.
            SetInfo(Forms.Resources.FormGlobal.LabelLoading, Color.Red);
            // check the device
            var device = DeviceUtils.GetDevice(deviceID);
            // Checks run in order: device exists, device connected, Device3 flag set; each failure
            // shows an error and closes the form via ShowMessageBox with close set to true.
            if (device == null)
            {
                SetInfo(Forms.Resources.DevicesConfig.ReaderDoNotExist, Color.Red);
                ShowMessageBox(Forms.Resources.DevicesConfig.ErrorLoadingVersion, Forms.Resources.DevicesConfig.ReaderDoNotExist, MessageBoxIcon.Error, true);
                return;
            }
            if (!device.IsConnected())
            {
                SetInfo(Forms.Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                ShowMessageBox(Forms.Resources.DevicesConfig.ReaderNotConnected, Forms.Resources.DevicesConfig.ReaderNotConnected, MessageBoxIcon.Error, true);
                return;
            }
            // check the device config
            if ((device.Config & (int)ALVARIO.Devices.Enums.DeviceConfigFlags.Device3) == 0)
            {
                SetInfo(Forms.Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                ShowMessageBox(Forms.Resources.DevicesConfig.ErrorLoadingVersion, Forms.Resources.DevicesConfig.ReaderUnsupported, MessageBoxIcon.Error, true);
                return;
            }
            // build command
            var command = Encoding.ASCII.GetBytes("#");
            // The reply is handled asynchronously by Reader_ResponseReceived_Version, which fills
            // the form and reveals the tabs.
            var request = new CommandSendDataRequest(deviceID, command, true);
            // send command
            reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), Reader_ResponseReceived_Version);
        }

        /// <summary>
        /// Re-read the firmware version from a device.
        /// </summary>
        private void ReloadVersion()
        {
            // build command
            var command = Encoding.ASCII.GetBytes("#");
            // Same request as ReadVersion but without the device checks; its callback only
            // refreshes the title and version label and ignores failures.
            var request = new CommandSendDataRequest(deviceID, command, true);
            // send command
            reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), Reader_ResponseReceived_VersionSimple);
        }

        /// <summary>
        /// Reader_ResponseReceived_Version method.
        /// </summary>
        private void Reader_ResponseReceived_Version(byte[] response)
        {
            // This callback does not marshal itself; each UI helper it calls checks
            // InvokeRequired, so it may run on any thread.
            var resp = new CommandSendDataResponse(response);
            if (resp.Status == ResponseStatus.Success)
            {
                // Strips line breaks from the reply, so data "X 1.0\r\n" is stored as "X 1.0".
                version = Encoding.ASCII.GetString(resp.Data).Replace("\r", "").Replace("\n", "");
                PopulateTitle();
                PopulateForm();
                // This is the only path that makes the tabs visible, so a failed first read leaves
                // no update controls on screen.
                PopulateTabs();
            }
            else if (resp.Status == ResponseStatus.CouldNotConnect)
            {
                SetInfo(Forms.Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                // Connection failure closes the form after the message; the reader's error text is
                // appended below a blank line.
                ShowMessageBox(Forms.Resources.DevicesConfig.ErrorLoadingVersion, Forms.Resources.DevicesConfig.ErrorLoadingCannotOpen + "\n\n" + resp.Error, MessageBoxIcon.Error, true);
            }
            else
            {
                SetInfo(Forms.Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                // Other failures pass close as false, so the form stays open but with the tabs
                // still hidden.
                ShowMessageBox(Forms.Resources.DevicesConfig.ErrorLoadingVersion, Forms.Resources.DevicesConfig.ErrorLoadingVersionError + "\n\n" + resp.Error, MessageBoxIcon.Error, false);
            }
        }

        /// <summary>
        /// Reader_ResponseReceived_VersionSimple method.
        /// </summary>
        private void Reader_ResponseReceived_VersionSimple(byte[] response)
        {
            var resp = new CommandSendDataResponse(response);
            if (resp.Status == ResponseStatus.Success)
            {
                // Updates version and title only; the image and tabs are left as the first read
                // set them.
                version = Encoding.ASCII.GetString(resp.Data).Replace("\r", "").Replace("\n", "");
                PopulateTitle();
            }
        }

        #region Configuration

        /// <summary>
        /// PopulateTitle delegate.
        /// </summary>
        private delegate void PopulateTitleCallback();

        /// <summary>
        /// PopulateTitle method.
        /// </summary>
        private void PopulateTitle()
        {
            if (this.InvokeRequired)
            {
                var d = new PopulateTitleCallback(PopulateTitle);
                // Invoke is synchronous, so the caller continues only after the label has been
                // updated on the UI thread.
                this.Invoke(d);
            }
            else
            {
                string title = FormHelpers.GetDeviceTitle(version);
                // An empty title keeps whatever labelReader already shows, initially the
                // unknown-reader text.
                if (!String.IsNullOrEmpty(title)) { labelReader.Text = title; }
                // Turns the info label black with the version appended, replacing the red loading
                // text.
                SetInfo(Forms.Resources.FormGlobal.LabelVersion + ": " + version, Color.Black);
            }
        }

        /// <summary>
        /// PopulateForm delegate.
        /// </summary>
        private delegate void PopulateFormCallback();

        /// <summary>
        /// PopulateForm method.
        /// </summary>
        private void PopulateForm()
        {
            if (this.InvokeRequired)
            {
                var d = new PopulateFormCallback(PopulateForm);
                this.Invoke(d);
            }
            else
            {
                // Refreshes the title again, so on the first read the title is set twice, once
                // here and once from the callback.
                PopulateTitle();
                Image image = FormHelpers.GetDeviceImage(device, version);
                // A null image leaves the picture box unchanged.
                if (image != null) { pictureBoxReader.Image = image; }
                
            }
        }

        /// <summary>
        /// PopulateTabs delegate.
        /// </summary>
        private delegate void PopulateTabsCallback();

        /// <summary>
        /// PopulateTabs method.
        /// </summary>
        private void PopulateTabs()
        {
            if (this.InvokeRequired)
            {
                var d = new PopulateTabsCallback(PopulateTabs);
                this.Invoke(d);
            }
            else
            {
                // The tab control is hidden in the designer and is shown only here.
                tabControl1.Visible = true;
            }
        }

        /// <summary>
        /// ShowMessageBox delegate.
        /// </summary>
        private delegate void ShowMessageBoxCallback(String caption, String text, MessageBoxIcon icon, bool close);

        /// <summary>
        /// ShowMessageBox method.
        /// </summary>
        private void ShowMessageBox(String caption, String text, MessageBoxIcon icon, bool close = false)
        {
            if (this.InvokeRequired)
            {
                var d = new ShowMessageBoxCallback(ShowMessageBox);
                this.Invoke(d, new object[] { caption, text, icon, close });
            }
            else
            {
                MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
                // Closing happens only after the modal box is dismissed, so the user always sees
                // the error first.
                if (close) { this.Close(); }
            }
        }

        /// <summary>
        /// SetInfo delegate.
        /// </summary>
        private delegate void SetInfoCallback(String text, Color color);

        /// <summary>
        /// SetInfo method.
        /// </summary>
        private void SetInfo(String text, Color color)
        {
            if (this.InvokeRequired)
            {
                var d = new SetInfoCallback(SetInfo);
                this.Invoke(d, new object[] { text, color });
            }
            else
            {
                labelInfo.Text = text;
                labelInfo.ForeColor = color;
            }
        }

        /// <summary>
        /// ButtonOnlineCheck_Click method.
        /// </summary>
        private void ButtonOnlineCheck_Click(object sender, EventArgs e)
        {
            // Resets the online tab to a clean state: hides the old report, update button and
            // progress bar, and blocks repeat checks until a result is shown.
            this.Cursor = Cursors.WaitCursor;
            textBoxOnlineReport.Visible = false;

            labelNewVersion.Text = Resources.FormFirmware.FirmwareCheckInProgress;
            buttonOnlineUpdate.Visible = false;
            progressBarOnline.Visible = false;
            buttonOnlineCheck.Enabled = false;
            latestFirmware = null;
            try
            {
                // Both parsed parts must be non-empty and the device name must be a key in
                // FIRMWARE_LINKS; otherwise the check reports that no firmware is available.
                String deviceName = FirmwareCatalogHelper.ParseDeviceNameFromSharpString(version);
                String firmwareVersion = FirmwareCatalogHelper.ParseFirmwareVersionFromSharpString(version);
                if (!String.IsNullOrEmpty(deviceName) && !String.IsNullOrEmpty(firmwareVersion) && Configuration.FIRMWARE_LINKS.ContainsKey(deviceName))
                {
                    // The mapped value, not the device name, is the key used to look up the
                    // catalog entry.
                    String company = Configuration.FIRMWARE_LINKS[deviceName];
                    Models.FirmwareCatalog links = null;
                    try
                    {
                        // Blocks the UI thread until the catalog loads; any load failure is
                        // swallowed and leaves links null, which is reported as a catalog error
                        // below.
                        links = Task.Run(async () => { return await FirmwareCatalogHelper.LoadFirmwareCatalogAsync(); }).Result;
                    }
                    catch { }
                    this.Cursor = Cursors.Default;
                    if (links != null)
                    {
                        if (links.TryGetValue(company, out Models.DeviceFirmware firmware))
                        {
                            // When the device version counts as latest per IsLatestFirmware, no
                            // update is offered and latestFirmware stays null.
                            if (FirmwareCatalogHelper.IsLatestFirmware(firmwareVersion, firmware.Latest.Version))
                            {
                                labelNewVersion.Text = String.Format(Resources.FormFirmware.FirmwareIsLatest, firmware.Latest.Version);
                                buttonOnlineCheck.Enabled = true;
                            }
                            else
                            {
                                labelNewVersion.Text = String.Format(Resources.FormFirmware.FirmwareAvailableVersion, firmware.Latest.Version);
                                buttonOnlineCheck.Enabled = true;
                                // Storing the entry is what lets ButtonOnlineUpdate_Click proceed;
                                // it is shown together with the update button.
                                latestFirmware = firmware.Latest;
                                buttonOnlineUpdate.Visible = true;
                            }
                        }
                        else // no firmware
                        {
                            labelNewVersion.Text = Resources.FormFirmware.NoFirmwareAvailable;
                            buttonOnlineCheck.Enabled = true;
                        }
                    }
                    else // catalog exception
                    {
                        labelNewVersion.Text = Resources.FormFirmware.NoFirmwareException;
                        buttonOnlineCheck.Enabled = true;
                    }
                }
                else // no firmware
                {
                    this.Cursor = Cursors.Default;
                    labelNewVersion.Text = Resources.FormFirmware.NoFirmwareAvailable;
                    buttonOnlineCheck.Enabled = true;
                }
            }
            catch { labelNewVersion.Text = Resources.FormFirmware.FirmwareUnexpectedException; buttonOnlineCheck.Enabled = true; }
        }

        /// <summary>
        /// ButtonOnlineUpdate_Click method.
        /// </summary>
        private void ButtonOnlineUpdate_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            textBoxOnlineReport.Visible = false;

            // Both buttons stay disabled after this method returns on the success path; only the
            // DFU callback re-enables them.
            buttonOnlineCheck.Enabled = false;
            buttonOnlineUpdate.Enabled = false;
            progressBarOnline.Value = 0;
            progressBarOnline.Visible = true;
            try
            {
                // Requires a stored catalog entry with both a file name and a URL; otherwise the
                // same no-file error as a failed download is shown.
                if (latestFirmware != null && !String.IsNullOrEmpty(latestFirmware.File) && !String.IsNullOrEmpty(latestFirmware.Url))
                {
                    // Progress runs 25 before download, 50 after the temp file is written, then 75
                    // and 100 in the DFU callback.
                    progressBarOnline.Value = 25;
                    byte[] firmware = Task.Run(async () => { return await FirmwareCatalogHelper.DownloadFirmwareAsync(latestFirmware.Url); }).Result;
                    // Only the file-name part of the catalog path is kept, so File "fw/v2.bin"
                    // becomes v2.bin in the temp folder; the callback rebuilds the identical path
                    // from latestFirmware.
                    String temp = Path.Combine(Path.GetTempPath(), Path.GetFileName(latestFirmware.File));
                    if (firmware != null && firmware.Length > 0)
                    {
                        // Overwrites any earlier file of the same name in the temp folder.
                        File.WriteAllBytes(temp, firmware);
                        progressBarOnline.Value = 50;

                        // build command
                        var command = Encoding.ASCII.GetBytes("$DFU\r\n");
                        // The flash starts only if the device answers this command with success,
                        // in Reader_ResponseReceived_OnlineDfu.
                        var request = new CommandSendDataRequest(deviceID, command, true);
                        // send command
                        reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), Reader_ResponseReceived_OnlineDfu);

                    }
                    else
                    {
                        this.Cursor = Cursors.Default;
                        progressBarOnline.Visible = false;
                        buttonOnlineCheck.Enabled = true;
                        buttonOnlineUpdate.Enabled = true;
                        MessageBox.Show(Resources.FormFirmware.FirmwareUpdateNoFileDesc, Resources.FormFirmware.FirmwareUpdateNoFileTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    this.Cursor = Cursors.Default;
                    progressBarOnline.Visible = false;
                    buttonOnlineCheck.Enabled = true;
                    buttonOnlineUpdate.Enabled = true;
                    MessageBox.Show(Resources.FormFirmware.FirmwareUpdateNoFileDesc, Resources.FormFirmware.FirmwareUpdateNoFileTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch 
            {
                // Every failure path restores the same state: normal cursor, hidden progress bar,
                // both buttons enabled, and one error box.
                this.Cursor = Cursors.Default;
                progressBarOnline.Visible = false;
                buttonOnlineCheck.Enabled = true;
                buttonOnlineUpdate.Enabled = true;
                MessageBox.Show(Resources.FormFirmware.FirmwareUpdateNoFileDesc, Resources.FormFirmware.FirmwareUpdateNoFileTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reader_ResponseReceived_OnlineDfu delegate
        /// </summary>
        private delegate void Reader_ResponseReceived_OnlineDfuCallback(byte[] response);

        /// <summary>
        /// Reader_ResponseReceived_OnlineDfu method.
        /// </summary>
        private void Reader_ResponseReceived_OnlineDfu(byte[] response)
        {
            if (this.InvokeRequired)
            {
                var d = new Reader_ResponseReceived_OnlineDfuCallback(Reader_ResponseReceived_OnlineDfu);
                // The reply may arrive on a reader thread; the whole handler reruns on the UI
                // thread with the same bytes.
                this.Invoke(d, new object[] { response });
            }
            else
            {
                var dfuResponse = new CommandSendDataResponse(response);
                if (dfuResponse.Status == ResponseStatus.Success)
                {
                    progressBarOnline.Value = 75;
                    String temp = Path.Combine(Path.GetTempPath(), Path.GetFileName(latestFirmware.File));
                    // Blocks the UI thread for the whole flash; the 120000 argument is passed
                    // unchanged to FlashDfuAsync.
                    Dfu.DfuResult dfu = Task.Run(async () => { return await Dfu.FlashDfuAsync(device.VendorId, device.ProductId, temp, 120000); }).Result;

                    this.Cursor = Cursors.Default;
                    if (dfu.Success)
                    {
                        progressBarOnline.Value = 100;
                        // Hiding the update button prevents flashing the same image again until
                        // another check offers it.
                        buttonOnlineUpdate.Visible = false;
                        labelNewVersion.Text = String.Format(Resources.FormFirmware.FirmwareUpdatedVersion, latestFirmware.Version);
                        // Pauses before a new reader client is created and the version is reread.
                        Thread.Sleep(2000);

                        // Refresh the state of the reader.
                        reader = ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Default, ReaderTypes.All, serverName);

                        // Sent through the new client; its reply updates only the title and
                        // version label via Reader_ResponseReceived_VersionSimple.
                        ReloadVersion();

                        MessageBox.Show(Resources.FormFirmware.FirmwareUpdateSuccess, Resources.FormFirmware.FirmwareUpdateTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        textBoxOnlineReport.Visible = true;
                        // The DFU report lines are shown one per line in the read-only box on
                        // failure.
                        textBoxOnlineReport.Text = String.Join(Environment.NewLine, dfu.Report);
                        MessageBox.Show(Resources.FormFirmware.FirmwareUpdateFailed, Resources.FormFirmware.FirmwareUpdateTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // Runs after both flash outcomes, so the buttons are released whether the
                    // flash succeeded or not.
                    progressBarOnline.Visible = false;
                    buttonOnlineCheck.Enabled = true;
                    buttonOnlineUpdate.Enabled = true;
                }
                else
                {
                    this.Cursor = Cursors.Default;
                    // A failed reply to the DFU command means no flash was attempted; the temp
                    // file is left in place.
                    MessageBox.Show(Resources.FormFirmware.FirmwareUpdateDfuFailed, Resources.FormFirmware.FirmwareUpdateTitleError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    progressBarOnline.Visible = false;
                    buttonOnlineCheck.Enabled = true;
                    buttonOnlineUpdate.Enabled = true;
                }
            }
        }

        /// <summary>
        /// ButtonFileSelect_Click method.
        /// </summary>
        private void ButtonFileSelect_Click(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog();
            // Uses the current path text as the starting folder when present, otherwise the C
            // drive root.
            ofd.InitialDirectory = String.IsNullOrEmpty(textBoxFilePath.Text) ? "C:\\" : textBoxFilePath.Text;
            // Filter string pairs a label with a pattern, separated by bars, with .bin files
            // listed first.
            ofd.Filter = Resources.FormFirmware.FilterBinFiles + " (*.bin)|*.bin|" + Resources.FormFirmware.FilterAllFiles + " (*.*)|*.*";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                var file = ofd.FileName;
                // Setting the text raises TextChanged, which reveals the update button.
                textBoxFilePath.Text = file;
            }
        }

        /// <summary>
        /// TextBoxFilePath_TextChanged method.
        /// </summary>
        private void TextBoxFilePath_TextChanged(object sender, EventArgs e)
        {
            // The update button appears only while the path is non-empty; clearing a stale report
            // keeps results from being tied to a different file.
            buttonFileUpdate.Visible = !String.IsNullOrEmpty(textBoxFilePath.Text);
            textBoxFileReport.Visible = false;
        }

        /// <summary>
        /// ButtonFileUpdate_Click method.
        /// </summary>
        private void ButtonFileUpdate_Click(object sender, EventArgs e)
        {
            // Checked before any controls are locked, so a missing file leaves the tab fully
            // usable.
            if (!File.Exists(textBoxFilePath.Text))
            {
                MessageBox.Show(Resources.FormFirmware.FirmwareUpdateFileNotExistDesc, Resources.FormFirmware.FirmwareUpdateNoFileTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.Cursor = Cursors.WaitCursor;
            // Path box, select and update buttons stay disabled until the DFU callback releases
            // them.
            textBoxFilePath.Enabled = false;
            buttonFileSelect.Enabled = false;
            textBoxFileReport.Visible = false;
            buttonFileUpdate.Enabled = false;
            progressBarFile.Value = 0;
            progressBarFile.Visible = true;

            // Progress jumps straight to 50 here, then 75 and 100 in
            // Reader_ResponseReceived_FileDfu.
            progressBarFile.Value = 50;
            // build command
            var command = Encoding.ASCII.GetBytes("$DFU\r\n");
            var request = new CommandSendDataRequest(deviceID, command, true);
            // send command
            reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), Reader_ResponseReceived_FileDfu);
        }

        /// <summary>
        /// Reader_ResponseReceived_FileDfu delegate
        /// </summary>
        private delegate void Reader_ResponseReceived_FileDfuCallback(byte[] response);

        /// <summary>
        /// Reader_ResponseReceived_FileDfu method.
        /// </summary>
        private void Reader_ResponseReceived_FileDfu(byte[] response)
        {
            if (this.InvokeRequired)
            {
                var d = new Reader_ResponseReceived_FileDfuCallback(Reader_ResponseReceived_FileDfu);
                this.Invoke(d, new object[] { response });
            }
            else
            {
                var dfuResponse = new CommandSendDataResponse(response);
                if (dfuResponse.Status == ResponseStatus.Success)
                {
                    progressBarFile.Value = 75;
                    // The path is read again when the reply arrives; the path box is disabled
                    // meanwhile, so it is the same file that was checked.
                    String temp = textBoxFilePath.Text;
                    Dfu.DfuResult dfu = Task.Run(async () => { return await Dfu.FlashDfuAsync(device.VendorId, device.ProductId, temp, 120000); }).Result;

                    this.Cursor = Cursors.Default;
                    if (dfu.Success)
                    {
                        progressBarFile.Value = 100;
                        Thread.Sleep(2000);
                        // Unlike the online path, the success message is shown before the reader
                        // client is recreated and the version reread.
                        MessageBox.Show(Resources.FormFirmware.FirmwareUpdateSuccess, Resources.FormFirmware.FirmwareUpdateTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);

                        // Refresh the state of the reader.
                        reader = ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Default, ReaderTypes.All, serverName);

                        ReloadVersion();
                    }
                    else
                    {
                        textBoxFileReport.Visible = true;
                        textBoxFileReport.Text = String.Join(Environment.NewLine, dfu.Report);
                        MessageBox.Show(Resources.FormFirmware.FirmwareUpdateFailed, Resources.FormFirmware.FirmwareUpdateTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // Runs after both flash outcomes and restores the three file controls locked
                    // in ButtonFileUpdate_Click.
                    progressBarFile.Visible = false;
                    buttonFileUpdate.Enabled = true;
                    buttonFileSelect.Enabled = true;
                    textBoxFilePath.Enabled = true;
                }
                else
                {
                    this.Cursor = Cursors.Default;
                    MessageBox.Show(Resources.FormFirmware.FirmwareUpdateDfuFailed, Resources.FormFirmware.FirmwareUpdateTitleError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    progressBarFile.Visible = false;
                    buttonFileUpdate.Enabled = true;
                    buttonFileSelect.Enabled = true;
                    textBoxFilePath.Enabled = true;
                }
            }
        }

        /// <summary>
        /// ButtonExit_Click method.
        /// </summary>
        private void ButtonExit_Click(object sender, EventArgs e)
        {
            // buttonExit also has DialogResult.Cancel, so when the form is shown modally the click
            // closes it even without this call.
            if (this.InvokeRequired)
            {
                var d = new CloseCallback(Close);
                this.Invoke(d);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Close delegate.
        /// </summary>
        private delegate void CloseCallback();

        /// <summary>
        /// OnClosing method.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Only forwards to the base class; closing is never cancelled here.
            base.OnClosing(e);
        }

        #endregion

        #endregion
    }
}
