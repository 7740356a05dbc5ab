/*
 * A ToolStrip status bar that shows whether two named services run, whether the licence is valid
 * for the running app, how many configured readers are connected, and a free text label. The
 * constructor maps the entry assembly name to a licence module and an app type. A one-second
 * Windows Forms timer then calls UpdateStatus, which refreshes each section whose Show flag is
 * set. Service, server and reader checks run on the UI thread, while the licence check runs on a
 * pool thread, is held back until the control's handle exists, and marshals its result back
 * through Invoke. Button clicks show a message box, open the Services console or the licence app,
 * or raise ReaderStatusClick.
 */
using System;
using System.Collections.Generic;
using ALVARIO.Reader.Config;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ALVARIO.License;
using ALVARIO.Reader.Shared;
using ALVARIO.Utils;
using System.Reflection;

namespace ALVARIO.Forms
{
    internal class ALVARIOStatusBar : ToolStrip
    {
        private bool showServerStatus;
        /// <summary>
        /// Starts true, so UpdateStatus refreshes the service button from the first tick. The
        /// button itself stays hidden until the ShowServiceStatus setter runs, because
        /// InitializeComponent hides every item.
        /// </summary>
        private bool showServiceStatus = true;
        /// <summary>
        /// Created only outside design mode, so it stays null in the designer; Stop and Start use
        /// null-conditional calls for that reason.
        /// </summary>
        private Timer timer;
        private ToolStripButton toolStripButtonService;
        private IContainer components = null;
        private readonly ILicenseInfo licenseInfo;
        private readonly IRDXReaderConfig alvarioConfig;
        /// <summary>
        /// Licence module name. When empty, the licence check accepts any valid licence and skips
        /// the module test.
        /// </summary>
        private string module;
        /// <summary>
        /// AppTypes.None makes CountOfConnectedReaders return -1, which leaves the reader button in
        /// whatever state it already has.
        /// </summary>
        private AppTypes appType;

        #region Props
        [Description("Show the Service status button"), Category("Appearance"), DefaultValue(false)]
        public bool ShowServiceStatus
        {
            get => showServiceStatus;
            set
            {
                showServiceStatus = value;
                // Only Visible changes here; the button's image, text and Enabled state come from
                // the next UpdateStatus.
                UpdateServiceStatusVisibility();
            }
        }
        [Description("Show the Service info on click only"), Category("Appearance"), DefaultValue(false)]
        public bool ShowServiceStatusInfoOnly { get; set; }


        [Description("Show the Server status button"), Category("Appearance"), DefaultValue(false)]
        public bool ShowServerStatus
        {
            get => showServerStatus;
            set
            {
                showServerStatus = value;
                UpdateServerStatusVisibility();
            }
        }
        [Description("Show the Server info on click only"), Category("Appearance"), DefaultValue(false)]
        public bool ShowServerStatusInfoOnly { get; set; }

        private ToolStripButton toolStripButtonServer;

        [Description("Show the License status button"), Category("Appearance"), DefaultValue(false)]
        public bool ShowLicenseStatus
        {
            get => showLicenseStatus;
            set
            {
                showLicenseStatus = value;
                UpdateLicenseStatusVisibility();
            }
        }

        [Description("Show the License info on click only"), Category("Appearance"), DefaultValue(false)]
        public bool ShowLicenseStatusInfoOnly { get; set; }
        private ToolStripButton toolStripButtonLicense;

        private bool showLicenseStatus = true;

        [Description("Show the Reader status button"), Category("Appearance"), DefaultValue(false)]
        public bool ShowReaderStatus
        {
            get => showReaderStatus;
            set
            {
                showReaderStatus = value;
                UpdateReaderStatusVisibility();
            }
        }
        private ToolStripButton toolStripButtonReader;

        private bool showReaderStatus = true;

        /// <summary>
        /// Raised from the reader button's click handler with that button as sender, not the status
        /// bar.
        /// </summary>
        public event System.EventHandler ReaderStatusClick;

        /// <summary>
        /// Setting this starts a fresh licence check with the new module once the handle exists.
        /// When set from the designer it may run before licenseInfo exists.
        /// </summary>
        [Description("License Module"), Category("Appearance"), DefaultValue("")]
        public string LicenseModule
        {
            get => module;
            set
            {
                module = value;

                // Update
                UpdateLicenseStatus();
            }
        }

        [Description("Application Type"), Category("Appearance"), DefaultValue(AppTypes.None)]
        public AppTypes AppType
        {
            get => appType;
            set
            {
                // The reader button is refreshed at once instead of on the next tick. With
                // AppTypes.None the count is -1 and the button keeps its previous state.
                appType = value;

                // Update
                UpdateReaderStatus();
            }
        }

        /// <summary>
        /// Field initializers run on the constructing thread, so these hold that thread's cultures,
        /// and UpdateStatus writes them back on every refresh.
        /// </summary>
        private readonly CultureInfo culture = CultureInfo.CurrentCulture;
        private readonly CultureInfo cultureUI = CultureInfo.CurrentUICulture;
        private ToolStripLabel toolStripLabelInfo;

        #endregion

        /// <summary>
        /// Outside design mode this maps the entry assembly to a licence module and app type,
        /// localises the buttons, runs one full update (the licence check once the handle exists)
        /// and then starts the one-second refresh timer. In the designer none of this runs, so
        /// licenseInfo and alvarioConfig stay null.
        /// </summary>
        public ALVARIOStatusBar()
        {
            InitializeComponent();

            // DesignMode is still false inside a constructor because the control is not yet sited,
            // so IsInDesignMode relies on LicenseManager.UsageMode here.
            if (!IsInDesignMode)
            {
                // Get current module
                module = GetModule();
                // Both fields are written directly rather than through their setters. The AppType
                // setter would call UpdateReaderStatus, which reads alvarioConfig before it is
                // created.
                appType = GetAppType();

                // Localize
                toolStripButtonService.Text = Forms.Resources.StatusBar.ServiceDetect;
                toolStripButtonService.ToolTipText = Forms.Resources.StatusBar.ServiceDetect;
                toolStripButtonLicense.Text = Forms.Resources.StatusBar.LicenseDetect;
                toolStripButtonLicense.ToolTipText = Forms.Resources.StatusBar.LicenseDetect;
                toolStripButtonReader.Text = Forms.Resources.StatusBar.ReaderDetect;
                toolStripButtonReader.ToolTipText = Forms.Resources.StatusBar.ReaderDetect;
                toolStripButtonServer.Text = Forms.Resources.StatusBar.ServerDetect;
                toolStripButtonServer.ToolTipText = Forms.Resources.StatusBar.ServerDetect;

                // Members
                alvarioConfig = new ALVARIOReaderConfig();
                // Created after the module and app type are read, and before UpdateStatus, which
                // dereferences both licenseInfo and alvarioConfig.
                licenseInfo = new LicenseInfo(false, null);

                // Update
                UpdateStatus();

                // Start a timer
                TimerStart();
            }
        }

        #region Properties
        private string infoLabel = string.Empty;

        [Description("InfoLabel"), Category("Appearance"), DefaultValue("")]
        public string InfoLabel
        {
            get => infoLabel;
            set
            {
                infoLabel = value;
                // Applied immediately rather than on the next tick; an empty or null value hides
                // the label.
                UpdateInfoLabel();
            }
        }

        private string infoToolTip = string.Empty;

        [Description("InfoToolTip"), Category("Appearance"), DefaultValue("")]
        public string InfoToolTip
        {
            get => infoToolTip;
            set
            {
                infoToolTip = value;
                UpdateInfoTooltip();
            }
        }

        #endregion

        /// <summary>
        /// DesignMode covers a sited control; the LicenseManager check also covers construction
        /// inside the designer, before siting.
        /// </summary>
        protected bool IsInDesignMode => DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime;

        /// <summary>
        /// This is a Windows Forms timer, so Tick runs on the UI thread, and the synchronous
        /// service, server and reader checks in UpdateStatus block it once a second.
        /// </summary>
        private void TimerStart()
        {
            // Create the timer
            timer = new Timer
            {
                Enabled = true,
                Interval = 1000
            };
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        public void Stop()
        {
            // Pauses the periodic refresh only; the buttons keep their last state.
            timer?.Stop();
        }

        public void Start()
        {
            // Refreshes at once so a caller resuming the bar sees current state without waiting up
            // to 1000 ms for the first tick.
            Timer_Tick(null, EventArgs.Empty);
            timer?.Start();
        }

        #region Timer Update

        /// <summary>
        /// Handles the update timer tick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        /// <summary>
        /// Update all the statuses
        /// </summary>
        private void UpdateStatus()
        {
            // Restoring the captured cultures means string.Format calls during the refresh format
            // under the cultures in effect when the bar was built, even if the thread's culture
            // changed meanwhile.
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = cultureUI;

            // Each section refreshes only while its flag is set; a hidden section keeps its last
            // image and text until it is shown again.
            if (ShowServiceStatus)
            {
                UpdateServiceStatus();
            }

            if (ShowServerStatus)
            {
                UpdateServerStatus();
            }

            if (ShowLicenseStatus)
            {
                // Each tick starts a new pool task while the licence button is shown, so a check
                // slower than one second can overlap the next.
                UpdateLicenseStatus();
            }

            if (ShowReaderStatus)
            {
                UpdateReaderStatus();
            }

            // Runs unconditionally, reapplying InfoLabel and InfoToolTip every second.
            UpdateInfo();
        }

        #endregion

        #region Service

        private void UpdateServiceStatusVisibility()
        {
            toolStripButtonService.Visible = ShowServiceStatus;
        }

        private void UpdateServiceStatus()
        {
            // The service state is queried again on every call; nothing is cached between ticks.
            if (ServiceRunning())
            {

                toolStripButtonService.Image = Forms.Resources.Assets.ServiceOn;
                toolStripButtonService.Text = Forms.Resources.StatusBar.ServiceOn;
                toolStripButtonService.ToolTipText = Forms.Resources.StatusBar.ServiceOnTooltip;
            }
            else
            {
                toolStripButtonService.Image = Forms.Resources.Assets.ServiceOff;
                toolStripButtonService.Text = Forms.Resources.StatusBar.ServiceOff;
                toolStripButtonService.ToolTipText = Forms.Resources.StatusBar.ServiceOffTooltip;
            }
            // InitializeComponent disables the button, so it becomes clickable only after the
            // first successful refresh.
            toolStripButtonService.Enabled = true;
        }

        private void ToolStripButtonService_Click(object sender, EventArgs e)
        {
            // Info-only mode checks the live service state again rather than reading the button's
            // last text, so the dialog can differ from a button that is up to a second old.
            if (ShowServiceStatusInfoOnly)
            {
                // Check if the service is running
                if (ServiceRunning())
                {
                    // ON
                    MessageBox.Show(Forms.Resources.StatusBar.ServiceOnTooltip,
                        Forms.Resources.StatusBar.ServiceOn, MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    // OFF
                    MessageBox.Show(Forms.Resources.StatusBar.ServiceOffTooltip,
                        Forms.Resources.StatusBar.ServiceOff, MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            else
            {
                // Try to open the service app
                try
                {
                    // Both the service and server buttons open the Services console. Any launch
                    // exception is swallowed, so a failed launch gives no feedback.
                    Process.Start("services.msc");
                }
                catch
                {
                    // Nothing
                }
            }
        }

        private static bool ServiceRunning()
        {
            // The service name is passed unchanged to ServiceChecker; the result drives both the
            // button and the click dialog.
            return ServiceChecker.ServiceRunning("ALVARIO.Reader.Service");
        }

        #endregion

        #region Server

        private void UpdateServerStatusVisibility()
        {
            toolStripButtonServer.Visible = ShowServerStatus;
        }

        private void UpdateServerStatus()
        {
            if (ServerRunning())
            {
                // The server section reuses the service images, so only its text and tooltip tell
                // the two buttons apart.
                toolStripButtonServer.Image = Forms.Resources.Assets.ServiceOn;
                toolStripButtonServer.Text = Forms.Resources.StatusBar.ServerOn;
                toolStripButtonServer.ToolTipText = Forms.Resources.StatusBar.ServerOnTooltip;
            }
            else
            {
                toolStripButtonServer.Image = Forms.Resources.Assets.ServiceOff;
                toolStripButtonServer.Text = Forms.Resources.StatusBar.ServerOff;
                toolStripButtonServer.ToolTipText = Forms.Resources.StatusBar.ServerOffTooltip;
            }
            toolStripButtonServer.Enabled = true;
        }

        private void ToolStripButtonServer_Click(object sender, EventArgs e)
        {
            if (ShowServerStatusInfoOnly)
            {
                // Check if the service is running
                if (ServerRunning())
                {
                    // ON
                    MessageBox.Show(Forms.Resources.StatusBar.ServerOnTooltip,
                        Forms.Resources.StatusBar.ServerOn, MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    // OFF
                    MessageBox.Show(Forms.Resources.StatusBar.ServerOffTooltip,
                        Forms.Resources.StatusBar.ServerOff, MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            else
            {
                // Try to open the service app
                try
                {
                    Process.Start("services.msc");
                }
                catch
                {
                    // Nothing
                }
            }
        }
        private static bool ServerRunning()
        {
            // Same check as ServiceRunning, with a different service name.
            return ServiceChecker.ServiceRunning("ALVARIO.Server.Service");
        }

        #endregion

        #region License

        private void UpdateLicenseStatusVisibility()
        {
            toolStripButtonLicense.Visible = ShowLicenseStatus;
        }

        private void UpdateLicenseStatus()
        {
            // The licence checks run on a pool thread so file and hardware checks do not block the
            // UI; the result is marshalled back through UpdateLicenseToolStrip. Because
            // LicenseModule's setter also calls this, several checks can overlap and the last one
            // to finish sets the button. Until the handle exists InvokeRequired is false on every
            // thread, so the pool thread would set the button itself while the UI thread builds and
            // shows the form; the check waits for the control's creation (OnCreateControl).
            if (!IsHandleCreated)
            {
                return;
            }

            Task.Run(() =>
            {
                LicenseStatusTypes licStatus = LicenseStatusTypes.NotActive;
                // Without a licence file, the status stays NotActive and none of the later checks
                // run.
                if (licenseInfo.IsLicenceFile())
                {
                    // Check if license is active
                    if (!licenseInfo.IsLicenseActiveValidFrom())
                    {
                        // The checks run in a fixed order and the first failure wins. A licence
                        // that is both not yet valid and already expired reports InvalidFrom, and
                        // the hardware stamp is only tested once the dates and the version pass.
                        licStatus = LicenseStatusTypes.InvalidFrom;
                    }
                    else if (!licenseInfo.IsLicenseActiveValidTo())
                    {
                        licStatus = LicenseStatusTypes.InvalidTo;
                    }
                    else if (!(licenseInfo.IsLicenseActiveMaxVer() &&
                               licenseInfo.IsLicenseActiveMaxVerDate()))
                    {
                        // Both the maximum version check and the maximum version date check must
                        // pass; either one failing gives InvalidMaxVer.
                        licStatus = LicenseStatusTypes.InvalidMaxVer;
                    }
                    else if (!licenseInfo.IsLicenseActiveHardwareStamp())
                    {
                        licStatus = LicenseStatusTypes.InvalidHwStamp;
                    }
                    else if (!string.IsNullOrEmpty(module))
                    {
                        // module is read on the pool thread when this line runs. For example,
                        // "Keyboard" gives Active if GetModules contains "Keyboard", and
                        // InvalidModule otherwise.
                        licStatus = licenseInfo.GetModules().Contains(module) ? LicenseStatusTypes.Active : LicenseStatusTypes.InvalidModule;
                    }
                    else
                    {
                        licStatus = LicenseStatusTypes.Active;
                    }
                }

                // Done (UI)
                UpdateLicenseToolStrip(licStatus);
            });
        }

        /// <summary>
        /// Result of one licence check. Active and NotActive have their own text; the five invalid
        /// states share the LicenseInvalid text and differ only in tooltip.
        /// </summary>
        enum LicenseStatusTypes
        {
            Active,
            InvalidTo,
            InvalidFrom,
            InvalidMaxVer,
            InvalidHwStamp,
            NotActive,
            InvalidModule
        };

        /// <summary>
        /// Typed delegate so Invoke can pass the status back into UpdateLicenseToolStrip on the UI
        /// thread.
        /// </summary>
        private delegate void UpdateLicenseToolStripCallback(LicenseStatusTypes licenseStatus);

        private void UpdateLicenseToolStrip(LicenseStatusTypes licenseStatus)
        {
            // UI thread?
            if (InvokeRequired)
            {
                // UI
                var d = new UpdateLicenseToolStripCallback(UpdateLicenseToolStrip);
                // Invoke is synchronous: the pool thread waits while the UI thread re-enters this
                // method, where InvokeRequired is now false and the switch runs.
                Invoke(d, licenseStatus);
            }
            else
            {
                // Every named status enables the button; only the default branch disables it
                // again.
                switch (licenseStatus)
                {
                    case LicenseStatusTypes.Active:
                        toolStripButtonLicense.Image = Forms.Resources.Assets.LicenseOn;
                        toolStripButtonLicense.Text = Forms.Resources.StatusBar.LicenseOn;
                        toolStripButtonLicense.ToolTipText = Forms.Resources.StatusBar.LicenseOnTooltip;
                        toolStripButtonLicense.Enabled = true;
                        break;
                    case LicenseStatusTypes.NotActive:
                        toolStripButtonLicense.Image = Forms.Resources.Assets.LicenseOff;
                        toolStripButtonLicense.Text = Forms.Resources.StatusBar.LicenseOff;
                        toolStripButtonLicense.ToolTipText = Forms.Resources.StatusBar.LicenseOffTooltip;
                        toolStripButtonLicense.Enabled = true;
                        break;
                    case LicenseStatusTypes.InvalidFrom:
                        toolStripButtonLicense.Image = Forms.Resources.Assets.LicenseOff;
                        toolStripButtonLicense.Text = Forms.Resources.StatusBar.LicenseInvalid;
                        toolStripButtonLicense.ToolTipText = Forms.Resources.StatusBar.LicenseInvalidFromTooltip;
                        toolStripButtonLicense.Enabled = true;
                        break;
                    case LicenseStatusTypes.InvalidTo:
                        toolStripButtonLicense.Image = Forms.Resources.Assets.LicenseOff;
                        toolStripButtonLicense.Text = Forms.Resources.StatusBar.LicenseInvalid;
                        toolStripButtonLicense.ToolTipText = Forms.Resources.StatusBar.LicenseInvalidToTooltip;
                        toolStripButtonLicense.Enabled = true;
                        break;
                    case LicenseStatusTypes.InvalidMaxVer:
                        toolStripButtonLicense.Image = Forms.Resources.Assets.LicenseOff;
                        toolStripButtonLicense.Text = Forms.Resources.StatusBar.LicenseInvalid;
                        toolStripButtonLicense.ToolTipText = Forms.Resources.StatusBar.LicenseInvalidMaxVerTooltip;
                        toolStripButtonLicense.Enabled = true;
                        break;
                    case LicenseStatusTypes.InvalidModule:
                        toolStripButtonLicense.Image = Forms.Resources.Assets.LicenseOff;
                        toolStripButtonLicense.Text = Forms.Resources.StatusBar.LicenseInvalid;
                        toolStripButtonLicense.ToolTipText = Forms.Resources.StatusBar.LicenseInvalidModuleTooltip;
                        toolStripButtonLicense.Enabled = true;
                        break;
                    case LicenseStatusTypes.InvalidHwStamp:
                        toolStripButtonLicense.Image = Forms.Resources.Assets.LicenseOff;
                        toolStripButtonLicense.Text = Forms.Resources.StatusBar.LicenseInvalid;
                        toolStripButtonLicense.ToolTipText = Forms.Resources.StatusBar.LicenseInvalidHwStampTooltip;
                        toolStripButtonLicense.Enabled = true;
                        break;
                    // Any value outside the seven named states restores the disabled detect state,
                    // which matches the look InitializeComponent and the constructor set up.
                    default:
                        toolStripButtonLicense.Image = null;
                        toolStripButtonLicense.Text = Forms.Resources.StatusBar.LicenseDetect;
                        toolStripButtonLicense.ToolTipText = Forms.Resources.StatusBar.LicenseDetect;
                        toolStripButtonLicense.Enabled = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Info-only mode runs the licence check synchronously on the UI thread, so a wait cursor
        /// is shown during it. It calls IsLicenseActive once instead of the staged checks, so the
        /// dialog only says on or off, not which check failed.
        /// </summary>
        private void ToolStripButtonLicense_Click(object sender, EventArgs e)
        {
            // Check if info only
            if (ShowLicenseStatusInfoOnly)
            {
                // Show wait cursor
                Cursor.Current = Cursors.WaitCursor;

                // Get status
                bool licenseValid = licenseInfo.IsLicenseActive();

                // Now check module only if license is valid and the module has been given
                if (licenseValid && !string.IsNullOrEmpty(module))
                {
                    // The module test runs only for a valid licence with a module set. With module
                    // "Tools", a valid licence whose modules lack "Tools" shows the off dialog.
                    licenseValid = licenseInfo.GetModules().Contains(module);
                }

                // Restore the cursor
                Cursor.Current = Cursors.Default;

                // Check type
                if (licenseValid)
                {
                    // ON
                    MessageBox.Show(Forms.Resources.StatusBar.LicenseOnTooltip,
                        Forms.Resources.StatusBar.LicenseOn, MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    // OFF
                    MessageBox.Show(Forms.Resources.StatusBar.LicenseOffTooltip,
                        Forms.Resources.StatusBar.LicenseOff, MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            else
            {
                // Launch live app
                var liveApp = "ALVARIO.Live.exe";

                // Try to open the license app
                try
                {
                    // Started by bare file name, so Process.Start resolves its location. Any
                    // failure is swallowed and the click does nothing.
                    Process.Start(liveApp);
                }
                catch
                {
                    // Nothing
                }
            }
        }

        #endregion

        #region Reader
        private void UpdateReaderStatusVisibility()
        {
            toolStripButtonReader.Visible = ShowReaderStatus;
        }

        /// <summary>
        /// Three cases come from the count: above zero shows on, zero shows off, and -1 matches
        /// neither branch, so the button keeps its current image, text and Enabled state.
        /// </summary>
        private void UpdateReaderStatus()
        {
            // Get the amount of devices configured and connected
            var cnt = CountOfConnectedReaders();
            if (cnt > 0)
            {
                // Set status
                toolStripButtonReader.Image = Forms.Resources.Assets.ReaderOn;
                // The count fills the resource format; with two configured readers of which one is
                // connected, cnt is 1 and the text is formatted with 1.
                toolStripButtonReader.Text = string.Format(Forms.Resources.StatusBar.ReaderOn, cnt);
                toolStripButtonReader.ToolTipText = string.Format(Forms.Resources.StatusBar.ReaderOnTooltip, cnt);
                toolStripButtonReader.Enabled = true;
            }
            else if (cnt == 0)
            {
                // Set status
                toolStripButtonReader.Image = Forms.Resources.Assets.ReaderOff;
                toolStripButtonReader.Text = Forms.Resources.StatusBar.ReaderOff;
                toolStripButtonReader.ToolTipText = Forms.Resources.StatusBar.ReaderOffTooltip;
                toolStripButtonReader.Enabled = true;
            }
        }

        private void ToolStripButtonReader_Click(object sender, EventArgs e)
        {
            ReaderStatusClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Counts detected devices that are connected and whose ID appears among the readers
        /// configured for appType. It returns -1 when appType is None or TryToGet fails, and 0 when
        /// the configuration exists but nothing matches.
        /// </summary>
        private int CountOfConnectedReaders()
        {
            var configuredAndConnected = 0;

            // Try to get configured readers
            if (appType != AppTypes.None && alvarioConfig.TryToGet(appType, out var deviceConfigs))
            {
                // An empty configuration skips the device scan and returns 0, so the reader button
                // shows off rather than staying unchanged.
                if (deviceConfigs.Count > 0)
                {
                    // Collect IDs
                    var ids = new List<string>();
                    foreach (var deviceConfig in deviceConfigs)
                    {
                        ids.Add(deviceConfig.DeviceID);
                    }

                    // Check if connected
                    foreach (var device in Devices.DeviceUtils.GetDevices(Devices.Enums.DeviceTypes.Any))
                    {
                        // Matching is by string ID per detected device. With configured IDs A and
                        // B, connected A, disconnected B and connected C, the count is 1; a
                        // duplicated ID in the configuration does not count twice.
                        if (device.IsConnected() && ids.Contains(device.DeviceID.ToString()))
                        {
                            configuredAndConnected++;
                        }
                    }
                }

                return configuredAndConnected;
            }

            return -1;
        }
        #endregion

        #region Info

        private void UpdateInfo()
        {
            UpdateInfoTooltip();
            UpdateInfoLabel();
        }

        private void UpdateInfoLabel()
        {
            toolStripLabelInfo.Text = infoLabel;
            // The label is shown only while it has text; the tooltip is applied regardless.
            toolStripLabelInfo.Visible = !string.IsNullOrEmpty(infoLabel);
        }

        private void UpdateInfoTooltip()
        {
            toolStripLabelInfo.ToolTipText = infoToolTip;
        }
        #endregion

        #region Module
        /// <summary>
        /// Maps the entry assembly's simple name to a licence module. An unknown name returns an
        /// empty module, so the licence check skips the module test. This list must stay in step
        /// with GetAppType.
        /// </summary>
        private string GetModule()
        {
            // See what is the current app
            var appName = Assembly.GetEntryAssembly().GetName().Name;

            // Set module
            switch (appName)
            {
                case "ALVARIO.CredentialManager":
                    return "Login";
                case "ALVARIO.Keyboard":
                    return "Keyboard";
                case "ALVARIO.Tools":
                    return "Tools";
                case "ALVARIO.Server":
                    return "Server";
                case "ALVARIO.PasswordManager":
                    return "Passwords";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same assembly names as GetModule, mapped to AppTypes. An unknown name gives
        /// AppTypes.None, so the reader section never updates.
        /// </summary>
        private AppTypes GetAppType()
        {
            // See what is the current app
            var appName = Assembly.GetEntryAssembly().GetName().Name;

            // Set module
            switch (appName)
            {
                case "ALVARIO.CredentialManager":
                    return AppTypes.CredentialProvider;
                case "ALVARIO.Keyboard":
                    return AppTypes.Keyboard;
                case "ALVARIO.Tools":
                    return AppTypes.Tools;
                case "ALVARIO.Server":
                    return AppTypes.Server;
                case "ALVARIO.PasswordManager":
                    return AppTypes.PasswordManager;
                default:
                    return AppTypes.None;
            }
        }
        #endregion

        /// <summary>
        /// Runs the licence check that UpdateLicenseStatus holds back until the handle exists.
        /// </summary>
        protected override void OnCreateControl()
        {
            // The base call runs first so the handle exists; UpdateLicenseStatus then passes its
            // IsHandleCreated guard and fills the button the constructor's refresh skipped.
            base.OnCreateControl();
            UpdateLicenseStatus();
        }

        /// <summary>
        /// The timer is stopped when the handle goes away, so ticks never touch items of a
        /// destroyed control. It is not part of components, so Dispose does not release it. A
        /// handle that is only re-created (on Mono with its form's, when ShowInTaskbar changes)
        /// keeps the timer running.
        /// </summary>
        protected override void OnHandleDestroyed(System.EventArgs e)
        {
            // Stop the timer
            if (!RecreatingHandle)
            {
                // The timer is stopped before it is disposed, so no queued tick reaches
                // UpdateStatus once the items are gone.
                timer?.Stop();
                timer?.Dispose();
            }
            base.OnHandleDestroyed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Every item starts disabled and hidden: the Show setters reveal them and the Update
        /// methods enable them. The four buttons align left and the info label aligns right. The
        /// literal texts remain only in the designer, because the constructor replaces them with
        /// localised resources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolStripButtonService = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonServer = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonLicense = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonReader = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelInfo = new System.Windows.Forms.ToolStripLabel();
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonService,
            this.toolStripButtonServer,
            this.toolStripButtonLicense,
            this.toolStripButtonReader,
            this.toolStripLabelInfo});
            // 
            // toolStripButtonService
            // 
            this.toolStripButtonService.Name = "toolStripButtonService";
            this.toolStripButtonService.Alignment = System.Windows.Forms.ToolStripItemAlignment.Left;
            this.toolStripButtonService.Image = Forms.Resources.Assets.ServiceOff;
            this.toolStripButtonService.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.toolStripButtonService.Text = "Service status";
            this.toolStripButtonService.Click += new System.EventHandler(this.ToolStripButtonService_Click);
            this.toolStripButtonService.Enabled = false;
            this.toolStripButtonService.Visible = false;
            // 
            // toolStripButtonServer
            // 
            this.toolStripButtonServer.Name = "toolStripButtonServer";
            this.toolStripButtonServer.Alignment = System.Windows.Forms.ToolStripItemAlignment.Left;
            this.toolStripButtonServer.Image = Forms.Resources.Assets.ServiceOff;
            this.toolStripButtonServer.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.toolStripButtonServer.Text = "Server status";
            this.toolStripButtonServer.Click += new System.EventHandler(this.ToolStripButtonServer_Click);
            this.toolStripButtonServer.Enabled = false;
            this.toolStripButtonServer.Visible = false;
            // 
            // toolStripButtonLicense
            // 
            this.toolStripButtonLicense.Name = "toolStripButtonLicense";
            this.toolStripButtonLicense.Alignment = System.Windows.Forms.ToolStripItemAlignment.Left;
            this.toolStripButtonLicense.Image = Forms.Resources.Assets.LicenseOff;
            this.toolStripButtonLicense.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.toolStripButtonLicense.Text = "License status";
            this.toolStripButtonLicense.Click += new System.EventHandler(this.ToolStripButtonLicense_Click);
            this.toolStripButtonLicense.Enabled = false;
            this.toolStripButtonLicense.Visible = false;
            // 
            // toolStripButtonReader
            // 
            this.toolStripButtonReader.Name = "toolStripButtonReader";
            this.toolStripButtonReader.Alignment = System.Windows.Forms.ToolStripItemAlignment.Left;
            this.toolStripButtonReader.Image = Forms.Resources.Assets.ReaderOff;
            this.toolStripButtonReader.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.toolStripButtonReader.Text = "Reader status";
            this.toolStripButtonReader.Click += new System.EventHandler(this.ToolStripButtonReader_Click);
            this.toolStripButtonReader.Enabled = false;
            this.toolStripButtonReader.Visible = false;
            // 
            // toolStripLabelInfo
            // 
            this.toolStripLabelInfo.Name = "toolStripLabelInfo";
            this.toolStripLabelInfo.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabelInfo.Text = "Label info";
            this.toolStripLabelInfo.Enabled = false;
            this.toolStripLabelInfo.Visible = false;
        }
    }
}
