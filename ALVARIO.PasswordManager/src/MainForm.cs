/*
 * The password manager's client window lives mostly in the tray. It starts minimized, hides itself
 * after its first show, and reopens only after the user enters a user name, password and domain
 * that pass validation. Showing the form starts the status bar, calls Init with the credentials
 * and runs a license check. Hiding it stops the status bar and calls DeInit. A typer and a reader
 * are built together, saved and deleted entries are passed on to the typer, and a user close only
 * hides the form.
 */
using ALVARIO.App;
using ALVARIO.Devices;
using ALVARIO.Forms;
using ALVARIO.PasswordManager.Shared;
using ALVARIO.PasswordManager.Shared.Enums;
using ALVARIO.PasswordManager.Shared.Resources;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using static ALVARIO.PasswordManager.Shared.Licensing;
using ALVARIO.PasswordStorage.Entities.Interfaces;

namespace ALVARIO.PasswordManager
{
    internal class MainForm : BaseMainForm
    {
        #region Members

        /// <summary>
        /// The tray icon is the way back into the app while the form is hidden: a double-click or
        /// its Open item starts the credential prompt. It is hidden while the form is shown.
        /// </summary>
        private NotifyIcon notifyIcon;

        private ToolStripMenuItem menuItemOpen;
        private ToolStripMenuItem menuItemExit;

        private ToolStripMenuItem settingMenu;

        private ToolStripMenuItem settingReaderMenu;

        private Timer autoAddDeviceTimer;
        private const int AUTO_ADD_DEVICE_DELAY = 10000;
        private bool autoAddDeviceEnabled;

        private bool hiddenOnFirstShow;
        private MainTyper mainTyper;
        private MainReader mainReader;
       
        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MainForm() : base(PasswordAppTypes.Client)
        {
            notifyIcon = new NotifyIcon
            {
                Visible = true,
                Icon = Resources.Assets.ALVARIO
            };

            notifyIcon.MouseDoubleClick += NotifyIcon_MouseDoubleClick;

            InitializeResources();

            alvarioStatusBar1.ReaderStatusClick += ButtonConfiguration_Click;

            // The typer must exist before the next line, because the reader is given the typer's
            // CredentialsReceived as its callback; with these lines swapped, mainTyper would still
            // be null there and the constructor would throw.
            mainTyper = new MainTyper();

            mainReader = new MainReader(mainTyper.CredentialsReceived);

            // Starting minimized matters to ShowWindow, which prompts for credentials whenever the
            // state is Minimized.
            WindowState = FormWindowState.Minimized;

            BuildContextMenu();
        }


        private void InitializeResources()
        {
            notifyIcon.BalloonTipText = Global.AppTitle;
            notifyIcon.BalloonTipTitle = Global.AppTitle;
            notifyIcon.Text = Global.AppTitle;
        }
        #endregion 

        protected override void OnShown(EventArgs e)
        {
            // OnShown can fire again after later shows; the flag makes sure the form is hidden on
            // the first show only, so startup ends in the tray. The hide is posted, so that it runs
            // once this first show has completed: on Mono a window hidden while it is being mapped
            // stays on screen.
            if (!hiddenOnFirstShow)
            {
                hiddenOnFirstShow = true;

                BeginInvoke((Action)MainFormHide);
            }

            base.OnShown(e);
        }

        private void BuildContextMenu()
        {
            ContextMenuStrip contextMenu = new ContextMenuStrip();

            menuItemOpen = new ToolStripMenuItem(Resources.Menu.TrayIconOpen, Resources.Assets.ALVARIO.ToBitmap(), OpenButton_Click);

            menuItemExit = new ToolStripMenuItem(Resources.Menu.TrayIconExit, null, ExitButton_Click);

            contextMenu.Items.Add(menuItemOpen);
            contextMenu.Items.Add(menuItemExit);

            notifyIcon.ContextMenuStrip = contextMenu;
        }

        #region Functions
        /// <summary>
        /// Adds a Setting menu whose one item opens the same device dialog as a click on the status
        /// bar's reader status.
        /// </summary>
        internal override void BuildAdditionalMenu(MenuStrip menuStrip, ToolStrip toolStrip)
        {
            settingMenu = new ToolStripMenuItem(Resources.Menu.Setting);

            settingReaderMenu = new ToolStripMenuItem(Resources.Menu.SettingReader);
            settingReaderMenu.Click += ButtonConfiguration_Click;

            settingMenu.DropDownItems.Add(settingReaderMenu);

            menuStrip.Items.Add(settingMenu);
        }

        /// <summary>
        /// Hide the main form.
        /// </summary>
        internal void MainFormHide()
        {
            // Minimizing first and showing the tray icon leaves the state that ShowWindow and the
            // tray handlers expect, so the next open asks for credentials again.
            WindowState = FormWindowState.Minimized;

            ShowInTaskbar = false;

            notifyIcon.Visible = true;

            alvarioStatusBar1.Stop();
            Visible = false;
            DeInit();
        }

        /// <summary>
        /// Show the main form.
        /// </summary>
        internal void MainFormShow(NetworkCredential networkCredentials)
        {
            ShowInTaskbar = true;

            notifyIcon.Visible = false;

            Visible = true;

            WindowState = FormWindowState.Normal;

            WinApi.BringToFront(Handle);

            alvarioStatusBar1.Start();
            Focus();

            Init(networkCredentials);

            LicenseCheck.Perform(LICENSE_MODULE_CLIENT, (sender, licenseValid) => LicenseStatus(licenseValid));
        }

        internal void MainFormShow()
        {
            // Run before the prompt, whatever the user then enters.
            AutoTypeWindowWatcher.PopulateOnce();

            NetworkCredential credentials = CredentialsDialog.GetCredentials(Resources.Labels.CredentialBoxTitle, Resources.Labels.CredentialBoxText, true);

            // A null result from the dialog does nothing, and the form stays hidden.
            if (credentials != null)
            {
                // On failure, result holds the logon error code. It is looked up in
                // LOGON_USER_ERRORS, and the generic message is shown when there is no entry for
                // it.
                if (CredentialsDialog.ValidateCredentials(credentials.UserName, credentials.Password, credentials.Domain, out int result))
                {
                    MainFormShow(credentials);
                }
                else if (CredentialsDialog.LOGON_USER_ERRORS.TryGetValue(result, out string errorMessage))
                {
                    MessageBox.Show(errorMessage, Errors.ErrorTitle);
                }
                else
                {
                    MessageBox.Show(
                        CredentialsDialog.DEFAULT_LOGON_ERROR,
                        Errors.ErrorTitle,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand
                    );
                }
            }
        }

        /// <summary>
        /// Keeps the typer's persistent copy in step with the storage, keyed by user and group
        /// type.
        /// </summary>
        internal override void EntrySaved(string user, IPasswordEntryModel entryModel, GroupTypes groupType)
        {
            mainTyper.SavePersistentEntry(user, entryModel, groupType);
        }

        internal override void EntryDeleted(string user, Guid entryUid, GroupTypes groupType)
        {
            // Removes the entry by its Guid from the same user and group the typer holds.
            mainTyper.DeletePersistentEntry(user, entryUid, groupType);
        }

        /// <summary>
        /// Opens the device-selection form for this application; it saves the readers and tells
        /// the reader service itself.
        /// </summary>
        private void ButtonConfiguration_Click(object sender, EventArgs e)
        {
            // The dialog is modal and is disposed as soon as it closes.
            using (var deviceForm = new ALVARIO.Devices.Forms.DeviceForm(ALVARIO.Reader.Shared.AppTypes.PasswordManager, new[] { ALVARIO.Devices.Enums.DeviceTypes.Any }, null, ".", Resources.Assets.ALVARIO))
            {
                deviceForm.ShowDialog();
            }
        }

        #endregion

        #region NotifyIcon

        private void NotifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            MainFormShow();
        }

        #endregion

        #region ContextMenuStrip

        private void OpenButton_Click(object sender, EventArgs e)
        {
            MainFormShow();
        }

        private void ExitButton_Click(object sender, EventArgs e)
        {
            // Releases the tray icon, status bar and reader before the message loop is asked to
            // stop.
            ApplicationExit();

            Application.Exit();
        }

        private void ApplicationExit()
        {
            // Hiding the icon here keeps it from staying in the tray after the process ends.
            notifyIcon.Visible = false;

            alvarioStatusBar1.Stop();

            mainReader.Dispose();

            autoAddDeviceTimer?.Dispose();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing the window from its title bar cancels the close and sends the app to the
            // tray. Any other reason releases resources and lets the close go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;

                MainFormHide();
            }
            else
            {
                ApplicationExit();
                base.OnFormClosing(e);
            }
        }

        #endregion

        #region SingleInstance
        protected override void WndProc(ref Message message)
        {
            // The message is still passed on to the base, so default handling is kept.
            if (message.Msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                ShowWindow();
            }

            base.WndProc(ref message);
        }

        public void ShowWindow()
        {
            // A Normal state means the user has already logged in this session, so the window is
            // raised without a new prompt. A Minimized state, as left by MainFormHide, goes
            // through the credential prompt. Any other state does nothing.
            if (WindowState == FormWindowState.Normal)
            {
                // Turning TopMost on and then off after BringToFront pushes the window above
                // others without pinning it there.
                TopMost = true;

                ShowInTaskbar = true;

                notifyIcon.Visible = false;

                Visible = true;

                WindowState = FormWindowState.Normal;

                alvarioStatusBar1.Start();

                WinApi.BringToFront(Handle);

                TopMost = false;

                Focus();

                LicenseCheck.Perform(LICENSE_MODULE_CLIENT, (sender, licenseValid) => LicenseStatus(licenseValid));
            }
            else if (WindowState == FormWindowState.Minimized)
            {
                MainFormShow();
            }
        }

        #endregion
    }
}
