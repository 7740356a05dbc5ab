/*
 * Main window of a tray application that shows the license state and the product version, and runs
 * license activation, refresh and deactivation and update checks through blocking calls to
 * LicenseInfo and VersionInfo. The constructor builds the controls, creates the license and
 * version objects and renders both, may run one update check, starts a one-second timer that
 * recolours the license dates, and loads the two update checkboxes last. License changes come back
 * through the OnLicenseChanged callback and are redrawn on the UI thread; version data is redrawn
 * after each successful check and after a checkbox change resets it. When the user closes the
 * window it hides to a tray icon instead, and a window message can bring it back to the front. The
 * text of buttonActivate and the Tag of buttonDownload record which action the next click
 * performs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ALVARIO.AutoUpdater.Shared;
using ALVARIO.License;
using ALVARIO.Live.Enums;
using ALVARIO.Live.Resources;
using ALVARIO.Version;
using Tulpep.NotificationWindow;
using LCS.Models;
using LCS.Server.LicenseProvider.SQL.Utils;
using ALVARIO.Forms;

namespace ALVARIO.Live
{
    using License = ALVARIO.Live.Resources.License;
    using Version = ALVARIO.Live.Resources.Version;

    internal class MainForm : ALVARIOForm
    {
        /// <summary>
        /// Created once in the constructor with OnLicenseChanged as its change callback; every
        /// render and license check reads from it, and ButtonClose_Click disposes it.
        /// </summary>
        readonly ILicenseInfo licenseInfo;
        /// <summary>
        /// Holds the current, latest and last-checked version data; RenderVersionInfo draws from
        /// it, and the checkbox handlers reset it.
        /// </summary>
        readonly IVersionInfo versionInfo;
        /// <summary>
        /// Persisted update settings; GetAllowAutoUpdates decides whether this form runs its own
        /// update checks and timer, and GetAllowBetaUpdates selects the beta service address.
        /// </summary>
        readonly ALVARIO.AutoUpdater.Shared.Configuration autoUpdaterConfiguration;

        /// <summary>
        /// Kept in fields so that the Activate*Button_Click handlers can unsubscribe from the
        /// chooser, and ActivateLicenseCode can unsubscribe from and hide the dialog that raised
        /// the activation.
        /// </summary>
        ActivateForm activateForm = null;
        ActivationForm activateLicenseForm = null;

        /// <summary>
        /// One notifier is reused for every new-version popup, so its Click handler is attached
        /// only once, in the constructor.
        /// </summary>
        PopupNotifier popupNotifier = null;

        ToolStripMenuItem menuItemOpen;
        ToolStripMenuItem menuItemExit;

        /// <summary>
        /// One-second timer that runs RenderLicenseColors; it is stopped while the window sits in
        /// the tray and restarted when it is shown.
        /// </summary>
        Timer timer = null;
        /// <summary>
        /// Created only by SetCheckForUpdateTimer, which disposes any earlier instance, so at most
        /// one periodic update check is pending.
        /// </summary>
        Timer checkForUpdateTimer = null;

        /// <summary>
        /// Guard for CheckBoxAllowBetaUpdates_CheckedChanged: it stays false while the code itself
        /// sets Checked, so only user clicks are handled. It is false until the constructor's last
        /// call, so events raised earlier are ignored.
        /// </summary>
        bool allowCheckBoxBetaEvent = false;
        /// <summary>
        /// Same guard for CheckBoxAutoUpdates_CheckedChanged, toggled by PopulateAllowAutoUpdates.
        /// </summary>
        bool allowCheckBoxAutoUpdates = false;

        /// <summary>
        /// Set by the constructor from its argument; OnShown passes it to InitForm to decide
        /// whether the first show ends in the tray.
        /// </summary>
        bool minimized;

        /// <summary>
        /// Set on the first OnShown so that later shows do not run InitForm again.
        /// </summary>
        bool initied;

        System.ComponentModel.IContainer components = null;
        Button buttonMinimize;
        Button buttonClose;
        NotifyIcon notifyIcon;
        Label labelLicenseNumber;
        Label labelLicenseValidTo;
        Button buttonActivate;
        LinkLabel labelProductVersion;
        Label labelProductLastCheck;
        Button buttonCheckForUpdate;
        ListBox listBoxModules;
        Label labelLicenseModules;
        Button buttonDeactivate;
        Label labelLicenseLastCheck;
        Label labelProductInfo;
        Button buttonDownload;
        Label labelVersion;
        Label labelLicense;
        Label labelLicenseValidFrom;
        Label labelUpgradeUntil;
        ALVARIOStatusBar alvarioStatusBar1;
        CheckBox checkBoxAllowBetaUpdates;
        CheckBox checkBoxAutoUpdates;
        Label labelLicenseType;
        Label labelLicenseStatus;

        delegate void RenderLicenseCallback();

        /// <summary>
        /// With minimize true the window starts minimized, and InitForm hides it to the tray once
        /// it has first been shown.
        /// </summary>
        public MainForm(bool minimize)
        {
            // Controls must exist before InitializeResources fills their texts, so these two calls
            // keep this order.
            InitializeComponent();
            InitializeResources();

            if (minimize)
            {
                WindowState = FormWindowState.Minimized;
                minimized = true;
            }

            // These override the status bar flags that InitializeResources just set, so the server
            // status shows and the service status does not.
            alvarioStatusBar1.ShowServerStatus = true;
            alvarioStatusBar1.ShowServiceStatus = false;

            popupNotifier = new PopupNotifier();
            popupNotifier.Click += NewVersionPopup_Click;

            autoUpdaterConfiguration = new ALVARIO.AutoUpdater.Shared.Configuration();

            // The false argument and the callback are passed through as they are; OnLicenseChanged
            // redraws the license whenever LicenseInfo raises it.
            licenseInfo = new LicenseInfo(false, OnLicenseChanged);
            versionInfo = new VersionInfo();

            // Both license buttons start hidden; RenderLicense, called next, makes visible the
            // ones that fit the current license.
            buttonActivate.Visible = false;
            buttonDeactivate.Visible = false;

            BuildContextMenu();

            RenderLicense();
            RenderVersion();

            // With automatic updates off, this form checks for a new version itself, and
            // PerformCheckForUpdate also arms the periodic check timer; with them on, no check
            // runs here.
            if (!autoUpdaterConfiguration.GetAllowAutoUpdates())
            {
                PerformCheckForUpdate();
            }

            TimerStart();

            // Loading the checkboxes last leaves both event guards true, so only user clicks made
            // after construction reach the handlers.
            PopulateAllowAutoUpdates();
            PopulateAllowBetaUpdates();
        }

        /// <summary>
        /// InitForm runs once, on the first show. A start in minimized mode hides the form to the
        /// tray once that show has completed.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            if (!initied)
            {
                initied = true;

                InitForm(minimized);
            }

            // The base call raises the Shown event after InitForm, so a hide posted by InitForm
            // runs after any Shown subscribers.
            base.OnShown(e);
        }

        /// <summary>
        /// Replaces the designer's fixed texts with localized resource strings and sets the initial
        /// status bar flags; the license and version labels get their full text later from
        /// RenderLicense and RenderVersion.
        /// </summary>
        void InitializeResources()
        {
            Icon = Resources.Assets.ALVARIO;

            alvarioStatusBar1.ShowReaderStatus = false;

            alvarioStatusBar1.ShowLicenseStatus = true;
            alvarioStatusBar1.ShowLicenseStatusInfoOnly = true;
            alvarioStatusBar1.ShowServiceStatus = true;
            alvarioStatusBar1.ShowServerStatus = false;

            this.Text = Global.AppTitleServer;

            notifyIcon.BalloonTipText = Global.AppTitleServer;
            notifyIcon.BalloonTipTitle = Global.AppTitleServer;
            notifyIcon.Text = Global.AppTitleServer;

            buttonMinimize.Text = Buttons.Minimize;
            buttonClose.Text = Buttons.Exit;

            notifyIcon.Icon = Assets.ALVARIO;

            labelLicenseType.Text = License.Type;
            labelLicenseNumber.Text = License.Number;
            labelLicenseValidTo.Text = License.ValidTo;
            buttonActivate.Text = Buttons.Activate;

            labelProductVersion.Text = Version.ProductVersion;
            labelProductLastCheck.Text = Version.LastCheck;
            buttonCheckForUpdate.Text = Buttons.CheckForUpdate;

            labelLicenseModules.Text = License.Modules;
            buttonDeactivate.Text = Buttons.Deactivate;
            labelLicenseLastCheck.Text = License.LastCheck;

            labelProductInfo.Text = Version.ProductUpToDate;
            buttonDownload.Text = Buttons.Download;

            labelVersion.Text = Labels.Version;
            labelLicense.Text = Labels.License;
            labelLicenseValidFrom.Text = License.ValidFrom;

            checkBoxAllowBetaUpdates.Text = Labels.AllowBetaUpdates;
            checkBoxAutoUpdates.Text = Labels.AllowAutoUpdates;

            // Until the first license render finishes, the status label shows the loading text in
            // black.
            labelLicenseStatus.Text = License.StatusDescLoading;
            labelLicenseStatus.ForeColor = Color.Black;
        }
        /// <summary>
        /// The designer leaves the tray icon visible and the taskbar entry off; a normal start
        /// reverses both, and a minimized start keeps them and hides the window.
        /// </summary>
        void InitForm(bool minimized)
        {
            if (minimized)
            {
                // Posted, so that the hide runs once this first show has completed: on Mono a window hidden while it is
                // being mapped stays on screen.
                BeginInvoke((Action)MainFormHide);
                return;
            }

            ShowInTaskbar = true;

            notifyIcon.Visible = false;
        }
        /// <summary>
        /// The tray icon's menu offers Open, which calls MainFormShow, and Exit, which ends the
        /// application without disposing licenseInfo.
        /// </summary>
        void BuildContextMenu()
        {
            var cms = new ContextMenuStrip();
            menuItemOpen = new ToolStripMenuItem(Buttons.Open, Assets.ALVARIO.ToBitmap(), OpenButton_Click);
            menuItemExit = new ToolStripMenuItem(Buttons.Exit, null, ExitButton_Click);

            cms.Items.Add(menuItemOpen);
            cms.Items.Add(menuItemExit);

            notifyIcon.ContextMenuStrip = cms;
        }

        /// <summary>
        /// Ticks every 1000 ms on the UI thread. Setting Enabled already starts a WinForms timer,
        /// so the Start call changes nothing.
        /// </summary>
        void TimerStart()
        {
            timer = new Timer();
            timer.Enabled = true;
            timer.Interval = 1000;
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();
        }
        /// <summary>
        /// Runs one tick at once, so the colours are current as soon as the window reappears, then
        /// restarts the timer.
        /// </summary>
        void Start()
        {
            Timer_Tick(null, EventArgs.Empty);
            if (timer != null)
            {
                timer.Start();
            }
        }
        void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
            }
        }
        /// <summary>
        /// Recolouring every second lets the date and upgrade colours follow any change in what the
        /// IsLicenseActive* checks return, without waiting for a new license response.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            RenderLicenseColors();
        }

        /// <summary>
        /// Moves the window to the tray: the tray icon appears, the status bar and the colour timer
        /// stop, and the window is hidden. MainFormShow and ShowWindow undo each of these steps.
        /// </summary>
        void MainFormHide()
        {
            WindowState = FormWindowState.Minimized;
            ShowIcon = false;
            ShowInTaskbar = false;
            notifyIcon.Visible = true;
            alvarioStatusBar1.Stop();
            Visible = false;

            Stop();
        }
        void MainFormShow()
        {
            // The state comes first: ShowInTaskbar re-creates the window, and on Mono a window re-created minimized stays
            // iconified when it is shown.
            WindowState = FormWindowState.Normal;
            ShowIcon = true;
            ShowInTaskbar = true;
            notifyIcon.Visible = false;
            Visible = true;
            // Activation restores a window that the window manager still holds iconified: on Mono the state above is read
            // back from the window being replaced, so the new one can be made minimized.
            Activate();
            Focus();
            alvarioStatusBar1.Start();

            Start();
        }

        private void ButtonMinimize_Click(object sender, EventArgs e)
        {
            MainFormHide();
        }
        /// <summary>
        /// Clears the tray icon before exit so it does not linger, and disposes licenseInfo; the
        /// tray menu's Exit does only the first of these.
        /// </summary>
        private void ButtonClose_Click(object sender, EventArgs e)
        {
            notifyIcon.Visible = false;
            licenseInfo.Dispose();
            Application.Exit();
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            MainFormShow();
        }
        private void ExitButton_Click(object sender, EventArgs e)
        {
            notifyIcon.Visible = false;
            Application.Exit();
        }
        private void NotifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            MainFormShow();
        }

        /// <summary>
        /// Invoke blocks until the redraw has run on the UI thread, so the labels are current when
        /// the call returns, whichever thread called it.
        /// </summary>
        void RenderLicense()
        {
            if (InvokeRequired)
            {
                Invoke(new RenderLicenseCallback(RenderLicense));
                return;
            }

            RenderLicenseInfo(licenseInfo.License);
            RenderLicenseButtons(licenseInfo.License);
        }
        /// <summary>
        /// The colours and module list are reset first, then the switch fills each label for the
        /// response status. A null license fills every label with its "none" text and returns
        /// before the last-check line.
        /// </summary>
        void RenderLicenseInfo(ILicenseResponse license)
        {
            labelLicenseValidFrom.ForeColor = Color.Black;
            labelLicenseValidTo.ForeColor = Color.Black;
            labelUpgradeUntil.ForeColor = Color.Black;

            labelLicenseModules.Text = License.Modules + ":";
            listBoxModules.Items.Clear();

            // Starts from the loading text, so a status the switch does not handle leaves that
            // text shown.
            labelLicenseStatus.Text = License.StatusDescLoading;
            labelLicenseStatus.ForeColor = Color.Black;

            if (license == null)
            {
                labelLicenseType.Text = License.Type + ": " + License.TypeNoLicense;
                labelLicenseNumber.Text = License.Number + ": " + License.NoLicenseNumber;
                labelLicenseValidFrom.Text = License.ValidFrom + ": " + License.ValidNotValid;
                labelLicenseValidTo.Text = License.ValidTo + ": " + License.ValidNotValid;
                labelLicenseLastCheck.Text = License.LastCheck + ": " + License.LastCheckUnknown;
                labelUpgradeUntil.Text = License.UpgradeUntil + ": " + License.UpgradeNoLimit;
                labelLicenseStatus.Text = License.StatusDescNotActive;
                labelLicenseStatus.ForeColor = Color.Red;
                return;
            }

            // Only the Exception, Valid and RegisterRequired statuses change the labels; any other
            // status keeps the reset values from above.
            switch (license.Status)
            {
                case LCS.Enums.LicenseResponseStatus.Exception:
                    labelLicenseType.Text = License.Type + ": " + License.TypeException;
                    labelLicenseNumber.Text = License.Number + ": " + License.NoLicenseNumber;
                    labelLicenseValidFrom.Text = License.ValidFrom + ": " + License.ValidNotValid;
                    labelLicenseValidTo.Text = License.ValidTo + ": " + License.ValidNotValid;

                    labelLicenseStatus.Text = License.StatusDescException;
                    labelLicenseStatus.ForeColor = Color.Red;
                    break;

                case LCS.Enums.LicenseResponseStatus.Valid:
                    var licenseCustomData = licenseInfo.GetCustomResponseData();

                    // The license type is chosen in order: the trial code, then the tools code,
                    // then a LicenseCount above 1, otherwise regular. For example, a LicenseCount
                    // of 3 gives TypeMulti followed by " (3)", while 1 or null falls through to
                    // TypeRegular.
                    if (license.LicenseCode == "TRIAL-ALVARIO")
                    {
                        labelLicenseType.Text = License.Type + ": " + License.TypeTrial;
                    }
                    else if (license.LicenseCode == "TOOLS-ALVARIO")
                    {
                        labelLicenseType.Text = License.Type + ": " + License.TypeTools;
                    }
                    else if (licenseCustomData.LicenseCount != null && licenseCustomData.LicenseCount > 1)
                    {
                        labelLicenseType.Text = License.Type + ": " + License.TypeMulti + " (" + licenseCustomData.LicenseCount + ")";
                    }
                    else
                    {
                        labelLicenseType.Text = License.Type + ": " + License.TypeRegular;
                    }

                    // The modules parameter is appended to whichever type text was chosen above.
                    if (licenseCustomData.ModulesParam != null)
                    {
                        labelLicenseType.Text += ", " + string.Format(License.ModulesParam, licenseCustomData.ModulesParam.Value);
                    }

                    if (license.ValidFrom != null)
                    {
                        labelLicenseValidFrom.Text = License.ValidFrom + ": " + ToLocalTimeString(license.ValidFrom.Value);
                    }
                    else
                    {
                        labelLicenseValidFrom.Text = License.ValidFrom + ": " + License.ValidNoLimit;
                    }

                    if (license.ValidTo != null)
                    {
                        labelLicenseValidTo.Text = License.ValidTo + ": " + ToLocalTimeString(license.ValidTo.Value);
                    }
                    else
                    {
                        labelLicenseValidTo.Text = License.ValidTo + ": " + License.ValidNoLimit;
                    }

                    if (!String.IsNullOrEmpty(licenseCustomData.LicenseNumber))
                    {
                        labelLicenseNumber.Text = License.Number + ": " + licenseCustomData.LicenseNumber;
                    }
                    else
                    {
                        labelLicenseNumber.Text = License.Number + ": " + License.NoLicenseNumber;
                    }

                    // Four cases: both a date and a version give "date or version"; only a date
                    // gives the date; only a version gives the version; neither gives the no-limit
                    // text.
                    if (licenseCustomData.MaxVersionDate != null && !string.IsNullOrEmpty(licenseCustomData.MaxVersion))
                    {
                        labelUpgradeUntil.Text = License.UpgradeUntil + ": " + ToLocalTimeString(licenseCustomData.MaxVersionDate.Value) + " " + License.UpgradeUntilOr +
                                                 " " + License.UpgradeVersion + " " + licenseCustomData.MaxVersion;
                    }
                    else if (licenseCustomData.MaxVersionDate != null)
                    {
                        labelUpgradeUntil.Text = License.UpgradeUntil + ": " + ToLocalTimeString(licenseCustomData.MaxVersionDate.Value);
                    }
                    else if (!String.IsNullOrEmpty(licenseCustomData.MaxVersion))
                    {
                        labelUpgradeUntil.Text = License.UpgradeUntil + ": " + License.UpgradeVersion + " " + licenseCustomData.MaxVersion;
                    }
                    else
                    {
                        labelUpgradeUntil.Text = License.UpgradeUntil + ": " + License.UpgradeNoLimit;
                    }

                    // Colours the dates and the upgrade line right away, without waiting for the
                    // next timer tick.
                    RenderLicenseColors();

                    // List of modules
                    foreach (string licenceModule in licenseInfo.GetModules())
                    {
                        // Each module key is looked up in the Modules resources, and the raw key
                        // is shown when no translation exists.
                        string licenceModuleReadable = Resources.Modules.ResourceManager.GetString(licenceModule);
                        listBoxModules.Items.Add(licenceModuleReadable != null ? licenceModuleReadable : licenceModule);
                    }

                    // Other messages
                    if (!licenseInfo.IsLicenseActiveValidFrom())
                    {
                        labelLicenseStatus.Text = License.StatusDescInvalidFrom;
                        labelLicenseStatus.ForeColor = Color.Red;
                    }
                    else if (!licenseInfo.IsLicenseActiveValidTo())
                    {
                        labelLicenseStatus.Text = License.StatusDescInvalidTo;
                        labelLicenseStatus.ForeColor = Color.Red;
                    }
                    else if (!licenseInfo.IsLicenseActiveMaxVer() || !licenseInfo.IsLicenseActiveMaxVerDate())
                    {
                        labelLicenseStatus.Text = License.StatusDescUpgrade;
                        labelLicenseStatus.ForeColor = Color.Red;
                    }
                    else if (!licenseInfo.IsLicenseActiveHardwareStamp())
                    {
                        labelLicenseStatus.Text = License.StatusDescHwStamp;
                        labelLicenseStatus.ForeColor = Color.Red;
                    }
                    else
                    {
                        labelLicenseStatus.Text = License.StatusDescActive;
                        labelLicenseStatus.ForeColor = Color.Green;
                    }

                    break;

                // This case also sets the buttons, and RenderLicenseButtons then sets them again
                // to the same state.
                case LCS.Enums.LicenseResponseStatus.RegisterRequired:
                    buttonActivate.Text = Buttons.Activate;
                    buttonActivate.Visible = true;
                    buttonDeactivate.Visible = false;

                    labelLicenseStatus.Text = License.StatusDescNotActive;
                    labelLicenseStatus.ForeColor = Color.Red;
                    break;

            }

            // Runs for every non-null license, whatever its status, and shows the response date in
            // local time.
            labelLicenseLastCheck.Text = License.LastCheck + ": " + ToLocalTimeString(license.ResponseDate);
        }

        /// <summary>
        /// Decides what a click on buttonActivate does by setting its text: Activate opens the
        /// activation dialogs, and Refresh re-queries the current license. A trial license counts
        /// as no license here, so it shows Activate and hides Deactivate.
        /// </summary>
        void RenderLicenseButtons(ILicenseResponse license)
        {
            if (license == null || IsTrialActivated(license))
            {
                buttonActivate.Text = Buttons.Activate;
                buttonActivate.Visible = true;
                buttonDeactivate.Visible = false;
                return;
            }

            switch (license.Status)
            {
                case LCS.Enums.LicenseResponseStatus.Exception:
                    buttonActivate.Text = Buttons.Refresh;
                    buttonActivate.Visible = true;
                    buttonDeactivate.Visible = false;
                    break;

                case LCS.Enums.LicenseResponseStatus.Valid:
                    buttonActivate.Text = Buttons.Refresh;
                    buttonActivate.Visible = true;
                    buttonDeactivate.Visible = true;
                    break;

                case LCS.Enums.LicenseResponseStatus.RegisterRequired:
                    buttonActivate.Text = Buttons.Activate;
                    buttonActivate.Visible = true;
                    buttonDeactivate.Visible = false;
                    break;
            }
        }
        /// <summary>
        /// Red marks a date or upgrade limit that its IsLicenseActive* check rejects. For any
        /// license that is missing or not Valid, all three labels are black.
        /// </summary>
        void RenderLicenseColors()
        {
            if (licenseInfo.License != null
                && licenseInfo.License.Status == LCS.Enums.LicenseResponseStatus.Valid)
            {
                if (!licenseInfo.IsLicenseActiveValidFrom())
                {
                    labelLicenseValidFrom.ForeColor = Color.Red;
                }
                else
                {
                    labelLicenseValidFrom.ForeColor = Color.Black;
                }

                if (!licenseInfo.IsLicenseActiveValidTo())
                {
                    labelLicenseValidTo.ForeColor = Color.Red;
                }
                else
                {
                    labelLicenseValidTo.ForeColor = Color.Black;
                }

                if (!licenseInfo.IsLicenseActiveMaxVer() || !licenseInfo.IsLicenseActiveMaxVerDate())
                {
                    labelUpgradeUntil.ForeColor = Color.Red;
                }
                else
                {
                    labelUpgradeUntil.ForeColor = Color.Black;
                }
            }
            else
            {
                labelLicenseValidFrom.ForeColor = Color.Black;
                labelLicenseValidTo.ForeColor = Color.Black;
                labelUpgradeUntil.ForeColor = Color.Black;
            }
        }

        void OnLicenseChanged(object sender, EventArgs e)
        {
            RenderLicense();
        }

        /// <summary>
        /// The button text decides the action, so this handler depends on RenderLicenseButtons
        /// having run. With a trial active it skips the chooser and goes straight to the
        /// license-code dialog.
        /// </summary>
        void ButtonActivate_Click(object sender, EventArgs e)
        {
            if (buttonActivate.Text == Buttons.Activate)
            {
                if (IsTrialActivated() == true)
                {
                    activateLicenseForm = new ActivateLicenseForm();
                    activateLicenseForm.OnActivateClick += new EventHandler<LicenseCodeEventArgs>(ActivateLicenseFormButton_Click);
                    activateLicenseForm.ShowDialog();
                }
                else
                {
                    activateForm = new ActivateForm();
                    activateForm.OnActivateLicenseClick += new EventHandler(ActivateLicenseButton_Click);
                    activateForm.OnActivateTrialClick += new EventHandler(ActivateTrialButton_Click);
                    activateForm.OnActivateToolsClick += new EventHandler(ActivateToolsButton_Click);
                    activateForm.OnActivateServerClick += new EventHandler(ActivateServerButton_Click);
                    activateForm.ShowDialog();
                }
            }
            else
            {
                RefreshLicense();
            }
        }

        /// <summary>
        /// The same pattern appears in all four chooser handlers: remove all four subscriptions,
        /// hide the chooser, then open the matching dialog modally. Removal with a new delegate
        /// works because delegates compare equal by target and method.
        /// </summary>
        void ActivateLicenseButton_Click(object sender, EventArgs e)
        {
            activateForm.OnActivateLicenseClick -= new EventHandler(ActivateLicenseButton_Click);
            activateForm.OnActivateTrialClick -= new EventHandler(ActivateTrialButton_Click);
            activateForm.OnActivateToolsClick -= new EventHandler(ActivateToolsButton_Click);
            activateForm.OnActivateServerClick -= new EventHandler(ActivateServerButton_Click);
            activateForm.Hide();

            activateLicenseForm = new ActivateLicenseForm();
            activateLicenseForm.OnActivateClick += new EventHandler<LicenseCodeEventArgs>(ActivateLicenseFormButton_Click);
            activateLicenseForm.ShowDialog();
        }
        void ActivateTrialButton_Click(object sender, EventArgs e)
        {
            activateForm.OnActivateLicenseClick -= new EventHandler(ActivateLicenseButton_Click);
            activateForm.OnActivateTrialClick -= new EventHandler(ActivateTrialButton_Click);
            activateForm.OnActivateToolsClick -= new EventHandler(ActivateToolsButton_Click);
            activateForm.OnActivateServerClick -= new EventHandler(ActivateServerButton_Click);
            activateForm.Hide();

            activateLicenseForm = new ActivateTrialForm();
            activateLicenseForm.OnActivateClick += new EventHandler<LicenseCodeEventArgs>(ActivateLicenseFormButton_Click);
            activateLicenseForm.ShowDialog();
        }

        void ActivateToolsButton_Click(object sender, EventArgs e)
        {
            activateForm.OnActivateLicenseClick -= new EventHandler(ActivateLicenseButton_Click);
            activateForm.OnActivateTrialClick -= new EventHandler(ActivateTrialButton_Click);
            activateForm.OnActivateToolsClick -= new EventHandler(ActivateToolsButton_Click);
            activateForm.OnActivateServerClick -= new EventHandler(ActivateServerButton_Click);
            activateForm.Hide();

            activateLicenseForm = new ActivateToolsForm();
            activateLicenseForm.OnActivateClick += new EventHandler<LicenseCodeEventArgs>(ActivateLicenseFormButton_Click);
            activateLicenseForm.ShowDialog();
        }

        void ActivateServerButton_Click(object sender, EventArgs e)
        {
            activateForm.OnActivateLicenseClick -= new EventHandler(ActivateLicenseButton_Click);
            activateForm.OnActivateTrialClick -= new EventHandler(ActivateTrialButton_Click);
            activateForm.OnActivateToolsClick -= new EventHandler(ActivateToolsButton_Click);
            activateForm.OnActivateServerClick -= new EventHandler(ActivateServerButton_Click);
            activateForm.Hide();

            activateLicenseForm = new ActivateServerForm();
            activateLicenseForm.OnActivateClick += new EventHandler<LicenseCodeEventArgs>(ActivateLicenseFormButton_Click);
            activateLicenseForm.ShowDialog();
        }

        /// <summary>
        /// Activation requests from all four dialog types end up here.
        /// </summary>
        void ActivateLicenseFormButton_Click(object sender, LicenseCodeEventArgs e)
        {
            ActivateLicenseCode(e);
        }

        /// <summary>
        /// Runs the activation while a CommunicationForm is shown. The name, e-mail and current
        /// version are sent as JSON alongside the code. The dialog closes only when the service
        /// call succeeds and the returned license is Valid; otherwise it stays open for another
        /// try, and the result form is shown in every case.
        /// </summary>
        void ActivateLicenseCode(LicenseCodeEventArgs e)
        {
            var communicationForm = new CommunicationForm();
            communicationForm.Show();

            var customRequestData = new LCS.Server.LicenseProvider.SQL.Utils.CustomRequestData(e.Name, e.Email, versionInfo.CurrentVersion);
            string customRequestDataSerialized = customRequestData.SerializeAsJSON();

            // RunSync blocks the UI thread until the service replies, so the CommunicationForm is
            // not repainted or responsive in the meantime.
            var serviceResponse = AsyncUtil.RunSync(() => LicenseInfo.ActivateAsync(e.LicenseCode, customRequestDataSerialized));
            communicationForm.Close();
            if (serviceResponse.Status == LCS.Enums.ResponseStatus.Success)
            {
                var serviceResponseData = new LCS.Models.LicenseResponse(serviceResponse.LicenseData);

                if (serviceResponseData.Status == LCS.Enums.LicenseResponseStatus.Valid)
                {
                    activateLicenseForm.OnActivateClick -= new EventHandler<LicenseCodeEventArgs>(ActivateLicenseFormButton_Click);
                    activateLicenseForm.Hide();
                }
            }

            ShowLicenseResult(Enums.LicenseActions.Activation, serviceResponse);
        }

        /// <summary>
        /// Refresh is reached only when the button reads Refresh, which RenderLicenseButtons sets
        /// only for a non-null license, so License is set here.
        /// </summary>
        void RefreshLicense()
        {
            var communicationForm = new CommunicationForm();
            communicationForm.Show();

            string licenseCode = licenseInfo.License.LicenseCode;
            var serviceResponse = AsyncUtil.RunSync(() => LicenseInfo.RefreshAsync(licenseCode));
            communicationForm.Close();

            ShowLicenseResult(Enums.LicenseActions.Refresh, serviceResponse);
        }

        /// <summary>
        /// Deactivates the current license only after the user confirms with Yes; No leaves
        /// everything unchanged.
        /// </summary>
        private void ButtonDeactivate_Click(object sender, EventArgs e)
        {
            var result = MessageBox.Show(License.ConfirmDeactivateDescription, License.ConfirmDeactivate, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation);
            if (result == DialogResult.Yes)
            {
                var communicationForm = new CommunicationForm();
                communicationForm.Show();

                string licenseCode = licenseInfo.License.LicenseCode;
                var serviceResponse = AsyncUtil.RunSync(() => LicenseInfo.DeactivateAsync(licenseCode));
                communicationForm.Close();

                ShowLicenseResult(Enums.LicenseActions.Deactivation, serviceResponse);
            }
        }

        /// <summary>
        /// Maps a service reply to one result dialog. A failed call shows the service message; a
        /// successful one shows the license status, or, for Valid, the success text for the action
        /// that was performed. Any other license status shows nothing.
        /// </summary>
        void ShowLicenseResult(Enums.LicenseActions licenseAction, IServiceResponse serviceResponse)
        {
            if (serviceResponse.Status == LCS.Enums.ResponseStatus.Success)
            {
                var serviceResponseData = new LCS.Models.LicenseResponse(serviceResponse.LicenseData);

                switch (serviceResponseData.Status)
                {
                    case LCS.Enums.LicenseResponseStatus.Exception:

                        var resultFormException = new ResultForm(License.StatusException, serviceResponseData.LocalizedMessage + " (" + serviceResponseData.Message + ")");
                        resultFormException.ShowDialog();

                        break;

                    case LCS.Enums.LicenseResponseStatus.Valid:
                        switch (licenseAction)
                        {
                            case Enums.LicenseActions.Activation:
                                var resultFormActivation = new ResultForm(License.StatusSuccess, License.StatusSuccessActivated);
                                resultFormActivation.ShowDialog();
                                break;

                            case Enums.LicenseActions.Deactivation:
                                var resultFormDeactivation = new ResultForm(License.StatusSuccess, License.StatusSuccessDeactivated);
                                resultFormDeactivation.ShowDialog();
                                break;

                            case Enums.LicenseActions.Refresh:
                                var resultFormRefresh = new ResultForm(License.StatusSuccess, License.StatusSuccessRefreshed);
                                resultFormRefresh.ShowDialog();
                                break;
                        }
                        break;

                    case LCS.Enums.LicenseResponseStatus.RegisterRequired:
                        var resultFormRegisterRequired = new ResultForm(License.StatusError, serviceResponseData.LocalizedMessage + " (" + serviceResponseData.Message + ")");
                        resultFormRegisterRequired.ShowDialog();
                        break;

                }
            }
            else
            {
                var resultFormException = new ResultForm(License.StatusException, serviceResponse.Message);
                resultFormException.ShowDialog();
            }
        }

        bool IsTrialActivated()
        {
            return IsTrialActivated(licenseInfo.License);
        }
        /// <summary>
        /// A license counts as a trial only by its exact code "TRIAL-ALVARIO"; a null license is
        /// not a trial.
        /// </summary>
        bool IsTrialActivated(ILicenseResponse license)
        {
            return (license != null && license.LicenseCode == "TRIAL-ALVARIO");
        }

        delegate void RenderVersionCallback();
        void RenderVersion()
        {
            if (InvokeRequired)
            {
                Invoke(new RenderVersionCallback(RenderVersion));
                return;
            }

            RenderVersionInfo(versionInfo);
        }
        /// <summary>
        /// The download button is hidden and its action cleared first, so it stays hidden when
        /// IsLatestVersion is null. The release-notes handler is detached before it may be attached
        /// again, so repeated renders never attach it twice.
        /// </summary>
        void RenderVersionInfo(IVersionInfo versionInfo)
        {
            buttonDownload.Visible = false;
            buttonDownload.Tag = null;

            labelProductVersion.Click -= ReleaseNotesClick;

            // VersionInfo.UNKNOWN_VERSION stands for an unknown version. An empty LinkArea leaves
            // nothing clickable, and no click handler is attached.
            if (versionInfo.CurrentVersion == VersionInfo.UNKNOWN_VERSION)
            {
                string productVersion = Version.ProductVersion + ": " + Version.VersionUnknown;

                labelProductVersion.Text = productVersion;
                labelProductVersion.LinkArea = new LinkArea();
            }
            else
            {
                string productVersion = Version.ProductVersion + ": " + versionInfo.CurrentVersion;
                string productReleaseNotes = " (" + Version.ReleaseNotes + ")";

                // The link starts after the version text and the two characters " (". For example,
                // if productVersion were 12 characters long, the link would start at index 14 and
                // cover exactly the release-notes word, leaving the closing parenthesis outside
                // it.
                var productReleaseNotesLink = new LinkArea(productVersion.Length + 2, Version.ReleaseNotes.Length);

                labelProductVersion.Text = productVersion + productReleaseNotes;
                labelProductVersion.LinkArea = productReleaseNotesLink;

                labelProductVersion.Click += ReleaseNotesClick;
            }

            // Null means no successful check has produced a comparison yet, so only the "please
            // check" hint is shown.
            if (versionInfo.IsLatestVersion != null)
            {
                if (versionInfo.IsLatestVersion.Value)
                {
                    labelProductInfo.Text = Version.VersionUpToDate;
                    buttonDownload.Text = String.Format(Buttons.ChangeInstallation, versionInfo.LatestVersion);
                    // The Tag tells ButtonDownload_Click which path to take: on the latest version
                    // the button offers to change the installation, otherwise it downloads.
                    buttonDownload.Tag = DownloadButtonActions.ChangeInstallation;
                    buttonDownload.Visible = true;
                }
                else
                {
                    labelProductInfo.Text = String.Format(Version.NewVersionAvailable, versionInfo.LatestVersion);
                    buttonDownload.Text = String.Format(Buttons.DownloadVersion, versionInfo.LatestVersion);
                    buttonDownload.Tag = DownloadButtonActions.Download;
                    buttonDownload.Visible = true;

                    bool? canUseLatestVersion = licenseInfo.CanUseVersion(versionInfo.LatestVersion);
                    bool? canUseDateVersion = licenseInfo.CanUseVersionDate(versionInfo.LatestVersionCreation);
                    // A null answer from either license check counts as allowed, so the popup
                    // appears unless a check returns false.
                    if ((canUseLatestVersion == null || canUseLatestVersion.Value == true)
                        && (canUseDateVersion == null || canUseDateVersion.Value == true))
                    {
                        ShowNewVersionPopup(versionInfo.LatestVersion);
                    }
                }
            }
            else
            {
                labelProductInfo.Text = Version.PleaseCheckVersion;
            }

            // A LastCheck of null shows the unknown text instead of a date.
            labelProductLastCheck.Text = Version.LastCheck + ": " + (versionInfo.LastCheck != null ? ToLocalTimeString(versionInfo.LastCheck.Value) : Version.LastCheckUnknown);
        }
        
        void ReleaseNotesClick(object sender, EventArgs e)
        {
            try
            {
                // The path is built with a Windows backslash after the assembly directory; any
                // failure, including a missing file, is ignored.
                Process.Start(AssemblyDirectory + @"\release-notes.txt");
            }
            catch
            {
                // file not exists
            }
        }
        
        /// <summary>
        /// Asks the update service for the latest version, using the beta address from app settings
        /// when beta updates are allowed, or null otherwise. The version is redrawn only on
        /// success. With automatic updates off the periodic timer is re-armed, so each check
        /// restarts the countdown. The reply is returned for CheckForUpdate to report.
        /// </summary>
        CYDAREL.Models.IServiceResponse PerformCheckForUpdate()
        {
            string remoteAddress = null;

            if (autoUpdaterConfiguration.GetAllowBetaUpdates())
            {
                remoteAddress = System.Configuration.ConfigurationManager.AppSettings["BetaUpdateServiceAddress"];
            }

            var versionServiceResponse = AsyncUtil.RunSync(() => VersionInfo.CheckForLatestVersionAsync(VersionInfo.ProductKey, remoteAddress));

            if (versionServiceResponse.Status == CYDAREL.Enums.ResponseStatus.Success)
            {
                RenderVersion();
            }

            if (!autoUpdaterConfiguration.GetAllowAutoUpdates())
            {
                SetCheckForUpdateTimer();
            }

            return versionServiceResponse;
        }

        /// <summary>
        /// A manual check that, unlike the timer's check, shows its result in a dialog.
        /// </summary>
        private void ButtonCheckForUpdate_Click(object sender, EventArgs e)
        {
            CheckForUpdate();
        }
        void CheckForUpdate()
        {
            var communicationForm = new CommunicationForm();
            communicationForm.Show();

            var versionServiceResponse = PerformCheckForUpdate();

            communicationForm.Close();

            if (!autoUpdaterConfiguration.GetAllowAutoUpdates())
            {
                SetCheckForUpdateTimer();
            }

            ShowVersionResult(versionServiceResponse);
        }
        
        /// <summary>
        /// Replaces any pending timer, so only one periodic check ever waits. The delay must stay
        /// under int.MaxValue milliseconds, about 24.8 days, to fit the int Interval.
        /// </summary>
        void SetCheckForUpdateTimer()
        {
            if (checkForUpdateTimer != null)
            {
                checkForUpdateTimer.Stop();
                checkForUpdateTimer.Dispose();
                checkForUpdateTimer = null;
            }

            checkForUpdateTimer = new Timer();
            checkForUpdateTimer.Interval = (int) ALVARIO.Version.Configuration.CHECK_FOR_NEW_VERSION_DELAY.TotalMilliseconds;
            checkForUpdateTimer.Tick += new EventHandler(CheckForUpdateTimer_Tick);
            checkForUpdateTimer.Start();
        }

        /// <summary>
        /// Runs the check without a dialog, and PerformCheckForUpdate replaces this timer with a
        /// new one.
        /// </summary>
        private void CheckForUpdateTimer_Tick(object sender, EventArgs e)
        {
            PerformCheckForUpdate();
        }

        /// <summary>
        /// Shows a dialog only for a failed call, an unknown comparison, or being up to date. When
        /// a newer version exists, RenderVersionInfo's button and popup report it instead.
        /// </summary>
        void ShowVersionResult(CYDAREL.Models.IServiceResponse serviceResponse)
        {
            if (serviceResponse.Status == CYDAREL.Enums.ResponseStatus.Success)
            {
                if (versionInfo.IsLatestVersion == null)
                {
                    var resultFormException = new ResultForm(Resources.Version.ResultException, Resources.Version.ResultUnknownException);
                    resultFormException.ShowDialog();
                }
                else
                {
                    if (versionInfo.IsLatestVersion.Value == true)
                    {
                        var resultFormVersion = new ResultForm(Resources.Version.UpToDate, String.Format(Resources.Version.VersionUpToDateVersion, versionInfo.CurrentVersion.ToString()));
                        resultFormVersion.ShowDialog();
                    }
                }
            }
            else
            {
                var resultFormException = new ResultForm(Resources.Version.ResultException, serviceResponse.Message);
                resultFormException.ShowDialog();
            }
        }

        /// <summary>
        /// Does nothing without a download URL or a Tag. For a download, a license that rejects the
        /// latest version number is asked about first, and only otherwise one that rejects its
        /// date; dialogResult starts as Yes, so with no restriction the download opens without a
        /// question.
        /// </summary>
        void ButtonDownload_Click(object sender, EventArgs e)
        {
            popupNotifier.Hide();

            if (!string.IsNullOrEmpty(versionInfo.DownloadUrl) && buttonDownload.Tag != null)
            {
                var downloadButtonAction = (DownloadButtonActions) buttonDownload.Tag;
                if (downloadButtonAction == DownloadButtonActions.Download)
                {
                    bool? canUseLatestVersion = licenseInfo.CanUseVersion(versionInfo.LatestVersion);
                    bool? canUseDateVersion = licenseInfo.CanUseVersionDate(versionInfo.LatestVersionCreation);
                    DialogResult dialogResult = DialogResult.Yes;
                    if (canUseLatestVersion != null && canUseLatestVersion.Value == false)
                    {
                        dialogResult = MessageBox.Show(Labels.LicenseRestrictedMaxVer, Labels.LicenseRestrictedTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                        
                    }
                    else if (canUseDateVersion != null && canUseDateVersion.Value == false)
                    {
                        dialogResult = MessageBox.Show(Labels.LicenseRestrictedMaxVerDate, Labels.LicenseRestrictedTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                    }

                    if (dialogResult == DialogResult.Yes)
                    {
                        var downloadForm = new DownloadForm(versionInfo);
                        downloadForm.ShowDialog();
                    }
                }
                else if (downloadButtonAction == DownloadButtonActions.ChangeInstallation)
                {
                    var result = MessageBox.Show(Labels.ChangeInstallationDescription, Labels.ChangeInstallationTitle, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation);
                    if (result == DialogResult.Yes)
                    {
                        var downloadForm = new DownloadForm(versionInfo);
                        downloadForm.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// The popup stays for 60000 ms, which is one minute. The Replace turns a literal
        /// backslash-n in the resource text into a real line break.
        /// </summary>
        void ShowNewVersionPopup(string version)
        {
            popupNotifier.BodyColor = Color.White;
            popupNotifier.Image = Assets.PopupIcon;
            popupNotifier.ImagePadding = new Padding(12);
            popupNotifier.ImageSize = new Size(64, 64);

            popupNotifier.TitlePadding = new Padding(0, 12, 12, 0);
            popupNotifier.TitleText = Global.AppTitle;
            // Keeps the notifier's font family and sets it to 12 pixels bold.
            popupNotifier.TitleFont = new Font(popupNotifier.TitleFont.FontFamily, 12, FontStyle.Bold, GraphicsUnit.Pixel);
            popupNotifier.ContentPadding = new Padding(0, 6, 12, 12);
            popupNotifier.ContentText = String.Format(Version.NewVersionAvailablePopup, version).Replace("\\n", "\n");
            popupNotifier.Delay = 60000;
            popupNotifier.AnimationDuration = 200;
            popupNotifier.Popup();
        }

        /// <summary>
        /// Clicking the popup follows the same path as the download button; its sender and args are
        /// unused there.
        /// </summary>
        void NewVersionPopup_Click(object sender, EventArgs e)
        {
            popupNotifier.Hide();

            ButtonDownload_Click(null, EventArgs.Empty);
        }

        /// <summary>
        /// Before asking anything, the box is put back to checked, so a No answer leaves it and the
        /// setting as they were. Enabling needs no question. In both cases a saved change resets
        /// the version data and redraws it.
        /// </summary>
        void CheckBoxAutoUpdates_CheckedChanged(object sender, EventArgs e)
        {
            if (allowCheckBoxAutoUpdates == false)
            {
                return;
            }

            if (checkBoxAutoUpdates.Checked)
            {
                PopulateAllowAutoUpdates(true);

                autoUpdaterConfiguration.SetAllowAutoUpdates(true);

                versionInfo.Reset();
                RenderVersion();
            }
            else
            {
                PopulateAllowAutoUpdates(true);

                var dialogResult = MessageBox.Show(Labels.DisabledAutoUpdatesConfirmation, Labels.DisableAutoUpdates, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation);
                if (dialogResult == DialogResult.Yes)
                {
                    PopulateAllowAutoUpdates(false);

                    autoUpdaterConfiguration.SetAllowAutoUpdates(false);

                    versionInfo.Reset();
                    RenderVersion();
                }
            }
        }
        void PopulateAllowAutoUpdates()
        {
            var allowAutoUpdates = autoUpdaterConfiguration.GetAllowAutoUpdates();
            PopulateAllowAutoUpdates(allowAutoUpdates);
        }
        /// <summary>
        /// The guard is lowered while Checked is set from code, so the CheckedChanged handler
        /// returns at once instead of treating the change as a user click. Green means enabled and
        /// red means disabled.
        /// </summary>
        void PopulateAllowAutoUpdates(bool allowAutoUpdates)
        {
            allowCheckBoxAutoUpdates = false;
            checkBoxAutoUpdates.Checked = allowAutoUpdates;
            checkBoxAutoUpdates.ForeColor = allowAutoUpdates ? Color.Green : Color.Red;
            allowCheckBoxAutoUpdates = true;
        }

        /// <summary>
        /// Mirrors the auto-update handler the other way round: enabling beta first unchecks the
        /// box and then asks, while disabling is saved without a question.
        /// </summary>
        void CheckBoxAllowBetaUpdates_CheckedChanged(object sender, EventArgs e)
        {
            if (allowCheckBoxBetaEvent == false)
            {
                return;
            }

            if (checkBoxAllowBetaUpdates.Checked)
            {
                PopulateAllowBetaUpdates(false);

                var dialogResult = MessageBox.Show(Labels.AllowBetaUpdatesConfirmation, Labels.AllowBetaUpdates, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation);
                if (dialogResult == DialogResult.Yes)
                {
                    PopulateAllowBetaUpdates(true);

                    autoUpdaterConfiguration.SetAllowBetaUpdates(true);

                    versionInfo.Reset();
                    RenderVersion();
                }
            }
            else
            {
                PopulateAllowBetaUpdates(false);

                autoUpdaterConfiguration.SetAllowBetaUpdates(false);

                versionInfo.Reset();
                RenderVersion();
            }
        }
        void PopulateAllowBetaUpdates()
        {
            var allowBetaUpdates = autoUpdaterConfiguration.GetAllowBetaUpdates();
            PopulateAllowBetaUpdates(allowBetaUpdates);
        }
        /// <summary>
        /// Same guard pattern as PopulateAllowAutoUpdates; orange-red marks beta on and gray marks
        /// it off.
        /// </summary>
        void PopulateAllowBetaUpdates(bool allowBetaUpdates)
        {
            allowCheckBoxBetaEvent = false;
            checkBoxAllowBetaUpdates.Checked = allowBetaUpdates;
            checkBoxAllowBetaUpdates.ForeColor = allowBetaUpdates ? Color.OrangeRed : Color.Gray;
            allowCheckBoxBetaEvent = true;
        }

        /// <summary>
        /// ToLocalTime treats Unspecified values as UTC and leaves Local values as they are; the
        /// result uses the current culture's short date and time formats.
        /// </summary>
        static string ToLocalTimeString(DateTime d)
        {
            var date = d.ToLocalTime();
            return date.ToShortDateString() + " " + date.ToShortTimeString();
        }

        /// <summary>
        /// A user close is turned into a hide to the tray. Closes from Application.Exit carry a
        /// different reason and pass through to the base handler.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                ButtonMinimize_Click(null, e);
                return;
            }

            base.OnFormClosing(e);
        }
        /// <summary>
        /// EscapedCodeBase is a file URI; unescaping its path turns, for example, %20 back into a
        /// space before the directory name is taken.
        /// </summary>
        static string AssemblyDirectory
        {
            get
            {
                var uripath = new UriBuilder(Assembly.GetExecutingAssembly().EscapedCodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uripath.Path));
            }
        }

        protected override void WndProc(ref Message message)
        {
            //Don't forget to handle for the message from other instance and bring the window on top
            if (message.Msg == ALVARIO.App.SingleInstance.WM_SHOWFIRSTINSTANCE)
                ShowWindow();

            // Every message still reaches the base handler, including the show request.
            base.WndProc(ref message);
        }
        /// <summary>
        /// Brings the window back from the tray like MainFormShow. It is made TopMost and then
        /// cleared, so it rises above other windows without staying on top.
        /// </summary>
        public void ShowWindow()
        {
            //slight hack get it to the top
            TopMost = true;
            ShowIcon = true;
            ShowInTaskbar = true;
            notifyIcon.Visible = false;
            Visible = true;
            WindowState = FormWindowState.Normal;
            alvarioStatusBar1.Start();

            Start();

            ALVARIO.App.WinApi.BringToFront(Handle);

            TopMost = false;
            Focus();
        }

        /// <summary>
        /// The components container owns the tray icon, so disposing it also removes the icon.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls with fixed layout and placeholder texts that InitializeResources
        /// later replaces. It leaves the tray icon visible and the taskbar entry off, which
        /// InitForm reverses for a normal start. Handlers are wired here, but the checkbox guards
        /// keep their handlers inactive until the constructor finishes.
        /// </summary>
        void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            buttonMinimize = new Button();
            buttonClose = new Button();
            notifyIcon = new NotifyIcon(components);
            labelLicenseNumber = new Label();
            labelLicenseValidTo = new Label();
            buttonActivate = new Button();
            labelProductVersion = new LinkLabel();
            labelProductLastCheck = new Label();
            buttonCheckForUpdate = new Button();
            listBoxModules = new ListBox();
            labelLicenseModules = new Label();
            buttonDeactivate = new Button();
            labelLicenseLastCheck = new Label();
            labelProductInfo = new Label();
            buttonDownload = new Button();
            labelVersion = new Label();
            labelLicense = new Label();
            labelLicenseValidFrom = new Label();
            labelUpgradeUntil = new Label();
            alvarioStatusBar1 = new ALVARIOStatusBar();
            checkBoxAllowBetaUpdates = new CheckBox();
            checkBoxAutoUpdates = new CheckBox();
            labelLicenseType = new Label();
            labelLicenseStatus = new Label();
            SuspendLayout();

            buttonMinimize.Location = new Point(121, 427);
            buttonMinimize.Name = "buttonMinimize";
            buttonMinimize.Size = new Size(90, 30);
            buttonMinimize.TabIndex = 9;
            buttonMinimize.Text = "Minimize";
            buttonMinimize.UseVisualStyleBackColor = true;
            buttonMinimize.Click += new EventHandler(ButtonMinimize_Click);

            buttonClose.Location = new Point(217, 427);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(90, 30);
            buttonClose.TabIndex = 10;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += new EventHandler(ButtonClose_Click);

            notifyIcon.BalloonTipText = Global.AppTitle;
            notifyIcon.BalloonTipTitle = Global.AppTitle;
            notifyIcon.Icon = Assets.ALVARIO;
            notifyIcon.Text = Global.AppTitle;
            notifyIcon.Visible = true;
            notifyIcon.MouseDoubleClick += new MouseEventHandler(NotifyIcon_MouseDoubleClick);

            labelLicenseNumber.AutoSize = true;
            labelLicenseNumber.Location = new Point(24, 167);
            labelLicenseNumber.Name = "labelLicenseNumber";
            labelLicenseNumber.Size = new Size(82, 13);
            labelLicenseNumber.TabIndex = 10;
            labelLicenseNumber.Text = "License number";

            labelLicenseValidTo.AutoSize = true;
            labelLicenseValidTo.Location = new Point(24, 206);
            labelLicenseValidTo.Name = "labelLicenseValidTo";
            labelLicenseValidTo.Size = new Size(81, 13);
            labelLicenseValidTo.TabIndex = 9;
            labelLicenseValidTo.Text = "License valid to";

            buttonActivate.CausesValidation = false;
            buttonActivate.Location = new Point(24, 384);
            buttonActivate.Name = "buttonActivate";
            buttonActivate.Size = new Size(140, 30);
            buttonActivate.TabIndex = 7;
            buttonActivate.Text = Buttons.Activate;
            buttonActivate.UseVisualStyleBackColor = true;
            buttonActivate.Click += new EventHandler(ButtonActivate_Click);

            labelProductVersion.AutoSize = true;
            labelProductVersion.Location = new Point(24, 25);
            labelProductVersion.MaximumSize = new Size(282, 13);
            labelProductVersion.MinimumSize = new Size(282, 13);
            labelProductVersion.Name = "labelProductVersion";
            labelProductVersion.Size = new Size(282, 13);
            labelProductVersion.TabIndex = 1;
            labelProductVersion.TabStop = true;
            labelProductVersion.Text = "Product version";

            labelProductLastCheck.AutoSize = true;
            labelProductLastCheck.Location = new Point(24, 38);
            labelProductLastCheck.Name = "labelProductLastCheck";
            labelProductLastCheck.Size = new Size(111, 13);
            labelProductLastCheck.TabIndex = 7;
            labelProductLastCheck.Text = "Last check for update";

            buttonCheckForUpdate.CausesValidation = false;
            buttonCheckForUpdate.Location = new Point(24, 70);
            buttonCheckForUpdate.Name = "buttonCheckForUpdate";
            buttonCheckForUpdate.Size = new Size(140, 30);
            buttonCheckForUpdate.TabIndex = 2;
            buttonCheckForUpdate.Text = Buttons.CheckForUpdate;
            buttonCheckForUpdate.UseVisualStyleBackColor = true;
            buttonCheckForUpdate.Click += new EventHandler(ButtonCheckForUpdate_Click);

            listBoxModules.FormattingEnabled = true;
            listBoxModules.Location = new Point(24, 296);
            listBoxModules.Name = "listBoxModules";
            listBoxModules.Size = new Size(282, 82);
            listBoxModules.TabIndex = 6;

            labelLicenseModules.AutoSize = true;
            labelLicenseModules.Location = new Point(24, 280);
            labelLicenseModules.Name = "labelLicenseModules";
            labelLicenseModules.Size = new Size(92, 13);
            labelLicenseModules.TabIndex = 6;
            labelLicenseModules.Text = "Licensed modules";

            buttonDeactivate.CausesValidation = false;
            buttonDeactivate.Location = new Point(166, 384);
            buttonDeactivate.Name = "buttonDeactivate";
            buttonDeactivate.Size = new Size(140, 30);
            buttonDeactivate.TabIndex = 8;
            buttonDeactivate.Text = Buttons.Deactivate;
            buttonDeactivate.UseVisualStyleBackColor = true;
            buttonDeactivate.Click += new EventHandler(ButtonDeactivate_Click);

            labelLicenseLastCheck.AutoSize = true;
            labelLicenseLastCheck.Location = new Point(24, 232);
            labelLicenseLastCheck.Name = "labelLicenseLastCheck";
            labelLicenseLastCheck.Size = new Size(96, 13);
            labelLicenseLastCheck.TabIndex = 4;
            labelLicenseLastCheck.Text = "License last check";

            labelProductInfo.AutoSize = true;
            labelProductInfo.Location = new Point(24, 51);
            labelProductInfo.Name = "labelProductInfo";
            labelProductInfo.Size = new Size(105, 13);
            labelProductInfo.TabIndex = 3;
            labelProductInfo.Text = "Product is up to date";

            buttonDownload.CausesValidation = false;
            buttonDownload.Location = new Point(166, 70);
            buttonDownload.Name = "buttonDownload";
            buttonDownload.Size = new Size(140, 30);
            buttonDownload.TabIndex = 3;
            buttonDownload.Text = Buttons.Download;
            buttonDownload.UseVisualStyleBackColor = true;
            buttonDownload.Visible = false;
            buttonDownload.Click += new EventHandler(ButtonDownload_Click);

            labelVersion.AutoSize = true;
            labelVersion.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            labelVersion.Location = new Point(24, 9);
            labelVersion.Name = "labelVersion";
            labelVersion.Size = new Size(49, 13);
            labelVersion.TabIndex = 2;
            labelVersion.Text = "Version";

            labelLicense.AutoSize = true;
            labelLicense.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            labelLicense.Location = new Point(24, 151);
            labelLicense.Name = "labelLicense";
            labelLicense.Size = new Size(51, 13);
            labelLicense.TabIndex = 1;
            labelLicense.Text = "License";

            labelLicenseValidFrom.AutoSize = true;
            labelLicenseValidFrom.Location = new Point(24, 193);
            labelLicenseValidFrom.Name = "labelLicenseValidFrom";
            labelLicenseValidFrom.Size = new Size(92, 13);
            labelLicenseValidFrom.TabIndex = 0;
            labelLicenseValidFrom.Text = "License valid from";

            labelUpgradeUntil.AutoSize = true;
            labelUpgradeUntil.Location = new Point(24, 219);
            labelUpgradeUntil.Name = "labelUpgradeUntil";
            labelUpgradeUntil.Size = new Size(70, 13);
            labelUpgradeUntil.TabIndex = 22;
            labelUpgradeUntil.Text = "Upgrade until";

            alvarioStatusBar1.BackColor = SystemColors.Control;
            alvarioStatusBar1.Dock = DockStyle.Bottom;
            alvarioStatusBar1.GripStyle = ToolStripGripStyle.Hidden;
            alvarioStatusBar1.Location = new Point(0, 469);
            alvarioStatusBar1.Name = "alvarioStatusBar1";
            alvarioStatusBar1.Padding = new Padding(3, 1, 3, 1);
            alvarioStatusBar1.ShowLicenseStatus = true;
            alvarioStatusBar1.ShowLicenseStatusInfoOnly = true;
            alvarioStatusBar1.ShowServiceStatus = true;
            alvarioStatusBar1.Size = new Size(328, 25);
            alvarioStatusBar1.TabIndex = 23;
            alvarioStatusBar1.Text = "alvarioStatusBar1";

            checkBoxAllowBetaUpdates.AutoSize = true;
            checkBoxAllowBetaUpdates.ForeColor = Color.Gray;
            checkBoxAllowBetaUpdates.Location = new Point(27, 129);
            checkBoxAllowBetaUpdates.Name = "checkBoxAllowBetaUpdates";
            checkBoxAllowBetaUpdates.Size = new Size(118, 17);
            checkBoxAllowBetaUpdates.TabIndex = 5;
            checkBoxAllowBetaUpdates.Text = "Participate in BETA";
            checkBoxAllowBetaUpdates.UseVisualStyleBackColor = true;
            checkBoxAllowBetaUpdates.CheckedChanged += new EventHandler(CheckBoxAllowBetaUpdates_CheckedChanged);

            checkBoxAutoUpdates.AutoSize = true;
            checkBoxAutoUpdates.ForeColor = Color.Red;
            checkBoxAutoUpdates.Location = new Point(27, 107);
            checkBoxAutoUpdates.Name = "checkBoxAutoUpdates";
            checkBoxAutoUpdates.Size = new Size(217, 17);
            checkBoxAutoUpdates.TabIndex = 4;
            checkBoxAutoUpdates.Text = "Regularly check and install new updates";
            checkBoxAutoUpdates.UseVisualStyleBackColor = true;
            checkBoxAutoUpdates.CheckedChanged += new EventHandler(CheckBoxAutoUpdates_CheckedChanged);

            labelLicenseType.AutoSize = true;
            labelLicenseType.Location = new Point(24, 180);
            labelLicenseType.Name = "labelLicenseType";
            labelLicenseType.Size = new Size(67, 13);
            labelLicenseType.TabIndex = 24;
            labelLicenseType.Text = "License type";

            labelLicenseStatus.AutoSize = true;
            labelLicenseStatus.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            labelLicenseStatus.Location = new Point(26, 249);
            labelLicenseStatus.MaximumSize = new Size(280, 26);
            labelLicenseStatus.MinimumSize = new Size(280, 26);
            labelLicenseStatus.Name = "labelLicenseStatus";
            labelLicenseStatus.Size = new Size(280, 26);
            labelLicenseStatus.TabIndex = 25;
            labelLicenseStatus.Text = "Checking your ALVARIO license status.";
            labelLicenseStatus.TextAlign = ContentAlignment.MiddleCenter;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(328, 494);
            Controls.Add(labelLicenseStatus);
            Controls.Add(labelLicenseType);
            Controls.Add(checkBoxAutoUpdates);
            Controls.Add(checkBoxAllowBetaUpdates);
            Controls.Add(alvarioStatusBar1);
            Controls.Add(labelUpgradeUntil);
            Controls.Add(labelLicenseValidFrom);
            Controls.Add(labelLicense);
            Controls.Add(labelVersion);
            Controls.Add(buttonDownload);
            Controls.Add(labelProductInfo);
            Controls.Add(labelLicenseLastCheck);
            Controls.Add(buttonDeactivate);
            Controls.Add(labelLicenseModules);
            Controls.Add(listBoxModules);
            Controls.Add(buttonCheckForUpdate);
            Controls.Add(labelProductLastCheck);
            Controls.Add(labelProductVersion);
            Controls.Add(buttonActivate);
            Controls.Add(labelLicenseValidTo);
            Controls.Add(labelLicenseNumber);
            Controls.Add(buttonClose);
            Controls.Add(buttonMinimize);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = Assets.ALVARIO;
            MaximizeBox = false;
            Name = "MainForm";
            ShowInTaskbar = false;
            Text = "ALVARIO Live";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
