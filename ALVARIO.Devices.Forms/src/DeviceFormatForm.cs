/*
 * Lets the user view, edit, save, reset and test the output-format settings of one reader device.
 * It talks to the device through a reader client by sending ASCII command strings and handling
 * each reply in a callback. On first activation it asks for the version, then for the current
 * settings, which arrive as dash-separated tokens stored in config and originConfig. The Populate
 * methods map those tokens, or version-specific defaults, onto the controls, and enable only the
 * controls that have a matching token. Save rebuilds config from the enabled controls and sends
 * only the tokens that originConfig lacks. Test switches the device into a test mode until one
 * DataReceived event arrives or a ten-second timer expires.
 */
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Forms;
using ALVARIO.Devices.Forms.Helpers;

namespace ALVARIO.Devices.Forms
{
    internal class DeviceFormatForm : ALVARIOForm
    {

        #region Constants

        /// <summary>
        /// Fallback tokens for any version of three or more characters that does not start with
        /// "RD3" (see GetDefaultConfig). They are used one prefix at a time, only when the device
        /// reply has no token with that prefix. For example, a reply without a CWB token falls back
        /// to "CWB03", which sets the byte value to 3.
        /// </summary>
        private static readonly List<string> DEFAULT_CONFIG_RD5 = new List<string>() { "HEX", "CWB03", "SCF", "IDL16", "RBF", "REN", "SWN", "PAO" };
        /// <summary>
        /// Fallback tokens for versions starting with "RD3". The list has no CWB, SW or PA token,
        /// so the swap and parity checkboxes stay disabled unless the device itself reports those
        /// tokens.
        /// </summary>
        private static readonly List<string> DEFAULT_CONFIG_RD3 = new List<string>() { "HEX", "SCF", "IDL16", "RBF", "REN" };

        #endregion


        #region Fields

        /// <summary>
        /// Created in the constructor and disposed in OnClosing. Every command and the DataReceived
        /// subscription during a test go through this client.
        /// </summary>
        private readonly ALVARIO.Reader.Client.IRDXReaderClient reader;
        private readonly string deviceID;
        private readonly AppTypes appType;
        /// <summary>
        /// Resolved once in the constructor and used only to look up the device image. ReadVersion
        /// does its own lookup for its connection and capability checks.
        /// </summary>
        private ALVARIO.Devices.Interfaces.IDeviceBase device;
        /// <summary>
        /// The version reply with CR and LF removed, and null until that reply arrives. It selects
        /// the default tokens, the 2.16+ feature checks, the format list layout and the title.
        /// </summary>
        private string version;
        /// <summary>
        /// The working token list. It is filled from the device reply, then rebuilt from the
        /// controls by SaveConfig, which Save, Reset and HasConfigChanged all call.
        /// </summary>
        private List<string> config;
        /// <summary>
        /// The tokens last known to be on the device. Save sends only the tokens of config that are
        /// missing here, and a fully successful save replaces this list with a copy of config.
        /// </summary>
        private List<string> originConfig;

        /// <summary>
        /// Save bookkeeping. The total is the number of commands sent. Success and fail are bumped
        /// with Interlocked in the reply callbacks, and are long because Interlocked.Read takes a
        /// long.
        /// </summary>
        private long countConfigsToSaveTotal;
        private long countConfigsToSaveSuccess;
        private long countConfigsToSaveFail;

        /// <summary>
        /// Test session length. The card timer runs for 1000 * 10 = 10000 ms and the tooltip shows
        /// the value. ProgressBarTimer_Tick uses its own fixed 10000 ms, which equals this value.
        /// </summary>
        private const int TEST_DELAY_IN_SECONDS = 10;

        /// <summary>
        /// Ends a test when no card data arrives in time. A new timer is created in
        /// StartWaitingForCard, and the field is set back to null on every path that ends the test.
        /// </summary>
        private System.Windows.Forms.Timer timer;
        /// <summary>
        /// True from the device's reply to the test-mode command until the test ends. It decides
        /// whether the Test button starts a test or cancels the running one.
        /// </summary>
        private bool testing;
        /// <summary>
        /// The moment the countdown bar started. ProgressBarTimer_Tick measures elapsed time from
        /// here.
        /// </summary>
        private DateTime progressBarStart;
        private System.Windows.Forms.Timer progressBarTimer;

        /// <summary>
        /// Set when the version reply fails with any status other than DEVICE_CANNOT_OPEN. In that
        /// mode only Test stays usable, HideStatus keeps Save and Reset off, and HasConfigChanged
        /// always returns false.
        /// </summary>
        private bool testOnly;
        /// <summary>
        /// Makes sure the device is read only once, although Activated fires every time the form
        /// regains focus.
        /// </summary>
        private bool isActivated;

        #endregion

        #region delegates

        /// <summary>
        /// Each delegate matches the signature of one helper, so the helper can pass itself to
        /// Control.Invoke when InvokeRequired is true.
        /// </summary>
        private delegate void CloseCallback();
        private delegate void DisableFormItemsCallback();
        private delegate void EnableTestButtonCallback();
        private delegate void HideProgressBarCallback();
        private delegate void HideStatusCallback();
        private delegate void PopulateFormCallback();
        private delegate void PopulateTitleCallback();
        private delegate void SetInfoCallback(string text, Color color);
        private delegate void ShowMessageBoxCallback(string caption, string text, MessageBoxIcon icon, bool close);
        private delegate void ShowProgressBarCallback();
        private delegate void ShowStatusCallback(string text);
        private delegate void StartWaitingForCardCallback();

        #endregion

        #region Constructors

        /// <summary>
        /// serverName defaults to "." and goes unchanged to the client factory, together with the
        /// app type and the fixed client and reader types.
        /// </summary>
        public DeviceFormatForm(AppTypes appType, string deviceID, string serverName = ".")
        {
            // InitializeComponent must come first, because InitializeResources writes texts into
            // the controls it creates.
            this.InitializeComponent();
            this.InitializeResources();

            this.appType = appType;
            // A null or empty ID throws before any device lookup or client creation, so no client
            // exists to dispose for such a form.
            if (string.IsNullOrEmpty(deviceID))
            {
                throw new ArgumentNullException("deviceID");
            }
            this.deviceID = deviceID;
            this.device = DeviceUtils.GetDevice(this.deviceID);
            this.reader = ALVARIOReaderClientFactory.Instance(this.appType, ClientTypes.Application, ReaderTypes.IN, serverName);
        }

        #endregion

        #region Events handlers

        /// <summary>
        /// The device read starts here, not in the constructor, so its message boxes and any close
        /// request happen on a shown form.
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

        #endregion

        #region Private methods

        private void InitializeResources()
        {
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

            // The CWB label and spin box stay hidden until a 26-bit Wiegand format is shown on a
            // 2.16+ version.
            this.labelCWB.Visible = false;
            this.numericUpDownCWB.Visible = false;

            // The resource text is a format string, and the test delay in seconds fills its first
            // placeholder.
            this.toolTip1.SetToolTip(this.buttonTest, String.Format(Resources.FormFormat.ButtonTestTooltip, TEST_DELAY_IN_SECONDS));
        }

        /// <summary>
        /// Starts the read chain: version request, then config request in the version callback,
        /// then PopulateForm in the config callback.
        /// </summary>
        private void Read()
        {
            this.ReadVersion();
        }

        /// <summary>
        /// Three guards run in order: device not found, device not connected, and FORMAT bit
        /// missing from the device's Config flags. Each one shows an error and closes the form
        /// through ShowMessageBox with close set to true.
        /// </summary>
        private void ReadVersion()
        {
            SetInfo(Resources.FormGlobal.LabelLoading, Color.Red);

            ALVARIO.Devices.Interfaces.IDeviceBase deviceToReset = DeviceUtils.GetDevice(this.deviceID);
            if (deviceToReset == null)
            {
                SetInfo(Resources.DevicesConfig.ReaderDoNotExist, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ReaderDoNotExist, MessageBoxIcon.Error, true);
                return;
            }
            if (!deviceToReset.IsConnected())
            {
                SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ReaderNotConnected, Resources.DevicesConfig.ReaderNotConnected, MessageBoxIcon.Error, true);
                return;
            }
            // Config is a bit set, and a zero result of the AND means the device lacks the FORMAT
            // capability.
            if ((deviceToReset.Config & (int)Reader.Shared.Enums.DeviceConfig.FORMAT) == 0)
            {
                SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ReaderUnsupported, MessageBoxIcon.Error, true);
                return;
            }

            // The version query travels as an ASCII payload inside a SEND_DATA request. ReadConfig
            // is sent only from its reply callback, so version is always set before the config
            // tokens are mapped onto controls.
            var b = Encoding.ASCII.GetBytes("#");
            var request = new CommandSendDataRequest(deviceID, b, true);
            this.reader.SendCommand(Reader.Shared.Enums.Commands.SEND_DATA, request.SerializeAsByteArray(), (response) => { this.Reader_ResponseReceived_Version(response); });
        }

        /// <summary>
        /// Three outcomes: OK continues to the config read; DEVICE_CANNOT_OPEN shows an error and
        /// closes the form; any other status leaves the form open in test-only mode.
        /// </summary>
        private void Reader_ResponseReceived_Version(byte[] response)
        {
            var data = new CommandSendDataResponse(response);
            if (data.Status == Reader.Shared.Enums.ResponseStatus.OK)
            {
                // version must be assigned before ReadConfig, because defaults, combo indices and
                // the CWB check all read it while the config reply is handled.
                this.version = Encoding.ASCII.GetString(data.Data).Replace("\r", "").Replace("\n", "");
                this.ReadConfig();
                return;
            }

            if (data.Status == Reader.Shared.Enums.ResponseStatus.DEVICE_CANNOT_OPEN)
            {
                SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
                ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ErrorLoadingCannotOpen + "\n\n" + data.Error, MessageBoxIcon.Error, true);
                return;
            }

            // PopulateForm is not called on this path, so every setting control stays disabled and
            // only the Test button is enabled.
            SetInfo(Resources.DevicesConfig.ReaderUnsupported, Color.Red);
            ShowMessageBox(Resources.DevicesConfig.ErrorLoadingVersion, Resources.DevicesConfig.ErrorLoadingVersionError + "\n\n" + data.Error, MessageBoxIcon.Error);
            this.EnableTestButton();
            this.testOnly = true;
        }

        /// <summary>
        /// Enables and focuses Test, re-invoking itself on the UI thread when called from
        /// elsewhere.
        /// </summary>
        private void EnableTestButton()
        {
            if (this.InvokeRequired)
            {
                EnableTestButtonCallback d = new EnableTestButtonCallback(this.EnableTestButton);
                this.Invoke(d);
            }
            else
            {
                this.buttonTest.Enabled = true;
                this.buttonTest.Focus();
            }
        }

        private void ReadConfig()
        {
            // Requests the current token list. The reply is handled by
            // Reader_ResponseReceived_Config.
            var b = Encoding.ASCII.GetBytes("$RDF\r\n");
            var request = new CommandSendDataRequest(deviceID, b, true);
            this.reader.SendCommand(Reader.Shared.Enums.Commands.SEND_DATA, request.SerializeAsByteArray(), (response) => { this.Reader_ResponseReceived_Config(response); });
        }

        private void Reader_ResponseReceived_Config(byte[] response)
        {
            var data = new CommandSendDataResponse(response);
            if (data.Status == Reader.Shared.Enums.ResponseStatus.OK)
            {
                // Example: a reply of "HEX-SCF-IDL16-\r\n" loses its CR and LF, splits on '-', and
                // drops the empty last piece, giving HEX, SCF and IDL16.
                IEnumerable<string> configList = Encoding.ASCII.GetString(data.Data)
                    .Replace("\r", "")
                    .Replace("\n", "")
                    .Split('-')
                    .Where(x => x != "");
                // Each ToList call builds its own list, so later edits to config never touch
                // originConfig.
                this.config = configList.ToList();
                this.originConfig = configList.ToList();

                this.PopulateForm();
            }
            else
            {
                // Failure path: both lists are empty, so every control value comes from the
                // version defaults through GetConfigParam. A warning is shown, but the form stays
                // usable.
                this.PopulateTitle();

                this.config = new List<string>();
                this.originConfig = new List<string>();

                this.PopulateForm();
                this.ShowMessageBox(Resources.DevicesConfig.ErrorLoadingConfig, Resources.DevicesConfig.ErrorLoadingConfigError + "\n\n" + data.Error, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The title label changes only when the helper returns a non-empty title. The info label
        /// always shows the version text, even when it is null.
        /// </summary>
        private void PopulateTitle()
        {
            if (this.InvokeRequired)
            {
                PopulateTitleCallback d = new PopulateTitleCallback(this.PopulateTitle);
                this.Invoke(d);
            }
            else
            {
                string title = FormHelpers.GetDeviceTitle(this.version);
                if (!string.IsNullOrEmpty(title))
                {
                    this.labelReader.Text = title;
                }
                this.SetInfo(Resources.FormGlobal.LabelVersion + ": " + this.version, Color.Black);
            }
        }

        /// <summary>
        /// Also runs after save and reset replies, where it turns back on the controls that
        /// DisableFormItems switched off.
        /// </summary>
        private void PopulateForm()
        {
            if (this.InvokeRequired)
            {
                PopulateFormCallback d = new PopulateFormCallback(this.PopulateForm);
                this.Invoke(d);
            }
            else
            {
                PopulateTitle();

                // The current picture is kept when no image is found for this device and version.
                Image image = FormHelpers.GetDeviceImage(device, version);

                if (image != null)
                {
                    this.pictureBoxReader.Image = image;
                }
                // Each Populate method enables a control only when GetConfigParam finds its token.
                // Enabled therefore marks which settings the device supports, and SaveConfig emits
                // tokens only for enabled controls.
                this.PopulateFormatForm();
                this.PopulateLengthForm();
                this.PopulateOrderForm();

                // Testing the old and not configurable readers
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
        /// The item order sets the indices that PopulateFormatForm uses. On 2.16+ the order is W26
        /// 0, WST 1, WDC 2, W32 3, W42 4, W66 5, DEC 6, DAL 7, HEX 8; otherwise W26 0, W32 1, W42
        /// 2, DEC 3, DAL 4, HEX 5. The list is filled only while empty, so it keeps the layout of
        /// its first fill.
        /// </summary>
        private void InitializeFormatComboBox()
        {
            if (this.comboBoxFormat.Items.Count == 0)
            {
                this.comboBoxFormat.Items.Clear();
                this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 26", "W26"));
                if (this.IsVersion216orHigher())
                {
                    this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 26 (site)", "WST"));
                    this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 26 (3+5)", "WDC"));
                }
                this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 32", "W32"));
                this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 42", "W42"));
                if (this.IsVersion216orHigher())
                {
                    this.comboBoxFormat.Items.Add(new ComboBoxItem("Wiegand 66", "W66"));
                }
                this.comboBoxFormat.Items.Add(new ComboBoxItem("DEC", "DEC"));
                this.comboBoxFormat.Items.Add(new ComboBoxItem("DALLAS", "DAL"));
                this.comboBoxFormat.Items.Add(new ComboBoxItem("HEX", "HEX"));
            }
        }

        /// <summary>
        /// Indices 0 to 5 stand for lengths 5, 8, 10, 12, 14 and 16. The item values are the IDL
        /// tokens that SaveConfig writes back, always with two digits.
        /// </summary>
        private void InitializeLengthComboBox()
        {
            if (this.comboBoxLength.Items.Count == 0)
            {
                this.comboBoxLength.Items.Clear();
                this.comboBoxLength.Items.Add(new ComboBoxItem(String.Format(Resources.FormFormat.LengthItem, 5), "IDL05"));
                this.comboBoxLength.Items.Add(new ComboBoxItem(String.Format(Resources.FormFormat.LengthItem, 8), "IDL08"));
                this.comboBoxLength.Items.Add(new ComboBoxItem(String.Format(Resources.FormFormat.LengthItem, 10), "IDL10"));
                this.comboBoxLength.Items.Add(new ComboBoxItem(String.Format(Resources.FormFormat.LengthItem, 12), "IDL12"));
                this.comboBoxLength.Items.Add(new ComboBoxItem(String.Format(Resources.FormFormat.LengthItem, 14), "IDL14"));
                this.comboBoxLength.Items.Add(new ComboBoxItem(String.Format(Resources.FormFormat.LengthItem, 16), "IDL16"));

            }
        }

        /// <summary>
        /// Maps the format tokens onto the controls. A W token is checked first, then DEC, DAL and
        /// HEX, so the first family found decides the selection. The PA token is handled
        /// independently of that result.
        /// </summary>
        private void PopulateFormatForm()
        {
            bool isVersion216orHigher = IsVersion216orHigher();

            // The default is 3. It is replaced only on 2.16+ and only when the CWB suffix parses,
            // so "CWB05" gives suffix "05" and the value 5.
            int CWList = 3;

            string suffix;
            int i;
            if (isVersion216orHigher &&
                this.GetConfigParam("CWB", out suffix) && int.TryParse(suffix, out i))
            {
                CWList = i;
            }

            this.labelCWB.Visible = false;
            this.numericUpDownCWB.Visible = false;
            // The designer limits this spin box to 1 to 6. NumericUpDown throws
            // ArgumentOutOfRangeException when Value is set outside its range.
            this.numericUpDownCWB.Value = CWList;

            // For W tokens the suffix after "W" chooses the item, so "W26" gives "26" and "WST"
            // gives "ST". An unknown suffix leaves the combo empty and disabled.
            if (this.GetConfigParam("W", out suffix))
            {
                switch (suffix)
                {
                    case "26":
                        this.InitializeFormatComboBox();
                        this.comboBoxFormat.SelectedIndex = 0;
                        this.comboBoxFormat.Enabled = true;
                        this.labelCWB.Visible = isVersion216orHigher;
                        this.numericUpDownCWB.Visible = isVersion216orHigher;
                        break;
                    case "ST":
                        this.InitializeFormatComboBox();
                        this.comboBoxFormat.SelectedIndex = 1;
                        this.comboBoxFormat.Enabled = true;
                        this.labelCWB.Visible = isVersion216orHigher;
                        this.numericUpDownCWB.Visible = isVersion216orHigher;
                        break;
                    case "DC":
                        this.InitializeFormatComboBox();
                        this.comboBoxFormat.SelectedIndex = 2;
                        this.comboBoxFormat.Enabled = true;
                        this.labelCWB.Visible = isVersion216orHigher;
                        this.numericUpDownCWB.Visible = isVersion216orHigher;
                        break;
                    case "32":
                        this.InitializeFormatComboBox();
                        // Example: "32" gives 1 + 2 = 3 on 2.16+, where WST and WDC come before it
                        // in the list, and 1 on older versions.
                        this.comboBoxFormat.SelectedIndex = 1 + (isVersion216orHigher ? 2 : 0);
                        this.comboBoxFormat.Enabled = true;
                        break;
                    case "42":
                        this.InitializeFormatComboBox();
                        this.comboBoxFormat.SelectedIndex = 2 + (isVersion216orHigher ? 2 : 0);
                        this.comboBoxFormat.Enabled = true;
                        break;
                    case "66":
                        // W66 exists only in the 2.16+ list, so on older versions this case leaves
                        // the combo untouched and disabled.
                        if (isVersion216orHigher)
                        {
                            this.InitializeFormatComboBox();
                            this.comboBoxFormat.SelectedIndex = 5;
                            this.comboBoxFormat.Enabled = true;
                        }
                        break;
                }
            }
            else if (this.GetConfigParam("DEC", out suffix))
            {
                this.InitializeFormatComboBox();
                // DEC sits after the three Wiegand items added for 2.16+, so its index is 3 + 3 =
                // 6 there and 3 otherwise; DAL and HEX follow the same pattern.
                this.comboBoxFormat.SelectedIndex = 3 + (isVersion216orHigher ? 3 : 0);
                this.comboBoxFormat.Enabled = true;
            }
            else if (this.GetConfigParam("DAL", out suffix))
            {
                this.InitializeFormatComboBox();
                this.comboBoxFormat.SelectedIndex = 4 + (isVersion216orHigher ? 3 : 0);
                this.comboBoxFormat.Enabled = true;
            }
            else if (this.GetConfigParam("HEX", out suffix))
            {
                this.InitializeFormatComboBox();
                this.comboBoxFormat.SelectedIndex = 5 + (isVersion216orHigher ? 3 : 0);
                this.comboBoxFormat.Enabled = true;
            }

            // The box is checked only for suffix "F". SaveConfig writes PAF when it is checked and
            // PAO when it is not.
            if (this.GetConfigParam("PA", out suffix))
            {
                this.checkBoxWiegandParity.Checked = (suffix == "F");
                this.checkBoxWiegandParity.Enabled = true;
            }
        }

        private void PopulateLengthForm()
        {
            string suffix;

            // Both radios are enabled as soon as an SC token exists. A suffix other than O or F
            // leaves both unchecked, and then SaveConfig emits no SC token.
            if (this.GetConfigParam("SC", out suffix))
            {
                switch (suffix)
                {
                    case "O":
                        this.radioButtonSCO.Checked = true;
                        break;
                    case "F":
                        this.radioButtonSCF.Checked = true;
                        break;
                }
                this.radioButtonSCO.Enabled = true;
                this.radioButtonSCF.Enabled = true;
            }

            // Suffixes with or without a leading zero are accepted: "IDL5" and "IDL05" both select
            // index 0, and saving writes "IDL05". Any other suffix leaves the combo disabled.
            if (this.GetConfigParam("IDL", out suffix))
            {
                switch (suffix)
                {
                    case "05":
                    case "5":
                        this.InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 0;
                        this.comboBoxLength.Enabled = true;
                        break;
                    case "08":
                    case "8":
                        this.InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 1;
                        this.comboBoxLength.Enabled = true;
                        break;
                    case "10":
                        this.InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 2;
                        this.comboBoxLength.Enabled = true;
                        break;
                    case "12":
                        this.InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 3;
                        this.comboBoxLength.Enabled = true;
                        break;
                    case "14":
                        this.InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 4;
                        this.comboBoxLength.Enabled = true;
                        break;
                    case "16":
                        this.InitializeLengthComboBox();
                        this.comboBoxLength.SelectedIndex = 5;
                        this.comboBoxLength.Enabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Each checkbox is checked only for one suffix: RB for "O", RE for "V", SW for "P". These
        /// are the same letters SaveConfig writes for the checked state.
        /// </summary>
        private void PopulateOrderForm()
        {
            string suffix;

            if (this.GetConfigParam("RB", out suffix))
            {
                this.checkBoxRB.Checked = (suffix == "O");
                this.checkBoxRB.Enabled = true;
            }

            if (this.GetConfigParam("RE", out suffix))
            {
                this.checkBoxRE.Checked = (suffix == "V");
                this.checkBoxRE.Enabled = true;
            }

            if (this.GetConfigParam("SW", out suffix))
            {
                this.checkBoxSW.Checked = (suffix == "P");
                this.checkBoxSW.Enabled = true;
            }
        }

        /// <summary>
        /// Returns the rest of the first token that starts with the prefix. Device tokens are
        /// searched first, then the version defaults. For example, prefix "IDL" on "IDL16" gives
        /// "16", and prefix "SC" on "SCF" gives "F". With no match it returns false and suffix is
        /// null.
        /// </summary>
        private bool GetConfigParam(string paramPrefix, out string suffix)
        {
            suffix = null;

            foreach (string configParam in this.config)
            {
                if (configParam.IndexOf(paramPrefix) == 0)
                {
                    suffix = configParam.Substring(paramPrefix.Length, configParam.Length - paramPrefix.Length);
                    return true;
                }
            }

            // Defaults are consulted only when no device token has the prefix. With a null or
            // short version the default list is empty, so a missing token then returns false.
            foreach (string configParam in this.GetDefaultConfig())
            {
                if (configParam.IndexOf(paramPrefix) == 0)
                {
                    suffix = configParam.Substring(paramPrefix.Length, configParam.Length - paramPrefix.Length);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows a modal OK box on the UI thread. When close is true, the form closes after the
        /// user confirms, which is how fatal load errors end the dialog.
        /// </summary>
        private void ShowMessageBox(string caption, string text, MessageBoxIcon icon, bool close = false)
        {
            if (this.InvokeRequired)
            {
                ShowMessageBoxCallback d = new ShowMessageBoxCallback(this.ShowMessageBox);
                this.Invoke(d, caption, text, icon, close);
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

        /// <summary>
        /// Replaces config with tokens read from the enabled controls, in this order: format, CWB,
        /// SC, IDL, PA, RB, RE, SW. Callers must run it before DisableFormItems, because it reads
        /// the Enabled state.
        /// </summary>
        private void SaveConfig()
        {
            this.config = new List<string>();

            if (this.comboBoxFormat.Enabled)
            {
                this.config.Add((string)((ComboBoxItem)this.comboBoxFormat.SelectedItem).Value);
            }

            // CWB is added on every 2.16+ version, even while the spin box is hidden. The value is
            // padded to two digits, so 3 becomes "CWB03".
            if (this.IsVersion216orHigher())
            {
                var s = ((int)numericUpDownCWB.Value).ToString();
                this.config.Add("CWB" + s.PadLeft(2, '0'));
            }

            // When neither radio is enabled and checked, no SC token is written.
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
                this.config.Add((string)((ComboBoxItem)this.comboBoxLength.SelectedItem).Value);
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
        /// Rebuilds config as a side effect, then removes one matching entry for each originConfig
        /// token. Only added tokens count as a change. Example: origin HEX, SCF, IDL16 against new
        /// HEX, SCO, IDL16 leaves SCO, so the result is true.
        /// </summary>
        private bool HasConfigChanged()
        {
            if (this.testOnly)
            {
                return false;
            }

            this.SaveConfig();

            List<string> arr2 = this.config.Select(x => x).ToList();

            foreach (string x in this.originConfig)
            {
                if (arr2.Contains(x))
                {
                    arr2.Remove(x);
                }
            }

            return (arr2.Count > 0);
        }

        /// <summary>
        /// Rebuilds config before disabling the controls, then sends only the differing tokens,
        /// using the same difference as HasConfigChanged.
        /// </summary>
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            this.SaveConfig();

            SetInfo(Resources.FormFormat.LabelSaving, Color.Red);
            this.DisableFormItems();

            List<string> configList = this.config.Select(x => x).ToList();

            foreach (string o in this.originConfig)
            {
                if (configList.Contains(o))
                {
                    configList.Remove(o);
                }
            }

            this.countConfigsToSaveTotal = configList.Count;
            this.countConfigsToSaveSuccess = 0;
            this.countConfigsToSaveFail = 0;

            // When there is nothing to send, the form is repopulated to re-enable its controls and
            // success is reported without contacting the device.
            if (this.countConfigsToSaveTotal <= 0)
            {
                this.PopulateForm();
                this.ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveSuccess, MessageBoxIcon.Information);
                return;
            }

            // One command per changed token; for example, SCO is sent as "$SCO\r\n". All commands
            // go out without waiting, and the counters collect the replies in whatever order they
            // arrive.
            foreach (var c in configList)
            {
                var b = Encoding.ASCII.GetBytes("$" + c + "\r\n");
                var request = new CommandSendDataRequest(deviceID, b, true);
                this.reader.SendCommand(Reader.Shared.Enums.Commands.SEND_DATA, request.SerializeAsByteArray(), (response) => { this.Reader_ResponseReceived_Save(response); });
            }
        }

        /// <summary>
        /// OK and DATA_NOT_CHANGED both count as success. Any other status counts as a failure.
        /// </summary>
        private void Reader_ResponseReceived_Save(byte[] response)
        {
            var data = new CommandSendDataResponse(response);

            // Parameter is both new and unchanged
            if (data.Status == Reader.Shared.Enums.ResponseStatus.OK || data.Status == Reader.Shared.Enums.ResponseStatus.DATA_NOT_CHANGED)
            {
                Interlocked.Increment(ref this.countConfigsToSaveSuccess);
            }
            else
            {
                Interlocked.Increment(ref this.countConfigsToSaveFail);
            }

            var s = Interlocked.Read(ref this.countConfigsToSaveSuccess);
            var f = Interlocked.Read(ref this.countConfigsToSaveFail);

            // Only the reply that brings success plus failure up to the total reaches this
            // summary. Example: with a total of 3 and replies OK, DATA_NOT_CHANGED and an error, s
            // is 2 and f is 1, so the partial message is shown. originConfig is updated only when
            // every command succeeded.
            if (this.countConfigsToSaveTotal == (s + f))
            {
                this.PopulateForm();

                if (this.countConfigsToSaveTotal == s)
                {
                    this.originConfig = this.config.Select(x => x).ToList();
                    this.ShowMessageBox(Resources.DevicesConfig.ReaderSave, Resources.DevicesConfig.ReaderSaveSuccess, MessageBoxIcon.Information);
                }
                else if (s > 0)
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
        /// Left-pads the decimal text with zeros up to countOfNumbers; for example, (20, 3) gives
        /// "020". Text that is already long enough is returned unchanged.
        /// </summary>
        private string NumberToConfigString(int number, int countOfNumbers)
        {
            var n = number.ToString();
            while(n.Length < countOfNumbers)
            {
                n = "0" + n;
            }
            return n;
        }

        /// <summary>
        /// Runs only after the user answers Yes. config is rebuilt before the controls are
        /// disabled, and the reset command's reply is handled in Reader_ResponseReceived_Reset.
        /// </summary>
        private void ButtonReset_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Resources.FormFormat.ConfirmResetText, Resources.FormFormat.ConfirmResetTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                this.SaveConfig();

                SetInfo(Resources.FormFormat.LabelReseting, Color.Red);
                this.DisableFormItems();

                var b = Encoding.ASCII.GetBytes("$DEF\r\n");
                var request = new CommandSendDataRequest(deviceID, b, true);
                this.reader.SendCommand(Reader.Shared.Enums.Commands.SEND_DATA, request.SerializeAsByteArray(), (response) => { this.Reader_ResponseReceived_Reset(response); });
            }
        }

        private void Reader_ResponseReceived_Reset(byte[] response)
        {
            var data = new CommandSendDataResponse(response);
            if (data.Status == Reader.Shared.Enums.ResponseStatus.OK || data.Status == Reader.Shared.Enums.ResponseStatus.DATA_NOT_CHANGED)
            {
                // After a reset the form shows only the defaults for this version. originConfig is
                // cleared, so the next save sends every token.
                this.config = new List<string>();
                this.originConfig = new List<string>();
                this.PopulateForm();
                this.ShowMessageBox(Resources.DevicesConfig.ReaderReset, Resources.DevicesConfig.ReaderResetSuccess, MessageBoxIcon.Information);
            }
            else
            {
                // On failure both token lists are kept, so the controls return to their previous
                // values and the error text from the reply is shown.
                this.PopulateForm();
                this.ShowMessageBox(Resources.DevicesConfig.ReaderReset, Resources.DevicesConfig.ReaderResetFail + "\n\n" + data.Error, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The same button starts a test when testing is false, and cancels the running test
        /// otherwise, because ShowStatus relabels it as Cancel.
        /// </summary>
        private void buttonTest_Click(object sender, EventArgs e)
        {
            if (!this.testing)
            {
                var confirmSave = true;
                this.buttonTest.Enabled = false;
                // HasConfigChanged also rebuilds config. When the controls hold tokens that are
                // not on the device, the user must confirm; answering No re-enables the button and
                // nothing is sent.
                if (this.HasConfigChanged())
                {
                    if (MessageBox.Show(Resources.FormFormat.ConfirmTestText, Resources.FormFormat.ConfirmTestTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        confirmSave = false;
                        this.buttonTest.Enabled = true;
                    }
                }

                if (confirmSave)
                {
                    // Allow test device on each version
                    var d = new CommandSetDevicesConfigRequest(new string[] { deviceID });
                    // Two chained commands: the device-config request, then, in its reply
                    // callback, the test-mode command. Neither reply status is checked, so any
                    // reply moves the chain on.
                    this.reader.SendCommand(Reader.Shared.Enums.Commands.SET_DEVICES_CONFIG, d.SerializeAsByteArray(), (configResponse) => {
                        // Set Test mode
                        var b = Encoding.ASCII.GetBytes("$G" + this.NumberToConfigString(20, 3) + "\r\n");
                        // The payload is "$G" plus NumberToConfigString(20, 3), which gives
                        // "$G020" followed by CRLF.
                        var request = new CommandSendDataRequest(deviceID, b, true);
                        this.reader.SendCommand(Reader.Shared.Enums.Commands.SEND_DATA, request.SerializeAsByteArray(), (response) => {
                            // testing becomes true only once the test-mode reply arrives. Until
                            // then the button stays disabled from the start of this handler, so a
                            // second test cannot start.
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
                // Versions starting with "RD3" get "$G001" and all others get "$G000". A null
                // version makes the comparison false, so "$G000" is sent.
                var forceFormatNotChange = this.version?.IndexOf("RD3") == 0;
                var b = Encoding.ASCII.GetBytes("$G00" + (forceFormatNotChange ? "1" : "0") + "\r\n");
                var request = new CommandSendDataRequest(deviceID, b, true);
                this.reader.SendCommand(Reader.Shared.Enums.Commands.SEND_DATA, request.SerializeAsByteArray(), (response) => {
                    // Unsubscribing before the timer is stopped keeps a late card read from
                    // opening a data box after the cancel.
                    this.reader.DataReceived -= new EventHandler<Reader.Shared.DataEventArgs>(Reader_DataReceived);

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
        /// Removing the handler before adding it leaves exactly one subscription. Delegates built
        /// from the same method and target compare equal, so the removal matches an earlier
        /// addition.
        /// </summary>
        private void StartWaitingForCard()
        {
            if (this.InvokeRequired)
            {
                StartWaitingForCardCallback d = new StartWaitingForCardCallback(this.StartWaitingForCard);
                this.Invoke(d);
            }
            else
            {
                this.reader.DataReceived -= new EventHandler<Reader.Shared.DataEventArgs>(Reader_DataReceived);
                this.reader.DataReceived += new EventHandler<Reader.Shared.DataEventArgs>(Reader_DataReceived);

                this.timer?.Stop();
                this.timer?.Dispose();
                this.timer = null;

                // Any previous timer is stopped and disposed just above. The new one waits 10000
                // ms, and its first tick ends the test through Timer_Tick.
                this.timer = new System.Windows.Forms.Timer();
                this.timer.Tick += new EventHandler(Timer_Tick);
                this.timer.Interval = 1000 * TEST_DELAY_IN_SECONDS;
                this.timer.Enabled = true;
                this.timer.Start();
            }
        }

        /// <summary>
        /// Ends a test in which no card data arrived. The same cleanup steps run as in
        /// Reader_DataReceived, but no box is shown.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            this.reader.DataReceived -= new EventHandler<Reader.Shared.DataEventArgs>(Reader_DataReceived);

            this.timer.Stop();
            this.timer.Dispose();
            this.timer = null;

            this.testing = false;
            this.HideStatus();
            this.HideProgressBar();
        }
        /// <summary>
        /// The first data event ends the test: it unsubscribes, stops the timer, restores the
        /// buttons, then shows the received bytes decoded as ASCII text.
        /// </summary>
        private void Reader_DataReceived(object sender, ALVARIO.Reader.Shared.DataEventArgs e)
        {
            this.reader.DataReceived -= new EventHandler<Reader.Shared.DataEventArgs>(Reader_DataReceived);

            this.timer?.Stop();
            this.timer?.Dispose();
            this.timer = null;


            this.testing = false;
            this.HideStatus();
            this.HideProgressBar();


            MessageBox.Show(Encoding.ASCII.GetString(e.Data), Resources.FormFormat.ReadDataBoxTitle);
        }

        /// <summary>
        /// Writes the status line in the given color, re-invoking itself on the UI thread when
        /// needed.
        /// </summary>
        private void SetInfo(string text, Color color)
        {
            if (this.InvokeRequired)
            {
                SetInfoCallback d = new SetInfoCallback(this.SetInfo);
                this.Invoke(d, text, color);
            }
            else
            {
                this.labelInfo.Text = text;
                this.labelInfo.ForeColor = color;
            }
        }

        /// <summary>
        /// Turns off every input and the Save, Reset and Test buttons while a save or reset is in
        /// progress. PopulateForm later re-enables only the inputs that have tokens.
        /// </summary>
        private void DisableFormItems()
        {
            if (this.InvokeRequired)
            {
                DisableFormItemsCallback d = new DisableFormItemsCallback(this.DisableFormItems);
                this.Invoke(d);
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

        /// <summary>
        /// A version starting with "RD3" selects the RD3 list, any other version of three or more
        /// characters selects the RD5 list, and anything shorter or null gives an empty list. The
        /// shared static lists are only read by the callers here.
        /// </summary>
        private List<string> GetDefaultConfig()
        {
            if (!string.IsNullOrEmpty(this.version) && this.version.Length >= 3)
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
        /// Closes the form, going through Invoke when not on the UI thread.
        /// </summary>
        private void ButtonExit_Click(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                CloseCallback d = new CloseCallback(this.Close);
                this.Invoke(d);
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Enters the test look: shows the status text, turns off Save and Reset, and relabels Test
        /// as Cancel while keeping it enabled.
        /// </summary>
        private void ShowStatus(string text)
        {
            if (this.InvokeRequired)
            {
                ShowStatusCallback d = new ShowStatusCallback(this.ShowStatus);
                this.Invoke(d, text);
            }
            else
            {
                this.labelStatus.Text = text;
                this.labelStatus.Visible = true;
                this.buttonSave.Enabled = false;
                this.buttonReset.Enabled = false;
                this.buttonTest.Text = Resources.FormFormat.ButtonCancel;
                this.buttonTest.Enabled = true;
            }
        }

        /// <summary>
        /// Leaves the test look. Save and Reset come back only outside test-only mode, and Test
        /// gets its normal label back.
        /// </summary>
        private void HideStatus()
        {
            if (this.InvokeRequired)
            {
                HideStatusCallback d = new HideStatusCallback(this.HideStatus);
                this.Invoke(d);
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
                this.buttonTest.Text = Resources.FormFormat.ButtonTest;
                this.buttonTest.Enabled = true;
            }
        }

        /// <summary>
        /// Starts the countdown bar full, at 100, and records the start time. A new tick timer is
        /// created for each test, and HideProgressBar disposes it.
        /// </summary>
        private void ShowProgressBar()
        {
            if (this.InvokeRequired)
            {
                ShowProgressBarCallback d = new ShowProgressBarCallback(this.ShowProgressBar);
                this.Invoke(d);
            }
            else
            {
                this.progressBarTest.Value = 100;
                this.progressBarTest.Visible = true;
                this.progressBarStart = DateTime.Now;
                this.progressBarTimer = new System.Windows.Forms.Timer();
                this.progressBarTimer.Tick += new EventHandler(this.ProgressBarTimer_Tick);
                this.progressBarTimer.Interval = TEST_DELAY_IN_SECONDS;
                this.progressBarTimer.Enabled = true;
                this.progressBarTimer.Start();
            }
        }

        /// <summary>
        /// The bar value is 100 minus the elapsed time in hundredths of ten seconds. Example: after
        /// 2500 ms, 2500 / 100 = 25, so the value is 75. Values past either end are clamped to the
        /// bar's Minimum or Maximum.
        /// </summary>
        private void ProgressBarTimer_Tick(object sender, EventArgs e)
        {
            const int interval = 10000; // 10 sec

            var percent = Math.Round((DateTime.Now - this.progressBarStart).TotalMilliseconds / (interval / 100));

            var val = 100 - ((int)percent);

            if (val < progressBarTest.Minimum)
            {
                val = progressBarTest.Minimum;
            }

            if (val > progressBarTest.Maximum)
            {
                val = progressBarTest.Maximum;
            }

            this.progressBarTest.Value = val;
        }

        /// <summary>
        /// Hides the bar and stops and releases its tick timer. It also runs from OnClosing when no
        /// test is active.
        /// </summary>
        private void HideProgressBar()
        {
            if (this.InvokeRequired)
            {
                HideStatusCallback d = new HideStatusCallback(this.HideProgressBar);
                this.Invoke(d);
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
        /// The version must have exactly one '-', and the part after it needs at least two numeric
        /// dot-separated fields. "RD3-2.16" and "RD3-3.0" give true; "RD3-2.9" gives false, and so
        /// does any text with two dashes.
        /// </summary>
        private bool IsVersion216orHigher()
        {
            if (!string.IsNullOrEmpty(this.version))
            {
                var parts = this.version.Split('-');
                if(parts.Length == 2)
                {
                    var subparts = parts[1].Split('.');
                    int major, minor;
                    if (subparts.Length >= 2 &&
                        int.TryParse(subparts[0], out major) &&
                        int.TryParse(subparts[1], out minor)
                    )
                    {
                        if(major > 2 || (major == 2 && minor >= 16 ))
                        {
                            return true;
                        }
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Same parsing rules as IsVersion216orHigher, with the minor threshold raised to 17.
        /// </summary>
        private bool IsVersion217orHigher()
        {
            if (!string.IsNullOrEmpty(this.version))
            {
                var parts = this.version.Split('-');
                if (parts.Length == 2)
                {
                    var subparts = parts[1].Split('.');
                    int major, minor;
                    if (subparts.Length >= 2 &&
                        int.TryParse(subparts[0], out major) &&
                        int.TryParse(subparts[1], out minor)
                    )
                    {
                        if (major > 2 || (major == 2 && minor >= 17))
                        {
                            return true;
                        }
                    }
                }

            }

            return false;
        }


        #endregion

        #region Overrides

        /// <summary>
        /// Stops a running card timer, restores the buttons and the bar, then disposes the reader
        /// client before the base closing logic runs.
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

        #endregion

        /// <summary>
        /// Also fires when the Populate methods set SelectedIndex. On each change the spin box is
        /// reset to the token or default value, so an edit to it is replaced when the format
        /// changes.
        /// </summary>
        private void ComboBoxFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            var isVersion216orHigher = IsVersion216orHigher();

            int CWList = 3;

            string suffix;
            int i;
            if (isVersion216orHigher &&
                this.GetConfigParam("CWB", out suffix) && int.TryParse(suffix, out i))
            {
                CWList = i;
            }

            this.labelCWB.Visible = false;
            this.numericUpDownCWB.Visible = false;
            this.numericUpDownCWB.Value = CWList;

            var format = (string)((ComboBoxItem)this.comboBoxFormat.SelectedItem).Value;

            // CWB is shown only for the three 26-bit Wiegand formats, and only on 2.16+ versions.
            if (format == "W26" || format == "WST" || format == "WDC")
            {
                this.labelCWB.Visible = isVersion216orHigher;
                this.numericUpDownCWB.Visible = isVersion216orHigher;
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the tooltip component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer container; toolTip1 is created with it so Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Label labelReader;
        private System.Windows.Forms.Label labelLength;
        private System.Windows.Forms.Label labelOutputFormat;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonReset;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.GroupBox groupBoxLength;
        private System.Windows.Forms.GroupBox groupBoxFormat;
        private System.Windows.Forms.PictureBox pictureBoxReader;
        private System.Windows.Forms.Button buttonTest;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ComboBox comboBoxFormat;
        private System.Windows.Forms.GroupBox groupBoxOrder;
        private System.Windows.Forms.ComboBox comboBoxLength;
        private System.Windows.Forms.RadioButton radioButtonSCF;
        private System.Windows.Forms.RadioButton radioButtonSCO;
        private System.Windows.Forms.CheckBox checkBoxRE;
        private System.Windows.Forms.CheckBox checkBoxRB;
        private System.Windows.Forms.Label labelStatus;
        private ProgressBar progressBarTest;
        private Label labelCWB;
        private NumericUpDown numericUpDownCWB;
        private CheckBox checkBoxSW;
        private CheckBox checkBoxWiegandParity;

        /// <summary>
        /// Builds the controls. The CWB spin box ranges from 1 to 6, and every input plus Save,
        /// Reset and Test start disabled. Enter triggers Save, and Escape triggers Exit with the
        /// Cancel dialog result.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelInfo = new System.Windows.Forms.Label();
            this.labelReader = new System.Windows.Forms.Label();
            this.labelLength = new System.Windows.Forms.Label();
            this.labelOutputFormat = new System.Windows.Forms.Label();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.buttonExit = new System.Windows.Forms.Button();
            this.groupBoxLength = new System.Windows.Forms.GroupBox();
            this.comboBoxLength = new System.Windows.Forms.ComboBox();
            this.radioButtonSCF = new System.Windows.Forms.RadioButton();
            this.radioButtonSCO = new System.Windows.Forms.RadioButton();
            this.groupBoxFormat = new System.Windows.Forms.GroupBox();
            this.checkBoxWiegandParity = new System.Windows.Forms.CheckBox();
            this.numericUpDownCWB = new System.Windows.Forms.NumericUpDown();
            this.labelCWB = new System.Windows.Forms.Label();
            this.comboBoxFormat = new System.Windows.Forms.ComboBox();
            this.pictureBoxReader = new System.Windows.Forms.PictureBox();
            this.buttonTest = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxOrder = new System.Windows.Forms.GroupBox();
            this.checkBoxSW = new System.Windows.Forms.CheckBox();
            this.checkBoxRE = new System.Windows.Forms.CheckBox();
            this.checkBoxRB = new System.Windows.Forms.CheckBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.progressBarTest = new System.Windows.Forms.ProgressBar();
            this.groupBoxLength.SuspendLayout();
            this.groupBoxFormat.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCWB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).BeginInit();
            this.groupBoxOrder.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelInfo
            // 
            this.labelInfo.AutoSize = true;
            this.labelInfo.Location = new System.Drawing.Point(13, 49);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(16, 13);
            this.labelInfo.TabIndex = 0;
            this.labelInfo.Text = "...";
            // 
            // labelReader
            // 
            this.labelReader.AutoSize = true;
            this.labelReader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelReader.Location = new System.Drawing.Point(12, 18);
            this.labelReader.Name = "labelReader";
            this.labelReader.Size = new System.Drawing.Size(56, 18);
            this.labelReader.TabIndex = 1;
            this.labelReader.Text = "Reader";
            // 
            // labelLength
            // 
            this.labelLength.AutoSize = true;
            this.labelLength.Location = new System.Drawing.Point(15, 30);
            this.labelLength.Name = "labelLength";
            this.labelLength.Size = new System.Drawing.Size(79, 13);
            this.labelLength.TabIndex = 2;
            this.labelLength.Text = "Length of code";
            // 
            // labelOutputFormat
            // 
            this.labelOutputFormat.AutoSize = true;
            this.labelOutputFormat.Location = new System.Drawing.Point(15, 30);
            this.labelOutputFormat.Name = "labelOutputFormat";
            this.labelOutputFormat.Size = new System.Drawing.Size(95, 13);
            this.labelOutputFormat.TabIndex = 16;
            this.labelOutputFormat.Text = "Output data format";
            // 
            // buttonSave
            // 
            this.buttonSave.Enabled = false;
            this.buttonSave.Location = new System.Drawing.Point(15, 476);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(90, 30);
            this.buttonSave.TabIndex = 10;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // buttonReset
            // 
            this.buttonReset.CausesValidation = false;
            this.buttonReset.Enabled = false;
            this.buttonReset.Location = new System.Drawing.Point(109, 476);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(90, 30);
            this.buttonReset.TabIndex = 11;
            this.buttonReset.Text = "Reset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.ButtonReset_Click);
            // 
            // buttonExit
            // 
            this.buttonExit.CausesValidation = false;
            this.buttonExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonExit.Location = new System.Drawing.Point(299, 476);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(90, 30);
            this.buttonExit.TabIndex = 13;
            this.buttonExit.Text = "Cancel";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.ButtonExit_Click);
            // 
            // groupBoxLength
            // 
            this.groupBoxLength.Controls.Add(this.comboBoxLength);
            this.groupBoxLength.Controls.Add(this.radioButtonSCF);
            this.groupBoxLength.Controls.Add(this.radioButtonSCO);
            this.groupBoxLength.Controls.Add(this.labelLength);
            this.groupBoxLength.Location = new System.Drawing.Point(16, 230);
            this.groupBoxLength.Name = "groupBoxLength";
            this.groupBoxLength.Size = new System.Drawing.Size(375, 132);
            this.groupBoxLength.TabIndex = 1;
            this.groupBoxLength.TabStop = false;
            this.groupBoxLength.Text = "Length";
            // 
            // comboBoxLength
            // 
            this.comboBoxLength.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLength.Enabled = false;
            this.comboBoxLength.FormattingEnabled = true;
            this.comboBoxLength.Location = new System.Drawing.Point(188, 27);
            this.comboBoxLength.Name = "comboBoxLength";
            this.comboBoxLength.Size = new System.Drawing.Size(170, 21);
            this.comboBoxLength.TabIndex = 4;
            // 
            // radioButtonSCF
            // 
            this.radioButtonSCF.AutoSize = true;
            this.radioButtonSCF.Enabled = false;
            this.radioButtonSCF.Location = new System.Drawing.Point(18, 93);
            this.radioButtonSCF.Name = "radioButtonSCF";
            this.radioButtonSCF.Size = new System.Drawing.Size(173, 17);
            this.radioButtonSCF.TabIndex = 6;
            this.radioButtonSCF.TabStop = true;
            this.radioButtonSCF.Text = "4 bytes (EMmarin and MIFARE)";
            this.radioButtonSCF.UseVisualStyleBackColor = true;
            // 
            // radioButtonSCO
            // 
            this.radioButtonSCO.AutoSize = true;
            this.radioButtonSCO.Enabled = false;
            this.radioButtonSCO.Location = new System.Drawing.Point(18, 69);
            this.radioButtonSCO.Name = "radioButtonSCO";
            this.radioButtonSCO.Size = new System.Drawing.Size(198, 17);
            this.radioButtonSCO.TabIndex = 5;
            this.radioButtonSCO.TabStop = true;
            this.radioButtonSCO.Text = "5 bytes (EMmarin), 7 bytes (MIFARE)";
            this.radioButtonSCO.UseVisualStyleBackColor = true;
            // 
            // groupBoxFormat
            // 
            this.groupBoxFormat.Controls.Add(this.checkBoxWiegandParity);
            this.groupBoxFormat.Controls.Add(this.numericUpDownCWB);
            this.groupBoxFormat.Controls.Add(this.labelCWB);
            this.groupBoxFormat.Controls.Add(this.comboBoxFormat);
            this.groupBoxFormat.Controls.Add(this.labelOutputFormat);
            this.groupBoxFormat.Location = new System.Drawing.Point(15, 84);
            this.groupBoxFormat.Name = "groupBoxFormat";
            this.groupBoxFormat.Size = new System.Drawing.Size(375, 128);
            this.groupBoxFormat.TabIndex = 2;
            this.groupBoxFormat.TabStop = false;
            this.groupBoxFormat.Text = "Format";
            // 
            // checkBoxWiegandParity
            // 
            this.checkBoxWiegandParity.AutoSize = true;
            this.checkBoxWiegandParity.Enabled = false;
            this.checkBoxWiegandParity.Location = new System.Drawing.Point(18, 63);
            this.checkBoxWiegandParity.Name = "checkBoxWiegandParity";
            this.checkBoxWiegandParity.Size = new System.Drawing.Size(212, 17);
            this.checkBoxWiegandParity.TabIndex = 3;
            this.checkBoxWiegandParity.Text = "Don\'t verify the Wiegand protocol parity";
            this.checkBoxWiegandParity.UseVisualStyleBackColor = true;
            // 
            // numericUpDownCWB
            // 
            this.numericUpDownCWB.Location = new System.Drawing.Point(189, 93);
            this.numericUpDownCWB.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this.numericUpDownCWB.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownCWB.Name = "numericUpDownCWB";
            this.numericUpDownCWB.Size = new System.Drawing.Size(60, 20);
            this.numericUpDownCWB.TabIndex = 2;
            this.numericUpDownCWB.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelCWB
            // 
            this.labelCWB.AutoSize = true;
            this.labelCWB.Location = new System.Drawing.Point(16, 95);
            this.labelCWB.Name = "labelCWB";
            this.labelCWB.Size = new System.Drawing.Size(90, 13);
            this.labelCWB.TabIndex = 18;
            this.labelCWB.Text = "Convert from byte";
            this.labelCWB.Visible = false;
            // 
            // comboBoxFormat
            // 
            this.comboBoxFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFormat.Enabled = false;
            this.comboBoxFormat.FormattingEnabled = true;
            this.comboBoxFormat.Location = new System.Drawing.Point(189, 27);
            this.comboBoxFormat.Name = "comboBoxFormat";
            this.comboBoxFormat.Size = new System.Drawing.Size(170, 21);
            this.comboBoxFormat.TabIndex = 1;
            this.comboBoxFormat.SelectedIndexChanged += new System.EventHandler(this.ComboBoxFormat_SelectedIndexChanged);
            // 
            // pictureBoxReader
            // 
            this.pictureBoxReader.Location = new System.Drawing.Point(330, 12);
            this.pictureBoxReader.Name = "pictureBoxReader";
            this.pictureBoxReader.Size = new System.Drawing.Size(60, 60);
            this.pictureBoxReader.TabIndex = 23;
            this.pictureBoxReader.TabStop = false;
            // 
            // buttonTest
            // 
            this.buttonTest.CausesValidation = false;
            this.buttonTest.Enabled = false;
            this.buttonTest.Location = new System.Drawing.Point(204, 476);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new System.Drawing.Size(90, 30);
            this.buttonTest.TabIndex = 12;
            this.buttonTest.Text = "Test";
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // groupBoxOrder
            // 
            this.groupBoxOrder.Controls.Add(this.checkBoxSW);
            this.groupBoxOrder.Controls.Add(this.checkBoxRE);
            this.groupBoxOrder.Controls.Add(this.checkBoxRB);
            this.groupBoxOrder.Location = new System.Drawing.Point(16, 378);
            this.groupBoxOrder.Name = "groupBoxOrder";
            this.groupBoxOrder.Size = new System.Drawing.Size(375, 75);
            this.groupBoxOrder.TabIndex = 3;
            this.groupBoxOrder.TabStop = false;
            this.groupBoxOrder.Text = "Order of bits/bytes";
            // 
            // checkBoxSW
            // 
            this.checkBoxSW.AutoSize = true;
            this.checkBoxSW.Enabled = false;
            this.checkBoxSW.Location = new System.Drawing.Point(273, 33);
            this.checkBoxSW.Name = "checkBoxSW";
            this.checkBoxSW.Size = new System.Drawing.Size(82, 17);
            this.checkBoxSW.TabIndex = 9;
            this.checkBoxSW.Text = "HI-LO swap";
            this.checkBoxSW.UseVisualStyleBackColor = true;
            // 
            // checkBoxRE
            // 
            this.checkBoxRE.AutoSize = true;
            this.checkBoxRE.Enabled = false;
            this.checkBoxRE.Location = new System.Drawing.Point(147, 33);
            this.checkBoxRE.Name = "checkBoxRE";
            this.checkBoxRE.Size = new System.Drawing.Size(85, 17);
            this.checkBoxRE.TabIndex = 8;
            this.checkBoxRE.Text = "Reverse bits";
            this.checkBoxRE.UseVisualStyleBackColor = true;
            // 
            // checkBoxRB
            // 
            this.checkBoxRB.AutoSize = true;
            this.checkBoxRB.Enabled = false;
            this.checkBoxRB.Location = new System.Drawing.Point(18, 33);
            this.checkBoxRB.Name = "checkBoxRB";
            this.checkBoxRB.Size = new System.Drawing.Size(94, 17);
            this.checkBoxRB.TabIndex = 7;
            this.checkBoxRB.Text = "Reverse bytes";
            this.checkBoxRB.UseVisualStyleBackColor = true;
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.labelStatus.Location = new System.Drawing.Point(15, 457);
            this.labelStatus.MaximumSize = new System.Drawing.Size(375, 0);
            this.labelStatus.MinimumSize = new System.Drawing.Size(375, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(375, 13);
            this.labelStatus.TabIndex = 25;
            this.labelStatus.Text = "Status";
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelStatus.Visible = false;
            // 
            // progressBarTest
            // 
            this.progressBarTest.Location = new System.Drawing.Point(16, 471);
            this.progressBarTest.Margin = new System.Windows.Forms.Padding(0);
            this.progressBarTest.MarqueeAnimationSpeed = 0;
            this.progressBarTest.Name = "progressBarTest";
            this.progressBarTest.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.progressBarTest.Size = new System.Drawing.Size(374, 3);
            this.progressBarTest.Step = 1;
            this.progressBarTest.TabIndex = 26;
            this.progressBarTest.Value = 100;
            this.progressBarTest.Visible = false;
            // 
            // DeviceFormatForm
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonExit;
            this.ClientSize = new System.Drawing.Size(407, 522);
            this.Controls.Add(this.progressBarTest);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.groupBoxOrder);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.pictureBoxReader);
            this.Controls.Add(this.groupBoxFormat);
            this.Controls.Add(this.groupBoxLength);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.labelReader);
            this.Controls.Add(this.labelInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "DeviceFormatForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "DeviceFormatForm";
            this.groupBoxLength.ResumeLayout(false);
            this.groupBoxLength.PerformLayout();
            this.groupBoxFormat.ResumeLayout(false);
            this.groupBoxFormat.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCWB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).EndInit();
            this.groupBoxOrder.ResumeLayout(false);
            this.groupBoxOrder.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
