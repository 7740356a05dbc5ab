/*
 * Shows the signed-in user's stored identifiers (cards, fingerprints, certificates) and lets the
 * user add, edit, remove, back up and restore them through an IStorage back end. The first
 * activation runs the startup sequence: a blocking identifier sync between network and local
 * storage, a load of the list, a background settings sync, and two self-rearming System.Threading
 * timers. One timer keeps the post-sign-out info in LoginParams set, and the other counts down
 * inactivity until the form closes itself. Each add flow follows the same steps: check the license
 * and service, find online devices, read data through a ReaderDialog or a Morpho enrollment, and
 * look the ID up in storage to reject one owned by another user. It then opens an info form whose
 * Saved callback closes that form and calls Save. Dialogs are shown through
 * ShowActivityMonitoredDialog so activity inside them resets the countdown, and closing restores
 * the login form.
 */
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.CredentialManager.Resources;
using ALVARIO.Reader.Shared.Helpers;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Biometrics;
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Forms;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Forms;
using ALVARIO.Forms.Enums;
using ALVARIO.Forms.Models;
using Morpho.MorphoAcquisition;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.License;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ALVARIO.CredentialManager.Shared;
using Timer = System.Threading.Timer;

namespace ALVARIO.CredentialManager
{
    internal partial class MainForm : ALVARIOForm
    {
        /// <summary>
        /// The login window this form was opened from; OnClosing shows it again, and its
        /// configuration handler also serves the status bar's reader-status click.
        /// </summary>
        private readonly LoginForm loginForm;
        private ChooseDeviceForm chooseDeviceForm;
        private InfoCardForm infoCardForm;
        private InfoFingerForm infoFingerForm;
        private InfoCertificateForm infoCertificateForm;
        /// <summary>
        /// Reader configuration; InitializeButtons reads the device list stored under
        /// AppTypes.CredentialProvider from it.
        /// </summary>
        private readonly IRDXReaderConfig config;
        /// <summary>
        /// Not readonly: InitializeCredentialsList can replace the network storage with a
        /// StorageLocal when the server is unreachable and auto-switch is allowed. OnClosing
        /// disposes whichever instance is current.
        /// </summary>
        private IStorage storage;
        /// <summary>
        /// Domain, user name and password of the signed-in user. They build the lookup identity,
        /// decide whether a found identifier belongs to this user, and are stamped into new and
        /// restored identifiers.
        /// </summary>
        private readonly NetworkCredential networkCredentials;
        private readonly ALVARIOCredentialIdentity identity;
        /// <summary>
        /// Fingerprint device chosen last in ChooseDeviceForm, passed back as the preselection the
        /// next time; null until a choice is made.
        /// </summary>
        private DeviceIdentity lastSelectedDeviceID;
        /// <summary>
        /// Maps each credential type to its index in the list's LargeImageList. It is rebuilt by
        /// every InitializeCredentialsList call, and a type with no entry falls back to index 0
        /// through TryGetValue's default.
        /// </summary>
        private Dictionary<CredentialTypes, int> credentialTypeImages;
        /// <summary>
        /// Queried for the "Server" module (window title) and for an active license with the
        /// "Login" module (add buttons).
        /// </summary>
        private readonly ILicenseInfo licenseInfo;

        /// <summary>
        /// Holds the post-sign-out info: it is set to "true" on activation, set again by the timer
        /// whenever it is empty, and cleared on closing. Its sign-out device value drives
        /// CardIsInField.
        /// </summary>
        private readonly LoginParams loginParams;
        private Timer loginParamTimer;
        /// <summary>
        /// Milliseconds between checks of the post-sign-out info; the timer callback re-creates the
        /// timer with this delay each time.
        /// </summary>
        private const int LOGIN_PARAM_TIMER_DELAY = 2000;
        private FormActivityMonitor activityMonitor;
        /// <summary>
        /// Inactivity allowance in milliseconds, i.e. 5 minutes, so the Logout button starts at
        /// "5:00".
        /// </summary>
        private const int INACTIVITY_MAX_TIME = 300000;
        /// <summary>
        /// Tick length of the inactivity countdown; the button label is refreshed once per tick.
        /// </summary>
        private const int INACTIVITY_TIMER_DELAY = 1000;
        /// <summary>
        /// Time of the last user activity. ProlongInactivity writes it, and SetLogoutButton reads
        /// it from timer threads to compute what remains.
        /// </summary>
        private DateTime lastActivity;
        private Timer inactivityTimer;

        /// <summary>
        /// Guards the startup in OnActivated, because Activated fires each time the window regains
        /// focus.
        /// </summary>
        private bool activated;
        /// <summary>
        /// Set by OnClosing. OnActivated checks it after loading the list because
        /// InitializeCredentialsList may already have called Close.
        /// </summary>
        private bool closing;

        /// <summary>
        /// InitializeComponent must run before InitializeResources and InitializeButtons, since
        /// both set properties of the designer controls; config must be set before
        /// InitializeButtons reads it.
        /// </summary>
        public MainForm(LoginForm loginForm, NetworkCredential credentials)
        {
            this.storage = CredentialStorage.Storage.GetInstance();
            this.config = new ALVARIOReaderConfig();

            this.loginForm = loginForm;
            this.networkCredentials = credentials;
            loginParams = new LoginParams();
            licenseInfo = new LicenseInfo();
            InitializeComponent();
            //Initialize form
            InitializeResources();

            // Routes the status bar's reader-status click to the login form's configuration
            // handler, so reader setup opens the same way from both windows.
            alvarioStatusBar1.ReaderStatusClick += this.loginForm.ButtonConfiguration_Click;
            InitializeButtons();
            // Initialize User information:
            identity = new ALVARIOCredentialIdentity(credentials.Domain, credentials.UserName);
            labelUser.Text = identity.ToString();
        }

        /// <summary>
        /// Raises the <see cref="E:Activated" /> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs" /> that contains the event data.</param>
        protected override void OnActivated(EventArgs e)
        {
            // Startup work is done here rather than in the constructor so the window is already
            // shown when the blocking storage calls and dialogs run.
            base.OnActivated(e);

            if (!activated)
            {
                activated = true;

                Cursor.Current = Cursors.WaitCursor;

                // Runs the async sync on the thread pool and blocks the UI thread until it
                // completes, so the list loaded next already reflects the merged stores.
                bool result = Task.Run(async () => await IdentifiersSynchronization()).Result;

                Cursor.Current = Cursors.Default;

                //Load identifiers:
                InitializeCredentialsList();
                // InitializeCredentialsList closes the form on load errors or a declined storage
                // switch; returning here keeps timers and the monitor from starting on a closing
                // form.
                if (closing || IsDisposed)
                    return;
                // Called with a null sender to set the initial Edit/Remove visibility; with
                // nothing selected both are hidden.
                ListViewCredentials_SelectedIndexChanged(null, EventArgs.Empty);
                // Synchronize settings with Server...
                Task.Run(() => SettingsSynchronization());

                // bool.TrueString is "True", so the stored value is the lowercase "true".
                loginParams.SetPostSignOutInfo(bool.TrueString.ToLower());

                loginParamTimer?.Dispose();
                loginParamTimer = null;
                // A one-shot timer (period Infinite) whose callback re-creates it, so callbacks
                // never overlap.
                loginParamTimer = new Timer(LoginParamTimer_Ended, null, LOGIN_PARAM_TIMER_DELAY, Timeout.Infinite);

                // start inactivity timer
                ProlongInactivity();
                inactivityTimer = new Timer(InactivityTimer_Ended, null, INACTIVITY_TIMER_DELAY, Timeout.Infinite);

                // Created last, so dialogs shown during startup, such as PasswordChangedForm, run
                // without monitoring; afterwards each activity calls ProlongInactivity.
                activityMonitor = new FormActivityMonitor(this, ProlongInactivity);
            }
        }
        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            //Form:
            Icon = Assets.ALVARIO;
            // Default title; BuildCredentialsList may replace it with a local or network title
            // when the Server module is licensed.
            Text = Global.AppTitleCredential;
            //Buttons:
            buttonAddCard.Text = Buttons.AddCard;
            buttonAddFingerprint.Text = Buttons.AddFingerprint;
            buttonAddCertificate.Text = Buttons.AddCertificate;
            buttonEdit.Text = Buttons.Edit;
            buttonRemove.Text = Buttons.Remove;
            buttonSetPin.Text = Buttons.SetPIN;
            buttonSetting.Text = Buttons.Setting;
            // Formatted with the full allowance, so the label reads "5:00" before the countdown
            // starts.
            buttonLogout.Text = string.Format(Buttons.Logout, GetCurrentInactivityString(INACTIVITY_MAX_TIME));
            buttonBackupRestore.Text = Buttons.BackupRestore;
        }
        /// <summary>
        /// Runs on a thread-pool thread every 2 s until OnClosing disposes the timer. If the
        /// post-sign-out info has been emptied, it is put back to "true"; the timer is then
        /// re-created with the same state.
        /// </summary>
        private void LoginParamTimer_Ended(object state)
        {
            // we only need this one-off, so kill the timer here...
            loginParamTimer?.Dispose();
            loginParamTimer = null;

            if (String.IsNullOrEmpty(loginParams.GetPostSignOutInfo()))
                loginParams.SetPostSignOutInfo(bool.TrueString.ToLower());

            // restart timer...
            loginParamTimer = new System.Threading.Timer(LoginParamTimer_Ended, state, LOGIN_PARAM_TIMER_DELAY, Timeout.Infinite);
        }
        /// <summary>
        /// Each second on a thread-pool thread: SetLogoutButton refreshes the label and returns the
        /// remaining time. A positive value arms the next tick; zero leaves the timer null and
        /// calls Logout.
        /// </summary>
        private void InactivityTimer_Ended(object state)
        {
            inactivityTimer?.Dispose();
            inactivityTimer = null;

            if (SetLogoutButton() > 0)  // re-start timer...
                inactivityTimer = new Timer(InactivityTimer_Ended, null, INACTIVITY_TIMER_DELAY, Timeout.Infinite);
            else
                Logout();
        }
        /// <summary>
        /// Callback for FormActivityMonitor and the startup code; resets the countdown and shows
        /// the full "5:00" again.
        /// </summary>
        private void ProlongInactivity()
        {
            lastActivity = DateTime.Now;
            SetLogoutButton();
        }
        private int SetLogoutButton()
        {
            // Remaining time is the allowance minus the elapsed time. Example: activity 61.5 s ago
            // gives 300000 - 61500 = 238500 ms, shown as 3:58.
            int milliseconds = (int)(INACTIVITY_MAX_TIME - (DateTime.Now - lastActivity).TotalMilliseconds);
            // Clamped so an overdue countdown returns 0, which makes InactivityTimer_Ended log out
            // instead of re-arming.
            if (milliseconds < 0)
                milliseconds = 0;

            SetLogoutButton(milliseconds);

            // The return value is what InactivityTimer_Ended tests to decide between re-arming and
            // logging out.
            return milliseconds;
        }
        private void SetLogoutButton(int milliseconds)
        {
            // Timer callbacks arrive off the UI thread, so the update is marshalled synchronously
            // with Invoke. The empty catch drops failures such as Invoke after the window handle
            // has been destroyed during closing.
            if(this.InvokeRequired)
            {
                try
                {
                    SetLogoutButtonCallback ci = new SetLogoutButtonCallback(SetLogoutButton);
                    Invoke(ci, new object[] { milliseconds });
                }
                catch { };
            }
            else
            {
                buttonLogout.Text = string.Format(Buttons.Logout, GetCurrentInactivityString(milliseconds));
            }
        }
        /// <summary>
        /// Called from the inactivity timer thread; Invoke moves the Close onto the UI thread,
        /// which then runs OnClosing.
        /// </summary>
        private void Logout()
        {
            if (this.InvokeRequired)
            {
                LogoutCallback cl = new LogoutCallback(Logout);
                this.Invoke(cl);
            }
            else
            {
                this.Close();
            }
        }
        private string GetCurrentInactivityString(int milliseconds)
        {
            // Dividing by 1000 gives whole seconds. Integer division truncates: 238,500 becomes
            // 238 s, which is 3 min 58 s. Anything under 1000 ms shows "0:00".
            int seconds = milliseconds / 1000;
            int mm = seconds / 60;
            int ss = seconds % 60;

            // D2 pads the seconds to two digits while minutes are unpadded: 185 s gives "3:05",
            // and the full 300 s gives "5:00".
            return string.Format("{0}:{1:D2}", mm, ss);
        }
        /// <summary>
        /// Initializes the credentials list.
        /// </summary>
        private void InitializeCredentialsList()
        {
            // Called at startup, by RefreshCredentialsList, and recursively after switching to
            // local storage. It rebuilds the images and the type mapping, then reloads all
            // identifiers of the user.
            credentialTypeImages = new Dictionary<CredentialTypes, int>();
            var credentialsImageList = new ImageList
            {
                ImageSize = new Size(32, 32)
            };
            var i = 0;

            // The mapped indices 0, 1, 2 must match the order of the Images.Add calls; reordering
            // one without the other shows the wrong icons.
            credentialTypeImages.Add(CredentialTypes.Card, i++);
            credentialsImageList.Images.Add(Assets.Card);

            credentialTypeImages.Add(CredentialTypes.Finger, i++);
            credentialsImageList.Images.Add(Assets.Finger);

            credentialTypeImages.Add(CredentialTypes.Certificate, i++);
            credentialsImageList.Images.Add(Assets.Certificate);

            listViewCredentials.View = View.LargeIcon;
            listViewCredentials.LargeImageList = credentialsImageList;

            // Removing before adding keeps repeated calls from attaching the same handler twice,
            // which would run Edit twice on a double-click.
            listViewCredentials.SelectedIndexChanged -= ListViewCredentials_SelectedIndexChanged;
            listViewCredentials.SelectedIndexChanged += ListViewCredentials_SelectedIndexChanged;

            listViewCredentials.DoubleClick -= ListViewCredentials_DoubleClick;
            listViewCredentials.DoubleClick += ListViewCredentials_DoubleClick;

            Cursor.Current = Cursors.WaitCursor;
            // Blocks the UI thread on a thread-pool task; the password goes along with the
            // identity for the lookup.
            var result = Task.Run(async () => await storage.GetByIdentityAsync(new ALVARIOCredentialIdentity(networkCredentials), networkCredentials.Password)).Result;
            Cursor.Current = Cursors.Default;

            if (result.Success)
            {
                // The call succeeded but reports the password as invalid. After
                // PasswordChangedForm is shown, the lookup is repeated once; if the password is
                // still invalid the user is logged out.
                if (result.InvalidPassword)
                {
                    PasswordChangedForm dlg = new PasswordChangedForm(networkCredentials);
                    this.ShowActivityMonitoredDialog(dlg);

                    Cursor.Current = Cursors.WaitCursor;
                    result = Task.Run(async () => await storage.GetByIdentityAsync(new ALVARIOCredentialIdentity(networkCredentials), networkCredentials.Password)).Result;
                    Cursor.Current = Cursors.Default;

                    if (result.Success)
                    {
                        if (result.InvalidPassword)
                            ButtonLogout_Click(null, EventArgs.Empty);
                        else if (result.Credentials.Count == 0)
                            BuildCredentialsList(result.Credentials);
                        else
                            BuildCredentialsList(result.Credentials);
                    }
                    else
                    {
                        // After a failed retry the error is shown and the form closes; the closing
                        // flag then stops the rest of OnActivated.
                        MessageBox.Show(result.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Close();
                    }
                }
                else
                    BuildCredentialsList(result.Credentials);
            }
            else if (result.ErrorCode == ServerErrorCodes.SERVER_ERROR_PING
                || result.ErrorCode == ServerErrorCodes.SERVER_ERROR_TIMEOUT)
            {
                StorageConfig config = new StorageConfig();

                if (config.GetStorageAutoSwitch())
                {
                    // On Yes, the method runs again against a new StorageLocal, and that storage
                    // stays in use for the rest of the session; on No the form closes.
                    if (MessageBox.Show(Errors.ConfirmErrorServerAutoSwitch, Errors.ErrorTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        storage = new StorageLocal();
                        InitializeCredentialsList();
                    }
                    else
                        Close();
                }
                else
                {
                    // Without auto-switch, an unreachable server is handled like any other error:
                    // message, then close.
                    MessageBox.Show(result.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                }
            }
            else
            {
                MessageBox.Show(result.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        /// <summary>
        /// Refreshes the credentials list.
        /// </summary>
        private void RefreshCredentialsList()
        {
            // Reloads everything from storage instead of patching items; used after a restore,
            // where many identifiers may have changed.
            InitializeCredentialsList();
        }

        /// <summary>
        /// Builds the credentials list.
        /// </summary>
        /// <param name="credentialsList">The credentials list.</param>
        private void BuildCredentialsList(IList<IRDXCredentialsBase> credentialsList)
        {
            // Each item's Tag holds the identifier's Id as a string; Edit, Remove and
            // GetExistingCredentialNames cast it back to string.
            listViewCredentials.Clear();
            foreach (var credentials in credentialsList)
            {
                credentialTypeImages.TryGetValue(credentials.CredentialType, out int imageIndex);

                var listViewItem = new ListViewItem(credentials.Name, imageIndex)
                {
                    Tag = credentials.Id
                };
                listViewCredentials.Items.Add(listViewItem);
            }

            // The title changes only when the Server module is licensed, showing whether local or
            // network storage is in use; other storage types keep the current title.
            if (licenseInfo.GetModules().Contains("Server"))
            {
                switch (storage.StorageType)
                {
                    case StorageTypes.Local:
                        Text = Global.AppTitleCredentialLocal;
                        break;
                    case StorageTypes.Network:
                        Text = Global.AppTitleCredentialNetwork;
                        break;
                }
            }
        }
        /// <summary>
        /// Listviews the credentials selected index changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void ListViewCredentials_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Remove works on any number of selected items, Edit only on exactly one; e.g. three
            // selected shows Remove and hides Edit.
            var selected = listViewCredentials.SelectedItems.Count;
            if (selected == 0)
            {
                buttonRemove.Visible = false;
                buttonEdit.Visible = false;
            }
            else
            {
                buttonRemove.Visible = true;
                buttonEdit.Visible = (selected == 1);
            }
        }

        /// <summary>
        /// Double-click reuses Edit, which does nothing unless exactly one item is selected.
        /// </summary>
        private void ListViewCredentials_DoubleClick(object sender, EventArgs e)
        {
            ButtonEdit_Click(sender, e);
        }

        /// <summary>
        /// Initializes the buttons.
        /// </summary>
        public void InitializeButtons()
        {
            // Card and fingerprint buttons are reset first; the certificate button keeps its
            // current state, which the designer sets to disabled.
            buttonAddCard.Enabled = false;
            buttonAddFingerprint.Enabled = false;

            // Keyed by the DeviceID string so configuration entries, which store IDs as strings,
            // can be matched; ToDictionary throws on two devices with the same ID string.
            var deviceInfos = DeviceUtils.GetDevices(DeviceTypes.Any).ToDictionary(k => k.DeviceID.ToString(), v => v);
            // When the configuration has no entry or a null list, all Add buttons stay as they
            // are, so the card and fingerprint buttons remain disabled.
            if (config.TryToGet(AppTypes.CredentialProvider, out IList<DeviceConfig> deviceConfigList) && deviceConfigList != null)
            {
                foreach (var deviceConfig in deviceConfigList)
                {
                    // Configured devices that are not present are skipped without a message.
                    if (deviceInfos.TryGetValue(deviceConfig.DeviceID, out IDeviceBase deviceBase))
                    {
                        switch (deviceBase.UsageType)
                        {
                            case DeviceUsageTypes.RfidReader:
                            case DeviceUsageTypes.MifareReader:
                            case DeviceUsageTypes.TcpReader:
                                if (!buttonAddCard.Enabled)
                                    buttonAddCard.Enabled = true;
                                break;

                            case DeviceUsageTypes.FingerprintReader:
                                if (!buttonAddFingerprint.Enabled)
                                    buttonAddFingerprint.Enabled = true;
                                break;

                            case DeviceUsageTypes.SmartcardReader:
                                if (!buttonAddCertificate.Enabled)
                                    buttonAddCertificate.Enabled = true;
                                break;

                            // A combined reader serves both card IDs and certificates, so it
                            // enables both buttons.
                            case DeviceUsageTypes.CombinedMifareSmartcardReader:
                                if (!buttonAddCard.Enabled)
                                    buttonAddCard.Enabled = true;
                                if (!buttonAddCertificate.Enabled)
                                    buttonAddCertificate.Enabled = true;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. With network storage, it merges the local settings into
        /// the network copy and saves that copy if Merge returns true; only when it returns false
        /// is the reverse merge tried, saving the local copy on true.
        /// </summary>
        private async Task SettingsSynchronization()
        {
            var userSettingsResult = await storage.GetUserSettingsAsync(identity);
            var userSettings = CredentialStorage.Mapper.Map(userSettingsResult);

            if (storage.StorageType == StorageTypes.Network)
            {
                // The temporary local store is disposed as soon as the merge is saved.
                using (var storageLocal = new StorageLocal())
                {
                    var userSettingsLocal = CredentialStorage.Mapper.Map(await storageLocal.GetUserSettingsAsync(identity));

                    if (userSettings.Merge(userSettingsLocal))
                        await storage.SaveUserSettingsAsync(identity, userSettings);
                    else if (userSettingsLocal.Merge(userSettings))
                        await storageLocal.SaveUserSettingsAsync(identity, userSettingsLocal);
                }
            }

            // G_PinUse comes from the raw result, while PinHash is read from the mapped and
            // possibly merged settings. A required PIN with no hash set leads to a warning and the
            // PIN dialog.
            if (userSettingsResult.G_PinUse && string.IsNullOrEmpty(userSettings.PinHash))
            {
                MessageBox.Show(Settings.SetPinText, Settings.SetPinTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                OpenPinForm();
            }
        }
        /// <summary>
        /// Returns false without doing anything unless storage is network storage and auto-save is
        /// enabled. Otherwise it synchronizes the user's identifiers between a temporary
        /// StorageLocal and the network storage and returns the result of StorageSync.Synchronize.
        /// </summary>
        private async Task<bool> IdentifiersSynchronization()
        {
            if (storage.StorageType != StorageTypes.Network)
                return false;

            StorageConfig storageConfig = new StorageConfig();

            if (!storageConfig.GetStorageAutoSave())
                return false;

            using (var storageLocal = new StorageLocal())
            {
                ClientSetting clientSetting = new ClientSetting();

                return await StorageSync.Synchronize(
                    new ALVARIOCredentialIdentity(networkCredentials),
                    networkCredentials.Password,
                    clientSetting,
                    storageLocal,
                    storage);
            }
        }
        /// <summary>
        /// Gets the online devices.
        /// </summary>
        /// <param name="usageType">Type of the usage. (Can be multiple)</param>
        /// <returns>IList&lt;IDeviceBase&gt;.</returns>
        private IList<IDeviceBase> GetOnlineDevices(params DeviceUsageTypes[] usageType)
        {
            var list = new List<IDeviceBase>();

            foreach (var deviceInfo in DeviceUtils.GetDevices(DeviceTypes.Any))
            {
                if (usageType.Contains(deviceInfo.UsageType) && deviceInfo.IsConnected())
                    list.Add(deviceInfo);
            }
            return list;
        }

        /// <summary>
        /// Shared callback for both ReaderDialog instances; card data and certificate data are
        /// dispatched by DataType, and any other type is ignored.
        /// </summary>
        private void DataReceived(object sender, DataEventArgs args)
        {
            switch (args.DataType)
            {
                case DataEventArgs.DATA_TYPE_CARD:
                    DataReceivedCard(sender, args);
                    break;

                case DataEventArgs.DATA_TYPE_CERTIFICATE:
                    DataReceivedCertificate(sender, args);
                    break;
            }
        }

        /// <summary>
        /// Used only for new identifiers. On success it appends one list item whose Tag is the Id
        /// returned by storage, then syncs in the background; on failure the list is unchanged.
        /// </summary>
        private void Save(IRDXCredentialsBase alvarioCredentials)
        {
            Cursor.Current = Cursors.WaitCursor;
            var saveResult = Task.Run(async () => await storage.SaveAsync(alvarioCredentials)).Result;
            Cursor.Current = Cursors.Default;

            if (saveResult.Success)
            {
                credentialTypeImages.TryGetValue(alvarioCredentials.CredentialType, out int imageIndex);

                var listViewItem = new ListViewItem(alvarioCredentials.Name, imageIndex)
                {
                    Tag = saveResult.Id
                };
                listViewCredentials.Items.Add(listViewItem);

                Task.Run(() => IdentifiersSynchronization());
            }
            else
                MessageBox.Show(saveResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Turns the read data into a credential ID and looks it up. An ID owned by this user is
        /// only reported. An ID owned by another user proceeds only when the user answers Yes, and
        /// an unknown ID always proceeds to InfoCardForm in create mode.
        /// </summary>
        private void DataReceivedCard(object sender, DataEventArgs args)
        {
            string id = args.Data.ToCredentialId();

            Cursor.Current = Cursors.WaitCursor;
            var getByCardResult = Task.Run(async () => await storage.GetByIdAsync(id, false)).Result;
            Cursor.Current = Cursors.Default;

            if (getByCardResult.Success)
            {
                if (getByCardResult.AlvarioCredentials != null)
                {
                    // Ownership means both domain and user name equal those of the signed-in user.
                    if (getByCardResult.AlvarioCredentials.Domain == networkCredentials.Domain && getByCardResult.AlvarioCredentials.User == networkCredentials.UserName)
                    {
                        MessageBox.Show(Errors.IdAlreadyAssignedByYou, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        if (MessageBox.Show(Errors.IdAlreadyAssigned, Errors.ErrorTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            var existingName = GetExistingCredentialNames();
                            // The new card starts with an empty name and carries the current
                            // user's credentials; the name is entered in InfoCardForm.
                            getByCardResult.AlvarioCredentials = new ALVARIOCredentialsCard(string.Empty, id, networkCredentials);
                            infoCardForm = new InfoCardForm(true, (IRDXCredentialsCard)getByCardResult.AlvarioCredentials, existingName, InfoCardForm_Saved);
                            this.ShowActivityMonitoredDialog(infoCardForm);
                        }
                    }
                }
                else
                {
                    var existingName = GetExistingCredentialNames();
                    getByCardResult.AlvarioCredentials = new ALVARIOCredentialsCard(string.Empty, id, networkCredentials);
                    infoCardForm = new InfoCardForm(true, (IRDXCredentialsCard)getByCardResult.AlvarioCredentials, existingName, InfoCardForm_Saved);
                    this.ShowActivityMonitoredDialog(infoCardForm);
                }
            }
            else
            {
                MessageBox.Show(getByCardResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The info form is closed first so its modal ShowDialog returns before Save touches the
        /// list.
        /// </summary>
        private void InfoCardForm_Saved(object sender, InfoCardEventArgs e)
        {
            infoCardForm.Close();
            Save(e.ALVARIOCredentials);
        }

        /// <summary>
        /// Buttons add card click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonAddCard_Click(object sender, EventArgs e)
        {
            if (!CheckLicenseAndService())
                return;

            // The same usage types that InitializeButtons lets enable Add Card.
            var onlineDevices = GetOnlineDevices(DeviceUsageTypes.RfidReader, DeviceUsageTypes.MifareReader, DeviceUsageTypes.TcpReader, DeviceUsageTypes.CombinedMifareSmartcardReader);
            if (onlineDevices.Count > 0)
            {
                using (var reader = new ReaderDialog(AppTypes.CredentialProvider, ClientTypes.Default, ReaderTypes.CardReaders, DataReceived, new ReaderDialogContent { Title = Labels.ReadCardTitle }))
                {
                    this.ShowActivityMonitoredDialog(reader);
                }
            }
            else
            {
                MessageBox.Show(Errors.ErrorNoCardDeviceConnected, Errors.ErrorNoDeviceConnected, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Buttons add fingerprint click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonAddFingerprint_Click(object sender, EventArgs e)
        {
            if (!CheckLicenseAndService())
                return;

            var onlineDevices = GetOnlineDevices(DeviceUsageTypes.FingerprintReader);
            var c = onlineDevices.Count;

            if (c > 1)
            {
                var list = new Dictionary<DeviceIdentity, string>();
                foreach (var hardwareDevice in onlineDevices)
                {
                    var name = hardwareDevice.Name + " (" + hardwareDevice.GetPortName() + ")";
                    list.Add(hardwareDevice.DeviceID, name);
                }
                // DeviceSelected is the callback; the last choice is passed in as the
                // preselection.
                chooseDeviceForm = new ChooseDeviceForm(list, DeviceSelected, lastSelectedDeviceID);
                this.ShowActivityMonitoredDialog(chooseDeviceForm);
            }
            else if (c > 0)
            {
                // Enrollment addresses the reader by its serial number.
                var id = onlineDevices[0].DeviceID.SerialNumber;
                EnrollFingerprint(id);

            }
            else
            {
                MessageBox.Show(Errors.ErrorNoFingerprintDeviceConnected, Errors.ErrorNoDeviceConnected, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// The device list is read again because the device may have gone away while the chooser
        /// was open. An ID that is no longer listed ends without a message; a listed but
        /// disconnected device gets an error. The choice is remembered in both cases.
        /// </summary>
        private void DeviceSelected(object sender, DeviceEventArgs e)
        {
            chooseDeviceForm.Close();

            var selectedDeviceID = e.DeviceID;

            var deviceInfo = DeviceUtils.GetDevices(DeviceTypes.Any).Where(x => x.DeviceID.Equals(e.DeviceID)).FirstOrDefault();
            if (deviceInfo != null)
            {
                lastSelectedDeviceID = selectedDeviceID;

                if (deviceInfo.IsConnected())
                {
                    EnrollFingerprint(selectedDeviceID.SerialNumber);
                }
                else
                {
                    MessageBox.Show(Errors.SelectedDeviceException, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Captures both cultures before the acquisition component runs and restores them after
        /// RunEnroll. A template is accepted unless it already belongs to another user; one already
        /// stored for this user is allowed again. Failed acquisitions other than
        /// MORPHO_CALLBACK_COMMAND show an error.
        /// </summary>
        private void EnrollFingerprint(string deviceSerialNumber)
        {
            var currentCulture = CultureInfo.CurrentCulture;
            var originalUICulture = CultureInfo.CurrentUICulture;
            var acqComponent = new MorphoAcquisitionComponent(DeviceType.Bio);

            InitAcquisition(deviceSerialNumber, ref acqComponent);
            var fingerResult = acqComponent.RunEnroll();

            // Changing culture back to current, to get rid of foreign scanner language:
            CultureInfo.CurrentCulture = currentCulture;
            CultureInfo.CurrentUICulture = originalUICulture;

            if (fingerResult.Status == ErrorCodes.MORPHO_OK)
            {
                // The Base64 string serves both as the key for the duplicate search and as the
                // stored template.
                var template = Convert.ToBase64String(fingerResult.Template);

                Cursor.Current = Cursors.WaitCursor;
                var getIdByTemplateResult = Task.Run(async () => await storage.GetIdByTemplateAsync(template)).Result;
                Cursor.Current = Cursors.Default;

                if (getIdByTemplateResult.Success)
                {
                    // A null Id means no stored identifier matches this template, so the code goes
                    // straight to the info form.
                    if (getIdByTemplateResult.Id != null)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        var getByIdResult = Task.Run(async () => await storage.GetByIdAsync(getIdByTemplateResult.Id, false)).Result;
                        Cursor.Current = Cursors.Default;

                        if (getByIdResult.Success)
                        {
                            if (getByIdResult.AlvarioCredentials != null)
                            {
                                // Only a match owned by a different domain or user stops
                                // enrollment; if the Id resolves to no identifier, enrollment
                                // continues.
                                if (getByIdResult.AlvarioCredentials.Domain != networkCredentials.Domain || getByIdResult.AlvarioCredentials.User != networkCredentials.UserName)
                                {
                                    MessageBox.Show(Errors.FingerprintAlreadyAssigned, Errors.ErrorTitle);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show(getByIdResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(getIdByTemplateResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                var existingName = GetExistingCredentialNames();
                // Created with an empty name and FingerTypes.Any; the user names it in
                // InfoFingerForm.
                var AlvarioCredentialsFinger = new ALVARIOCredentialsFinger(string.Empty, FingerTypes.Any, template, string.Empty, networkCredentials);
                infoFingerForm = new InfoFingerForm(true, AlvarioCredentialsFinger, existingName, InfoFingerForm_Saved);
                this.ShowActivityMonitoredDialog(infoFingerForm);
            }
            else if (fingerResult.Status != ErrorCodes.MORPHO_CALLBACK_COMMAND)
            {
                MessageBox.Show(Errors.EnrollmentException, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets the acquisition options in order. The two caught exceptions are dropped, so options
        /// set before the throwing line stay, the rest keep their defaults, and enrollment still
        /// runs.
        /// </summary>
        private void InitAcquisition(string deviceSerialNumber, ref MorphoAcquisitionComponent acqComponent)
        {
            try
            {
                // The device string embeds the serial number so the component opens the reader
                // chosen earlier.
                acqComponent.DeviceName = "USB;SerialNumber=" + deviceSerialNumber + ";TYPE=MSO1300-E3L";
                acqComponent.CoderAlgorithm = CoderAlgorithm.ALGO_MORPHO_2;
                acqComponent.TemplateFormat = TemplateFormat.FORMAT_PKCOMP;
                acqComponent.JuvenileMode = false;
                acqComponent.Consolidation = true;
                acqComponent.LiveQualityThreshold = 60;
                acqComponent.RetryAcquisition = true;
                acqComponent.AcceptBadQualityEnrollment = false;
                acqComponent.ShowLiveQualityBar = true;
                acqComponent.ShowLiveQualityThreshold = false;
                acqComponent.Timeout = 15;
                acqComponent.TimeoutQualityCoder = 500;
                acqComponent.ExtSecurityLevel = ExtendedSecurityLevel.EXTSECLEVEL_DISABLED;
                acqComponent.AcquisitionModeStrategy = AcquisitionModeStrategy.ACQMODESTRATEGY_TIMOUT;
                // This sets the component's language, which is why EnrollFingerprint restores the
                // thread cultures afterwards.
                acqComponent.SetCulture("en-US");
            }
            catch (MethodNotImplementedException)
            {
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Closes the finger form before saving, following the same order as InfoCardForm_Saved.
        /// </summary>
        private void InfoFingerForm_Saved(object sender, InfoFingerEventArgs e)
        {
            infoFingerForm.Close();
            Save(e.ALVARIOCredentials);
        }

        /// <summary>
        /// Buttons add certificate click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonAddCertificate_Click(object sender, EventArgs e)
        {
            if (!CheckLicenseAndService())
                return;

            var onlineDevices = GetOnlineDevices(DeviceUsageTypes.SmartcardReader, DeviceUsageTypes.CombinedMifareSmartcardReader);
            var c = onlineDevices.Count;
            if (c > 0)
            {
                using (var reader = new ReaderDialog(AppTypes.CredentialProvider, ClientTypes.Default, ReaderTypes.CertificateReaders, DataReceived, new ReaderDialogContent { Title = Labels.ReadCertTitle }))
                {
                    this.ShowActivityMonitoredDialog(reader);
                }
            }
            else
            {
                MessageBox.Show(Errors.ErrorNoCertificateDeviceConnected, Errors.ErrorNoDeviceConnected, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }

        /// <summary>
        /// The certificate thumbprint serves as the identifier ID. Unlike cards, a certificate
        /// owned by another user is only reported, with no option to continue. For an unknown
        /// thumbprint, the certificate is fetched by thumbprint; if it is not found, no form opens
        /// and no message appears.
        /// </summary>
        private void DataReceivedCertificate(object sender, DataEventArgs args)
        {
            var items = new CertificateItem(args.Data);
            string id = items.Thumbprint;

            Cursor.Current = Cursors.WaitCursor;
            var getByCertificateResult = Task.Run(async () => await storage.GetByIdAsync(id, false)).Result;
            Cursor.Current = Cursors.Default;

            if (getByCertificateResult.Success)
            {
                if (getByCertificateResult.AlvarioCredentials != null)
                {
                    if (getByCertificateResult.AlvarioCredentials.Domain == networkCredentials.Domain && getByCertificateResult.AlvarioCredentials.User == networkCredentials.UserName)
                    {
                        MessageBox.Show(Errors.CertAlreadyAssignedByYou, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show(Errors.CertAlreadyAssigned, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    var existingName = GetExistingCredentialNames();

                    var clientCert = CertificateHelpers.GetCertificate(items.Thumbprint);
                    if (clientCert != null)
                    {
                        // Builds the default name from subject, issuer and validity dates; Replace
                        // removes every "CN=", so "CN=User1, O=Org" becomes "User1, O=Org". Dates
                        // are converted to local time and short date format.
                        string name = string.Format(Labels.DefaultCertificateDescription, clientCert.Subject.Replace("CN=", ""), clientCert.Issuer.Replace("CN=", ""), clientCert.NotBefore.ToLocalTime().ToShortDateString(), clientCert.NotAfter.ToLocalTime().ToShortDateString());

                        getByCertificateResult.AlvarioCredentials = new ALVARIOCredentialsCertificate(name, clientCert.Subject, clientCert.Issuer,
                                clientCert.NotBefore, clientCert.NotAfter, items.KeyNumber, items.PublicKey, items.SignedThumbprint, id, networkCredentials);

                        infoCertificateForm = new InfoCertificateForm(true, (IRDXCredentialsCertificate)getByCertificateResult.AlvarioCredentials, existingName, InfoCertificateForm_Saved);
                        this.ShowActivityMonitoredDialog(infoCertificateForm);
                    }
                }
            }
            else
            {
                MessageBox.Show(getByCertificateResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Closes the certificate form before saving, as the other Saved handlers do.
        /// </summary>
        private void InfoCertificateForm_Saved(object sender, InfoCertificateEventArgs e)
        {
            infoCertificateForm.Close();
            Save(e.ALVARIOCredentials);
        }

        /// <summary>
        /// Buttons edit click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonEdit_Click(object sender, EventArgs e)
        {
            if (listViewCredentials.SelectedItems.Count == 1)
            {
                var item = listViewCredentials.SelectedItems[0];
                // The Tag is the string Id set by BuildCredentialsList or Save.
                string id = (string)item.Tag;
                var existingName = GetExistingCredentialNames(id);

                Cursor.Current = Cursors.WaitCursor;
                var getByIdResult = Task.Run(async () => await storage.GetByIdAsync(id, false)).Result;
                Cursor.Current = Cursors.Default;

                if (getByIdResult.Success)
                {
                    // Card, finger and certificate are the handled types; any other type opens no
                    // form.
                    switch (getByIdResult.AlvarioCredentials.CredentialType)
                    {
                        case CredentialTypes.Card:
                            infoCardForm = new InfoCardForm(false, (IRDXCredentialsCard)getByIdResult.AlvarioCredentials, existingName, InfoCardForm_Edited);
                            this.ShowActivityMonitoredDialog(infoCardForm);
                            break;
                        case CredentialTypes.Finger:
                            infoFingerForm = new InfoFingerForm(false, (IRDXCredentialsFinger)getByIdResult.AlvarioCredentials, existingName, InfoFingerForm_Edited);
                            this.ShowActivityMonitoredDialog(infoFingerForm);
                            break;
                        case CredentialTypes.Certificate:
                            infoCertificateForm = new InfoCertificateForm(false, (IRDXCredentialsCertificate)getByIdResult.AlvarioCredentials, existingName, InfoCertificateForm_Edited);
                            this.ShowActivityMonitoredDialog(infoCertificateForm);
                            break;
                    }
                }
                else
                    MessageBox.Show(getByIdResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Saves the edited card and, on success, updates the selected item's text and image in
        /// place instead of reloading the list. The selection cannot change while the modal form is
        /// open, so SelectedItems[0] is still the edited item.
        /// </summary>
        private void InfoCardForm_Edited(object sender, InfoCardEventArgs e)
        {
            infoCardForm.Close();
            if (listViewCredentials.SelectedItems.Count == 1)
            {
                Cursor.Current = Cursors.WaitCursor;
                var saveResult = Task.Run(async () => await storage.SaveAsync(e.ALVARIOCredentials)).Result;
                Cursor.Current = Cursors.Default;

                if (saveResult.Success)
                {
                    credentialTypeImages.TryGetValue(CredentialTypes.Card, out int imageIndex);

                    listViewCredentials.SelectedItems[0].ImageIndex = imageIndex;
                    listViewCredentials.SelectedItems[0].Text = e.ALVARIOCredentials.Name;

                    Task.Run(() => IdentifiersSynchronization());
                }
                else
                    MessageBox.Show(saveResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same flow as card editing, with the Finger image.
        /// </summary>
        private void InfoFingerForm_Edited(object sender, InfoFingerEventArgs e)
        {
            infoFingerForm.Close();
            if (listViewCredentials.SelectedItems.Count == 1)
            {
                Cursor.Current = Cursors.WaitCursor;
                var saveResult = Task.Run(async () => await storage.SaveAsync(e.ALVARIOCredentials)).Result;
                Cursor.Current = Cursors.Default;

                if (saveResult.Success)
                {
                    credentialTypeImages.TryGetValue(CredentialTypes.Finger, out int imageIndex);

                    listViewCredentials.SelectedItems[0].ImageIndex = imageIndex;
                    listViewCredentials.SelectedItems[0].Text = e.ALVARIOCredentials.Name;

                    Task.Run(() => IdentifiersSynchronization());
                }
                else
                    MessageBox.Show(saveResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same flow as card editing, except that the signed-in user's password is put on the
        /// certificate identifier before it is saved.
        /// </summary>
        private void InfoCertificateForm_Edited(object sender, InfoCertificateEventArgs e)
        {
            infoCertificateForm.Close();
            if (listViewCredentials.SelectedItems.Count == 1)
            {
                Cursor.Current = Cursors.WaitCursor;
                e.ALVARIOCredentials.Password = networkCredentials.Password;
                var saveResult = Task.Run(async () => await storage.SaveAsync(e.ALVARIOCredentials)).Result;
                Cursor.Current = Cursors.Default;

                if (saveResult.Success)
                {
                    credentialTypeImages.TryGetValue(CredentialTypes.Certificate, out int imageIndex);

                    listViewCredentials.SelectedItems[0].ImageIndex = imageIndex;
                    listViewCredentials.SelectedItems[0].Text = e.ALVARIOCredentials.Name;

                    Task.Run(() => IdentifiersSynchronization());
                }
                else
                    MessageBox.Show(saveResult.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Buttons remove click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonRemove_Click(object sender, EventArgs e)
        {
            int c = listViewCredentials.SelectedItems.Count;
            if (c > 0)
            {
                string text;
                if (listViewCredentials.SelectedItems.Count == 1)
                    text = string.Format(Labels.ConfirmRemoveDescriptionS, c);
                else
                    text = string.Format(Labels.ConfirmRemoveDescriptionM, c);

                DialogResult result = MessageBox.Show(text, Labels.ConfirmRemove, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    // Only the last failure's message is kept and shown after the loop; e.g. two
                    // failed deletes produce one message.
                    string errorMsg = null;
                    Cursor.Current = Cursors.WaitCursor;
                    foreach (ListViewItem item in this.listViewCredentials.SelectedItems)
                    {
                        string id = (string)item.Tag;
                        var deleteResult = Task.Run(async () => await storage.DeleteAsync(id)).Result;
                        if (deleteResult.Success)
                        {
                            item.Remove();

                            Task.Run(() => IdentifiersSynchronization());
                        }
                        else
                            errorMsg = deleteResult.Error;
                    }
                    Cursor.Current = Cursors.Default;

                    if (!string.IsNullOrEmpty(errorMsg))
                        MessageBox.Show(errorMsg, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Buttons settings click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonSetting_Click(object sender, EventArgs e)
        {
            var settings = new SettingsForm(storage, identity);
            this.ShowActivityMonitoredDialog(settings);
        }

        /// <summary>
        /// Also reached with Esc, because the designer makes this button the form's CancelButton.
        /// </summary>
        private void ButtonLogout_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ButtonBackupRestore_Click(object sender, EventArgs e)
        {
            BackupRestore();
        }

        private void ButtonSetPin_Click(object sender, EventArgs e)
        {
            OpenPinForm();
        }

        /// <summary>
        /// SettingsSynchronization calls this from a thread-pool thread, so Invoke runs the dialog
        /// on the UI thread and blocks the caller until it closes.
        /// </summary>
        private void OpenPinForm()
        {
            if (this.InvokeRequired)
            {
                OpenPinFormCallback cl = new OpenPinFormCallback(OpenPinForm);
                Invoke(cl);
            }
            else
            {
                var pinForm = new PinForm(storage, identity);
                this.ShowActivityMonitoredDialog(pinForm);
            }
        }

        /// <summary>
        /// Configures the shared export/import dialog. Both callbacks return null when they succeed
        /// and an error text otherwise.
        /// </summary>
        private void BackupRestore()
        {
            using (var dialog = new ALVARIOExportImportForm(new ExportImportFormConfigModel()
            {
                SelectedTab = ExportFormTabs.ExportTab,
                Icon = Assets.ALVARIO,
                FormCaption = Global.AppTitleCredential,
                FormTitle = Labels.BackupRestoreTitle,
                TabExportTitle = Labels.BackupTitle,
                TabImportTitle = Labels.RestoreTitle,
                TabExport = Labels.BackupTab,
                TabImport = Labels.RestoreTab,
                ButtonExport = Buttons.Backup,
                ButtonImport = Buttons.Restore,
                FileFilter = Labels.FileDialogAlvarioBackup + " (*.rib)|*.rib|" + Labels.FileDialogAllFiles + " (*.*)|*.*",
                FileExtension = ALVARIO.CredentialStorage.Configuration.BACKUP_CLIENT_EXTENSION,
                ExportMethod = (file, password) => BackupMethod(file, password),
                ImportMethod = (file, password) => RestoreMethod(file, password)
            }))
            {
                this.ShowActivityMonitoredDialog(dialog);
            }
        }

        /// <summary>
        /// Reads the identifiers again from storage instead of from the list. Domain, user and
        /// password are cleared before export, so a backup carries no account data; on success it
        /// shows the count and returns null.
        /// </summary>
        private string BackupMethod(string file, string password)
        {
            var result = Task.Run(async () => await storage.GetByIdentityAsync(new ALVARIOCredentialIdentity(networkCredentials), networkCredentials.Password)).Result;

            if (result.Success)
            {
                BackupClientV1 backup = new BackupClientV1();

                foreach (IRDXCredentialsBase identifier in result.Credentials)
                {
                    // The objects belong to this fresh query result only, so clearing them does
                    // not affect the list or storage.
                    identifier.Domain = null;
                    identifier.User = null;
                    identifier.Password = null;
                }

                backup.Identifiers = result.Credentials.Select(x => new ALVARIOCredentialsCompat(x)).ToList();

                string error;

                // Export takes the user-entered password and reports failure through the out error
                // text, which is returned to the dialog.
                if (BackupClientV1.Export(backup, file, password, out error))
                {
                    int count = backup.Identifiers.Count();

                    MessageBox.Show(string.Format(Labels.BackupResultSuccess, count), Labels.BackupTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return null;
                }
                else
                {
                    return error;
                }
            }

            return result.Error;
        }

        /// <summary>
        /// Imports the backup and saves its identifiers under the signed-in user, asking how to
        /// treat existing IDs and failures. A null backup returns the import error, and a backup
        /// with no identifiers reports that nothing was restored.
        /// </summary>
        private string RestoreMethod(string file, string password)
        {
            string error;
            BackupClientV1 backup = BackupClientV1.Import(file, password, out error);

            if (backup != null)
            {
                if (backup.Identifiers != null)
                {
                    // askAboutOtherUsers means "ask about identifiers owned by another user". Once
                    // it is false, those items are skipped without a prompt. Either way they are
                    // never saved over the other user's entry.
                    bool askAboutOtherUsers = true;
                    // askOnError means "ask when a lookup or save fails". Once it is false, failures
                    // are passed over silently.
                    bool askOnError = true;
                    // Null means ask for every identifier of this user that already exists. Once
                    // the checkbox is ticked it holds that answer; e.g. Skip with the checkbox
                    // makes it false, so later existing items are skipped silently.
                    bool? overwriteAll = null;
                    // Counts successful saves; zero leads to the "none restored" message with no
                    // list refresh.
                    int restored = 0;

                    foreach (var identifier in backup.Identifiers)
                    {
                        bool update = false;

                        // Backups carry no account data, so every identifier is claimed for the
                        // signed-in user before lookup and save.
                        identifier.Domain = networkCredentials.Domain;
                        identifier.User = networkCredentials.UserName;
                        identifier.Password = networkCredentials.Password;

                        var result = Task.Run(async () => await storage.GetByIdAsync(identifier.Id, false)).Result;

                        if (result.Success)
                        {
                            if (result.AlvarioCredentials != null)
                            {
                                // An existing identifier owned by this user may be overwritten
                                // depending on the prompt or the remembered answer.
                                if (result.AlvarioCredentials.Domain == networkCredentials.Domain && result.AlvarioCredentials.User == networkCredentials.UserName)
                                {
                                    if (!overwriteAll.HasValue)
                                    {
                                        ALVARIOMessageBox dialog = new ALVARIOMessageBox(new ALVARIOMessageBoxContent()
                                        {
                                            Icon = Assets.ALVARIO,
                                            Caption = Labels.RestoreTitle,
                                            Description = string.Format(Labels.RestoreOverwriteText, result.AlvarioCredentials.Name),
                                            Checkbox = Labels.RestoreOverwriteCheckbox,
                                            MiddleButton = Buttons.Overwrite,
                                            RightButton = Buttons.Skip
                                        });

                                        this.ShowActivityMonitoredDialog(dialog);

                                        // Only the Overwrite button sets update; Skip or closing
                                        // the box leaves the item unsaved.
                                        if (dialog.MessageBoxResult == ALVARIOMessageBoxResults.MiddleButton)
                                            update = true;
                                        if (dialog.MessageCheckboxChecked)
                                            overwriteAll = update;

                                        dialog.Dispose();
                                    }
                                    else
                                        update = overwriteAll.Value;
                                }
                                else
                                {
                                    // An identifier owned by another user is never saved, whatever
                                    // the answer; the prompt only chooses between skipping this
                                    // item and cancelling the rest.
                                    if (askAboutOtherUsers)
                                    {
                                        ALVARIOMessageBox dialog = new ALVARIOMessageBox(new ALVARIOMessageBoxContent()
                                        {
                                            Icon = Assets.ALVARIO,
                                            Caption = Labels.RestoreTitle,
                                            Description = string.Format(Labels.RestoreOtherUser, identifier.Name, result.AlvarioCredentials.Domain + "\\" + result.AlvarioCredentials.User),
                                            Checkbox = Labels.RestoreOtherUserCheckbox,
                                            MiddleButton = Buttons.Skip,
                                            RightButton = Buttons.Cancel
                                        });

                                        this.ShowActivityMonitoredDialog(dialog);

                                        if (dialog.MessageBoxResult == ALVARIOMessageBoxResults.MiddleButton)
                                        {
                                            if (dialog.MessageCheckboxChecked)
                                                askAboutOtherUsers = false;

                                            dialog.Dispose();

                                            continue;
                                        }
                                        // Cancel ends the loop, but the items restored so far are
                                        // still counted, refreshed and reported below.
                                        if (dialog.MessageBoxResult == ALVARIOMessageBoxResults.RightButton)
                                        {
                                            dialog.Dispose();

                                            break;
                                        }
                                    }
                                }
                            }
                            else
                                update = true;

                            if (update)
                            {
                                var saveResult = Task.Run(async () => await storage.SaveAsync(identifier)).Result;

                                if (saveResult.Success)
                                {
                                    restored++;
                                }
                                else if (askOnError)
                                {
                                    ALVARIOMessageBox dialog = new ALVARIOMessageBox(new ALVARIOMessageBoxContent()
                                    {
                                        Icon = Assets.ALVARIO,
                                        Caption = Labels.RestoreTitle,
                                        Description = string.Format(Labels.RestoreErrorText, identifier.Name),
                                        Checkbox = Labels.RestoreErrorCheckbox,
                                        MiddleButton = Buttons.Skip,
                                        RightButton = Buttons.Cancel
                                    });

                                    this.ShowActivityMonitoredDialog(dialog);

                                    if (dialog.MessageBoxResult == ALVARIOMessageBoxResults.MiddleButton)
                                    {
                                        if (dialog.MessageCheckboxChecked)
                                            askOnError = false;

                                        dialog.Dispose();

                                        continue;
                                    }
                                    if (dialog.MessageBoxResult == ALVARIOMessageBoxResults.RightButton)
                                    {
                                        dialog.Dispose();

                                        break;
                                    }
                                }
                            }
                        }
                        else if (askOnError)
                        {
                            ALVARIOMessageBox dialog = new ALVARIOMessageBox(new ALVARIOMessageBoxContent()
                            {
                                Icon = Assets.ALVARIO,
                                Caption = Labels.RestoreTitle,
                                Description = string.Format(Labels.RestoreErrorText, identifier.Name),
                                Checkbox = Labels.RestoreErrorCheckbox,
                                MiddleButton = Buttons.Skip,
                                RightButton = Buttons.Cancel
                            });

                            this.ShowActivityMonitoredDialog(dialog);

                            if (dialog.MessageBoxResult == ALVARIOMessageBoxResults.MiddleButton)
                            {
                                if (dialog.MessageCheckboxChecked)
                                    askOnError = false;

                                dialog.Dispose();

                                continue;
                            }
                            if (dialog.MessageBoxResult == ALVARIOMessageBoxResults.RightButton)
                            {
                                dialog.Dispose();

                                break;
                            }
                        }
                    }

                    if (restored == 0)
                    {
                        MessageBox.Show(Labels.RestoreResultNone, Labels.RestoreTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // The list is reloaded in full, a background sync starts, and the count of
                        // restored items is shown.
                        RefreshCredentialsList();

                        Task.Run(() => IdentifiersSynchronization());

                        MessageBox.Show(string.Format(Labels.RestoreResultSuccess, restored), Labels.RestoreTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    // Null tells the dialog the restore finished, even when some items were
                    // skipped.
                    return null;
                }
                else
                {
                    MessageBox.Show(Labels.RestoreResultNone, Labels.RestoreTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return null;
                }
            }

            return error;
        }

        /// <summary>
        /// The license is checked first, and the service only when the license passes, so at most
        /// one warning is shown.
        /// </summary>
        private bool CheckLicenseAndService()
        {
            if (!LicenseActive())
            {
                MessageBox.Show(Errors.LicenseErrorText, Errors.LicenseErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (!ServiceRunning())
            {
                MessageBox.Show(Errors.ServiceErrorText, Errors.ServiceErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether [is license active]: Module "Login"
        /// </summary>
        /// <returns><c>true</c> if [is license active] otherwise, <c>false</c>.</returns>
        private bool LicenseActive()
        {
            var active = licenseInfo.IsLicenseActive();
            if (active)
            {
                active = licenseInfo.GetModules().Contains("Login");
            }
            return active;
        }

        /// <summary>
        /// Determines whether [is service running as service] or as a console.
        /// </summary>
        /// <returns><c>true</c> if [is service running]; otherwise, <c>false</c>.</returns>
        private static bool ServiceRunning()
        {
            return ServiceRunningAsService() || ServiceRunningAsConsole();
        }

        /// <summary>
        /// Determines whether [is service running as service].
        /// </summary>
        /// <returns><c>true</c> if [is service running as service]; otherwise, <c>false</c>.</returns>
        private static bool ServiceRunningAsService()
        {
            var serviceController = new ServiceController("ALVARIO.Reader.Service");
            if (serviceController != null)
            {
                try
                {
                    return serviceController.Status == ServiceControllerStatus.Running;
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether [is service running as console] or as a console.
        /// </summary>
        /// <returns><c>true</c> if [is service running as console]; otherwise, <c>false</c>.</returns>
        private static bool ServiceRunningAsConsole()
        {
            return Process.GetProcessesByName("ALVARIO.Reader.Service").Length > 0;
        }

        /// <summary>
        /// Gets the name of the existing credential.
        /// </summary>
        /// <returns>List.</returns>
        private IList<string> GetExistingCredentialNames(string excludeId = null)
        {
            var existingName = new List<string>();
            foreach (ListViewItem item in listViewCredentials.Items)
            {
                //Check only if editing a identifier, not if creating one
                if (string.IsNullOrEmpty(excludeId) || (string)item.Tag != excludeId)
                    existingName.Add(item.Text);
            }
            return existingName;
        }

        /// <summary>
        /// Attaching the dialog lets activity inside it reset the inactivity countdown; a null
        /// monitor (before OnActivated creates it) shows the dialog unmonitored. ShowDialog
        /// exceptions are dropped, and the dialog is detached in finally even when showing failed.
        /// </summary>
        private void ShowActivityMonitoredDialog(Form form)
        {
            try
            {
                activityMonitor?.AttachForm(form);
                form.ShowDialog();
            }
            catch
            {
            }
            finally
            {
                try
                {
                    activityMonitor?.DetachForm(form);
                }
                catch { };
            }
        }
        /// <summary>
        /// Calls Activate so the Activated event, and with it the startup work in OnActivated,
        /// follows the load.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Activate();
        }
        /// <summary>
        /// True when the post-sign-out device value is null or empty; the timed message box uses it
        /// as its condition.
        /// </summary>
        private bool CardIsInField()
        {
            return (String.IsNullOrEmpty(loginParams.GetPostSignOutDevice()));
        }
        /// <summary>
        /// Marks the form as closing, stops the inactivity timer so no second Logout follows, and
        /// disposes the activity monitor. When a sign-out device is recorded, it waits in a timed
        /// box; then it stops the sign-out timer, clears the sign-out info, disposes storage and
        /// shows the login form again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            closing = true;

            // stop timer...
            inactivityTimer?.Dispose();
            inactivityTimer = null;

            activityMonitor?.Dispose();

            // hack: wait until smart card has been removed...
            if (!CardIsInField())
            {
                // Shown only while CardIsInField is false; the box receives 60 and the
                // CardIsInField check. The sign-out timer keeps running during the wait.
                using (ALVARIOMessageBoxTimed dlg = new ALVARIOMessageBoxTimed(Labels.WarningSignoutTitle, Labels.WarningSignoutText, Buttons.Logout, 60, CardIsInField))
                {
                    dlg.ShowDialog();
                }
            }

            // The timer is disposed before the info is cleared, so a later tick no longer sets the
            // value back to "true".
            loginParamTimer?.Dispose();
            loginParamTimer = null;
            loginParams.ClearPostSignOutInfo();

            storage.Dispose();

            loginForm.WindowState = FormWindowState.Normal;
            loginForm.Show();
        }
        /// <summary>
        /// Disposes the designer container when present, then the base form, which also disposes
        /// the controls it contains.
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
        /// Designer layout. The Add buttons start disabled until InitializeButtons runs, and Edit
        /// and Remove start hidden until something is selected. The texts set here are replaced by
        /// InitializeResources.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonAddCard = new System.Windows.Forms.Button();
            this.listViewCredentials = new System.Windows.Forms.ListView();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.labelUser = new System.Windows.Forms.Label();
            this.buttonLogout = new System.Windows.Forms.Button();
            this.buttonAddFingerprint = new System.Windows.Forms.Button();
            this.buttonEdit = new System.Windows.Forms.Button();
            this.alvarioStatusBar1 = new ALVARIO.Forms.ALVARIOStatusBar();
            this.buttonAddCertificate = new System.Windows.Forms.Button();
            this.buttonSetting = new System.Windows.Forms.Button();
            this.buttonBackupRestore = new System.Windows.Forms.Button();
            this.buttonSetPin = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonAddCard
            // 
            this.buttonAddCard.Enabled = false;
            this.buttonAddCard.Location = new System.Drawing.Point(12, 239);
            this.buttonAddCard.Name = "buttonAddCard";
            this.buttonAddCard.Size = new System.Drawing.Size(120, 30);
            this.buttonAddCard.TabIndex = 2;
            this.buttonAddCard.Text = "Add Card";
            this.buttonAddCard.UseVisualStyleBackColor = true;
            this.buttonAddCard.Click += new System.EventHandler(this.ButtonAddCard_Click);
            // 
            // listViewCredentials
            // 
            this.listViewCredentials.HideSelection = false;
            this.listViewCredentials.Location = new System.Drawing.Point(12, 48);
            this.listViewCredentials.Name = "listViewCredentials";
            this.listViewCredentials.Size = new System.Drawing.Size(702, 185);
            this.listViewCredentials.TabIndex = 1;
            this.listViewCredentials.UseCompatibleStateImageBehavior = false;
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new System.Drawing.Point(595, 239);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(120, 30);
            this.buttonRemove.TabIndex = 6;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Visible = false;
            this.buttonRemove.Click += new System.EventHandler(this.ButtonRemove_Click);
            // 
            // labelUser
            // 
            this.labelUser.AutoSize = true;
            this.labelUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelUser.Location = new System.Drawing.Point(12, 19);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(33, 15);
            this.labelUser.TabIndex = 6;
            this.labelUser.Text = "User";
            // 
            // buttonLogout
            // 
            this.buttonLogout.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonLogout.Location = new System.Drawing.Point(595, 12);
            this.buttonLogout.Name = "buttonLogout";
            this.buttonLogout.Size = new System.Drawing.Size(120, 30);
            this.buttonLogout.TabIndex = 10;
            this.buttonLogout.Text = "Logout";
            this.buttonLogout.UseVisualStyleBackColor = true;
            this.buttonLogout.Click += new System.EventHandler(this.ButtonLogout_Click);
            // 
            // buttonAddFingerprint
            // 
            this.buttonAddFingerprint.Enabled = false;
            this.buttonAddFingerprint.Location = new System.Drawing.Point(138, 239);
            this.buttonAddFingerprint.Name = "buttonAddFingerprint";
            this.buttonAddFingerprint.Size = new System.Drawing.Size(120, 30);
            this.buttonAddFingerprint.TabIndex = 3;
            this.buttonAddFingerprint.Text = "Add Fingerprint";
            this.buttonAddFingerprint.UseVisualStyleBackColor = true;
            this.buttonAddFingerprint.Click += new System.EventHandler(this.ButtonAddFingerprint_Click);
            // 
            // buttonEdit
            // 
            this.buttonEdit.Location = new System.Drawing.Point(469, 239);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new System.Drawing.Size(120, 30);
            this.buttonEdit.TabIndex = 5;
            this.buttonEdit.Text = "Edit";
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Visible = false;
            this.buttonEdit.Click += new System.EventHandler(this.ButtonEdit_Click);
            // 
            // alvarioStatusBar1
            // 
            this.alvarioStatusBar1.BackColor = System.Drawing.SystemColors.Control;
            this.alvarioStatusBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.alvarioStatusBar1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.alvarioStatusBar1.LicenseModule = null;
            this.alvarioStatusBar1.Location = new System.Drawing.Point(0, 275);
            this.alvarioStatusBar1.Name = "alvarioStatusBar1";
            this.alvarioStatusBar1.Padding = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.alvarioStatusBar1.ShowLicenseStatus = true;
            this.alvarioStatusBar1.ShowReaderStatus = true;
            this.alvarioStatusBar1.ShowServiceStatus = true;
            this.alvarioStatusBar1.Size = new System.Drawing.Size(726, 25);
            this.alvarioStatusBar1.TabIndex = 7;
            this.alvarioStatusBar1.Text = "alvarioStatusBar1";
            // 
            // buttonAddCertificate
            // 
            this.buttonAddCertificate.Enabled = false;
            this.buttonAddCertificate.Location = new System.Drawing.Point(264, 239);
            this.buttonAddCertificate.Name = "buttonAddCertificate";
            this.buttonAddCertificate.Size = new System.Drawing.Size(120, 30);
            this.buttonAddCertificate.TabIndex = 4;
            this.buttonAddCertificate.Text = "Add Certificate";
            this.buttonAddCertificate.UseVisualStyleBackColor = true;
            this.buttonAddCertificate.Click += new System.EventHandler(this.ButtonAddCertificate_Click);
            // 
            // buttonSetting
            // 
            this.buttonSetting.Location = new System.Drawing.Point(343, 12);
            this.buttonSetting.Name = "buttonSetting";
            this.buttonSetting.Size = new System.Drawing.Size(120, 30);
            this.buttonSetting.TabIndex = 8;
            this.buttonSetting.Text = "Setting";
            this.buttonSetting.UseVisualStyleBackColor = true;
            this.buttonSetting.Click += new System.EventHandler(this.ButtonSetting_Click);
            // 
            // buttonBackupRestore
            // 
            this.buttonBackupRestore.Location = new System.Drawing.Point(469, 12);
            this.buttonBackupRestore.Name = "buttonBackupRestore";
            this.buttonBackupRestore.Size = new System.Drawing.Size(120, 30);
            this.buttonBackupRestore.TabIndex = 9;
            this.buttonBackupRestore.Text = "Backup / Restore";
            this.buttonBackupRestore.UseVisualStyleBackColor = true;
            this.buttonBackupRestore.Click += new System.EventHandler(this.ButtonBackupRestore_Click);
            // 
            // buttonSetPin
            // 
            this.buttonSetPin.Location = new System.Drawing.Point(218, 12);
            this.buttonSetPin.Name = "buttonSetPin";
            this.buttonSetPin.Size = new System.Drawing.Size(120, 30);
            this.buttonSetPin.TabIndex = 7;
            this.buttonSetPin.Text = "Set PIN";
            this.buttonSetPin.UseVisualStyleBackColor = true;
            this.buttonSetPin.Click += new System.EventHandler(this.ButtonSetPin_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonLogout;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(726, 300);
            this.Controls.Add(this.buttonSetPin);
            this.Controls.Add(this.buttonBackupRestore);
            this.Controls.Add(this.buttonSetting);
            this.Controls.Add(this.buttonAddCertificate);
            this.Controls.Add(this.alvarioStatusBar1);
            this.Controls.Add(this.buttonEdit);
            this.Controls.Add(this.buttonAddFingerprint);
            this.Controls.Add(this.buttonLogout);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.listViewCredentials);
            this.Controls.Add(this.buttonAddCard);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = Assets.ALVARIO;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "ALVARIO Credential Manager";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private delegate void SetDataReceivedCallback(DataEventArgs data);

        /// <summary>
        /// Delegates used with Invoke to move Logout, the logout label update and the PIN dialog
        /// from background threads onto the UI thread.
        /// </summary>
        private delegate void LogoutCallback();
        private delegate void SetLogoutButtonCallback(int milliseconds);

        private delegate void OpenPinFormCallback();

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonAddCard;
        private System.Windows.Forms.ListView listViewCredentials;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Label labelUser;
        private System.Windows.Forms.Button buttonLogout;
        private System.Windows.Forms.Button buttonAddFingerprint;
        private System.Windows.Forms.Button buttonEdit;
        private ALVARIOStatusBar alvarioStatusBar1;
        private System.Windows.Forms.Button buttonAddCertificate;
        private System.Windows.Forms.Button buttonSetting;
        private System.Windows.Forms.Button buttonBackupRestore;
        private System.Windows.Forms.Button buttonSetPin;
    }
}
