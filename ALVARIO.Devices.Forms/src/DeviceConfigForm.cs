/*
 * Runs a WinForms dialog that reads and writes the settings of one reader device through an
 * asynchronous reader client. Loading is a chain of callbacks: the first activation sends a
 * version query, its reply triggers a settings query, and that reply fills the sound and light
 * controls. Settings are handled as dash-separated text entries that begin with a short prefix;
 * missing entries fall back to per-model default lists. Saving sends only the entries that differ
 * from the last known device state, one command per entry, and counts the replies. A separate test
 * mode listens for card data until a timeout or a cancel click, with a status label and a
 * countdown bar.
 */
using ALVARIO.Devices.Forms.Helpers;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ALVARIO.Devices.Forms
{
    internal partial class DeviceConfigForm : ALVARIO.Forms.ALVARIOForm
    {
        /// <summary>
        /// Client created at the end of the constructor and disposed in OnClosing; every device
        /// command and the DataReceived test hook go through it.
        /// </summary>
        private readonly IRDXReaderClient reader;
        private readonly string deviceID;
        private readonly AppTypes appType;

        /// <summary>
        /// Looked up once in the constructor and passed to the image helper; ReadVersion does its
        /// own fresh lookup instead of reusing this.
        /// </summary>
        private IDeviceBase device = null;
        /// <summary>
        /// Version reply with CR and LF removed; null until the first reply arrives. It picks the
        /// title, the image, the default list and the test-cancel command.
        /// </summary>
        private string version;
        /// <summary>
        /// Settings entries the controls are populated from, later replaced by the entries
        /// SaveConfig rebuilds from the controls.
        /// </summary>
        private List<string> config = null;
        /// <summary>
        /// Entries as last read from or confirmed on the device; save and change detection send or
        /// count only entries not found here.
        /// </summary>
        private List<string> originConfig = null;

        /// <summary>
        /// Fallback entries for any version of three or more characters that does not start with
        /// "RD3"; GetConfigParam looks here only after the device's own entries.
        /// </summary>
        private static readonly List<string> DEFAULT_CONFIG_RD5 = new List<string>() { "BZO", "BAF", "BZL01", "BZS00", "CLT001", "RGB0000FF", "LEA00FF00", "LEGA00064", "LEL100" };
        private static readonly List<string> DEFAULT_CONFIG_RD3 = new List<string>() { "BZO", "BAF", "BZL01", "BZS00", "CLT001" };

        private const string ConstCR = "\r\n";

        /// <summary>
        /// Progress of a multi-entry save; the reply callbacks update the success and failure
        /// counts with Interlocked and compare their sum to the total.
        /// </summary>
        long countConfigsToSaveTotal = 0, countConfigsToSaveSuccess = 0, countConfigsToSaveFail = 0;

        /// <summary>
        /// Length of the card wait in test mode, also shown in the test button's tooltip and used
        /// to scale the countdown bar.
        /// </summary>
        private const int TEST_DELAY_IN_SECONDS = 10;
        /// <summary>
        /// One-shot wait timer for test mode; it is stopped, disposed and set to null on timeout,
        /// on card data, on cancel and on closing.
        /// </summary>
        private System.Windows.Forms.Timer timer;
        /// <summary>
        /// True while the test is waiting for a card; it makes the next test button click cancel
        /// instead of start.
        /// </summary>
        private bool testing = false;

        /// <summary>
        /// Start time the countdown bar measures elapsed time against, so the bar's position does
        /// not depend on how many ticks have run.
        /// </summary>
        private DateTime progressBarStart;
        System.Windows.Forms.Timer progressBarTimer;

        /// <summary>
        /// Flag that indicates if user can do only testing of device (this is when reading of device version failed)
        /// </summary>
        private bool testOnly = false;

        /// <summary>
        /// The designer controls must exist before resources set their texts, so
        /// InitializeComponent runs first; an empty deviceID throws only after that. The four
        /// Scroll calls position the value labels for the designer's default values before any
        /// device data arrives.
        /// </summary>
        public DeviceConfigForm(Reader.Shared.AppTypes appType, string deviceID, string serverName = ".")
        {
            this.InitializeComponent();
            this.InitializeResources();

            this.appType = appType;
            if (string.IsNullOrEmpty(deviceID))
                throw new ArgumentNullException(nameof(deviceID));
            this.deviceID = deviceID;
            this.device = DeviceUtils.GetDevice(deviceID);

            TrackBarBeepPowerOn_Scroll(null, System.EventArgs.Empty);
            TrackBarLightLength_Scroll(null, System.EventArgs.Empty);
            TrackBarLightIntensity_Scroll(null, System.EventArgs.Empty);
            TrackBarBeepReadedLength_Scroll(null, System.EventArgs.Empty);

            // The client is built last, so a thrown ArgumentNullException leaves no client to
            // dispose.
            this.reader = Reader.Client.ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Http, ReaderTypes.Any, serverName);
        }

        /// <summary>
        /// Indicates that form is loaded and activated.
        /// </summary>
        private bool isActivated;

        /// <summary>
        /// Activated fires each time the window regains focus; the flag makes the device read run
        /// only on the first activation.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (!this.isActivated)
            {
                this.isActivated = true;

                this.Read();
            }
        }

        /// <summary>
        /// Replaces the designer's placeholder texts with localized strings; the tooltip text is
        /// formatted with the test wait length in seconds.
        /// </summary>
        private void InitializeResources()
        {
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

            this.toolTip1.SetToolTip(this.buttonTest, String.Format(Resources.FormConfig.ButtonTestTooltip, TEST_DELAY_IN_SECONDS));
        }

        /// <summary>
        /// Entry point of the load chain; ReadConfig and PopulateForm run later from reply
        /// callbacks, not from here.
        /// </summary>
        private void Read()
        {
            // First: Reading version
            this.ReadVersion();
        }

        /// <summary>
        /// Each failure branch shows a message box with close set to true, so the form closes and
        /// no command is sent. The device must exist, be connected and have bit 0 of Config set
        /// before the version query is sent.
        /// </summary>
        private void ReadVersion()
        {
            this.SetInfo(Resources.FormGlobal.LabelLoading, Color.Red);

            var device = DeviceUtils.GetDevice(deviceID);
            if (device == null)
            {
                this.SetInfo(Resources.DevicesConfig.ReaderDoNotExist, Color.Red);
                this.ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ReaderDoNotExist, MessageBoxIcon.Error, true);
            }
            else if (!device.IsConnected())
            {
                this.SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                this.ShowMessageBox(Resources.DevicesConfig.ReaderNotConnected, Resources.DevicesConfig.ReaderNotConnected, MessageBoxIcon.Error, true);
            }
            else if ((device.Config & 1) == 0)
            {
                this.SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                this.ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ReaderUnsupported, MessageBoxIcon.Error, true);
            }
            else
            {
                // The version query is the single "#" character with no CR LF, unlike the "$"
                // commands later in this class.
                byte[] data = Encoding.ASCII.GetBytes("#");

                // Send command
                var request = new CommandSendDataRequest(this.deviceID, data, true);
                this.reader.SendCommand(Commands.CommandConfig, request.SerializeAsByteArray(), Reader_ResponseReceived_Version);
            }
        }

        /// <summary>
        /// May run off the UI thread, so every UI change below goes through the Invoke-based
        /// helpers. A generic failure keeps the form open in test-only mode, while
        /// ItemCouldNotBeOpened closes it.
        /// </summary>
        private void Reader_ResponseReceived_Version(byte[] response)
        {
            var commandResponse = new CommandSendDataResponse(response);

            if (commandResponse.Status == ResponseStatus.OK)
            {
                // Line breaks are stripped so the version can be compared by prefix and shown on
                // one line.
                this.version = Encoding.ASCII.GetString(commandResponse.Data).Replace("\r", "").Replace("\n", "");

                // Second: Reading config
                this.ReadConfig();
            }
            else if (commandResponse.Status == ResponseStatus.ItemCouldNotBeOpened)
            {
                this.SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                this.ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ErrorLoadingCannotOpen + "\n\n" + commandResponse.Error, MessageBoxIcon.Error, true);
            }
            else
            {
                this.SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                this.ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ErrorLoadingVersionError + "\n\n" + commandResponse.Error, MessageBoxIcon.Error);
                this.EnableTestButton();
                this.testOnly = true;
            }
        }

        private delegate void EnableTestButtonCallback();

        /// <summary>
        /// Marshals itself to the UI thread when called from a reply callback, then enables and
        /// focuses the test button; ShowMessageBox and the other helpers below follow the same
        /// pattern.
        /// </summary>
        private void EnableTestButton()
        {
            if (this.InvokeRequired)
            {
                var callback = new EnableTestButtonCallback(this.EnableTestButton);
                this.Invoke(callback);
            }
            else
            {
                this.buttonTest.Enabled = true;
                this.buttonTest.Focus();
            }
        }

        /// <summary>
        /// Second step of the load chain, sent only after a successful version reply.
        /// </summary>
        private void ReadConfig()
        {
            byte[] data = Encoding.ASCII.GetBytes("$RDS" + ConstCR);

            // Send command
            var request = new CommandSendDataRequest(this.deviceID, data, true);
            this.reader.SendCommand(Commands.CommandConfig, request.SerializeAsByteArray(), Reader_ResponseReceived_Config);
        }

        /// <summary>
        /// On success the reply is split on dashes with empty pieces dropped, for example
        /// "BZO-BAF-BZL01\r\n" becomes BZO, BAF and BZL01. On failure both lists start empty, so
        /// the controls get only the model defaults, and a warning is shown without closing the
        /// form.
        /// </summary>
        private void Reader_ResponseReceived_Config(byte[] response)
        {
            var commandResponse = new CommandSendDataResponse(response);

            if (commandResponse.Status == ResponseStatus.OK)
            {
                // Two separate lists are built so later changes to config do not touch
                // originConfig.
                this.config = Encoding.ASCII.GetString(commandResponse.Data).Replace("\r", "").Replace("\n", "").Split('-').Where(x => x != "").ToList();
                this.originConfig = Encoding.ASCII.GetString(commandResponse.Data).Replace("\r", "").Replace("\n", "").Split('-').Where(x => x != "").ToList();
                this.PopulateForm();
            }
            else
            {
                this.PopulateTitle();
                this.config = new List<string>();
                this.originConfig = new List<string>();
                this.PopulateForm();

                this.ShowMessageBox(Resources.DevicesConfig.ErrorLoadingConfig, Resources.DevicesConfig.ErrorLoadingConfigError + "\n\n" + commandResponse.Error, MessageBoxIcon.Warning);
            }
        }

        private delegate void PopulateTitleCallback();

        /// <summary>
        /// The device title only replaces "Reader" when the helper returns a non-empty string; the
        /// info line always shows the version, even when it is still null.
        /// </summary>
        private void PopulateTitle()
        {
            if (this.InvokeRequired)
            {
                var callback = new PopulateTitleCallback(this.PopulateTitle);
                this.Invoke(callback);
            }
            else
            {
                var title = Helpers.FormHelpers.GetDeviceTitle(this.version);
                if (!string.IsNullOrEmpty(title))
                {
                    this.labelReader.Text = title;
                }

                this.SetInfo(Resources.FormGlobal.LabelVersion + ": " + this.version, Color.Black);
            }
        }

        private delegate void PopulateFormCallback();

        /// <summary>
        /// Sound controls are filled before light controls; then Save, Reset and Test are enabled,
        /// or only Test when the version read failed. Save and reset replies also call this to
        /// re-enable the controls that DisableFormItems turned off.
        /// </summary>
        private void PopulateForm()
        {
            if (this.InvokeRequired)
            {
                var callback = new PopulateFormCallback(this.PopulateForm);
                this.Invoke(callback);
            }
            else
            {
                // Populate title
                this.PopulateTitle();

                // Populate image
                var image = Helpers.FormHelpers.GetDeviceImage(this.device, this.version);
                if (image != null)
                {
                    this.pictureBoxReader.Image = image;
                }

                // Populate form
                this.PopulateSoundForm();
                this.PopulateLightForm();

                if (!this.testOnly)
                {
                    this.buttonSave.Enabled = true;
                    this.buttonReset.Enabled = true;
                    this.buttonTest.Enabled = true;

                    this.buttonSave.Focus();
                }
                else
                {
                    this.buttonTest.Enabled = true;
                    this.buttonTest.Focus();
                }
            }

        }

        /// <summary>
        /// A control is enabled only when its prefix is found in the device entries or the
        /// defaults; otherwise it stays disabled and SaveConfig leaves its entry out.
        /// </summary>
        private void PopulateLightForm()
        {
            var converter = new System.Drawing.ColorConverter();

            // Rest light color
            if (this.GetConfigParam("RGB", out string RGB))
            {
                this.buttonColorRest.Enabled = true;
                // The suffix after the prefix is read as a hex color by prefixing "#".
                this.buttonColorRest.BackColor = (Color)converter.ConvertFromString("#" + RGB);
            }

            // Waiting light color
            if (this.GetConfigParam("LEG", out string LEG))
            {
                this.buttonColorWaiting.Enabled = true;
                this.buttonColorWaiting.BackColor = (Color)converter.ConvertFromString("#" + LEG);
            }

            // Read light color
            if (this.GetConfigParam("LEA", out string LEA))
            {
                this.buttonColorReaded.Enabled = true;
                this.buttonColorReaded.BackColor = (Color)converter.ConvertFromString("#" + LEA);
            }

            // Light length
            if (this.GetConfigParam("CLT", out string CLT))
            {
                this.trackBarLightLength.Enabled = true;
                this.labelTrackBarLightLength.ForeColor = Color.Blue;

                // Light length outside 1 to 255 or not numeric falls back to 1, the track bar's
                // minimum.
                if (int.TryParse(CLT, out int CLTi) && CLTi >= 1 && CLTi <= 255)
                {
                    this.trackBarLightLength.Value = CLTi;
                }
                else
                {
                    this.trackBarLightLength.Value = 1;
                }
            }
            // Called even when CLT is missing so the value label is placed for the current track
            // bar value.
            this.TrackBarLightLength_Scroll(null, System.EventArgs.Empty);

            // Intensity length
            if (this.GetConfigParam("LEL", out string LEL))
            {
                this.trackBarLightIntensity.Enabled = true;
                this.labelTrackBarLightIntensity.ForeColor = Color.Blue;

                // The track bar shows intensity inverted: it holds 255 minus the stored value, so
                // LEL100 gives 155. A bad value uses the same 155; SaveConfig reverses the
                // subtraction.
                if (int.TryParse(LEL, out int LELi) && LELi >= 0 && LELi <= 255)
                {
                    this.trackBarLightIntensity.Value = 255 - LELi;
                }
                else
                {
                    this.trackBarLightIntensity.Value = 255 - 100;
                }
            }
            this.TrackBarLightIntensity_Scroll(null, System.EventArgs.Empty);
        }

        /// <summary>
        /// Fills the beep controls with the same found-then-enable rule as the light controls;
        /// values outside a control's range fall back to a fixed value.
        /// </summary>
        private void PopulateSoundForm()
        {
            // Beep on power on
            if (this.GetConfigParam("BZS", out string BZS))
            {
                this.trackBarBeepPowerOn.Enabled = true;
                this.labelTrackBarBeepPowerOn.ForeColor = Color.Blue;

                // Power-on beep length must be 0 to 99, the track bar range; anything else becomes
                // 0.
                if (int.TryParse(BZS, out int BZSi) && BZSi >= 0 && BZSi <= 99)
                {
                    this.trackBarBeepPowerOn.Value = BZSi;
                }
                else
                {
                    this.trackBarBeepPowerOn.Value = 0;
                }
            }
            this.TrackBarBeepPowerOn_Scroll(null, System.EventArgs.Empty);

            // Beep on waiting
            if (this.GetConfigParam("BA", out string BA))
            {
                this.checkBoxBeepWaiting.Enabled = true;
                
                // Only "F" clears the box; "O" and any other suffix check it.
                if (BA == "O")
                {
                    this.checkBoxBeepWaiting.Checked = true;
                }
                else if (BA == "F")
                {
                    this.checkBoxBeepWaiting.Checked = false;
                }
                else
                {
                    this.checkBoxBeepWaiting.Checked = true;
                }
            }

            // Beep on read
            if (this.GetConfigParam("BZF", out string BZF))
            {
                this.checkBoxBeepReaded.Enabled = true;
                // Setting Checked fires CheckBoxBeepReaded_CheckedChanged, which also enables or
                // disables the read-beep length track bar.
                this.checkBoxBeepReaded.Checked = false;
            }
            else if (this.GetConfigParam("BZO", out string BZO))
            {
                this.checkBoxBeepReaded.Enabled = true;
                this.checkBoxBeepReaded.Checked = true;
            }
            else if (this.GetConfigParam("BZP", out string BZP))
            {
                this.checkBoxBeepReaded.Enabled = true;
                this.checkBoxBeepReaded.Checked = true;
            }

            // Beep length on read
            if (this.GetConfigParam("BZL", out string BZL))
            {
                this.trackBarBeepReadedLength.Enabled = true;
                this.labelTrackBarBeepReadedLength.ForeColor = Color.Blue;

                // Read-beep length must be 1 to 99, matching the track bar range; otherwise it
                // becomes 1.
                if (int.TryParse(BZL, out int BZLi) && BZLi >= 1 && BZLi <= 99)
                {
                    this.trackBarBeepReadedLength.Value = BZLi;
                }
                else
                {
                    this.trackBarBeepReadedLength.Value = 1;
                }
            }

            // The length track bar follows the checkbox, overriding the enable from the BZL block
            // above, so with BZF present the length stays disabled.
            this.trackBarBeepReadedLength.Enabled = this.checkBoxBeepReaded.Checked;
            this.TrackBarBeepReadedLength_Scroll(null, System.EventArgs.Empty);

        }

        /// <summary>
        /// Returns the text after the prefix in the first entry that starts with it, device entries
        /// before defaults. For example "CLT001" with prefix "CLT" gives "001". With no version, or
        /// an empty config and no match, it returns false and a null suffix.
        /// </summary>
        private bool GetConfigParam(string paramPrefix, out string suffix)
        {
            suffix = null;

            foreach (var part in this.config)
            {
                if (part.IndexOf(paramPrefix) == 0)
                {
                    suffix = part.Substring(paramPrefix.Length, part.Length - paramPrefix.Length);
                    return true;
                }
            }

            // Check for default config
            foreach (var part in GetDefaultConfig())
            {
                if (part.IndexOf(paramPrefix) == 0)
                {
                    suffix = part.Substring(paramPrefix.Length, part.Length - paramPrefix.Length);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Carries the same arguments as ShowMessageBox so the call can be replayed on the UI
        /// thread.
        /// </summary>
        private delegate void ShowMessageBoxCallback(string caption, string text, MessageBoxIcon icon, bool close);

        /// <summary>
        /// When close is true the form closes only after the user dismisses the message box.
        /// </summary>
        private void ShowMessageBox(string caption, string text, MessageBoxIcon icon, bool close = false)
        {
            if (this.InvokeRequired)
            {
                var callback = new ShowMessageBoxCallback(this.ShowMessageBox);
                this.Invoke(callback, caption, text, icon, close);
            }
            else
            {
                MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
                if (close)
                {
                    this.Close();
                }
            }
        }

        private void ButtonColorRest_Click(object sender, EventArgs e)
        {
            this.ButtonColorChange(this.buttonColorRest);
        }

        private void ButtonColorWaiting_Click(object sender, EventArgs e)
        {
            this.ButtonColorChange(this.buttonColorWaiting);
        }

        private void ButtonColorReaded_Click(object sender, EventArgs e)
        {
            this.ButtonColorChange(this.buttonColorReaded);
        }

        /// <summary>
        /// Focus moves to Save before and after the dialog; the dialog opens on the button's
        /// current color, and Cancel keeps it.
        /// </summary>
        private void ButtonColorChange(Button button)
        {
            this.buttonSave.Focus();

            this.colorDialog1.Color = button.BackColor;
            if (this.colorDialog1.ShowDialog() == DialogResult.OK)
            {
                button.BackColor = this.colorDialog1.Color;
            }

            this.buttonSave.Focus();
        }

        /// <summary>
        /// Rebuilds the entries from the controls; only enabled controls add entries. This must run
        /// before DisableFormItems, or every control is disabled and nothing is written.
        /// </summary>
        private void SaveConfig()
        {
            this.config = new List<string>();

            // Beep on power on
            if (this.trackBarBeepPowerOn.Enabled)
            {
                // Padded to two digits, for example 5 becomes "BZS05".
                this.config.Add("BZS" + NumberToConfigString(this.trackBarBeepPowerOn.Value, 2));
            }

            // Beep on waiting
            if (this.checkBoxBeepWaiting.Enabled)
            {
                this.config.Add("BA" + (this.checkBoxBeepWaiting.Checked ? "O" : "F"));
            }

            // Beep on beep read
            if (this.checkBoxBeepReaded.Enabled)
            {
                // BZL is written whenever the read-beep checkbox is enabled, even when unchecked
                // and the length track bar is disabled.
                this.config.Add("BZ" + (this.checkBoxBeepReaded.Checked ? "O" : "F"));
                this.config.Add("BZL" + NumberToConfigString(this.trackBarBeepReadedLength.Value, 2));
            }

            // Rest light color
            if (this.buttonColorRest.Enabled)
            {
                this.config.Add("RGB" + ColorToConfigString(this.buttonColorRest.BackColor));
            }

            // Waiting light color
            if (this.buttonColorWaiting.Enabled)
            {
                this.config.Add("LEG" + ColorToConfigString(this.buttonColorWaiting.BackColor));
            }

            // Light read color
            if (this.buttonColorReaded.Enabled)
            {
                this.config.Add("LEA" + ColorToConfigString(this.buttonColorReaded.BackColor));
            }

            // Light read length
            if (this.trackBarLightLength.Enabled)
            {
                this.config.Add("CLT" + NumberToConfigString(this.trackBarLightLength.Value, 3));
            }

            // Light intensity
            if (this.trackBarLightIntensity.Enabled)
            {
                // Undoes the inversion from PopulateLightForm: a track bar value of 155 writes
                // "LEL100".
                this.config.Add("LEL" + NumberToConfigString(255 - this.trackBarLightIntensity.Value, 3));
            }
        }

        /// <summary>
        /// Counts an entry as changed when it is in the rebuilt list but not in originConfig,
        /// matching one copy per occurrence. Origin BZS00 and CLT001 against new BZS00 and CLT005
        /// leaves CLT005, so it returns true; entries only removed do not count. It replaces config
        /// as a side effect.
        /// </summary>
        private bool HasConfigChanged()
        {
            if (this.testOnly)
            {
                return false;
            }
            else
            {
                this.SaveConfig();

                var newConfig = this.config.Select(x => x).ToList();

                foreach (var part in this.originConfig)
                {
                    if (newConfig.Contains(part))
                    {
                        newConfig.Remove(part);
                    }
                }

                return newConfig.Count > 0;
            }
        }

        /// <summary>
        /// SaveConfig runs before DisableFormItems so the enabled controls still produce entries.
        /// </summary>
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            this.SaveConfig();

            // Update form items
            this.SetInfo(Resources.FormConfig.LabelSaving, Color.Red);
            this.DisableFormItems();

            // Save config items that has changed!
            var config = this.config.Select(x => x).ToList();

            // Same difference as in HasConfigChanged: the entries left over are the only ones
            // sent.
            foreach (var part in this.originConfig)
            {
                if (config.Contains(part))
                {
                    config.Remove(part);
                }
            }

            // Counters are set before any command goes out, because replies may arrive while the
            // loop is still sending.
            this.countConfigsToSaveTotal = config.Count;
            this.countConfigsToSaveSuccess = 0;
            this.countConfigsToSaveFail = 0;

            if (this.countConfigsToSaveTotal > 0)
            {
                // Each changed entry goes as its own command, "$" plus the entry plus CR LF, and
                // every reply is counted by Reader_ResponseReceived_Save.
                foreach (var part in config)
                {
                    byte[] data = Encoding.ASCII.GetBytes("$" + part + ConstCR);

                    // Send command
                    var request = new CommandSendDataRequest(this.deviceID, data, true);
                    this.reader.SendCommand(Commands.CommandConfig, request.SerializeAsByteArray(), Reader_ResponseReceived_Save);
                }
            }
            else
            {
                // With nothing changed no command is sent, so the controls are re-enabled here and
                // success is reported directly.
                this.PopulateForm();

                this.ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveSuccess, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Runs once per sent entry, possibly on different threads, hence the Interlocked counters.
        /// Only the reply that brings success plus failure up to the total re-enables the form and
        /// reports.
        /// </summary>
        private void Reader_ResponseReceived_Save(byte[] response)
        {
            var commandResponse = new CommandSendDataResponse(response);
            
            if (commandResponse.Status == ResponseStatus.OK || commandResponse.Status == ResponseStatus.NetcomAcceptsAfterProccess)
            {
                Interlocked.Increment(ref this.countConfigsToSaveSuccess);
            }
            else
            {
                Interlocked.Increment(ref this.countConfigsToSaveFail);
            }

            var countSuccess = Interlocked.Read(ref this.countConfigsToSaveSuccess);
            var countFail = Interlocked.Read(ref this.countConfigsToSaveFail);

            if (this.countConfigsToSaveTotal == (countSuccess + countFail))
            {
                this.PopulateForm();
                if (this.countConfigsToSaveTotal == countSuccess)
                {
                    // originConfig moves forward only on full success; after a partial save it
                    // keeps the old state, so the next save sends all changed entries again,
                    // including those that did succeed.
                    this.originConfig = this.config.Select(x => x).ToList();

                    this.ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveSuccess, MessageBoxIcon.Information);
                }
                else if (countSuccess > 0)
                {
                    this.ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSavePartial, MessageBoxIcon.Information);
                }
                else
                {
                    this.ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveFail, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Left-pads with zeros up to the given width and never truncates: (5, 3) gives "005" and
        /// (255, 2) stays "255".
        /// </summary>
        private string NumberToConfigString(int number, int countOfNumbers)
        {
            var outNumber = number.ToString();
            while (outNumber.Length < countOfNumbers)
            {
                outNumber = "0" + outNumber;
            }

            return outNumber;
        }

        /// <summary>
        /// Writes two uppercase hex digits per channel with alpha dropped; R 0, G 255, B 10 gives
        /// "00FF0A".
        /// </summary>
        private string ColorToConfigString(Color color)
        {
            var r = color.R.ToString("X");
            if (r.Length == 1)
            {
                r = "0" + r;
            }

            var g = color.G.ToString("X");
            if (g.Length == 1)
            {
                g = "0" + g;
            }

            var b = color.B.ToString("X");
            if (b.Length == 1)
            {
                b = "0" + b;
            }

            return r + g + b;
        }

        /// <summary>
        /// Asks for confirmation first; "No" changes nothing.
        /// </summary>
        private void ButtonReset_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Resources.FormConfig.ConfirmResetText, Resources.FormConfig.ConfirmResetTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                this.SaveConfig();

                // Update form items
                this.SetInfo(Resources.FormConfig.LabelReseting, Color.Red);
                this.DisableFormItems();

                byte[] data = Encoding.ASCII.GetBytes("$DEF" + ConstCR);

                // Send command
                var request = new CommandSendDataRequest(this.deviceID, data, true);
                this.reader.SendCommand(Commands.CommandConfig, request.SerializeAsByteArray(), Reader_ResponseReceived_Reset);
            }
        }

        /// <summary>
        /// On success both lists are emptied, so PopulateForm shows only the model defaults. On
        /// failure the form is re-enabled with its previous values and the error is shown.
        /// </summary>
        private void Reader_ResponseReceived_Reset(byte[] response)
        {
            var commandResponse = new CommandSendDataResponse(response);

            if (commandResponse.Status == ResponseStatus.OK || commandResponse.Status == ResponseStatus.NetcomAcceptsAfterProccess)
            {
                this.config = new List<string>();
                this.originConfig = new List<string>();
                this.PopulateForm();

                this.ShowMessageBox(Resources.DevicesConfig.ReaderReset, Resources.DevicesConfig.ReaderResetSuccess, MessageBoxIcon.Information);
            }
            else
            {
                this.PopulateForm();

                this.ShowMessageBox(Resources.DevicesConfig.ReaderReset, Resources.DevicesConfig.ReaderResetFail + "\n\n" + commandResponse.Error, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// One button both starts and cancels a test, chosen by the testing flag.
        /// </summary>
        private void buttonTest_Click(object sender, EventArgs e)
        {
            if (!this.testing)
            {
                // Test led & sound
                bool doTest = true;

                // Disabled until ShowStatus turns it into a cancel button, so a second start
                // cannot happen while the commands are in flight.
                this.buttonTest.Enabled = false;

                // The confirmation appears only when unsaved changes exist; declining re-enables
                // the button without sending anything.
                if (this.HasConfigChanged())
                {
                    if (MessageBox.Show(Resources.FormConfig.ConfirmTestText, Resources.FormConfig.ConfirmTestTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        doTest = false;
                        this.buttonTest.Enabled = true;
                    }
                }

                if (doTest)
                {
                    var request = new CommandSetDevicesConfigRequest(new string[] { this.deviceID });
                    // Two chained commands: first the device config request, then, in its reply,
                    // the "$G" command padded to three digits.
                    this.reader.SendCommand(Commands.SetDevicesConfig, request.SerializeAsByteArray(), configResponse =>
                    {
                        // V5.xx
                        // "$G" + 020 + "\r\n"
                        byte[] data = Encoding.ASCII.GetBytes("$G" + this.NumberToConfigString(20, 3) + ConstCR);

                        // Send command
                        var dataRequest = new CommandSendDataRequest(this.deviceID, data, true);
                        // Test mode starts only when this reply arrives, whatever its status.
                        this.reader.SendCommand(Commands.CommandConfig, dataRequest.SerializeAsByteArray(), response =>
                        {
                            this.testing = true;

                            this.ShowStatus(Resources.FormConfig.StatusTest);
                            this.ShowProgressBar();

                            this.StartWaitingForCard();
                        });
                    });
                }
            }
            else
            {
                // Test cancel

                var isVersion3 = this.version?.IndexOf("RD3") == 0;
                // Stop reading: "$G00" + ("1" for RD3, "0" otherwise)
                byte[] data = Encoding.ASCII.GetBytes("$G00" + (isVersion3 ? "1" : "0") + ConstCR);

                // Send command
                var request = new CommandSendDataRequest(this.deviceID, data, true);
                // After the device answers the cancel command, the card hook and wait timer are
                // removed and the status and bar are hidden.
                this.reader.SendCommand(Commands.CommandConfig, request.SerializeAsByteArray(), response =>
                {
                    this.reader.DataReceived -= Reader_DataReceived;
                    timer?.Stop();
                    timer?.Dispose();
                    timer = null;
                    this.testing = false;

                    this.HideStatus();
                    this.HideProgressBar();
                });
            }
        }

        private delegate void StartWaitingForCardCallback();

        /// <summary>
        /// Unsubscribing before subscribing leaves exactly one DataReceived handler, even when a
        /// test is started again.
        /// </summary>
        private void StartWaitingForCard()
        {
            if (this.InvokeRequired)
            {
                var callback = new StartWaitingForCardCallback(this.StartWaitingForCard);
                this.Invoke(callback);
            }
            else
            {
                // Hook on DataReceived event
                reader.DataReceived -= Reader_DataReceived;
                reader.DataReceived += Reader_DataReceived;

                // Any earlier wait timer is stopped and disposed before a new one is created.
                timer?.Stop();
                timer?.Dispose();
                timer = null;

                // Init and start timer for waiting
                this.timer = new System.Windows.Forms.Timer();
                this.timer.Tick += this.Timer_Tick;
                // TEST_DELAY_IN_SECONDS is in seconds and Interval is in milliseconds, so 10
                // becomes 10000.
                this.timer.Interval = TEST_DELAY_IN_SECONDS * 1000;
                this.timer.Enabled = true;
                this.timer.Start();
            }
        }

        /// <summary>
        /// Timeout path of a test: the first tick unhooks card data and disposes the timer, so it
        /// acts as a one-shot.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Cancel hook on DataReceived event
            reader.DataReceived -= Reader_DataReceived;

            // Stop timer
            this.timer.Stop();
            // The timer is set to null so later cleanup skips it through the null-conditional
            // calls.
            this.timer.Dispose();
            this.timer = null;

            this.testing = false;

            this.HideStatus();
            this.HideProgressBar();
        }

        /// <summary>
        /// Card path of a test: the first data ends the test, and the received bytes are shown as
        /// ASCII text.
        /// </summary>
        private void Reader_DataReceived(object sender, DataEventArgs e)
        {
            // Cancel hook on DataReceived event
            reader.DataReceived -= Reader_DataReceived;

            // Stop timer
            timer?.Stop();
            timer?.Dispose();
            timer = null;

            this.testing = false;

            // Show response
            this.HideStatus();
            this.HideProgressBar();
            MessageBox.Show(Encoding.ASCII.GetString(e.Data), Resources.FormConfig.ReadDataBoxTitle);
        }

        private delegate void SetInfoCallback(string text, Color color);

        /// <summary>
        /// Writes the info line under the reader title; red marks loading or saving, black the
        /// loaded version.
        /// </summary>
        private void SetInfo(string text, Color color)
        {
            if (this.InvokeRequired)
            {
                var callback = new SetInfoCallback(this.SetInfo);
                this.Invoke(callback, text, color);
            }
            else
            {
                this.labelInfo.Text = text;
                this.labelInfo.ForeColor = color;
            }
        }

        private delegate void DisableFormItemsCallback();

        /// <summary>
        /// Turns off every editable control and the three action buttons while a save or reset is
        /// pending, and greys the value labels; PopulateForm later re-enables what the settings
        /// support.
        /// </summary>
        private void DisableFormItems()
        {
            if (this.InvokeRequired)
            {
                var callback = new DisableFormItemsCallback(this.DisableFormItems);
                this.Invoke(callback);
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
        /// A version that starts with "RD3" gets the shorter list; any other version of three or
        /// more characters gets the longer one. A null or shorter version gets a new empty list, so
        /// no defaults apply.
        /// </summary>
        private List<string> GetDefaultConfig()
        {
            if (!string.IsNullOrEmpty(this.version) && this.version.Length >= 3)
            {
                if (this.version.IndexOf("RD3") == 0)
                    return DEFAULT_CONFIG_RD3;
                else
                    return DEFAULT_CONFIG_RD5;
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Also fires when PopulateSoundForm sets Checked in code, so the length track bar and its
        /// label color follow the checkbox.
        /// </summary>
        private void CheckBoxBeepReaded_CheckedChanged(object sender, EventArgs e)
        {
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
        /// Centers the value label over the thumb, taking 78 px as the rail width inside the track
        /// bar. For the light length bar (width 104, 1 to 255) at value 128: margin (104 - 78) / 2
        /// = 13, offset 128 / 2.54 * 0.78 rounds to 39, so x = 255 + 13 + 39 minus half the label
        /// width.
        /// </summary>
        private void SetLabelOfTrackBar(TrackBar trackBar, Label label, string text)
        {
            var WIDTH = 78; // px

            var trackBarRailMargin = (trackBar.Width - WIDTH) / 2;
            // The offset divides the raw value by one percent of the range, then scales to the
            // rail; Minimum is not subtracted from the value.
            var trackBarMargin = (int)Math.Round(trackBar.Value / ((trackBar.Maximum - trackBar.Minimum) / 100.0f) * (WIDTH / 100.0f));

            // Text is set before reading label.Width, so with AutoSize the width used for
            // centering is the new one.
            label.Text = text;
            var x = trackBar.Location.X + trackBarRailMargin + trackBarMargin - label.Width / 2;
            label.Location = new Point(x, label.Location.Y);
        }

        private void TrackBarBeepPowerOn_Scroll(object sender, EventArgs e)
        {
            var text = string.Format("{0:0}s", this.trackBarBeepPowerOn.Value);
            this.SetLabelOfTrackBar(this.trackBarBeepPowerOn, this.labelTrackBarBeepPowerOn, text);
        }

        private void TrackBarBeepReadedLength_Scroll(object sender, EventArgs e)
        {
            // Shown in tenths of a second: a value of 15 appears as "1.5s", with the current
            // culture's decimal separator.
            var text = string.Format("{0:0.0}s", this.trackBarBeepReadedLength.Value / 10.0f);
            this.SetLabelOfTrackBar(this.trackBarBeepReadedLength, this.labelTrackBarBeepReadedLength, text);
        }

        private void TrackBarLightLength_Scroll(object sender, EventArgs e)
        {
            var text = string.Format("{0:0}s", this.trackBarLightLength.Value);
            this.SetLabelOfTrackBar(this.trackBarLightLength, this.labelTrackBarLightLength, text);
        }

        /// <summary>
        /// Shows the inverted track bar value, not the stored LEL value.
        /// </summary>
        private void TrackBarLightIntensity_Scroll(object sender, EventArgs e)
        {
            var text = string.Format("{0:0}", this.trackBarLightIntensity.Value);
            this.SetLabelOfTrackBar(this.trackBarLightIntensity, this.labelTrackBarLightIntensity, text);
        }

        /// <summary>
        /// Closing through the form's own Close also triggers OnClosing cleanup.
        /// </summary>
        private void ButtonExit_Click(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                var callback = new CloseCallback(this.Close);
                this.Invoke(callback);
            }
            else
            {
                this.Close();
            }
        }

        private delegate void CloseCallback();

        private delegate void ShowStatusCallback(string text);

        /// <summary>
        /// Turns the test button into a cancel button and blocks Save and Reset while the test
        /// runs.
        /// </summary>
        private void ShowStatus(string text)
        {
            if (this.InvokeRequired)
            {
                var callback = new ShowStatusCallback(this.ShowStatus);
                this.Invoke(callback, text);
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

        private delegate void HideStatusCallback();

        /// <summary>
        /// Restores the test button text and state; Save and Reset come back only when the version
        /// read did not fail.
        /// </summary>
        private void HideStatus()
        {
            if (this.InvokeRequired)
            {
                var callback = new HideStatusCallback(this.HideStatus);
                this.Invoke(callback);
            }
            else
            {
                this.labelStatus.Text = string.Empty;
                this.labelStatus.Visible = false;

                if (!this.testOnly)
                {
                    this.buttonSave.Enabled = true;
                    this.buttonReset.Enabled = true;
                }

                this.buttonTest.Text = Resources.FormConfig.ButtonTest;
                this.buttonTest.Enabled = true;
            }
        }

        private delegate void ShowProgressBarCallback();

        /// <summary>
        /// The bar starts full (100) and counts down; a new timer is created on each call.
        /// </summary>
        private void ShowProgressBar()
        {
            if (this.InvokeRequired)
            {
                var callback = new ShowProgressBarCallback(this.ShowProgressBar);
                this.Invoke(callback);
            }
            else
            {
                this.progressBarTest.Value = progressBarTest.Maximum;
                this.progressBarTest.Visible = true;

                this.progressBarStart = DateTime.Now;

                this.progressBarTimer = new System.Windows.Forms.Timer();
                this.progressBarTimer.Tick += this.ProgressBarTimer_Tick;
                this.progressBarTimer.Interval = TEST_DELAY_IN_SECONDS;
                this.progressBarTimer.Enabled = true;
                this.progressBarTimer.Start();
            }
        }

        /// <summary>
        /// Works from elapsed wall time: delay / 100 is integer division, giving 100 ms per
        /// percent. After 2.5 s elapsed is 25 and the bar shows 75; after 10 s or more it stays at
        /// the minimum.
        /// </summary>
        private void ProgressBarTimer_Tick(object sender, EventArgs e)
        {
            var delay = TEST_DELAY_IN_SECONDS * 1000;

            var elapsed = Math.Round((DateTime.Now - this.progressBarStart).TotalMilliseconds / (delay / 100));

            int value = 100 - (int)elapsed;

            // Clamped because Value outside Minimum to Maximum would throw.
            if (value < progressBarTest.Minimum)
            {
                value = progressBarTest.Minimum;
            }

            if (value > progressBarTest.Maximum)
            {
                value = progressBarTest.Maximum;
            }

            progressBarTest.Value = value;
        }

        private delegate void HideProgressBarCallback();

        /// <summary>
        /// Hides the bar and disposes its timer; the null-conditional calls let it run when no bar
        /// was shown.
        /// </summary>
        private void HideProgressBar()
        {
            if (this.InvokeRequired)
            {
                var callback = new HideStatusCallback(this.HideProgressBar);
                this.Invoke(callback);
            }
            else
            {
                this.progressBarTest.Visible = false;

                this.progressBarTimer?.Stop();
                this.progressBarTimer?.Dispose();
                this.progressBarTimer = null;
            }
        }

        /// <summary>
        /// Stops any running test timer and restores the status and bar before the reader client is
        /// disposed, so no later callback uses them.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            this.timer?.Stop();
            this.timer?.Dispose();
            this.timer = null;

            this.HideStatus();
            this.HideProgressBar();

            this.reader.Dispose();

            base.OnClosing(e);
        }
    }
}
