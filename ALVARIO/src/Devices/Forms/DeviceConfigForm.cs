/*
 * Lets the user view and change a card reader's sound and light settings through a reader client.
 * On the first activation it sends a version query. It then reads the configuration as
 * dash-separated entries into config and originConfig and fills the controls. Any entry the device
 * omits falls back to a default list chosen by the version. A control is enabled only when its
 * entry is found. Saving rebuilds config from the enabled controls and sends only the entries
 * missing from originConfig, counting the replies. Reset sends a single command, and Test sends
 * commands and then waits for card data or a timer. Reader callbacks are checked with
 * InvokeRequired, and every method that touches controls marshals through Invoke with the private
 * delegates at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Forms.Helpers;
using ALVARIO.Forms;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;

namespace ALVARIO.Devices.Forms
{
    /// <seealso cref="ALVARIO.Forms.ALVARIOForm" />
    internal partial class DeviceConfigForm : ALVARIOForm
    {
        #region constants

        /// <summary>
        /// Default entries for any version of three or more characters that does not start with
        /// "RD3". Each entry is a prefix followed by a value, split by GetConfigParam; for example
        /// "CLT001" with prefix "CLT" gives the suffix "001". The list is shared and static, and
        /// the code here only reads it.
        /// </summary>
        private static readonly List<string> DEFAULT_CONFIG_RD5 = new List<string>() { "BZO", "BAF", "BZL01", "BZS00", "CLT001", "RGB0000FF", "LEA00FF00", "LEGA00064", "LEL100" };
        /// <summary>
        /// Default entries for versions starting with "RD3". This list has no RGB, LEG, LEA or LEL
        /// entries, so the colour buttons and the intensity bar stay disabled for that model unless
        /// the device itself reports those entries.
        /// </summary>
        private static readonly List<string> DEFAULT_CONFIG_RD3 = new List<string>() { "BZO", "BAF", "BZL01", "BZS00", "CLT001" };

        #endregion constants

        #region fields

        /// <summary>
        /// The reader
        /// </summary>
        private readonly IRDXReaderClient reader;

        /// <summary>
        /// The device ID
        /// </summary>
        private readonly string deviceID;

        /// <summary>
        /// The application type
        /// </summary>
        private readonly AppTypes appType;

        /// <summary>
        /// The device
        /// </summary>
        private Devices.Interfaces.IDeviceBase device;

        /// <summary>
        /// The version
        /// </summary>
        private string version;

        /// <summary>
        /// The configuration
        /// </summary>
        private List<string> config;

        /// <summary>
        /// The origin configuration
        /// </summary>
        private List<string> originConfig;

        /// <summary>
        /// The count configs to save total
        /// </summary>
        private Int64 countConfigsToSaveTotal;

        /// <summary>
        /// The count configs to save success
        /// </summary>
        private Int64 countConfigsToSaveSuccess;

        /// <summary>
        /// The count configs to save fail
        /// </summary>
        private Int64 countConfigsToSaveFail;

        /// <summary>
        /// Passed into the Test button's tooltip text and used as the progress-bar timer's
        /// Interval. The card-wait timer and ProgressBarTimer_Tick use their own literal 10000
        /// instead.
        /// </summary>
        private const int TEST_DELAY_IN_SECONDS = 10;

        /// <summary>
        /// Card-wait timer for a test run, created by StartWaitingForCard. The first of Timer_Tick,
        /// Reader_DataReceived, the cancel branch of buttonTest_Click or OnClosing to run stops it,
        /// disposes it and sets it to null.
        /// </summary>
        private System.Windows.Forms.Timer timer;

        /// <summary>
        /// True while a test is waiting for a card, and it decides whether a Test click starts or
        /// cancels. It is set only inside the reply callback of the test command. Until then the
        /// Test button is kept disabled, so no second start can be sent.
        /// </summary>
        private bool testing;

        /// <summary>
        /// Time at which the countdown began; ProgressBarTimer_Tick measures the elapsed time from
        /// it.
        /// </summary>
        private DateTime progressBarStart;

        /// <summary>
        /// Timer that drives the countdown bar; ShowProgressBar creates it and HideProgressBar
        /// stops it, disposes it and sets it to null.
        /// </summary>
        private System.Windows.Forms.Timer progressBarTimer;

        /// <summary>
        /// Set when the version reply is neither Success nor CouldNotConnect. After that,
        /// HideStatus leaves Save and Reset disabled, PopulateForm enables only Test, and
        /// HasConfigChanged always reports no change, so testing asks for no confirmation.
        /// </summary>
        private bool testOnly;

        /// <summary>
        /// Guards OnActivated so the read commands go out only on the first activation, not each
        /// time the form regains focus.
        /// </summary>
        private bool isActivated;

        #endregion fields

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceConfigForm"/> class.
        /// </summary>
        /// <param name="appType">Type of the application.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="serverName">Name of the server.</param>
        /// <exception cref="ArgumentNullException">deviceID</exception>
        public DeviceConfigForm(AppTypes appType, string deviceID, string serverName = ".")
        {
            // InitializeComponent must run first, because InitializeResources and the scroll
            // handlers below set properties on the controls it creates.
            InitializeComponent();
            InitializeResources();
            this.appType = appType;
            // A null or empty ID throws before a device lookup is made or a reader client is
            // created.
            if (string.IsNullOrEmpty(deviceID))
            {
                throw new ArgumentNullException("deviceID");
            }
            this.deviceID = deviceID;
            // May be null; ReadVersion does its own lookup and handles a missing device there,
            // while this field is used later only for the reader image.
            this.device = DeviceUtils.GetDevice(deviceID);
            // Called with a null sender to place each value label under its bar's designer value
            // before any data arrives; the handlers never read sender or e.
            TrackBarBeepPowerOn_Scroll(null, EventArgs.Empty);
            TrackBarLightLength_Scroll(null, EventArgs.Empty);
            TrackBarLightIntensity_Scroll(null, EventArgs.Empty);
            TrackBarBeepReadedLength_Scroll(null, EventArgs.Empty);
            // Created last, so a throw above leaves no client behind. OnClosing disposes it, and
            // every command below goes through it.
            this.reader = ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Default, ReaderTypes.All, serverName: serverName);
        }

        #endregion constructors

        #region Protected methods

        /// <summary>
        /// Raises the <see cref="E:Activated" /> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs" /> that contains the event data.</param>
        protected override void OnActivated(EventArgs e)
        {
            // The base call runs first so Activated subscribers still fire; the read then starts
            // only once.
            base.OnActivated(e);
            if (!isActivated)
            {
                isActivated = true;
                Read();
            }
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            // Replaces the designer texts with resource strings and sets the icon; this runs
            // before the device is known, so labelReader shows the unknown-reader text until
            // PopulateTitle updates it.
            this.Icon = Resources.Assets.ALVARIO;
            this.Text = Resources.FormConfig.Caption;
            this.labelReader.Text = Resources.FormGlobal.ReaderUnknown;
            this.groupBoxLight.Text = Resources.FormConfig.GroupLight;
            this.groupBoxSound.Text = Resources.FormConfig.GroupSound;
            this.labelBeepPowerOn.Text = Resources.FormConfig.LabelBeepPowerOn;
            this.checkBoxBeepWaiting.Text = Resources.FormConfig.LabelBeepWaiting;
            this.checkBoxBeepReaded.Text = Resources.FormConfig.LabelBeepReaded;
            this.labelBeepReadedLength.Text = Resources.FormConfig.LabelBeepReadedLength;
            this.labelColorRest.Text = Resources.FormConfig.LabelColorRest;
            this.labelColorWaiting.Text = Resources.FormConfig.LabelColorWaiting;
            this.labelColorReaded.Text = Resources.FormConfig.LabelColorReaded;
            this.labelLightLength.Text = Resources.FormConfig.LabelLightLength;
            this.labelLightIntensity.Text = Resources.FormConfig.LabelLightIntensity;
            this.buttonSave.Text = Resources.FormConfig.ButtonSave;
            this.buttonReset.Text = Resources.FormConfig.ButtonReset;
            this.buttonTest.Text = Resources.FormConfig.ButtonTest;
            this.buttonExit.Text = Resources.FormConfig.ButtonExit;
            // The tooltip resource is a format string that receives TEST_DELAY_IN_SECONDS, which
            // is 10.
            this.toolTip1.SetToolTip(this.buttonTest, string.Format(Resources.FormConfig.ButtonTestTooltip, TEST_DELAY_IN_SECONDS));
        }

        /// <summary>
        /// Reads this instance.
        /// </summary>
        private void Read()
        {
            // Only starts the chain ReadVersion, Reader_ResponseReceived_Version, ReadConfig,
            // Reader_ResponseReceived_Config, PopulateForm. Each step is started from the previous
            // reply, so the calls happen in this order.
            ReadVersion();
        }

        /// <summary>
        /// Reads the version.
        /// </summary>
        private void ReadVersion()
        {
            // Stays red until PopulateTitle replaces it with the version in black or a failure
            // message takes its place.
            this.SetInfo(Resources.FormGlobal.LabelLoading, Color.Red);

            // A fresh lookup rather than the field from the constructor, so a device that has gone
            // since the form was built is caught before anything is sent.
            var device = DeviceUtils.GetDevice(this.deviceID);

            // Each early return below passes close as true, so the form closes after the user
            // dismisses the message, and nothing is sent to the reader.
            if (device == null)
            {
                this.SetInfo(Resources.DevicesConfig.ReaderDoNotExist, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ReaderDoNotExist, MessageBoxIcon.Error, true);
                return;
            }

            if (!device.IsConnected())
            {
                this.SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ReaderNotConnected, Resources.DevicesConfig.ReaderNotConnected, MessageBoxIcon.Error, true);
                return;
            }

            // Config is tested as a bit set; only devices with the Device1 flag are read, and a
            // zero result counts as unsupported.
            if ((device.Config & (Int32)DeviceConfigFlags.Device1) == 0)
            {
                this.SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ReaderUnsupported, MessageBoxIcon.Error, true);
                return;
            }

            // The version query is a single ASCII byte with no line ending, unlike the later
            // commands, which are framed as "$" plus text plus CR LF.
            byte[] data = Encoding.ASCII.GetBytes("#");

            var request = new CommandSendDataRequest(this.deviceID, data, true);

            // Returns without waiting; the reply is handed to the callback, which may run on
            // another thread, hence the Invoke checks in the methods it reaches.
            reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), Reader_ResponseReceived_Version);
        }

        /// <summary>
        /// Handles a response from reader in Read_Version.
        /// </summary>
        /// <param name="response">The response.</param>
        private void Reader_ResponseReceived_Version(byte[] response)
        {
            var responseData = new CommandSendDataResponse(response);
            if (responseData.Status == ResponseStatus.Success)
            {
                // CR and LF are removed wherever they appear, so a reply of "ABC\r\n" is stored as
                // "ABC". The version must be set before ReadConfig, because GetDefaultConfig, the
                // title and the image all depend on it.
                this.version = Encoding.ASCII.GetString(responseData.Data).Replace("\r", "").Replace("\n", "");
                ReadConfig();
                return;
            }
            // A connection failure closes the form after the message, like the checks in
            // ReadVersion.
            if (responseData.Status == ResponseStatus.CouldNotConnect)
            {
                this.SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ErrorLoadingCannotOpen + "\n\n" + responseData.Error, MessageBoxIcon.Error, true);
                return;
            }
            // Any other status keeps the form open in test-only mode: the configuration is never
            // read, and only the Test button is enabled.
            this.SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
            ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ErrorLoadingVersionError + "\n\n" + responseData.Error, MessageBoxIcon.Error);
            this.EnableTestButton();
            this.testOnly = true;
        }

        /// <summary>
        /// Enables the test button.
        /// </summary>
        private void EnableTestButton()
        {
            // Reached from a reader callback, so it re-enters itself on the UI thread through
            // Invoke before touching the button.
            if (this.InvokeRequired)
            {
                EnableTestButtonCallback d = new EnableTestButtonCallback(EnableTestButton);
                this.Invoke(d);
            }
            else
            {
                this.buttonTest.Enabled = true;
                this.buttonTest.Focus();
            }
        }

        /// <summary>
        /// Reads the configuration.
        /// </summary>
        private void ReadConfig()
        {
            // The read command is ASCII, framed with a leading "$" and a trailing CR LF, the same
            // framing the save and reset commands use.
            byte[] data = Encoding.ASCII.GetBytes("$RDS\r\n");

            var request = new CommandSendDataRequest(this.deviceID, data, true);

            reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), Reader_ResponseReceived_Config);
        }

        /// <summary>
        /// Handles a response from reader in Read_Config.
        /// </summary>
        /// <param name="response">The response.</param>
        private void Reader_ResponseReceived_Config(byte[] response)
        {
            var responseData = new CommandSendDataResponse(response);
            if (responseData.Status == ResponseStatus.Success)
            {
                // After CR and LF are removed, the reply is split on '-' and empty pieces are
                // dropped. "-BZO-CLT005-" gives "", "BZO", "CLT005", "" and then keeps ["BZO",
                // "CLT005"]. The query is lazy, so each ToList below builds its own list.
                var result = Encoding.ASCII.GetString(responseData.Data).Replace("\r", "").Replace("\n", "").Split('-').Where(x => x != "");
                this.config = result.ToList();
                // A separate list from config, so SaveConfig can replace config while originConfig
                // keeps what the device reported for the change check.
                this.originConfig = result.ToList();
                PopulateForm();
            }
            else
            {
                // On a failed read both lists are emptied, so the controls are filled from the
                // model defaults alone. This is only a warning and the form stays open, unlike the
                // version failures.
                this.PopulateTitle();
                this.config = new List<string>();
                this.originConfig = new List<string>();
                PopulateForm();
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingConfig, Resources.DevicesConfig.ErrorLoadingConfigError + "\n\n" + responseData.Error, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Populates the title.
        /// </summary>
        private void PopulateTitle()
        {
            // Can be reached from the config callback directly as well as through PopulateForm, so
            // it marshals itself.
            if (this.InvokeRequired)
            {
                PopulateTitleCallback d = new PopulateTitleCallback(PopulateTitle);
                this.Invoke(d);
                return;
            }

            // When GetDeviceTitle gives null or empty, labelReader keeps its current text, which
            // at first is the unknown-reader resource.
            string title = FormHelpers.GetDeviceTitle(this.version);
            if (!string.IsNullOrEmpty(title))
            {
                this.labelReader.Text = title;
            }

            this.SetInfo(Resources.FormGlobal.LabelVersion + ": " + version, Color.Black);
        }

        /// <summary>
        /// Populates the form.
        /// </summary>
        private void PopulateForm()
        {
            // Invoke blocks the reader thread until the whole fill has finished on the UI thread,
            // so the callback that called it goes on only after the controls hold the new values.
            if (this.InvokeRequired)
            {
                var d = new PopulateFormCallback(PopulateForm);
                this.Invoke(d);
                return;
            }

            this.PopulateTitle();

            // The image is replaced only when one is found for this device and version; otherwise
            // the previous picture stays.
            var image = FormHelpers.GetDeviceImage(device, version);
            if (image != null)
            {
                this.pictureBoxReader.Image = image;
            }

            // Both fill methods only ever enable controls, never disable them. After
            // DisableFormItems, a control whose entry is missing from both the device list and the
            // defaults stays disabled.
            this.PopulateSoundForm();

            this.PopulateLightForm();

            // In test-only mode Save and Reset keep their current state. That is their
            // designer-disabled state, because nothing enables them on this path.
            if (this.testOnly)
            {
                this.buttonTest.Enabled = true;
                this.buttonTest.Focus();
            }

            else
            {
                // Save, Reset and Test are enabled even when no settings control was enabled by
                // the fill methods.
                this.buttonSave.Enabled = true;
                this.buttonReset.Enabled = true;
                this.buttonTest.Enabled = true;
                this.buttonSave.Focus();
            }
        }

        /// <summary>
        /// Populates the light form.
        /// </summary>
        private void PopulateLightForm()
        {
            // Each colour entry's suffix is read as hex with "#" in front and converted by
            // ColorConverter. For example, "RGB00FF00" becomes "#00FF00", which is R 0, G 255, B
            // 0. The button's BackColor then holds the colour until SaveConfig reads it back.
            ColorConverter cc = new ColorConverter();

            string colorRestHex;
            bool exists = this.GetConfigParam("RGB", out colorRestHex);
            if (exists)
            {
                this.buttonColorRest.Enabled = true;
                this.buttonColorRest.BackColor = (Color)cc.ConvertFromString("#" + colorRestHex);
            }

            string colorWaitingHex;
            exists = this.GetConfigParam("LEG", out colorWaitingHex);
            if (exists)
            {
                this.buttonColorWaiting.Enabled = true;
                this.buttonColorWaiting.BackColor = (Color)cc.ConvertFromString("#" + colorWaitingHex);
            }

            string colorReadedHex;
            exists = this.GetConfigParam("LEA", out colorReadedHex);
            if (exists)
            {
                this.buttonColorReaded.Enabled = true;
                this.buttonColorReaded.BackColor = (Color)cc.ConvertFromString("#" + colorReadedHex);
            }

            string suffix;
            int numValue;

            // The light length accepts 1 to 255, matching the bar's range, and any other or
            // unparsable suffix becomes 1; for example, "CLT005" sets the bar to 5.
            exists = this.GetConfigParam("CLT", out suffix);
            if (exists)
            {
                this.trackBarLightLength.Enabled = true;
                this.labelTrackBarLightLength.ForeColor = Color.Blue;
                if (int.TryParse(suffix, out numValue) && numValue >= 1 && numValue <= 255)
                {
                    this.trackBarLightLength.Value = numValue;
                }
                else
                {
                    this.trackBarLightLength.Value = 1;
                }
            }
            // Runs whether or not the entry was found, so the value label always moves to the
            // bar's current position.
            TrackBarLightLength_Scroll(null, EventArgs.Empty);

            exists = this.GetConfigParam("LEL", out suffix);
            if (exists)
            {
                this.trackBarLightIntensity.Enabled = true;
                this.labelTrackBarLightIntensity.ForeColor = Color.Blue;
                // The device value is shown inverted: bar = 255 - value. "LEL100" puts the bar at
                // 155, and SaveConfig writes 255 - 155 = 100 back, so it still sends "LEL100". An
                // out-of-range suffix puts the bar at 155, the same as a stored 100.
                if (int.TryParse(suffix, out numValue) && numValue >= 0 && numValue <= 255)
                {
                    this.trackBarLightIntensity.Value = 255 - numValue;
                }
                else
                {
                    this.trackBarLightIntensity.Value = 255 - 100;
                }
            }
            TrackBarLightIntensity_Scroll(null, EventArgs.Empty);
        }

        /// <summary>
        /// Populates the sound form.
        /// </summary>
        private void PopulateSoundForm()
        {
            string suffix;
            int numValue;

            // The power-on beep accepts 0 to 99, matching the bar; other suffixes become 0. For
            // example, "BZS00" leaves the bar at 0.
            var exists = this.GetConfigParam("BZS", out suffix);
            if (exists)
            {
                this.trackBarBeepPowerOn.Enabled = true;
                this.labelTrackBarBeepPowerOn.ForeColor = Color.Blue;
                if (int.TryParse(suffix, out numValue) && numValue >= 0 && numValue <= 99)
                {
                    this.trackBarBeepPowerOn.Value = numValue;
                }
                else
                {
                    this.trackBarBeepPowerOn.Value = 0;
                }
            }
            TrackBarBeepPowerOn_Scroll(null, EventArgs.Empty);

            // The prefix "BA" matches the first entry that starts with those two letters, such as
            // "BAF" with suffix "F". Only "F" unchecks the box; "O" and any other suffix check it.
            exists = this.GetConfigParam("BA", out suffix);
            if (exists)
            {
                this.checkBoxBeepWaiting.Enabled = true;
                if (suffix == "O")
                {
                    this.checkBoxBeepWaiting.Checked = true;
                }
                else if (suffix == "F")
                {
                    this.checkBoxBeepWaiting.Checked = false;
                }
                else
                {
                    this.checkBoxBeepWaiting.Checked = true;
                }
            }

            // Each prefix is looked up in the device list and then in the defaults before the next
            // prefix is tried. BZF unchecks the box, and BZO or BZP checks it. A device "BZP" can
            // therefore be shadowed by a default "BZO", which gives the same checked result.
            exists = this.GetConfigParam("BZF", out suffix);
            if (exists)
            {
                this.checkBoxBeepReaded.Enabled = true;
                this.checkBoxBeepReaded.Checked = false;
            }

            else
            {
                exists = this.GetConfigParam("BZO", out suffix);
                if (exists)
                {
                    this.checkBoxBeepReaded.Enabled = true;
                    this.checkBoxBeepReaded.Checked = true;
                }

                else
                {
                    exists = this.GetConfigParam("BZP", out suffix);
                    if (exists)
                    {
                        this.checkBoxBeepReaded.Enabled = true;
                        this.checkBoxBeepReaded.Checked = true;
                    }
                }
            }

            // Accepts 1 to 99, matching the bar's range; other suffixes become 1, so "BZL01" gives
            // 1.
            exists = this.GetConfigParam("BZL", out suffix);
            if (exists)
            {
                this.trackBarBeepReadedLength.Enabled = true;
                this.labelTrackBarBeepReadedLength.ForeColor = Color.Blue;
                if (int.TryParse(suffix, out numValue) && numValue >= 1 && numValue <= 99)
                {
                    this.trackBarBeepReadedLength.Value = numValue;
                }
                else
                {
                    this.trackBarBeepReadedLength.Value = 1;
                }
            }

            // Overrides the enable above, so the length bar is usable only while the beep checkbox
            // is checked.
            this.trackBarBeepReadedLength.Enabled = this.checkBoxBeepReaded.Checked;

            this.TrackBarBeepReadedLength_Scroll(null, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the configuration parameter.
        /// </summary>
        /// <param name="paramPrefix">The parameter prefix.</param>
        /// <param name="suffix">The suffix.</param>
        /// <returns></returns>
        private bool GetConfigParam(string paramPrefix, out string suffix)
        {
            // Null whenever the method returns false.
            suffix = null;

            // try to read params from reader
            foreach (var item in this.config)
            {
                // A starts-with test: the first entry beginning with the prefix wins, and the rest
                // of it becomes the suffix. "CLT001" with "CLT" gives "001", and an entry equal to
                // the prefix gives "".
                if (item.IndexOf(paramPrefix) == 0)
                {
                    suffix = item.Substring(paramPrefix.Length, item.Length - paramPrefix.Length);
                    return true;
                }
            }

            // try to read params from default config
            foreach (var item in GetDefaultConfig())
            {
                // Reached only when no device entry matched, so the device's own values always
                // take priority over the model defaults.
                if (item.IndexOf(paramPrefix) == 0)
                {
                    suffix = item.Substring(paramPrefix.Length, item.Length - paramPrefix.Length);
                    return true;
                }
            }

            // Only false when neither list has the prefix, which always happens when config is
            // empty and the version is null or shorter than three characters.
            return false;
        }

        /// <summary>
        /// Shows the message box.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="text">The text.</param>
        /// <param name="icon">The icon.</param>
        private void ShowMessageBox(string caption, string text, MessageBoxIcon icon, bool close = false)
        {
            // Invoke blocks the calling reader thread until the user dismisses the box, so a
            // callback does not go on until the message is closed.
            if (this.InvokeRequired)
            {
                ShowMessageBoxCallback d = new ShowMessageBoxCallback(ShowMessageBox);
                this.Invoke(d, new object[] { caption, text, icon, close });
            }
            else
            {
                MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
                if (close)
                {
                    // Closing after the message lets the user read why before OnClosing disposes
                    // the reader client.
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonColorRest control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void ButtonColorRest_Click(object sender, EventArgs e)
        {
            // All three colour buttons share ButtonColorChange, which edits the clicked button's
            // BackColor in place.
            ButtonColorChange(this.buttonColorRest);
        }

        /// <summary>
        /// Handles the Click event of the buttonColorWaiting control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void ButtonColorWaiting_Click(object sender, EventArgs e)
        {
            ButtonColorChange(this.buttonColorWaiting);
        }

        /// <summary>
        /// Handles the Click event of the buttonColorReaded control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void ButtonColorReaded_Click(object sender, EventArgs e)
        {
            ButtonColorChange(this.buttonColorReaded);
        }

        /// <summary>
        /// Buttons the color change.
        /// </summary>
        /// <param name="button">The button.</param>
        private void ButtonColorChange(Button button)
        {
            this.buttonSave.Focus();
            // The dialog opens at the button's current colour, and Cancel leaves it unchanged; the
            // BackColor is the only place the chosen colour is kept.
            this.colorDialog1.Color = button.BackColor;
            if (this.colorDialog1.ShowDialog() == DialogResult.OK)
            {
                button.BackColor = this.colorDialog1.Color;
            }
            this.buttonSave.Focus();
        }

        /// <summary>
        /// Save configuration to reader.
        /// </summary>
        private void SaveConfig()
        {
            // Replaces config with entries built from the enabled controls in a fixed order; a
            // disabled control adds nothing. Callers must run this before DisableFormItems, or the
            // list would come out empty.
            this.config = new List<string>();

            if (this.trackBarBeepPowerOn.Enabled)
            {
                // Two digits at least: a bar value of 5 becomes "BZS05".
                this.config.Add("BZS" + this.NumberToConfigString(this.trackBarBeepPowerOn.Value, 2));
            }
            if (this.checkBoxBeepWaiting.Enabled)
            {
                this.config.Add("BA" + (this.checkBoxBeepWaiting.Checked ? "O" : "F"));
            }
            if (this.checkBoxBeepReaded.Enabled)
            {
                // Writes only "BZO" or "BZF", even when the device reported "BZP". The length
                // entry is added whenever the checkbox is enabled, using the bar's value even
                // while the bar is disabled.
                this.config.Add("BZ" + (this.checkBoxBeepReaded.Checked ? "O" : "F"));
                this.config.Add("BZL" + this.NumberToConfigString(this.trackBarBeepReadedLength.Value, 2));
            }
            if (this.buttonColorRest.Enabled)
            {
                // Six hex digits: R 0, G 255, B 0 becomes "RGB00FF00".
                this.config.Add("RGB" + this.ColorToConfigString(this.buttonColorRest.BackColor));
            }
            if (this.buttonColorWaiting.Enabled)
            {
                this.config.Add("LEG" + this.ColorToConfigString(this.buttonColorWaiting.BackColor));
            }
            if (this.buttonColorReaded.Enabled)
            {
                this.config.Add("LEA" + this.ColorToConfigString(this.buttonColorReaded.BackColor));
            }
            if (this.trackBarLightLength.Enabled)
            {
                // Three digits: a bar value of 5 becomes "CLT005".
                this.config.Add("CLT" + this.NumberToConfigString(this.trackBarLightLength.Value, 3));
            }
            if (this.trackBarLightIntensity.Enabled)
            {
                // Turns the inverted bar back into the device value: a bar value of 155 becomes
                // "LEL100".
                this.config.Add("LEL" + this.NumberToConfigString(255 - this.trackBarLightIntensity.Value, 3));
            }
        }

        /// <summary>
        /// Determines whether [has configuration changed].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [has configuration changed]; otherwise, <c>false</c>.
        /// </returns>
        private bool HasConfigChanged()
        {
            // In test-only mode there is no read configuration to compare against, so testing
            // never asks for confirmation.
            if (this.testOnly)
            {
                return false;
            }

            // Has the side effect of replacing config with the values from the controls.
            this.SaveConfig();

            // Removes one match for each original entry, so only built entries the device did not
            // report are left. With origin [BZS00, CLT001] and built [BZS00, CLT005], [CLT005] is
            // left and the method returns true. Entries that exist only in the origin never count.
            var result = this.config.Select(x => x).ToList();

            foreach (var item in this.originConfig)
            {
                if (result.Contains(item))
                {
                    result.Remove(item);
                }
            }

            return result.Count > 0;
        }

        /// <summary>
        /// Handles the Click event of the buttonSave control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            // Must come before DisableFormItems, because SaveConfig includes only enabled
            // controls.
            this.SaveConfig();

            this.SetInfo(Resources.FormConfig.LabelSaving, Color.Red);

            this.DisableFormItems();

            // Uses the same difference as HasConfigChanged: only the changed or new entries are
            // sent.
            var result = this.config.Select(x => x).ToList();

            foreach (var item in this.originConfig)
            {
                if (result.Contains(item))
                {
                    result.Remove(item);
                }
            }

            // The counters are set before any command goes out, so every reply is compared against
            // the final total.
            this.countConfigsToSaveTotal = result.Count;
            this.countConfigsToSaveSuccess = 0;
            this.countConfigsToSaveFail = 0;

            if (this.countConfigsToSaveTotal > 0)
            {
                // Sends one command per changed entry, for example "$CLT005\r\n". Replies may
                // arrive on other threads at overlapping times, which is why the counters use
                // Interlocked.
                foreach (var item in result)
                {
                    byte[] data = Encoding.ASCII.GetBytes("$" + item + "\r\n");

                    var request = new CommandSendDataRequest(this.deviceID, data, true);

                    reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), Reader_ResponseReceived_Save);
                }
            }
            else
            {
                // Nothing differed, so the form is filled again to re-enable the controls disabled
                // above, and success is reported without contacting the reader.
                this.PopulateForm();
                ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveSuccess, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// /// Handles a response from reader in ButtonSave_Click_Save.
        /// </summary>
        /// <param name="response">The response.</param>
        private void Reader_ResponseReceived_Save(byte[] response)
        {
            var responseData = new CommandSendDataResponse(response);
            // NoResponse counts as a success, the same as in the reset handler.
            if (responseData.Status == ResponseStatus.Success || responseData.Status == ResponseStatus.NoResponse)
            {
                System.Threading.Interlocked.Increment(ref this.countConfigsToSaveSuccess);
            }
            else
            {
                System.Threading.Interlocked.Increment(ref this.countConfigsToSaveFail);
            }

            var total = this.countConfigsToSaveTotal;
            var success = System.Threading.Interlocked.Read(ref this.countConfigsToSaveSuccess);
            var fail = System.Threading.Interlocked.Read(ref this.countConfigsToSaveFail);

            // Only the reply that brings success plus fail up to the total reports the result. For
            // example, with three commands, two successes and one failure, the third reply shows
            // the partial message.
            if (total == success + fail)
            {
                this.PopulateForm();

                if (total == success)
                {
                    // Only a full success moves originConfig to the saved values; after a partial
                    // or failed save the old origin stays, so the next save sends every differing
                    // entry again.
                    this.originConfig = this.config.Select(x => x).ToList();
                    ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveSuccess, MessageBoxIcon.Information);
                }

                else if (success > 0)
                {
                    ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSavePartial, MessageBoxIcon.Information);
                }

                else
                {
                    ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveFail, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Numbers to configuration string.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <param name="countOfNumbers">The count of numbers.</param>
        /// <returns></returns>
        private string NumberToConfigString(int number, int countOfNumbers)
        {
            // Pads with leading zeros up to the given count but never shortens: (5, 3) gives "005"
            // and (255, 2) gives "255".
            var result = number.ToString();

            while (result.Length < countOfNumbers)
            {
                result = "0" + result;
            }

            return result;
        }

        /// <summary>
        /// Colors to configuration string.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        private string ColorToConfigString(Color color)
        {
            // Each byte is written as uppercase hex and padded to two digits, so R 10 becomes "0A"
            // and the result is always six characters. The alpha channel is dropped.
            var hexR = color.R.ToString("X");
            if (hexR.Length == 1)
            {
                hexR = "0" + hexR;
            }
            var hexG = color.G.ToString("X");
            if (hexG.Length == 1)
            {
                hexG = "0" + hexG;
            }
            var hexB = color.B.ToString("X");
            if (hexB.Length == 1)
            {
                hexB = "0" + hexB;
            }
            return hexR + hexG + hexB;
        }

        /// <summary>
        /// Handles the Click event of the buttonReset control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonReset_Click(object sender, EventArgs e)
        {
            // Anything but Yes leaves the form and the device untouched.
            if (DialogResult.Yes == MessageBox.Show(Resources.FormConfig.ConfirmResetText, Resources.FormConfig.ConfirmResetTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
            {
                // Run before the controls are disabled. If the reset fails, the reply handler
                // fills the form from this list, so the user's unsent edits reappear.
                this.SaveConfig();

                this.SetInfo(Resources.FormConfig.LabelReseting, Color.Red);

                this.DisableFormItems();

                // One command with no arguments, framed like the others with "$" and CR LF.
                byte[] data = Encoding.ASCII.GetBytes("$DEF\r\n");

                var request = new CommandSendDataRequest(this.deviceID, data, true);

                reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), Reader_ResponseReceived_Reset);
            }
        }

        /// <summary>
        /// /// Handles a response from reader in ButtonReset_Click.
        /// </summary>
        /// <param name="response">The response.</param>
        private void Reader_ResponseReceived_Reset(byte[] response)
        {
            var resultData = new CommandSendDataResponse(response);

            if (resultData.Status == ResponseStatus.Success || resultData.Status == ResponseStatus.NoResponse)
            {
                // After a reset the controls are filled from the model defaults alone.
                // originConfig is cleared, so the next save sends every value. If the version is
                // null or shorter than three characters, the defaults are empty and every control
                // stays disabled.
                this.config = new List<string>();
                this.originConfig = new List<string>();
                this.PopulateForm();
                ShowMessageBox(Resources.DevicesConfig.ReaderReset, Resources.DevicesConfig.ReaderResetSuccess, MessageBoxIcon.Information);
            }
            else
            {
                // originConfig is kept, so the next save still compares against what the device
                // last reported.
                this.PopulateForm();
                ShowMessageBox(Resources.DevicesConfig.ReaderReset, Resources.DevicesConfig.ReaderResetFail + "\n\n" + resultData.Error, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonTest control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void buttonTest_Click(object sender, EventArgs e)
        {
            // The same button starts a test when none is running and cancels the running one
            // otherwise; ShowStatus and HideStatus switch its text to match.
            if (!this.testing)
            {
                var doTest = true;
                // Disabled at once so a second click cannot send the start commands twice.
                // ShowStatus enables it again when the wait begins, and the No answer below
                // enables it too.
                this.buttonTest.Enabled = false;

                // Warns that the test runs on what the device holds, not on unsaved edits; the
                // check also rebuilds config from the controls.
                if (this.HasConfigChanged())
                {
                    if (DialogResult.Yes != MessageBox.Show(Resources.FormConfig.ConfirmTestText, Resources.FormConfig.ConfirmTestTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                    {
                        doTest = false;
                        this.buttonTest.Enabled = true;
                    }
                }

                if (doTest)
                {
                    // First sends a device-configuration request for this single ID and ignores
                    // its reply, then sends "$G" followed by the padded number;
                    // NumberToConfigString(20, 3) makes it "$G020\r\n".
                    var rDeviceListRequest = new CommandSetDevicesConfigRequest(new string[] { this.deviceID });

                    reader.SendCommand(Commands.SetDevicesConfiguration, rDeviceListRequest.SerializeAsByteArray(), (byte[] configResponse) =>
                    {
                        byte[] data = Encoding.ASCII.GetBytes("$G" + this.NumberToConfigString(20, 3) + "\r\n");

                        var request = new CommandSendDataRequest(this.deviceID, data, true);

                        // The reply's status is not checked: once any reply arrives, the wait
                        // starts. testing is set on the callback thread, while the UI calls below
                        // marshal themselves.
                        reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), (byte[] response) =>
                        {
                            testing = true;
                            this.ShowStatus(Resources.FormConfig.StatusTest);
                            this.ShowProgressBar();
                            this.StartWaitingForCard();
                            return;
                        });
                        return;
                    });
                }
            }
            else
            {
                // The local name holds a flag, true when the version starts with "RD3"; it picks
                // "$G001\r\n" for those versions and "$G000\r\n" for the rest.
                var version = this.version != null && this.version.IndexOf("RD3") == 0;
                var data = Encoding.ASCII.GetBytes("$G00" + (version ? "1" : "0") + "\r\n");
                var request = new CommandSendDataRequest(this.deviceID, data, true);
                // The cleanup runs only after the reply arrives; until then the data handler stays
                // subscribed and the wait timer keeps running.
                reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), delegate (byte[] response)
                {
                    this.reader.DataReceived -= Reader_DataReceived;
                    this.timer?.Stop();
                    this.timer?.Dispose();
                    this.timer = null;
                    this.testing = false;
                    this.HideStatus();
                    this.HideProgressBar();
                });
            }
        }

        /// <summary>
        /// Starts the waiting for card.
        /// </summary>
        private void StartWaitingForCard()
        {
            // Called from a reader reply callback, and a WinForms timer needs the UI thread, so
            // the method first re-enters itself there.
            if (this.InvokeRequired)
            {
                var d = new StartWaitingForCardCallback(StartWaitingForCard);
                this.Invoke(d);
                return;
            }

            // Removing before adding keeps the handler subscribed at most once, even after
            // repeated tests.
            reader.DataReceived -= Reader_DataReceived;
            reader.DataReceived += Reader_DataReceived;

            // Any earlier timer is stopped and disposed before a new one replaces it, so only one
            // timeout can fire.
            this.timer?.Stop();
            this.timer?.Dispose();
            this.timer = null;
            this.timer = new System.Windows.Forms.Timer();
            this.timer.Tick += Timer_Tick;
            // 10000 ms, ten seconds without card data, ends the test through Timer_Tick.
            this.timer.Interval = 10000;
            this.timer.Enabled = true;
            this.timer.Start();
        }

        /// <summary>
        /// Handles the Tick event of the timer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timeout path undoes what StartWaitingForCard set up and resets the UI without
            // showing a message; it runs on the UI thread, where the WinForms timer raises Tick.
            this.reader.DataReceived -= Reader_DataReceived;
            this.timer.Stop();
            this.timer.Dispose();
            this.timer = null;
            this.testing = false;
            this.HideStatus();
            this.HideProgressBar();
        }

        /// <summary>
        /// Handles the DataReceived event of the reader control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataEventArgs"/> instance containing the event data.</param>
        private void Reader_DataReceived(object sender, DataEventArgs e)
        {
            // Unsubscribing first means data arriving while the message box below is open is not
            // handled again.
            this.reader.DataReceived -= Reader_DataReceived;

            this.timer?.Stop();
            this.timer?.Dispose();
            this.timer = null;

            this.testing = false;
            this.HideStatus();
            this.HideProgressBar();

            // The raw bytes received are shown as ASCII text.
            MessageBox.Show(Encoding.ASCII.GetString(e.Data), Resources.FormConfig.ReadDataBoxTitle);
        }

        /// <summary>
        /// Sets the information.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="color">The color.</param>
        private void SetInfo(string text, Color color)
        {
            // Called from reader callbacks as well as the UI thread, so it marshals before
            // changing the label.
            if (this.InvokeRequired)
            {
                var d = new SetInfoCallback(SetInfo);
                this.Invoke(d, new object[] { text, color });
            }
            else
            {
                this.labelInfo.Text = text;
                this.labelInfo.ForeColor = color;
            }
        }

        /// <summary>
        /// Disables the form items.
        /// </summary>
        private void DisableFormItems()
        {
            // Disables every settings control and the Save, Reset and Test buttons, and greys the
            // value labels. The Cancel button is left enabled, so the form can still be closed
            // while waiting. PopulateForm later re-enables only what the entries allow.
            if (this.InvokeRequired)
            {
                var d = new DisableFormItemsCallback(DisableFormItems);
                this.Invoke(d);
            }
            else
            {
                this.trackBarBeepPowerOn.Enabled = false;
                this.checkBoxBeepWaiting.Enabled = false;
                this.checkBoxBeepReaded.Enabled = false;
                this.trackBarBeepReadedLength.Enabled = false;

                this.buttonColorRest.Enabled = false;
                this.buttonColorWaiting.Enabled = false;
                this.buttonColorReaded.Enabled = false;
                this.trackBarLightLength.Enabled = false;
                this.trackBarLightIntensity.Enabled = false;

                this.buttonSave.Enabled = false;
                this.buttonReset.Enabled = false;
                this.buttonTest.Enabled = false;

                this.labelTrackBarBeepPowerOn.ForeColor = Color.DarkGray;
                this.labelTrackBarBeepReadedLength.ForeColor = Color.DarkGray;
                this.labelTrackBarLightIntensity.ForeColor = Color.DarkGray;
                this.labelTrackBarLightLength.ForeColor = Color.DarkGray;
            }
        }

        /// <summary>
        /// Gets the default configuration.
        /// </summary>
        /// <returns></returns>
        private List<string> GetDefaultConfig()
        {
            // The version decides the defaults: null or shorter than three characters gives a new
            // empty list, a start of "RD3" gives the RD3 list, and anything else gives the RD5
            // list.
            if (!string.IsNullOrEmpty(this.version) &&
                this.version.Length >= 3)
            {
                if (this.version.IndexOf("RD3") == 0)
                {
                    return DEFAULT_CONFIG_RD3;
                }
                else
                {
                    return DEFAULT_CONFIG_RD5;
                }
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Handles the CheckedChanged event of the checkBoxBeepReaded control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void CheckBoxBeepReaded_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the length bar and its value label in step with the checkbox; it also fires
            // when PopulateSoundForm changes Checked, which is why that method re-applies the
            // bar's Enabled afterwards.
            if (this.checkBoxBeepReaded.Checked)
            {
                this.trackBarBeepReadedLength.Enabled = true;
                this.labelTrackBarBeepReadedLength.ForeColor = Color.Blue;
            }
            else
            {
                this.trackBarBeepReadedLength.Enabled = false;
                this.labelTrackBarBeepReadedLength.ForeColor = Color.DarkGray;
            }
        }

        /// <summary>
        /// Sets the label of track bar.
        /// </summary>
        /// <param name="trackBar">The track bar.</param>
        /// <param name="label">The label.</param>
        /// <param name="text">The text.</param>
        private void SetLabelOfTrackBar(TrackBar trackBar, Label label, string text)
        {
            // Places the label under the value position. With a bar width of 104, pxForValue =
            // (104 - 78) / 2 = 13. For the 0..99 power-on bar at 50, newValue = round(50 / 0.99 *
            // 0.78) = 39, so X = 255 + 13 + 39 minus half the label width. Value is used without
            // subtracting Minimum.
            var widthLabel = 78;
            var pxForValue = (trackBar.Width - widthLabel) / 2;
            var newValue = (int)Math.Round((trackBar.Value / ((trackBar.Maximum - trackBar.Minimum) / 100F)) * (widthLabel / 100F));
            // The text is set before the position is computed, so the half-width used belongs to
            // the new text.
            label.Text = text;
            label.Location = new Point(trackBar.Location.X + pxForValue + newValue - (label.Width / 2), label.Location.Y);
        }

        /// <summary>
        /// Handles the Scroll event of the trackBarBeepPowerOn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void TrackBarBeepPowerOn_Scroll(object sender, EventArgs e)
        {
            // The value is written with an "s" suffix, so 5 is shown as "5s".
            string text = String.Format("{0:0}s", this.trackBarBeepPowerOn.Value);
            this.SetLabelOfTrackBar(this.trackBarBeepPowerOn, this.labelTrackBarBeepPowerOn, text);
        }

        /// <summary>
        /// Handles the Scroll event of the trackBarBeepReadedLength control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void TrackBarBeepReadedLength_Scroll(object sender, EventArgs e)
        {
            // The value is divided by ten, so 15 is shown as "1.5s", with the decimal separator of
            // the current culture.
            string text = String.Format("{0:0.0}s", this.trackBarBeepReadedLength.Value / 10F); ;
            this.SetLabelOfTrackBar(this.trackBarBeepReadedLength, this.labelTrackBarBeepReadedLength, text);
        }

        /// <summary>
        /// Handles the Scroll event of the trackBarLightLength control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void TrackBarLightLength_Scroll(object sender, EventArgs e)
        {
            // Shows the bar value with an "s" suffix, the same format as the power-on beep.
            string text = String.Format("{0:0}s", this.trackBarLightLength.Value);
            this.SetLabelOfTrackBar(this.trackBarLightLength, this.labelTrackBarLightLength, text);
        }

        /// <summary>
        /// Handles the Scroll event of the trackBarLightIntensity control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void TrackBarLightIntensity_Scroll(object sender, EventArgs e)
        {
            // Shows the bar's position, not the stored number; a stored "LEL100" shows as "155".
            string text = String.Format("{0:0}", this.trackBarLightIntensity.Value);
            this.SetLabelOfTrackBar(this.trackBarLightIntensity, this.labelTrackBarLightIntensity, text);
        }

        /// <summary>
        /// Handles the Click event of the buttonExit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonExit_Click(object sender, EventArgs e)
        {
            // Closes on the UI thread. OnClosing then stops any running test and disposes the
            // reader client.
            if (this.InvokeRequired)
            {
                var d = new CloseCallback(Close);
                this.Invoke(d);
                return;
            }
            this.Close();
        }

        /// <summary>
        /// Shows the status.
        /// </summary>
        /// <param name="text">The text.</param>
        private void ShowStatus(string text)
        {
            // Turns the Test button into a cancel button and disables Save and Reset for the
            // length of the test.
            if (this.InvokeRequired)
            {
                var d = new ShowStatusCallback(ShowStatus);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                this.labelStatus.Text = text;
                this.labelStatus.Visible = true;
                this.buttonSave.Enabled = false;
                this.buttonReset.Enabled = false;
                this.buttonTest.Text = Resources.FormConfig.ButtonCancel;
                this.buttonTest.Enabled = true;
            }
        }

        /// <summary>
        /// Hides the status.
        /// </summary>
        private void HideStatus()
        {
            // Restores the Test button's text but leaves its Enabled state alone. Save and Reset
            // come back only outside test-only mode, where they were never enabled.
            if (this.InvokeRequired)
            {
                var d = new HideStatusCallback(HideStatus);
                this.Invoke(d);
            }
            else
            {
                this.labelStatus.Text = string.Empty;
                this.labelStatus.Visible = false;
                if (!testOnly)
                {
                    this.buttonSave.Enabled = true;
                    this.buttonReset.Enabled = true;
                }

                this.buttonTest.Text = Resources.FormConfig.ButtonTest;
            }
        }

        /// <summary>
        /// Shows the progress bar.
        /// </summary>
        private void ShowProgressBar()
        {
            if (this.InvokeRequired)
            {
                var d = new ShowProgressBarCallback(ShowProgressBar);
                this.Invoke(d);
            }
            else
            {
                // Starts full at 100 and counts down as ProgressBarTimer_Tick measures the elapsed
                // time.
                this.progressBarTest.Value = 100;
                this.progressBarTest.Visible = true;

                this.progressBarStart = DateTime.Now;
                // A new timer is created on each call; HideProgressBar is the only place that
                // stops and releases it.
                this.progressBarTimer = new Timer();
                this.progressBarTimer.Tick += ProgressBarTimer_Tick;
                this.progressBarTimer.Interval = TEST_DELAY_IN_SECONDS;
                this.progressBarTimer.Enabled = true;
                this.progressBarTimer.Start();
            }
        }

        /// <summary>
        /// Handles the Tick event of the progressBarTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ProgressBarTimer_Tick(object sender, EventArgs e)
        {
            var milliseconds = 10000; // 10 segundos
            var time = DateTime.Now - progressBarStart;
            // Each 100 ms of elapsed time (10000 / 100) is one step down from 100. At 2340 ms,
            // round(23.4) = 23, so the bar shows 77, and from 10 s on it reaches 0.
            double stepMilliseconds = Math.Round(time.TotalMilliseconds / (milliseconds / 100));
            int newValue = 100 - ((int)stepMilliseconds);
            // The clamps keep the value inside the bar's range, since setting Value outside
            // Minimum..Maximum throws.
            if (newValue < progressBarTest.Minimum)
            {
                newValue = progressBarTest.Minimum;
            }

            if (newValue > progressBarTest.Maximum)
            {
                newValue = progressBarTest.Maximum;
            }

            this.progressBarTest.Value = newValue;
        }

        /// <summary>
        /// Hides the progress bar.
        /// </summary>
        private void HideProgressBar()
        {
            // Can be reached from the cancel reply callback, so it marshals before touching the
            // bar and its timer.
            if (this.InvokeRequired)
            {
                var d = new HideStatusCallback(HideProgressBar);
                this.Invoke(d);
            }
            else
            {
                this.progressBarTest.Visible = false;

                // Stopping and disposing the timer here ends the ticks, so the bar is not updated
                // after it is hidden.
                this.progressBarTimer?.Stop();
                this.progressBarTimer?.Dispose();
                this.progressBarTimer = null;
            }
        }

        #endregion Private methods

        #region callbacks

        /// <summary>
        /// Class CloseCallback
        /// </summary>
        private delegate void CloseCallback();

        /// <summary>
        /// Populates the disable form items callback.
        /// </summary>
        private delegate void DisableFormItemsCallback();

        /// <summary>
        /// Enables the test button callback.
        /// </summary>
        private delegate void EnableTestButtonCallback();

        /// <summary>
        /// Class HideProgressBarCallback
        /// </summary>
        private delegate void HideProgressBarCallback();

        /// <summary>
        /// Class HideStatusCallback
        /// </summary>
        private delegate void HideStatusCallback();

        /// <summary>
        /// Populates the form callback.
        /// </summary>
        private delegate void PopulateFormCallback();

        /// <summary>
        /// Populates the title callback.
        /// </summary>
        private delegate void PopulateTitleCallback();

        /// <summary>
        /// Sets the information callback.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="color">The color.</param>
        private delegate void SetInfoCallback(string text, Color color);

        /// <summary>
        /// Shows the message box callback.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="text">The text.</param>
        /// <param name="icon">The icon.</param>
        private delegate void ShowMessageBoxCallback(string caption, string text, MessageBoxIcon icon, bool close);

        /// <summary>
        /// Class ShowProgressBarCallback
        /// </summary>
        private delegate void ShowProgressBarCallback();

        /// <summary>
        /// Class ShowStatusCallback
        /// </summary>
        private delegate void ShowStatusCallback(string text);

        /// <summary>
        /// Starts the waiting for card callback.
        /// </summary>
        private delegate void StartWaitingForCardCallback();

        #endregion callbacks

        /// <summary>
        /// Raises the <see cref="E:Closing" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.ComponentModel.CancelEventArgs" /> that contains the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Stops a pending card wait and resets the status and bar before the client goes away,
            // so no timeout tick runs after closing.
            this.timer?.Stop();
            this.timer?.Dispose();
            this.timer = null;
            this.HideStatus();
            this.HideProgressBar();
            // Disposed before the base call; every later send through this client would use a
            // disposed object.
            this.reader.Dispose();
            base.OnClosing(e);
        }
    }
}
