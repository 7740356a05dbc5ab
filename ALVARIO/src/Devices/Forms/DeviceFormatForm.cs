/*
 * Reads a card reader's output-format settings through a reader client, shows them in the designer
 * controls, and writes back only the entries the user changed; it can also run a timed card-read
 * test. On first activation the chain runs ReadVersion, then its reply handler, then ReadConfig,
 * then its reply handler, then PopulateForm. The "#" reply is kept as `version`, and the
 * dash-separated "$RDF" reply becomes both `config` and `originConfig`. PopulateForm maps entry
 * prefixes onto controls and falls back on a per-model default list when an entry is absent. Save
 * and Reset rebuild `config` from the controls and send "$"-commands, and Test toggles through the
 * `testing` flag between starting and cancelling a read. Reader replies come back through
 * callbacks, so every UI change goes through helpers that re-invoke themselves on the UI thread
 * when InvokeRequired is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using ALVARIO.Devices.Forms.Helpers;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using ALVARIO.Version;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Forms;

using Timer = System.Windows.Forms.Timer;

namespace ALVARIO.Devices.Forms
{
    internal partial class DeviceFormatForm : ALVARIOForm
    {
        /// <summary>
        /// Fallback entries for any reader whose version string does not start with "RD3".
        /// GetConfigParam reads this list only when the reader's own config lacks a prefix.
        /// </summary>
        private static readonly List<String> DEFAULT_CONFIG_RD5 = new List<String> {"HEX", "CWB03", "SCF", "IDL16", "RBF", "REN", "SWN", "PAO"};
        /// <summary>
        /// Has no CWB, SW or PA entries, so for these readers the CWB, HI-LO swap and parity
        /// controls stay disabled unless the reader itself reports those entries.
        /// </summary>
        private static readonly List<String> DEFAULT_CONFIG_RD3 = new List<String> {"HEX","SCF", "IDL16", "RBF", "REN"};

        /// <summary>
        /// Created in the constructor and disposed in OnClosing. Every command goes through it, and
        /// its reply callbacks drive the rest of the form.
        /// </summary>
        private readonly IRDXReaderClient reader;
        private readonly String deviceID;
        private readonly AppTypes appType;

        /// <summary>
        /// Looked up once here and used for the picture; ReadVersion looks the device up again into
        /// a local for its checks.
        /// </summary>
        private IDeviceBase device;
        /// <summary>
        /// Null until the "#" reply succeeds. It decides the default config, which combo items
        /// exist, their indices, and whether CWB is shown and saved.
        /// </summary>
        private string version;
        /// <summary>
        /// Working list of entries such as "HEX" or "IDL16". It is read by GetConfigParam, so it
        /// must be non-null before any Populate method runs. SaveConfig replaces it with the values
        /// in the controls.
        /// </summary>
        private List<String> config;
        /// <summary>
        /// What the form believes is stored on the reader. Save sends only the entries of `config`
        /// that are not in this list.
        /// </summary>
        private List<String> originConfig;

        /// <summary>
        /// Set on the UI thread before the save commands go out. The success and fail counters are
        /// then bumped with Interlocked from the reply callbacks.
        /// </summary>
        private long countConfigsToSaveTotal;
        private long countConfigsToSaveSuccess;
        private long countConfigsToSaveFail;

        /// <summary>
        /// Also used, unscaled, as the progress-bar timer interval in milliseconds.
        /// </summary>
        private const Int32 TEST_DELAY_IN_SECONDS = 10;
        private Timer timer;
        /// <summary>
        /// True from the moment a test is running until it ends by card, timeout or cancel. A Test
        /// click checks it to decide whether to start or cancel.
        /// </summary>
        private bool testing;

        /// <summary>
        /// Wall-clock start of the test; ProgressBarTimer_Tick measures the elapsed time from it.
        /// </summary>
        private DateTime progressBarStart;
        private Timer progressBarTimer;

        /// <summary>
        /// Set when the version reply fails with a status other than CouldNotConnect. In that mode
        /// only Test stays usable, and HasConfigChanged reports no change.
        /// </summary>
        private bool testOnly;
        /// <summary>
        /// Guards OnActivated so the reader is queried only on the first activation, not each time
        /// the window regains focus.
        /// </summary>
        private bool isActivated;

        public DeviceFormatForm(AppTypes appType, String deviceID, String serverName = ".")
        {
            InitializeComponent();
            InitializeResources();

            this.appType = appType;

            // The designer and resource setup has already run by this point, so a null or empty id
            // fails only after the controls exist.
            if (String.IsNullOrEmpty(deviceID))
            {
                throw new ArgumentNullException("deviceID");
            }

            this.deviceID = deviceID;
            this.device = DeviceUtils.GetDevice(deviceID);
            // The reader client is built here but no command is sent until the form is first
            // activated.
            this.reader = ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Default, ReaderTypes.All, serverName);
           
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // The flag is set before Read runs, so re-activation while the first reply is pending
            // does not start a second read.
            if (!isActivated)
            {
                isActivated = true;
                Read();
            }
        }


        /// <summary>
        /// Overwrites the designer's texts with localized resources. The tooltip formats
        /// TEST_DELAY_IN_SECONDS into its text, so for a value of 10 it mentions 10.
        /// </summary>
        private void InitializeResources()
        {
            // Resources.
            this.Icon = Resources.Assets.ALVARIO;
            this.Text = Resources.FormFormat.Caption;

            this.labelReader.Text = Resources.FormGlobal.ReaderUnknown;
            this.groupBoxFormat.Text = Resources.FormFormat.GroupFormat;
            this.groupBoxLength.Text = Resources.FormFormat.GroupLength;
            this.groupBoxOrder.Text = Resources.FormFormat.GroupOrder;
            this.labelOutputFormat.Text = Resources.FormFormat.LabelFormat;
            this.labelLength.Text = Resources.FormFormat.LabelLength;
            this.labelCWB.Text = Resources.FormFormat.LabelCWB;
            this.buttonSave.Text = Resources.FormFormat.ButtonSave;
            this.buttonReset.Text = Resources.FormFormat.ButtonReset;
            this.buttonTest.Text = Resources.FormFormat.ButtonTest;
            this.buttonExit.Text = Resources.FormFormat.ButtonExit;
            this.checkBoxWiegandParity.Text = Resources.FormFormat.OptionWiegandParity;
            this.checkBoxRB.Text = Resources.FormFormat.OptionRB;
            this.checkBoxRE.Text = Resources.FormFormat.OptionRE;
            this.checkBoxSW.Text = Resources.FormFormat.OptionSW;

           

            // Adapt form.
            this.labelCWB.Visible = false;
            // The CWB label and spinner start hidden. PopulateFormatForm and the format combo
            // handler show them only for the three Wiegand 26 variants on version 2.16 or higher.
            this.numericUpDownCWB.Visible = false;

            this.toolTip1.SetToolTip(this.buttonTest, String.Format(Resources.FormFormat.ButtonTestTooltip, TEST_DELAY_IN_SECONDS));
        }


        // CONFIG:
        // Read.
        private void Read()
        {
            // Only the version is requested here; the config request is chained from the version
            // reply because the parsing of the config depends on the version.
            this.ReadVersion();
        }

        private void ReadVersion()
        {
            // Every early exit below shows a message box with close set to true, so the form
            // closes without sending anything.
            SetInfo(Resources.FormGlobal.LabelLoading, Color.Red);

            IDeviceBase device = DeviceUtils.GetDevice(this.deviceID);
            if (device == null)
            {
                SetInfo(Resources.DevicesConfig.ReaderDoNotExist, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ReaderDoNotExist, MessageBoxIcon.Error, true);
                return;
            }
            if (!device.IsConnected())
            {
                SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ReaderNotConnected, Resources.DevicesConfig.ReaderNotConnected, MessageBoxIcon.Error, true);
                return;
            }
            // Requires bit 1 (value 2) of the device's Config flags. For example, Config 3 passes
            // and Config 5 fails.
            if ((device.Config & (1 << 1)) == 0)
            {
                SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ReaderUnsupported, MessageBoxIcon.Error, true);
                return;
            }

            // Sent without a trailing CR/LF, unlike the "$" commands. The whole reply text is
            // taken as the version.
            Byte[] data = Encoding.ASCII.GetBytes("#");

            CommandSendDataRequest request = new CommandSendDataRequest(this.deviceID, data, true);

            reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), this.Reader_ResponseReceived_Version);
        }

        private void Reader_ResponseReceived_Version(Byte[] response)
        {
            // Runs as a reply callback, which is why all UI work below goes through the
            // marshalling helpers.
            CommandSendDataResponse result = new CommandSendDataResponse(response);
            if (result.Status == ResponseStatus.Success)
            {
                // CR and LF are removed anywhere in the text. A reply such as "RD5-2.16\r\n"
                // becomes "RD5-2.16", the form IsVersion216orHigher parses.
                this.version = Encoding.ASCII.GetString(result.Data).Replace("\r", "").Replace("\n", "");

                this.ReadConfig();
            }
            else if (result.Status == ResponseStatus.CouldNotConnect)
            {
                SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                // The close flag is true, so the form shuts after the user confirms the error.
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ErrorLoadingCannotOpen + "\n\n" + result.Error, MessageBoxIcon.Error, true);
            }
            else
            {
                SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                // The close flag is false: the form stays open with only Test enabled, and the
                // Populate methods are never reached on this path.
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ErrorLoadingVersionError + "\n\n" + result.Error, MessageBoxIcon.Error, false);
                this.EnableTestButton();
                this.testOnly = true;
            }
        }


        private delegate void EnableTestButtonCallback();
        private void EnableTestButton()
        {
            if (InvokeRequired)
            {
                EnableTestButtonCallback del = new EnableTestButtonCallback(EnableTestButton);
                Invoke(del);
            }
            else
            {
                this.buttonTest.Enabled = true;
                this.buttonTest.Focus();
            }
        }

        private void ReadConfig()
        {
            // Asks the reader for its current format settings; the reply is parsed in
            // Reader_ResponseReceived_Config.
            Byte[] data = Encoding.ASCII.GetBytes("$RDF\r\n");

            CommandSendDataRequest request = new CommandSendDataRequest(this.deviceID, data, true);

            reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), this.Reader_ResponseReceived_Config);
        }

        private void Reader_ResponseReceived_Config(Byte[] response)
        {
            CommandSendDataResponse result = new CommandSendDataResponse(response);
            if (result.Status == ResponseStatus.Success)
            {
                // Splits on '-' and drops empty pieces. For example, "HEX-SCF-IDL16\r\n" gives
                // ["HEX", "SCF", "IDL16"], and a trailing or doubled dash adds nothing.
                IEnumerable<String> configRead = Encoding.ASCII.GetString(result.Data).Replace("\r", "").Replace("\n", "").Split('-').Where(x => x != "");
                this.config = configRead.ToList<String>();
                // A second ToList gives a separate list, so later edits to `config` leave this
                // baseline untouched.
                this.originConfig = configRead.ToList<String>();

                this.PopulateForm();
            }
            else
            {
                this.PopulateTitle();

                // Empty lists make every GetConfigParam lookup fall back on the default list for
                // the version. The form then still opens, showing defaults, and Save would send
                // every entry.
                this.config = new List<String>();
                this.originConfig = new List<String>();
                this.PopulateForm();

                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingConfig, Resources.DevicesConfig.ErrorLoadingConfigError + "\n\n" + result.Error, MessageBoxIcon.Warning, false);
            }
        }

        private delegate void PopulateTitleCallback();
        private void PopulateTitle()
        {
            if (InvokeRequired)
            {
                PopulateTitleCallback del = new PopulateTitleCallback(PopulateTitle);
                Invoke(del);
            }
            else
            {
                // The reader label keeps its previous text when the helper returns null or an
                // empty string.
                String title = FormHelpers.GetDeviceTitle(this.version);
                if (!String.IsNullOrEmpty(title))
                {
                    this.labelReader.Text = title;
                }
                this.SetInfo(Resources.FormGlobal.LabelVersion + ": " + this.version, Color.Black);
            }
        }

        private delegate void PopulateFormCallback();
        private void PopulateForm()
        {
            if (InvokeRequired)
            {
                PopulateFormCallback del = new PopulateFormCallback(PopulateForm);
                Invoke(del);
            }
            else
            {
                // Repeats the title and version line, so this method alone refreshes the whole
                // form after a save or a reset.
                this.PopulateTitle();

                // The picture keeps its previous image when the helper returns null.
                Image image = FormHelpers.GetDeviceImage(this.device, this.version);
                if (image != null)
                {
                    this.pictureBoxReader.Image = image;
                }

                // Each of these methods enables only the controls whose prefix was found.
                // DisableFormItems before a save or a reset is undone here just for those
                // controls.
                this.PopulateFormatForm();
                this.PopulateLengthForm();
                this.PopulateOrderForm();

                // Save and Reset come back only when the version was read; in test-only mode just
                // Test is re-enabled.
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

        private void InitializeFormatComboBox()
        {
            // The list is built once, from the version at the first call. The hard-coded
            // SelectedIndex values in PopulateFormatForm depend on exactly this order.
            if (this.comboBoxFormat.Items.Count == 0)
            {
                this.comboBoxFormat.Items.Clear();
                // For version 2.16 or higher the order is W26, WST, WDC, W32, W42, W66, DEC, DAL,
                // HEX (indices 0 to 8). For older versions it is W26, W32, W42, DEC, DAL, HEX
                // (indices 0 to 5).
                this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 26", "W26"));

                if (IsVersion216orHigher())
                {
                    comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 26 (site)", "WST"));
                    comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 26 (3+5)", "WDC"));
                }

                this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 32", "W32"));
                this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 42", "W42"));

                if (IsVersion216orHigher())
                {
                    this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 66", "W66"));
                }

                this.comboBoxFormat.Items.Add(new ComboBoxItem("DEC", "DEC"));
                this.comboBoxFormat.Items.Add(new ComboBoxItem("DALLAS", "DAL"));
                this.comboBoxFormat.Items.Add(new ComboBoxItem("HEX", "HEX"));
            }
        }

        private void InitializeLengthComboBox()
        {
            // Like the format list, this is filled once. Indices 0 to 5 map to IDL05, IDL08,
            // IDL10, IDL12, IDL14 and IDL16.
            if (this.comboBoxLength.Items.Count == 0)
            {
                this.comboBoxLength.Items.Clear();
                this.comboBoxLength.Items.Add(new ComboBoxItem(string.Format(Resources.FormFormat.LengthItem, 5), "IDL05"));
                this.comboBoxLength.Items.Add(new ComboBoxItem(string.Format(Resources.FormFormat.LengthItem, 8), "IDL08"));
                this.comboBoxLength.Items.Add(new ComboBoxItem(string.Format(Resources.FormFormat.LengthItem, 10), "IDL10"));
                this.comboBoxLength.Items.Add(new ComboBoxItem(string.Format(Resources.FormFormat.LengthItem, 12), "IDL12"));
                this.comboBoxLength.Items.Add(new ComboBoxItem(string.Format(Resources.FormFormat.LengthItem, 14), "IDL14"));
                this.comboBoxLength.Items.Add(new ComboBoxItem(string.Format(Resources.FormFormat.LengthItem, 16), "IDL16"));
            }
        }

        private void PopulateFormatForm()
        {
            Boolean isVersion216orHigher = IsVersion216orHigher();

            // Defaults to 3 unless the version is 2.16 or higher and a CWB entry parses. For
            // example, "CWB05" gives suffix "05" and the value 5.
            Int32 wiegandCwb = 3;
            String suffix;
            Int32 suffixInteger;
            if (isVersion216orHigher && GetConfigParam("CWB", out suffix))
            {
                if (Int32.TryParse(suffix, out suffixInteger))
                {
                    wiegandCwb = suffixInteger;
                }
            }

            this.labelCWB.Visible = false;
            this.numericUpDownCWB.Visible = false;
            // The spinner's designer range is 1 to 6, and NumericUpDown throws
            // ArgumentOutOfRangeException for a value outside it. Setting SelectedIndex below also
            // fires ComboBoxFormat_SelectedIndexChanged, which runs this same CWB logic again.
            this.numericUpDownCWB.Value = wiegandCwb;

            // HEX, Dallas, DEC, Wiegand etc.
            if (GetConfigParam("W", out suffix))
            {
                // The suffix is whatever follows "W" in the first matching entry. Any suffix not
                // listed leaves the combo disabled, so SaveConfig writes no format entry.
                switch (suffix)
                {
                    case "26":
                        InitializeFormatComboBox();
                        this.comboBoxFormat.SelectedIndex = 0;
                        this.comboBoxFormat.Enabled = true;
                        this.labelCWB.Visible = isVersion216orHigher;
                        this.numericUpDownCWB.Visible = isVersion216orHigher;
                        break;
                    case "ST":
                        InitializeFormatComboBox();
                        this.comboBoxFormat.SelectedIndex = 1;
                        this.comboBoxFormat.Enabled = true;
                        this.labelCWB.Visible = isVersion216orHigher;
                        this.numericUpDownCWB.Visible = isVersion216orHigher;
                        break;
                    case "DC":
                        InitializeFormatComboBox();
                        this.comboBoxFormat.SelectedIndex = 2;
                        this.comboBoxFormat.Enabled = true;
                        this.labelCWB.Visible = isVersion216orHigher;
                        this.numericUpDownCWB.Visible = isVersion216orHigher;
                        break;
                    case "32":
                        InitializeFormatComboBox();
                        // W32 sits after W26 alone on older versions (index 1), or after W26, WST
                        // and WDC on 2.16 or higher (index 3).
                        this.comboBoxFormat.SelectedIndex = 1 + (isVersion216orHigher ? 2 : 0);
                        this.comboBoxFormat.Enabled = true;
                        break;
                    case "42":
                        InitializeFormatComboBox();
                        this.comboBoxFormat.SelectedIndex = 2 + (isVersion216orHigher ? 2 : 0);
                        this.comboBoxFormat.Enabled = true;
                        break;
                    case "66":
                        // W66 exists only in the newer list, so on an older version this entry
                        // leaves the combo disabled.
                        if (isVersion216orHigher)
                        {
                            InitializeFormatComboBox();
                            this.comboBoxFormat.SelectedIndex = 5;
                            this.comboBoxFormat.Enabled = true;
                        }
                        break;
                }
            }

            else if (GetConfigParam("DEC", out suffix))
            {
                InitializeFormatComboBox();
                // The prefixes are tried in the order W, DEC, DAL, HEX, each checking the config
                // before the defaults. DEC lands at index 3 on older versions and at index 6 on
                // newer ones.
                this.comboBoxFormat.SelectedIndex = 3 + (isVersion216orHigher ? 3 : 0);
                this.comboBoxFormat.Enabled = true;
            }
            else if (GetConfigParam("DAL", out suffix))
            {
                InitializeFormatComboBox();
                this.comboBoxFormat.SelectedIndex = 4 + (isVersion216orHigher ? 3 : 0);
                this.comboBoxFormat.Enabled = true;
            }
            else if (GetConfigParam("HEX", out suffix))
            {
                InitializeFormatComboBox();
                this.comboBoxFormat.SelectedIndex = 5 + (isVersion216orHigher ? 3 : 0);
                this.comboBoxFormat.Enabled = true;
            }

            // Wiegand parity.
            string param;
            if (GetConfigParam("PA", out param))
            {
                // A suffix of "F" ("PAF") ticks the box; anything else, such as "PAO", clears it.
                // SaveConfig writes the same two values back.
                this.checkBoxWiegandParity.Checked = param == "F" ? true : false;
                this.checkBoxWiegandParity.Enabled = true;
            }
        }

        private void PopulateLengthForm()
        {
            string suffix;
            // Both radio buttons are enabled once any SC entry exists. A suffix other than O or F
            // leaves both unchecked, and then SaveConfig writes no SC entry.
            if (GetConfigParam("SC", out suffix))
            {
                switch (suffix)
                {
                    case "O":
                        this.radioButtonSCO.Checked = true;
                        break;
                    case "F":
                        this.radioButtonSCF.Checked = true;
                        break;
                    default:
                        break;
                }
                this.radioButtonSCO.Enabled = true;
                this.radioButtonSCF.Enabled = true;
            }
            if (GetConfigParam("IDL", out suffix))
            {
                // Both padded and unpadded suffixes are accepted for 5 and 8. SaveConfig always
                // writes the padded item value, such as "IDL05".
                switch (suffix)
                {
                    case "05":
                    case "5":
                        InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 0;
                        this.comboBoxLength.Enabled = true;
                        break;
                    case "08":
                    case "8":
                        InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 1;
                        this.comboBoxLength.Enabled = true;
                        break;
                    case "10":
                        InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 2;
                        this.comboBoxLength.Enabled = true;
                        break;
                    case "12":
                        InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 3;
                        this.comboBoxLength.Enabled = true;
                        break;
                    case "14":
                        InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 4;
                        this.comboBoxLength.Enabled = true;
                        break;
                    case "16":
                        InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 5;
                        this.comboBoxLength.Enabled = true;
                        break;
                    default:
                        break;
                }
            }
        }

        private void PopulateOrderForm()
        {
            // Reverse bytes.
            string suffix;
            // Each order option maps one suffix letter to checked: RB with "O", RE with "V", SW
            // with "P". The opposite letters F, N and N are written back when the box is
            // unchecked.
            if (GetConfigParam("RB", out suffix))
            {
                this.checkBoxRB.Checked = suffix == "O" ? true : false;
                this.checkBoxRB.Enabled = true;
            }

            // Reverse bits.
            if (GetConfigParam("RE", out suffix))
            {
                this.checkBoxRE.Checked = suffix == "V" ? true : false;
                this.checkBoxRE.Enabled = true;
            }

            // HI-LO swap.
            if (GetConfigParam("SW", out suffix))
            {
                this.checkBoxSW.Checked = suffix == "P" ? true : false;
                this.checkBoxSW.Enabled = true;
            }
        }

        // Auxiliary methods.
        private bool GetConfigParam(String paramPrefix, out String suffix)
        {
            // Try current config.
            foreach (string param in config)
            {
                // Matches only at the start of the entry, and the first match wins. Prefix "W"
                // therefore matches any entry beginning with W, and "IDL" on "IDL16" yields "16".
                if (param.IndexOf(paramPrefix) == 0)
                {
                    suffix = param.Substring(paramPrefix.Length, param.Length - paramPrefix.Length);
                    return true;
                }
            }

            // Reset before the fallback so a miss in both lists returns null along with false. An
            // empty default list, used when the version is unknown, always misses.
            suffix = null;

            // If not found, fallback on default config.
            foreach (string defaultParam in this.GetDefaultConfig())
            {
                if (defaultParam.IndexOf(paramPrefix) == 0)
                {
                    suffix = defaultParam.Substring(paramPrefix.Length, defaultParam.Length - paramPrefix.Length);
                    return true;
                }
            }

            // It failes if both are not found.
            return false;
        }

        private delegate void ShowMessageBoxCallback(String caption, String text, MessageBoxIcon icon, Boolean close = false);
        /// <summary>
        /// With close true the form closes after the user dismisses the box; this is how fatal load
        /// errors end the dialog.
        /// </summary>
        private void ShowMessageBox(String caption, String text, MessageBoxIcon icon, Boolean close = false)
        {
            if (InvokeRequired)
            {
                ShowMessageBoxCallback del = new ShowMessageBoxCallback(ShowMessageBox);
                Invoke(del, caption, text, icon, close);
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


        // SAVE:
        private void SaveConfig()
        {
            // Rebuilds the list in a fixed order: format, CWB, SC, IDL, PA, RB, RE, SW. Disabled
            // controls contribute nothing, so an entry the reader never reported, and that has no
            // default, is not written.
            this.config = new List<String>();

            if (this.comboBoxFormat.Enabled)
            {
                // The combo is enabled only after SelectedIndex was set, so SelectedItem is not
                // null here.
                this.config.Add((String)((ComboBoxItem)this.comboBoxFormat.SelectedItem).Value);
            }
            if (IsVersion216orHigher())
            {
                // Written on any 2.16-or-higher version, whatever the format. The value is
                // zero-padded to two digits, so 3 becomes "CWB03".
                this.config.Add("CWB" + ((int)this.numericUpDownCWB.Value).ToString().PadLeft(2, '0'));
            }
            if (this.radioButtonSCO.Enabled && this.radioButtonSCO.Checked)
            {
                this.config.Add("SCO");
            }
            else if (this.radioButtonSCF.Enabled && this.radioButtonSCF.Checked)
            {
                this.config.Add("SCF");
            }
            if (this.comboBoxLength.Enabled)
            {
                this.config.Add((String)((ComboBoxItem)this.comboBoxLength.SelectedItem).Value);
            }

            if (this.checkBoxWiegandParity.Enabled)
            {
                this.config.Add(this.checkBoxWiegandParity.Checked ? "PAF" : "PAO");
            }

            if (this.checkBoxRB.Enabled)
            {
                this.config.Add(this.checkBoxRB.Checked ? "RBO" : "RBF");
            }
            if (this.checkBoxRE.Enabled)
            {
                this.config.Add(this.checkBoxRE.Checked ? "REV" : "REN");
            }
            if (this.checkBoxSW.Enabled)
            {
                this.config.Add(this.checkBoxSW.Checked ? "SWP" : "SWN");
            }
        }

        /// <summary>
        /// Also refreshes `config` from the controls as a side effect, since it calls SaveConfig.
        /// </summary>
        private bool HasConfigChanged()
        {
            if (this.testOnly)
            {
                // Test does not require any change.
                return false;
            }

            this.SaveConfig();

            // Removes one copy of each original entry from a copy of the new list and reports
            // whether anything is left. For example, original [HEX, SCF, IDL16] and new [HEX, SCO,
            // IDL16, PAO] leave [SCO, PAO], so the result is true. Entries only dropped from the
            // new list do not count.
            List<String> add = config.Select(x => x).ToList<String>();
            foreach (String c in originConfig)
            {
                if (add.Contains(c))
                {
                    add.Remove(c);
                }
            }
            return add.Count > 0;
        }

        private void ButtonSave_Click(Object sender, System.EventArgs e)
        {
            this.SaveConfig();

            SetInfo(Resources.FormFormat.LabelSaving, Color.Red);
            // The controls stay disabled until the last reply calls PopulateForm, which blocks a
            // second Save while commands are outstanding.
            this.DisableFormItems();

            // The same multiset difference as in HasConfigChanged. Only new or changed entries are
            // sent, one command each.
            List<String> add = config.Select(x => x).ToList<String>();
            foreach (String c in originConfig)
            {
                if (add.Contains(c))
                {
                    add.Remove(c);
                }
            }
            // The counters are reset before any command is sent, so the completion check in the
            // reply handler cannot see stale totals.
            countConfigsToSaveTotal = add.Count;
            countConfigsToSaveSuccess = 0;
            countConfigsToSaveFail = 0;

            if (countConfigsToSaveTotal > 0)
            {
                // Save the config.
                foreach (String c in add)
                {
                    // Each entry becomes its own command, for example "$SCO\r\n". Replies may
                    // arrive in any order; the handler only counts them.
                    Byte[] data = Encoding.ASCII.GetBytes("$" + c + "\r\n");
                    CommandSendDataRequest request = new CommandSendDataRequest(this.deviceID, data, true);
                    this.reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), this.Reader_ResponseReceived_Save);
                }
            }
            else
            {
                // With nothing to send, the reader is not contacted and success is shown directly.
                this.PopulateForm();
                this.ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveSuccess, MessageBoxIcon.Asterisk);
            }
        }

        private void Reader_ResponseReceived_Save(Byte[] response)
        {
            CommandSendDataResponse result = new CommandSendDataResponse(response);
            // NoResponse counts as success, so a reader that stays silent after a setting still
            // yields the success message.
            if (result.Status == ResponseStatus.Success || result.Status == ResponseStatus.NoResponse)
            {
                Interlocked.Increment(ref countConfigsToSaveSuccess);
            }
            else
            {
                Interlocked.Increment(ref countConfigsToSaveFail);
            }

            long countConfigsToSaveSuccessCurrent = Interlocked.Read(ref countConfigsToSaveSuccess);
            long countConfigsToSaveFailCurrent = Interlocked.Read(ref countConfigsToSaveFail);

            // When all config commands has a response.
            if (this.countConfigsToSaveTotal == countConfigsToSaveSuccessCurrent + countConfigsToSaveFailCurrent)
            {
                // Runs only for the reply that completes the count. PopulateForm reads `config`,
                // so the form shows the values just sent.
                this.PopulateForm();

                if (this.countConfigsToSaveTotal == countConfigsToSaveSuccessCurrent)
                {
                    // Only a full success moves the baseline. After a partial or total failure,
                    // the next Save sends every differing entry again, including those already
                    // applied.
                    this.originConfig = this.config.Select(x => x).ToList<String>();
                    this.ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveSuccess, MessageBoxIcon.Asterisk);
                }
                else if (countConfigsToSaveSuccessCurrent > 0)
                {
                    this.ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSavePartial, MessageBoxIcon.Asterisk);
                }
                else
                {
                    this.ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveFail, MessageBoxIcon.Asterisk);
                }
            }
        }

        /// <summary>
        /// Left-pads with zeros to at least countOfNumbers digits: (20, 3) gives "020" and (5, 2)
        /// gives "05". Longer numbers are returned unchanged.
        /// </summary>
        private String NumberToConfigString(Int32 number, Int32 countOfNumbers)
        {
            String s = number.ToString();
            while (s.Length < countOfNumbers)
            {
                s = '0' + s;
            }
            return s;
        }


        // RESET:
        private void ButtonReset_Click(Object sender, System.EventArgs e)
        {
            if (MessageBox.Show(Resources.FormFormat.ConfirmResetText, Resources.FormFormat.ConfirmResetTitle,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // Captures the current selections, so if the reset fails PopulateForm redisplays
                // what the user had chosen.
                this.SaveConfig();

                SetInfo(Resources.FormFormat.LabelReseting, Color.Red);
                this.DisableFormItems();

                // Reset the factory config.
                Byte[] data = Encoding.ASCII.GetBytes("$DEF\r\n");
                CommandSendDataRequest request = new CommandSendDataRequest(this.deviceID, data, true);
                // Sends "$DEF\r\n"; nothing else is sent after it, and the form relies on the
                // default lists afterwards.
                this.reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), this.Reader_ResponseReceived_Reset);
            }
        }

        private void Reader_ResponseReceived_Reset(Byte[] response)
        {
            CommandSendDataResponse result = new CommandSendDataResponse(response);
            if (result.Status == ResponseStatus.Success || result.Status == ResponseStatus.NoResponse)
            {
                // Empty lists make every control show the default for the reader's model. As with
                // Save, NoResponse is treated as success.
                this.config = new List<String>();
                this.originConfig = new List<String>();
                this.PopulateForm();
                this.ShowMessageBox(Resources.DevicesConfig.ReaderReset, Resources.DevicesConfig.ReaderResetSuccess, MessageBoxIcon.Asterisk);
            }
            else
            {
                this.PopulateForm();
                this.ShowMessageBox(Resources.DevicesConfig.ReaderReset, Resources.DevicesConfig.ReaderResetFail + "\n\n" + result.Error, MessageBoxIcon.Error);
            }
        }


        // TEST READING CARD:
        private void buttonTest_Click(object sender, EventArgs e)
        {
            // The same button starts a test when idle and cancels it while `testing` is true;
            // ShowStatus relabels it to match.
            if (!this.testing)
            {
                Boolean continueSave = true;
                // Disabled at once so no second click can arrive before `testing` is set in the
                // final reply callback.
                this.buttonTest.Enabled = false;

                // Save if necessary.
                if (this.HasConfigChanged() && MessageBox.Show(Resources.FormFormat.ConfirmTestText, Resources.FormFormat.ConfirmTestTitle,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    continueSave = false;
                    this.buttonTest.Enabled = true;
                }

                if (continueSave)
                {
                    // Two commands are chained: the device configuration request, then "$G020\r\n"
                    // from NumberToConfigString(20, 3). The test state starts only inside the
                    // second reply, whatever its content.
                    CommandSetDevicesConfigRequest request = new CommandSetDevicesConfigRequest(new string[] { this.deviceID });
                    reader.SendCommand(Commands.SetDevicesConfiguration, request.SerializeAsByteArray(), (byte[] configResponse) =>
                    {
                        Byte[] data = Encoding.ASCII.GetBytes("$G" + NumberToConfigString(20, 3) + "\r\n");
                        CommandSendDataRequest request2 = new CommandSendDataRequest(this.deviceID, data, true);
                        reader.SendCommand(Commands.SendDataToReader, request2.SerializeAsByteArray(), (byte[] response) =>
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
                // Readers whose version begins with "RD3" get "$G001", all others "$G000". A null
                // version gives "$G000".
                Boolean reset = this.version != null && this.version.IndexOf("RD3") == 0;

                Byte[] data = Encoding.ASCII.GetBytes("$G00" + (reset ? "1" : "0") + "\r\n");
                CommandSendDataRequest request = new CommandSendDataRequest(this.deviceID, data, true);
                reader.SendCommand(Commands.SendDataToReader, request.SerializeAsByteArray(), (byte[] response) =>
                {
                    // Performs the same teardown as a timeout or a received card. Unsubscribing
                    // first stops a late card read from showing a box after the cancel.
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

        private delegate void StartWaitingForCardCallback();
        private void StartWaitingForCard()
        {
            if (InvokeRequired)
            {
                StartWaitingForCardCallback del = new StartWaitingForCardCallback(StartWaitingForCard);
                Invoke(del);
            }
            else
            {
                // Removing before adding keeps exactly one subscription even if a previous test
                // left one attached.
                this.reader.DataReceived -= Reader_DataReceived;
                this.reader.DataReceived += Reader_DataReceived;
                
                this.timer?.Stop();
                this.timer?.Dispose();
                this.timer = null;
                // A Windows Forms timer raises Tick on the UI thread, which is why this method
                // marshals through Invoke before creating it.
                this.timer = new Timer();
                this.timer.Tick += Timer_Tick;
                // 10 s × 1000 = 10000 ms; the first tick ends the test.
                this.timer.Interval = TEST_DELAY_IN_SECONDS * 1000;
                this.timer.Enabled = true;
                this.timer.Start();
            }
        }

        /// <summary>
        /// A timeout: the test ends silently, with no message box, after one interval.
        /// </summary>
        private void Timer_Tick(Object sender, EventArgs e)
        {
            reader.DataReceived -= Reader_DataReceived;
            this.timer.Stop();
            this.timer.Dispose();
            this.timer = null;

            this.testing = false;

            this.HideStatus();
            this.HideProgressBar();
        }

        private void Reader_DataReceived(object sender, DataEventArgs e)
        {
            // The first data event ends the test, and the handler detaches right away so only one
            // read is shown.
            reader.DataReceived -= Reader_DataReceived;
            this.timer?.Stop();
            this.timer?.Dispose();
            this.timer = null;

            this.testing = false;

            this.HideStatus();
            this.HideProgressBar();

            // The raw bytes are decoded as ASCII and shown as received, with no parsing.
            MessageBox.Show(Encoding.ASCII.GetString(e.Data), Resources.FormFormat.ReadDataBoxTitle);
        }

        // Common actions.
        private delegate void SetInfoCallback(String text, Color color);
        private void SetInfo(String text, Color color)
        {
            if (InvokeRequired)
            {
                SetInfoCallback del = new SetInfoCallback(SetInfo);
                Invoke(del, text, color);
            }
            else
            {
                this.labelInfo.Text = text;
                this.labelInfo.ForeColor = color;
            }
        }

        private delegate void DisableFormItemsCallback();
        /// <summary>
        /// The counterpart of PopulateForm. Save, Reset and Test stay disabled until a reply
        /// handler repopulates the form or ShowStatus re-enables Test.
        /// </summary>
        private void DisableFormItems()
        {
            if (InvokeRequired)
            {
                DisableFormItemsCallback del = new DisableFormItemsCallback(DisableFormItems);
                Invoke(del);
            }
            else
            {
                this.comboBoxFormat.Enabled = false;
                this.comboBoxLength.Enabled = false;
                this.radioButtonSCO.Enabled = false;
                this.radioButtonSCF.Enabled = false;
                this.checkBoxWiegandParity.Enabled = false;
                this.checkBoxRB.Enabled = false;
                this.checkBoxRE.Enabled = false;
                this.checkBoxSW.Enabled = false;
                this.buttonSave.Enabled = false;
                this.buttonReset.Enabled = false;
                this.buttonTest.Enabled = false;
            }
        }

        private List<string> GetDefaultConfig()
        {
            // Only the first three characters decide the model. A version of "RD3-1.0" gives the
            // RD3 list, any other version of three or more characters gives the RD5 list, and a
            // null or shorter version gives an empty list.
            if (!String.IsNullOrEmpty(this.version) && this.version.Length >= 3)
            {
                switch (this.version.Substring(0, 3))
                {
                    case "RD3":
                        // The shared static list itself is returned, so callers must only read
                        // from it; GetConfigParam does.
                        return DEFAULT_CONFIG_RD3;
                    default:
                        return DEFAULT_CONFIG_RD5;
                }
            }
            else
            {
                return new List<string>();
            }
        }


        // EXIT:
        private delegate void CloseCallback();
        /// <summary>
        /// Cancel is also wired as the designer's CancelButton with DialogResult Cancel, so Esc
        /// closes the dialog as well.
        /// </summary>
        private void ButtonExit_Click(Object sender, System.EventArgs e)
        {
            if (InvokeRequired)
            {
                CloseCallback del = new CloseCallback(Close);
                Invoke(del);
            }
            else
            {
                this.Close();
            }
        }


        private delegate void ShowStatusCallback(String text);
        private void ShowStatus(String text)
        {
            if (InvokeRequired)
            {
                ShowStatusCallback del = new ShowStatusCallback(ShowStatus);
                Invoke(del, text);
            }
            else
            {
                this.labelStatus.Text = text;
                this.labelStatus.Visible = true;

                this.buttonSave.Enabled = false;
                this.buttonReset.Enabled = false;
                // Test stays enabled with a cancel caption so the next click reaches the cancel
                // branch of buttonTest_Click.
                this.buttonTest.Text = Resources.FormFormat.ButtonCancel;
                this.buttonTest.Enabled = true;
            }
        }

        private delegate void HideStatusCallback();
        private void HideStatus()
        {
            if (InvokeRequired)
            {
                HideStatusCallback del = new HideStatusCallback(HideStatus);
                Invoke(del);
            }
            else
            {
                this.labelStatus.Text = String.Empty;
                this.labelStatus.Visible = false;

                // Save and Reset come back only outside test-only mode. The Test button's enabled
                // state is left as ShowStatus set it.
                if (!testOnly)
                {
                    this.buttonSave.Enabled = true;
                    this.buttonReset.Enabled = true;
                }
                this.buttonTest.Text = Resources.FormFormat.ButtonTest;
            }
        }


        private delegate void ShowProgressBarCallback();
        private void ShowProgressBar()
        {
            if (InvokeRequired)
            {
                ShowProgressBarCallback del = new ShowProgressBarCallback(ShowProgressBar);
                Invoke(del);
            }
            else
            {
                // Starts full; the tick handler counts it down toward the minimum over the test
                // delay.
                this.progressBarTest.Value = 100;
                this.progressBarTest.Visible = true;

                this.progressBarStart = DateTime.Now;
                this.progressBarTimer = new Timer();
                this.progressBarTimer.Tick += ProgressBarTimer_Tick;
                // This value is in milliseconds, so the bar is refreshed every 10 ms. The
                // displayed value depends only on the elapsed wall-clock time.
                this.progressBarTimer.Interval = TEST_DELAY_IN_SECONDS;
                this.progressBarTimer.Enabled = true;
                this.progressBarTimer.Start();
            }
        }

        /// <summary>
        /// The bar shows the remaining time in percent. millisecondsTotal / 100 = 100 ms per
        /// percent, so after 2500 ms elapsedPercent is 25 and the bar shows 75. The result is
        /// clamped to the bar's range, so after 10 s the bar stays at its minimum.
        /// </summary>
        private void ProgressBarTimer_Tick(Object sender, EventArgs e)
        {
            Int32 millisecondsTotal = TEST_DELAY_IN_SECONDS * 1000;
            // Wall-clock time is used instead of counting ticks, so late or skipped ticks do not
            // slow the bar.
            TimeSpan progressBarElapsed = DateTime.Now - this.progressBarStart;
            double elapsedPercent = Math.Round(progressBarElapsed.TotalMilliseconds / (millisecondsTotal / 100));

            int remainingPercent = 100 - (Int32)elapsedPercent;
            if (remainingPercent < this.progressBarTest.Minimum)
            {
                remainingPercent = this.progressBarTest.Minimum;
            }
            else if (remainingPercent > this.progressBarTest.Maximum)
            {
                remainingPercent = this.progressBarTest.Maximum;
            }
            this.progressBarTest.Value = remainingPercent;
        }

        private delegate void HideProgressBarCallback();
        private void HideProgressBar()
        {
            if (InvokeRequired)
            {
                HideStatusCallback del = new HideStatusCallback(HideProgressBar);
                Invoke(del);
            }
            else
            {
                this.progressBarTest.Visible = false;

                // Null-conditional calls let this run safely on close even if no test ever created
                // a timer.
                this.progressBarTimer?.Stop();
                this.progressBarTimer?.Dispose();
                this.progressBarTimer = null;
            }
        }

        private bool IsVersion216orHigher()
        {
            if (!String.IsNullOrEmpty(this.version))
            {
                // Expects exactly one '-' and at least two numeric dot parts after it. "RD5-2.16"
                // gives major 2 and minor 16, which is true; "RD5-2.9" is false; "RD5-3.0" is
                // true; a string with two dashes is false.
                String[] versions = this.version.Split('-');
                if (versions.Length == 2)
                {
                    String[] versions2 = versions[1].Split('.');
                    int versionMajor;
                    int versionMinor;
                    if (versions2.Length >= 2 && Int32.TryParse(versions2[0], out versionMajor) && Int32.TryParse(versions2[1], out versionMinor))
                    {
                        // Minor is compared as a number, so 2.9 is older than 2.16.
                        if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 16))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same parsing as IsVersion216orHigher, with a minor threshold of 17.
        /// </summary>
        private bool IsVersion217orHigher()
        {
            if (!String.IsNullOrEmpty(this.version))
            {
                String[] versions = this.version.Split('-');
                if (versions.Length == 2)
                {
                    String[] versions2 = versions[1].Split('.');
                    int versionMajor;
                    int versionMinor;
                    if (versions2.Length >= 2 && Int32.TryParse(versions2[0], out versionMajor) && Int32.TryParse(versions2[1], out versionMinor))
                    {
                        if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 17))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The test timer is stopped first so no tick runs against a closing form. Hiding the
            // status and bar also disposes the progress timer.
            this.timer?.Stop();
            this.timer?.Dispose();
            this.timer = null;

            this.HideStatus();
            this.HideProgressBar();

            // The client is disposed on every close, so the form cannot be used again after
            // closing.
            this.reader.Dispose();
            base.OnClosing(e);
        }

        // CWB handling.
        private void ComboBoxFormat_SelectedIndexChanged(Object sender, EventArgs e)
        {
            // Runs on every selection change, including those made by PopulateFormatForm. It
            // reloads CWB from the config or the default 3, discarding a value typed in the
            // spinner.
            Boolean isVersion216orHigher = IsVersion216orHigher();

            Int32 wiegandCwb = 3;
            String suffix;
            Int32 suffixInteger;
            if (isVersion216orHigher && GetConfigParam("CWB", out suffix))
            {
                if (Int32.TryParse(suffix, out suffixInteger))
                {
                    wiegandCwb = suffixInteger;
                }
            }

            this.labelCWB.Visible = false;
            this.numericUpDownCWB.Visible = false;
            this.numericUpDownCWB.Value = wiegandCwb;

            object o = ((ComboBoxItem)this.comboBoxFormat.SelectedItem).Value;
            // The spinner is shown only for the three Wiegand 26 variants, and only on 2.16 or
            // higher, matching the cases in PopulateFormatForm.
            if (o == "W26" || o == "WST" || o == "WDC")
            {
                this.labelCWB.Visible = isVersion216orHigher;
                this.numericUpDownCWB.Visible = isVersion216orHigher;
            }
        }
    }
}
