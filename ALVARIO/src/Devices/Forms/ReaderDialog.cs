/*
 * Shows a prompt that waits for the user to present a card, a fingerprint or a smart card on a
 * configured reader, hands the result to the caller through onDataReceived and then closes. A
 * one-second WinForms timer re-reads configuration and device presence, redraws the picture and
 * description only when the computed DevicesStatus changes, and keeps RD3/RD5 readers blinking
 * through TurnOnReaderNotification. Smart-card status events fill a locked list of readers that
 * hold a card. A two-second one-shot timer then loads the card's certificates into a combo box,
 * and Confirm checks the PIN on the card and the certificate chain locally. Work that can run off
 * the UI thread reaches controls only through methods that re-invoke themselves with Invoke.
 */
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Helpers;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Reader.Shared.ReaderOperations;
using ALVARIO.Reader.Shared.Request;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Response;
using ALVARIO.Reader.Shared.Responses;
using ALVARIO.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;

namespace ALVARIO.Devices.Forms
{
    /// <summary>
    /// Lifetime: the constructor wires up the reader client and starts polling. Every way of
    /// leaving runs OnFormClosing, which stops the timers, switches off blinking and disposes the
    /// client. The ways of leaving are received data, Cancel, an error box opened with close set,
    /// and card removal.
    /// </summary>
    internal class ReaderDialog : ALVARIOForm
    {
        /// <summary>
        /// The three type fields are fixed for the dialog's life. appType selects the device
        /// configuration, readerType selects which device types and events count, and clientType is
        /// used only to create the client.
        /// </summary>
        private readonly AppTypes appType;
        private readonly ClientTypes clientType;
        private readonly ReaderTypes readerType;
        /// <summary>
        /// Caller-supplied texts and icon. A null value is replaced with defaults in
        /// InitializeContent, and GetDescription reads its Resources for per-caller overrides.
        /// </summary>
        private ReaderDialogContent content;

        /// <summary>
        /// Owned by the dialog. It is created in the constructor and unsubscribed and disposed in
        /// OnFormClosing.
        /// </summary>
        private readonly IRDXReaderClient ALVARIOReader;
        private readonly IRDXReaderConfig ALVARIOConfig;

        /// <summary>
        /// Polling timer. DEVICES_TIMER_DELAY is also the unit that the notification timer's
        /// interval is multiplied by.
        /// </summary>
        private System.Windows.Forms.Timer devicesTimer;
        private const int DEVICES_TIMER_DELAY = 1000;

        /// <summary>
        /// Baseline height of the description label. UpdateControlsPositions moves the lower
        /// controls by the label's difference from this value.
        /// </summary>
        private const int DEFAULT_DESCRIPTION_HEIGHT = 20;
        /// <summary>
        /// These three layout positions are captured in InitializeContent with the certificate form
        /// hidden. All later repositioning is relative to them.
        /// </summary>
        private int initialButtonPosition;
        private int initialFormHeight;
        private int initialCertificateFormPosition;
        /// <summary>
        /// Vertical space taken by the combo box, password box and Confirm button. It is subtracted
        /// at start-up and added back whenever certificates are shown.
        /// </summary>
        private const int CERTIFICATE_FORM_HEIGHT = 100;

        /// <summary>
        /// Last status drawn. UpdateStatus compares the new status against it so the picture is
        /// redrawn only on change.
        /// </summary>
        private DevicesStatus devicesStatus = new DevicesStatus();
        private System.Windows.Forms.Timer notificationTimer;
        private const int NOTIFICATION_CYCLE_LENGTH = 300;
        /// <summary>
        /// Readers that were sent the blink command and have not been switched off.
        /// DevicesTimer_Tick compares against this list, and TurnOffReaderNotification sends the
        /// stop command to the readers in it.
        /// </summary>
        private IList<IDeviceBase> notifyingDevices = new List<IDeviceBase>();
        /// <summary>
        /// Reply status of each reader in the current notification round, starting at None. It is
        /// replaced by a new dictionary on every TurnOnReaderNotification call.
        /// </summary>
        private IDictionary<DeviceIdentity, ResponseStatus> devicesToNotify;

        /// <summary>
        /// Keeps the cannot-open message to a single showing for the dialog's lifetime.
        /// </summary>
        private bool occupiedBoxShowed;
        /// <summary>
        /// The list holds the IDs of smart-card readers that currently hold a card, in insertion
        /// order. The first entry is the reader used for loading and verifying. Status events write
        /// to it and the thread-pool timer callback reads it, so every access goes through this
        /// lock.
        /// </summary>
        private readonly ReaderWriterLockSlim smartCardDeviceIDsInFieldLock = new ReaderWriterLockSlim();
        private List<string> smartCardDeviceIDsInField = new List<string>();

        /// <summary>
        /// Flags that choose the smart-card description text in GetDescription. Loading is set
        /// while the two-second timer runs and the certificate request is pending. Verifying is set
        /// while a PIN check is pending.
        /// </summary>
        private bool isSmartCardLoading;
        private bool isSmartCardVerifying;
        /// <summary>
        /// Certificates read from the card. Null means none are loaded, and any change is followed
        /// by a forced UpdateStatus so that the form and text follow.
        /// </summary>
        private List<CertificateItem> certificates = null;

        /// <summary>
        /// One-shot System.Threading.Timer. It is restarted on every smart-card event, so
        /// certificates load only after events have stopped for LOAD_CERTIFICATE_DELAY
        /// milliseconds.
        /// </summary>
        private System.Threading.Timer loadCertificateTimer;
        private const int LOAD_CERTIFICATE_DELAY = 2000;

        /// <summary>
        /// Caller's handler. It is raised once with a null sender just before the dialog closes.
        /// </summary>
        private event EventHandler<DataEventArgs> onDataReceived;

        /// <summary>
        /// When set, removing a card that had been seen in a reader closes the dialog.
        /// </summary>
        public bool CloseOnOutFieldSmartcard { get; set; }

        /// <summary>
        /// InitializeComponent must run before Init, because InitializeContent reads the designer
        /// positions of the controls. The client must exist before Init, because Init sends blink
        /// and in-field commands through it.
        /// </summary>
        public ReaderDialog(AppTypes appType, ClientTypes clientType, ReaderTypes readerType, EventHandler<DataEventArgs> onDataReceived, ReaderDialogContent content = null)
        {
            this.appType = appType;
            this.clientType = clientType;
            this.readerType = readerType;
            this.content = content;

            this.onDataReceived = onDataReceived;

            InitializeComponent();
            InitializeResources();

#pragma warning disable CA2000

            // The client is disposed in OnFormClosing, which is why the analyzer warning about
            // objects leaving scope undisposed is silenced around this creation.
            ALVARIOReader = ALVARIOReaderClientFactory.Instance(this.appType, this.clientType, this.readerType, ".");
            ALVARIOReader.DataReceived += ALVARIOReader_DataReceived;
            ALVARIOReader.StatusReceived += ALVARIOReader_StatusReceived;

#pragma warning restore CA2000

            ALVARIOConfig = new ALVARIOReaderConfig();
            // When TryToUpdateDefaultAppTypeDevices reports an update, RefreshConfig is sent with
            // no data and no reply handler. DevicesTimer_Tick repeats the same check every second.
            if (ALVARIOConfig.TryToUpdateDefaultAppTypeDevices(AppTypes.CredentialProvider))
            {
                ALVARIOReader.SendCommand(Commands.RefreshConfig, null, null);
            }

            Init();
        }

        private void Init()
        {
            // Order matters. InitializeContent records the base layout that UpdateStatus builds
            // on. The first notification round also runs before the timer starts, so the first
            // tick compares against a filled notifyingDevices list.
            InitializeContent();
            TurnOnReaderNotification();
            UpdateStatus();
            StartDevicesTimer();

            // The startup probe runs only for reader types whose status events
            // ALVARIOReader_StatusReceived accepts.
            if (readerType == ReaderTypes.All || readerType == ReaderTypes.CertificateReaders)
            {
                CheckInField();
            }
        }

        //basic purpose here is to find devices for readerType
        private IList<DeviceTypes> GetDeviceTypes()
        {
            List<DeviceTypes> filteredTypes = new List<DeviceTypes>();

            // Example: CertificateReaders yields seven types. OMNIKEY_5422 is in both the
            // CardReaders and CertificateReaders lists, so a card-only dialog also lists that
            // reader. Any other reader type gives a single None entry, which is passed on as is.
            switch (readerType)
            {
                case ReaderTypes.All:
                    filteredTypes.Add(DeviceTypes.Any);
                    filteredTypes.Add(DeviceTypes.RRD5);
                    filteredTypes.Add(DeviceTypes.EDK5X);
                    break;
                case ReaderTypes.CardReaders:
                    filteredTypes.Add(DeviceTypes.RD3);
                    filteredTypes.Add(DeviceTypes.RD5);
                    filteredTypes.Add(DeviceTypes.CTA05);
                    filteredTypes.Add(DeviceTypes.OMNIKEY_5x21);
                    filteredTypes.Add(DeviceTypes.SCL3711);
                    filteredTypes.Add(DeviceTypes.ACR122U);
                    filteredTypes.Add(DeviceTypes.ACR1281U);
                    filteredTypes.Add(DeviceTypes.OMNIKEY_5422);
                    break;
                case ReaderTypes.FingerprintReaders:
                    filteredTypes.Add(DeviceTypes.RD3F);
                    filteredTypes.Add(DeviceTypes.RD3F2);
                    filteredTypes.Add(DeviceTypes.RD3F3);
                    break;
                case ReaderTypes.CertificateReaders:
                    filteredTypes.Add(DeviceTypes.AXAGON);
                    filteredTypes.Add(DeviceTypes.DELL_KB813);
                    filteredTypes.Add(DeviceTypes.OMNIKEY_5422);
                    filteredTypes.Add(DeviceTypes.OMNIKEY_3121);
                    filteredTypes.Add(DeviceTypes.GEMALTO_CT30);
                    filteredTypes.Add(DeviceTypes.AKASA);
                    filteredTypes.Add(DeviceTypes.GENERIC);
                    break;
                default:
                    filteredTypes.Add(DeviceTypes.None);
                    break;
            }

            return filteredTypes;
        }

        //returns devices for readerType keyed by device ID
        private IDictionary<string, IDeviceBase> GetDevices()
        {
            // Keys are DeviceID strings, matched later against DeviceConfig.DeviceID and
            // status-event IDs. ToDictionary throws if two devices produce the same ID string.
            // Callers query the devices again each time rather than caching them.
            return DeviceUtils.GetDevices(GetDeviceTypes().ToArray()).ToDictionary(k => k.DeviceID.ToString(), v => v);
        }

        //returns devices configurations for appType
        private IList<DeviceConfig> GetDevicesConfigurations()
        {
            // The Boolean result is not checked. Callers treat a null list the same as no
            // configuration.
            ALVARIOConfig.TryToGet(appType, out IList<DeviceConfig> devicesConfigurations);
            return devicesConfigurations;
        }

        private void InitializeResources()
        {
            buttonCancel.Text = Resources.Buttons.Cancel;
            buttonConfirm.Text = Resources.Buttons.Confirm;
            // The colon is appended here rather than taken from the resource string.
            labelPassword.Text = Resources.ReaderDialog.LabelPassword + ":";
        }

        //setting management of reader dialog
        private void InitializeContent()
        {
            // Without caller content, the title and subtitle are empty, so both labels below are
            // hidden and the layout collapses upward.
            if (content == null)
            {
                content = new ReaderDialogContent()
                {
                    Title = string.Empty,
                    Subtitle = string.Empty,
                    Icon = Resources.Assets.ALVARIO,
                    Caption = "ALVARIO"
                };
            }

            // Positions start from the designer layout. The Cancel button top and the form height
            // start CERTIFICATE_FORM_HEIGHT shorter, which is the layout with the certificate form
            // hidden. For example, Cancel at 391 in the designer becomes 391 - 100 = 291.
            int titleTop = labelTitle.Top;
            int subtitleTop = labelSubtitle.Top;
            int pictureTop = pictureBoxReader.Top;
            int descriptionTop = labelDescription.Top;
            int certificateFormTop = comboBoxCertificates.Top;
            int buttonTop = buttonCancel.Top - CERTIFICATE_FORM_HEIGHT;
            int formHeight = Height - CERTIFICATE_FORM_HEIGHT;

            if (content.Icon != null)
            {
                this.Icon = content.Icon;
                this.ShowIcon = true;
            }
            else
            {
                this.ShowIcon = false;
            }

            if (!string.IsNullOrEmpty(content.Caption))
            {
                this.Text = content.Caption;
            }
            else
            {
                this.Text = string.Empty;
            }

            if (!string.IsNullOrEmpty(content.Title))
            {
                labelTitle.Text = content.Title;
            }
            else
            {
                // A hidden title frees the gap between the title and subtitle tops, which is 36 -
                // 15 = 21 with designer values. Every lower control and the form height move up by
                // that gap, so Cancel then sits at 291 - 21 = 270.
                labelTitle.Visible = false;
                int titleHeight = subtitleTop - titleTop;
                subtitleTop -= titleHeight;
                pictureTop -= titleHeight;
                descriptionTop -= titleHeight;
                buttonTop -= titleHeight;
                formHeight -= titleHeight;
                certificateFormTop -= titleHeight;
            }

            if (!string.IsNullOrEmpty(content.Subtitle))
            {
                labelSubtitle.Text = content.Subtitle;
            }
            else
            {
                // The subtitle collapses the same way. Its gap is the picture top minus the
                // subtitle top, 64 - 36 = 28 with designer values. The gap is unchanged if the
                // title was already removed, because both tops moved by the same 21.
                labelSubtitle.Visible = false;
                int subtitleHeight = pictureTop - subtitleTop;
                pictureTop -= subtitleHeight;
                descriptionTop -= subtitleHeight;
                buttonTop -= subtitleHeight;
                formHeight -= subtitleHeight;
                certificateFormTop -= subtitleHeight;
            }

            pictureBoxReader.Top = pictureTop;

            labelDescription.Text = string.Empty;
            labelDescription.Top = descriptionTop;

            buttonCancel.Top = buttonTop;
            Height = formHeight;

            // These baselines are assigned only here and are never recomputed, so the later layout
            // depends on this first pass.
            initialButtonPosition = buttonTop;
            initialFormHeight = formHeight;
            initialCertificateFormPosition = certificateFormTop;

            // The initial picture and text come from the empty DevicesStatus field. The
            // UpdateStatus call in Init redraws only if the real status differs.
            pictureBoxReader.Image = GetPicture(devicesStatus);
            labelDescription.Text = GetDescription(devicesStatus);

            // Pressing Enter in the password box runs the same path as the Confirm button.
            // InitializeContent runs once, so the handler is attached once.
            textBoxPassword.KeyDown += TextBoxPassword_KeyDown;

            UpdateControlsPositions();
        }

        //final repositioning of form and positions of controls
        private void UpdateControlsPositions()
        {
            // diff is how far the auto-sizing description label departs from the 20-pixel
            // baseline. The designer limits the label to between 16 and 98 pixels high. Example: a
            // one-line label of 16 gives -4, which pulls the controls below up by 4. A label grown
            // to 46 gives 26.
            int diff = labelDescription.Height - DEFAULT_DESCRIPTION_HEIGHT;
            int increaseHeight = 0;

            if (certificates != null && certificates.Count > 0)
            {
                // The offsets 25, 40 and 68 reproduce the designer spacing of the password label,
                // password box and Confirm button under the combo box (290, 315, 330 and 358).
                int certPos = initialCertificateFormPosition + diff;
                comboBoxCertificates.Top = certPos;
                labelPassword.Top = certPos + 25;
                textBoxPassword.Top = certPos + 40;
                buttonConfirm.Top = certPos + 68;
                increaseHeight = CERTIFICATE_FORM_HEIGHT;
            }

            // With certificates shown and the default layout, Cancel lands at 291 + diff + 100 =
            // 391 + diff. That is its designer position, moved by the label's growth.
            int buttonPosition = initialButtonPosition + diff + increaseHeight;
            int formHeight = initialFormHeight + diff + increaseHeight;

            buttonCancel.Top = buttonPosition;
            Height = formHeight;
        }

        private void StartDevicesTimer()
        {
            // A WinForms timer ticks on the UI thread, so DevicesTimer_Tick may touch controls
            // without Invoke.
            devicesTimer = new System.Windows.Forms.Timer
            {
                Interval = DEVICES_TIMER_DELAY,
            };
            devicesTimer.Tick += DevicesTimer_Tick;
            devicesTimer.Start();
        }

        private void StopDevicesTimer()
        {
            // Can be called repeatedly, because after the first call the field is null and both
            // null-conditional calls do nothing. FireDataReceivedCallback and OnFormClosing both
            // call it for the same dialog.
            devicesTimer?.Stop();
            devicesTimer?.Dispose();
            devicesTimer = null;
        }

        private void DevicesTimer_Tick(object sender, EventArgs e)
        {
            // Same configuration refresh as in the constructor, repeated every second.
            if (ALVARIOConfig.TryToUpdateDefaultAppTypeDevices(AppTypes.CredentialProvider))
            {
                ALVARIOReader.SendCommand(Commands.RefreshConfig, null, null);
            }

#pragma warning disable IDE0007

            //turn on notification for first occurrence of the device
            IList<IDeviceBase> currentDevicesToNotify = GetNotificationDevices();
            // Starts a new notification round when the set of connected RD3/RD5 readers differs
            // from notifyingDevices, either in count or because a current ID is missing from it.
            // Example: notifying {A}, now {A, B}; the counts differ, and the call blinks only B
            // because A is already listed. If A disappears, the call blinks nothing but shrinks
            // notifyingDevices to the current list.
            if (currentDevicesToNotify.Count != notifyingDevices.Count ||
                currentDevicesToNotify.Where(x => !notifyingDevices.Where(z => z.DeviceID.ToString() == x.DeviceID.ToString()).Any()).Any())
            {
                TurnOnReaderNotification();
            }

#pragma warning restore IDE0007

            UpdateStatus();
        }

        //function for managing updates of DevicesStatus in the form
        private void UpdateStatus(bool force = false)
        {
            // A caller off the UI thread re-enters this method on it through Invoke, which blocks
            // that caller until the redraw finishes.
            if (InvokeRequired)
            {
                UpdateStatusCallback d = new UpdateStatusCallback(UpdateStatus);
                Invoke(d, new object[] { force });
                return;
            }

            DevicesStatus devicesStatusNew = GetDevicesStatus();
            // Status types that readerType did not ask for are forced to disconnected, so they
            // cannot choose the picture or the text. The fingerprint status is never masked.
            if (readerType != ReaderTypes.CertificateReaders && readerType != ReaderTypes.All)
            {
                //ignore this device status
                devicesStatusNew.CertificateDevice.Connected = false;
            }

            if (readerType != ReaderTypes.CardReaders && readerType != ReaderTypes.All)
            {
                //ignore this device status
                devicesStatusNew.CardDevice.Connected = false;
            }

            //only if there is a change in indication, it will redraw the icon
            if (force || !devicesStatus.Equals(devicesStatusNew))
            {
                pictureBoxReader.Image = GetPicture(devicesStatusNew);
                labelDescription.Text = GetDescription(devicesStatusNew);
                devicesStatus = devicesStatusNew;

                // UpdateControlsPositions comes after the new description text, because the
                // label's resulting height decides every offset.
                UpdateCertificateForm();
                UpdateControlsPositions();
            }
        }

        //checking of certificate readers to see whether there is already a smart card in them
        private void CheckInField()
        {
            // Startup probe: asks each connected certificate reader whether a card is already
            // present, so a card inserted before the dialog opened is picked up. The list repeats
            // the CertificateReaders types from GetDeviceTypes.
            foreach (var device in DeviceUtils.GetDevices(DeviceTypes.AXAGON, DeviceTypes.DELL_KB813, DeviceTypes.OMNIKEY_5422, DeviceTypes.OMNIKEY_3121, DeviceTypes.GEMALTO_CT30, DeviceTypes.AKASA, DeviceTypes.GENERIC))
            {
                if (device.IsConnected())
                {
                    var request = new SendDataIsInFieldRequest();
                    var commandRequest = new CommandSendDataRequest(device.DeviceID.ToString(), request.SerializeAsByteArray(), true);

                    // Each reply becomes a synthetic status event fed to
                    // ALVARIOReader_StatusReceived with a null sender, so insertion tracking and
                    // certificate loading follow one path. Failed replies are ignored.
                    ALVARIOReader.SendCommand(Commands.SendDataToReader, commandRequest.SerializeAsByteArray(), response =>
                    {
                        var commandResponse = new CommandSendDataResponse(response);
                        if (commandResponse.Status == ResponseStatus.Success)
                        {
                            var sendDataResponse = new SendDataIsInFieldResponse(commandResponse.Data);

                            var deviceID = commandResponse.DeviceID;
                            if (sendDataResponse.IsInFieldSmartcard)
                            {
                                var status = new StatusEventArgs(deviceID, (byte)StatusEventTypes.InFieldSmartcard);
                                ALVARIOReader_StatusReceived(null, status);
                            }
                            else
                            {
                                var status = new StatusEventArgs(deviceID, (byte)StatusEventTypes.OutFieldSmartcard);
                                ALVARIOReader_StatusReceived(null, status);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Asks the reader for the card's certificate list. On success the list is stored and the
        /// forced UpdateStatus builds the certificate form. On failure the list is cleared and an
        /// error box is shown that leaves the dialog open.
        /// </summary>
        private void LoadCertificates(string deviceID)
        {
            // Clearing the verifying flag keeps GetDescription from showing a stale verifying text
            // while new certificates arrive.
            isSmartCardVerifying = false;

            var request = new SendDataGetCertificatesRequest();
            var commandRequest = new CommandSendDataRequest(deviceID, request.SerializeAsByteArray(), true);

            ALVARIOReader.SendCommand(Commands.SendDataToReader, commandRequest.SerializeAsByteArray(), response =>
            {
                var commandResponse = new CommandSendDataResponse(response);
                if (commandResponse.Status == ResponseStatus.Success)
                {
                    var sendDataResponse = new SendDataGetCertificatesResponse(commandResponse.Data);
                    certificates = sendDataResponse.Certificates;
                    isSmartCardLoading = false;
                    UpdateStatus(true);
                }
                else
                {
                    certificates = null;
                    isSmartCardLoading = false;
                    UpdateStatus(true);

                    ShowMessageBox(Resources.DevicesStatus.DeviceError, Resources.DevicesStatus.DeviceErrorCannotReadCert + "\n\n" + commandResponse.Error, MessageBoxIcon.Error);
                }
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread once two seconds pass without a further smart-card event.
        /// It loads certificates from the first reader in the list only, read under the lock, and
        /// does nothing if the card has been removed meanwhile.
        /// </summary>
        private void LoadCertificateTimer_Ended(object state)
        {
            // The timer was created with period Timeout.Infinite and fires once, so it is
            // discarded here.
            loadCertificateTimer?.Dispose();
            loadCertificateTimer = null;

            string deviceID = null;
            smartCardDeviceIDsInFieldLock.EnterReadLock();
            try
            {
                if (smartCardDeviceIDsInField.Count > 0)
                {
                    deviceID = smartCardDeviceIDsInField.First();
                }
            }
            finally
            {
                smartCardDeviceIDsInFieldLock.ExitReadLock();
            }

            if (!string.IsNullOrEmpty(deviceID))
            {
                LoadCertificates(deviceID);
            }
        }

        //forms a dialog using multiple options
        private bool UpdateCertificateForm()
        {
            // The form is shown only when at least one loaded certificate is found by thumbprint
            // through CertificateHelpers and is valid on today's date. The return value tells
            // whether the form is shown.
            if (certificates != null && certificates.Count > 0)
            {
                comboBoxCertificates.Items.Clear();
                textBoxPassword.Text = string.Empty;

                var certificatesDict = CertificateHelpers.GetCertificatesByThumbprint(certificates.Select(x => x.Thumbprint).ToList());
                foreach (var item in certificates)
                {
                    // Example: a certificate whose NotAfter is before today, or whose thumbprint
                    // is missing from the lookup, is left out. The CN= prefixes are removed from
                    // subject and issuer for display.
                    if (certificatesDict.TryGetValue(item.Thumbprint, out X509Certificate2 cert) && cert.NotBefore <= DateTime.Today && DateTime.Today <= cert.NotAfter)
                    {
                        var certInfo = string.Format(Resources.ReaderDialog.CertItem, cert.Subject.Replace("CN=", ""), cert.Issuer.Replace("CN=", ""), cert.NotBefore.ToShortDateString(), cert.NotAfter.ToShortDateString());
                        comboBoxCertificates.Items.Add(new ComboBoxItem(certInfo, item));
                    }
                }

                if (comboBoxCertificates.Items.Count > 0)
                {
                    // Selecting index 0 gives ButtonConfirm_Click a selected item. Focusing the
                    // password box lets the user type the PIN straight away.
                    comboBoxCertificates.SelectedIndex = 0;
                    comboBoxCertificates.DropDownWidth = GetDropDownWidth(comboBoxCertificates);
                    comboBoxCertificates.Visible = true;
                    labelPassword.Visible = true;
                    textBoxPassword.Visible = true;
                    buttonConfirm.Visible = true;
                    textBoxPassword.Focus();
                    return true;
                }
                else
                {
                    // No usable certificate remains, so the list is dropped. The forced
                    // UpdateStatus reruns this method with certificates null, which takes the hide
                    // branch below and returns. The recursion therefore stops after one level, and
                    // the description shows not-found.
                    comboBoxCertificates.Items.Clear();
                    textBoxPassword.Text = string.Empty;
                    comboBoxCertificates.Visible = false;
                    labelPassword.Visible = false;
                    textBoxPassword.Visible = false;
                    buttonConfirm.Visible = false;

                    certificates = null;
                    isSmartCardLoading = false;
                    UpdateStatus(true);
                    return false;
                }
            }

            // No certificates are loaded, so the form is hidden and any typed PIN is cleared.
            comboBoxCertificates.Items.Clear();
            textBoxPassword.Text = string.Empty;
            comboBoxCertificates.Visible = false;
            labelPassword.Visible = false;
            textBoxPassword.Visible = false;
            buttonConfirm.Visible = false;
            return false;
        }

        /// <summary>
        /// Priority runs from top to bottom. First comes no configuration, then a card in a reader,
        /// then combinations of connected devices, then combinations that are merely found, then no
        /// device. Each text outside the card branch uses the matching non-empty string from
        /// content.Resources and otherwise falls back to the built-in resource.
        /// </summary>
        private string GetDescription(DevicesStatus status)
        {
            IList<DeviceConfig> configs = GetDevicesConfigurations();
            if (configs == null || configs.Count == 0)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.NoDeviceConfigured;
                }
                else if (string.IsNullOrEmpty(content.Resources.NoDeviceConfigured))
                {
                    return Resources.DevicesStatus.NoDeviceConfigured;
                }

                return content.Resources.NoDeviceConfigured;
            }

            bool inFieldSmartcard = false;
            smartCardDeviceIDsInFieldLock.EnterReadLock();
            try
            {
                // Read under the lock, because status events change the list from other threads.
                inFieldSmartcard = smartCardDeviceIDsInField.Count > 0;
            }
            finally
            {
                smartCardDeviceIDsInFieldLock.ExitReadLock();
            }

            // Example: with a card present and certificates received, isSmartCardVerifying set by
            // Confirm gives CertStatusVerifying. With certificates null the not-found text comes
            // first, whatever the verifying flag is.
            if (inFieldSmartcard)
            {
                if (isSmartCardLoading)
                {
                    return Resources.DevicesStatus.CertStatusLoading;
                }
                else if ((certificates == null || certificates.Count == 0))
                {
                    return Resources.DevicesStatus.CertStatusNotFound;
                }
                else if (isSmartCardVerifying)
                {
                    return Resources.DevicesStatus.CertStatusVerifying;
                }

                return Resources.DevicesStatus.CertStatusVerify;
            }
            else
            {
                // Connected branches come before found ones. For example, with a card reader
                // connected and a fingerprint reader only found, the card-only use text is chosen,
                // not a connect text.
                if (status.CardDevice.Connected && status.FingerDevice.Connected && status.CertificateDevice.Connected)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.UseAnyDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.UseAnyDevice))
                    {
                        return Resources.DevicesStatus.UseAnyDevice;
                    }

                    return content.Resources.UseAnyDevice;
                }
                else if (status.CardDevice.Connected && status.FingerDevice.Connected)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.UseCardOrFingerDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.UseCardOrFingerDevice))
                    {
                        return Resources.DevicesStatus.UseCardOrFingerDevice;
                    }

                    return content.Resources.UseCardOrFingerDevice;
                }
                else if (status.CardDevice.Connected && status.CertificateDevice.Connected)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.UseCardOrCertificateDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.UseCardOrCertificateDevice))
                    {
                        return Resources.DevicesStatus.UseCardOrCertificateDevice;
                    }

                    return content.Resources.UseCardOrCertificateDevice;
                }
                else if (status.FingerDevice.Connected && status.CertificateDevice.Connected)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.UseFingerOrCertificateDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.UseFingerOrCertificateDevice))
                    {
                        return Resources.DevicesStatus.UseFingerOrCertificateDevice;
                    }

                    return content.Resources.UseFingerOrCertificateDevice;
                }
                else if (status.CardDevice.Connected)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.UseCardDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.UseCardDevice))
                    {
                        return Resources.DevicesStatus.UseCardDevice;
                    }

                    return content.Resources.UseCardDevice;
                }
                else if (status.FingerDevice.Connected)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.UseFingerDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.UseFingerDevice))
                    {
                        return Resources.DevicesStatus.UseFingerDevice;
                    }

                    return content.Resources.UseFingerDevice;
                }
                else if (status.CertificateDevice.Connected)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.UseCertificateDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.UseCertificateDevice))
                    {
                        return Resources.DevicesStatus.UseCertificateDevice;
                    }

                    return content.Resources.UseCertificateDevice;
                }
                else if (status.CardDevice.Found && status.FingerDevice.Found && status.CertificateDevice.Found)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.ConnectAnyDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.ConnectAnyDevice))
                    {
                        return Resources.DevicesStatus.ConnectAnyDevice;
                    }

                    return content.Resources.ConnectAnyDevice;
                }
                else if (status.CardDevice.Found && status.FingerDevice.Found)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.ConnectCardOrFingerDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.ConnectCardOrFingerDevice))
                    {
                        return Resources.DevicesStatus.ConnectCardOrFingerDevice;
                    }

                    return content.Resources.ConnectCardOrFingerDevice;
                }
                else if (status.CardDevice.Found && status.CertificateDevice.Found)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.ConnectCardOrCertificateDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.ConnectCardOrCertificateDevice))
                    {
                        return Resources.DevicesStatus.ConnectCardOrCertificateDevice;
                    }

                    return content.Resources.ConnectCardOrCertificateDevice;
                }
                else if (status.FingerDevice.Found && status.CertificateDevice.Found)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.ConnectFingerOrCertificateDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.ConnectFingerOrCertificateDevice))
                    {
                        return Resources.DevicesStatus.ConnectFingerOrCertificateDevice;
                    }

                    return content.Resources.ConnectFingerOrCertificateDevice;
                }
                else if (status.CardDevice.Found)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.ConnectCardDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.ConnectCardDevice))
                    {
                        return Resources.DevicesStatus.ConnectCardDevice;
                    }

                    return content.Resources.ConnectCardDevice;
                }
                else if (status.FingerDevice.Found)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.ConnectFingerDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.ConnectFingerDevice))
                    {
                        return Resources.DevicesStatus.ConnectFingerDevice;
                    }

                    return content.Resources.ConnectFingerDevice;
                }
                else if (status.CertificateDevice.Found)
                {
                    if (content == null || content.Resources == null)
                    {
                        return Resources.DevicesStatus.ConnectCertificateDevice;
                    }
                    else if (string.IsNullOrEmpty(content.Resources.ConnectCertificateDevice))
                    {
                        return Resources.DevicesStatus.ConnectCertificateDevice;
                    }

                    return content.Resources.ConnectCertificateDevice;
                }
            }

            // Reached when no connected or found combination matched.
            if (content == null || content.Resources == null)
            {
                return Resources.DevicesStatus.NoDeviceFound;
            }
            else if (string.IsNullOrEmpty(content.Resources.NoDeviceFound))
            {
                return Resources.DevicesStatus.NoDeviceFound;
            }

            return content.Resources.NoDeviceFound;
        }

        //picture for the dialog according the given reader
        private Bitmap GetPicture(DevicesStatus status)
        {
            // One picture is chosen by priority: fingerprint, then certificate, then card, then
            // none. With card and fingerprint readers both connected, the fingerprint tile is
            // shown.
            if (status.FingerDevice.Connected)
            {
                return Resources.Assets.TileFinger;
            }
            else if (status.CertificateDevice.Connected)
            {
                return Resources.Assets.TileCertificate;
            }
            else if (status.CardDevice.Connected)
            {
                return Resources.Assets.TileCard;
            }

            return Resources.Assets.TileNone;
        }

        //creates DevicesStatus
        private DevicesStatus GetDevicesStatus()
        {
            //we need to filter only suitable available devices
            List<IDeviceBase> filteredDevices = new List<IDeviceBase>();

            // Only devices that are both configured for appType and present among readerType's
            // devices count. A configured ID with no present device, or a present device with no
            // configuration, adds nothing. A null configuration yields the status of an empty
            // list.
            IList<DeviceConfig> configs = GetDevicesConfigurations();
            var devices = GetDevices();
            if (configs != null)
            {
                foreach (var config in configs)
                {
                    if (devices.TryGetValue(config.DeviceID, out IDeviceBase device) && device != null)
                    {
                        filteredDevices.Add(device);
                    }
                }
            }

            return DeviceUtils.GetDevicesStatus(filteredDevices);
        }

        //creates collection of devices that should be notified of the success
        private IList<IDeviceBase> GetNotificationDevices()
        {
            // Only configured, present and connected readers of type RD3 or RD5 are collected. No
            // other type is ever blinked.
            List<IDeviceBase> notificationDevices = new List<IDeviceBase>();

            var configs = GetDevicesConfigurations();
            if (configs != null)
            {
                var allDevices = GetDevices();
                foreach (var config in configs)
                {
                    if (allDevices.TryGetValue(config.DeviceID, out IDeviceBase device) && device != null && device.IsConnected())
                    {
                        switch (device.DeviceType)
                        {
                            case DeviceTypes.RD3:
                            case DeviceTypes.RD5:
                                notificationDevices.Add(device);
                                break;
                        }
                    }
                }
            }

            return notificationDevices;
        }

        /// <summary>
        /// Reply handler for the blink commands of one round. Once no reader in the round is still
        /// None, and none succeeded or gave NoResponse, the dialog reports the failure and closes.
        /// Example: two RD5s; the first replies CouldNotConnect while the second is still None, so
        /// nothing happens. The second then replies Error, the round is complete, and the
        /// cannot-open box is chosen over the error box.
        /// </summary>
        private void ProcessNotificationDeviceResponse(byte[] response)
        {
            var commandResponse = new CommandSendDataResponse(response);

            var deviceID = new DeviceIdentity(commandResponse.DeviceID);
            // The round's dictionary, taken once: each TurnOnReaderNotification call makes a new one.
            var devicesToNotify = this.devicesToNotify;
            lock (devicesToNotify)
            {
                // Replies from readers that are not in this round's dictionary are ignored.
                if (devicesToNotify.ContainsKey(deviceID))
                {
                    devicesToNotify[deviceID] = commandResponse.Status;
                }
            }

            bool responsesDetermined = false;
            lock (devicesToNotify)
            {
                if (!devicesToNotify.Where(x => x.Value == ResponseStatus.None).Any())
                {
                    responsesDetermined = true;
                }
            }

            // The error text shown comes from the reply that completed the round.
            if (responsesDetermined)
            {
                if (!devicesToNotify.Where(x => x.Value == ResponseStatus.Success || x.Value == ResponseStatus.NoResponse).Any())
                {
                    if (devicesToNotify.Where(x => x.Value == ResponseStatus.CouldNotConnect).Any())
                    {
                        // occupiedBoxShowed is never reset, so a later round showing
                        // CouldNotConnect shows nothing.
                        if (!occupiedBoxShowed)
                        {
                            ShowMessageBox(Resources.DevicesStatus.DeviceError, Resources.DevicesStatus.DeviceErrorCannotOpen + "\n\n" + commandResponse.Error, MessageBoxIcon.Error, true);
                            occupiedBoxShowed = true;
                        }
                    }
                    else if (devicesToNotify.Where(x => x.Value == ResponseStatus.Error).Any())
                    {
                        ShowMessageBox(Resources.DevicesStatus.DeviceError, Resources.DevicesStatus.DeviceErrorText + "\n\n" + commandResponse.Error, MessageBoxIcon.Error, true);
                    }
                }
            }
        }

        private void ShowMessageBox(string caption, string text, MessageBoxIcon icon, bool close = false)
        {
            if (InvokeRequired)
            {
                ShowMessageBoxCallback d = new ShowMessageBoxCallback(ShowMessageBox);
                Invoke(d, new object[] { caption, text, icon, close });
                return;
            }

            // With close set, the polling timer and blinking stop before the box appears, so no
            // tick or new round runs behind it. The dialog closes once the box is dismissed.
            // Without close, the dialog stays open.
            if (close)
            {
                StopDevicesTimer();
                TurnOffReaderNotification();
            }

            MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);

            if (close)
            {
                Close();
            }
        }

        //notifications on devices configured for smart cards to be supplied
        private void TurnOnReaderNotification(bool firstCycle = true)
        {
            // Only CardReaders and All dialogs blink. With firstCycle true (start-up and device
            // changes), only readers not yet in notifyingDevices get the command. With false
            // (notification timer), every connected RD5 is sent it again and RD3 is skipped.
            if (readerType == ReaderTypes.CardReaders || readerType == ReaderTypes.All)
            {
                // The new round's dictionary is filled before replies can see it.
                var devicesToNotify = new Dictionary<DeviceIdentity, ResponseStatus>();

                //first turn on new devices
                IList<IDeviceBase> devices = GetNotificationDevices();
                foreach (IDeviceBase device in devices)
                {
                    if (device != null && device.IsConnected())
                    {
                        //turn on notification for first occurrence of the device
                        if (!firstCycle || !notifyingDevices.Where(x => x.DeviceID.ToString() == device.DeviceID.ToString()).Any())
                        {
                            switch (device.DeviceType)
                            {
                                case DeviceTypes.RD3:
                                    if (!firstCycle)
                                    {
                                        continue;
                                    }
                                    devicesToNotify.Add(device.DeviceID, ResponseStatus.None);
                                    break;
                                case DeviceTypes.RD5:
                                    devicesToNotify.Add(device.DeviceID, ResponseStatus.None);
                                    break;
                            }
                        }
                    }
                }

                // The loop walks a copy, so a reply that writes into the dictionary during the
                // loop cannot break the enumeration.
                this.devicesToNotify = devicesToNotify;
                foreach (var pair in devicesToNotify.ToList())
                {
                    var commandRequest = new CommandSendDataRequest(pair.Key.ToString(), ReaderCommands.Blink(600), true);
                    ALVARIOReader.SendCommand(Commands.SendDataToReader, commandRequest.SerializeAsByteArray(), ProcessNotificationDeviceResponse);
                }

                // notifyingDevices becomes the full current list, including readers that were
                // skipped because they were already blinking. DevicesTimer_Tick compares against
                // this list.
                notifyingDevices = devices;

                // The timer is created only when none exists, and TurnOffReaderNotification clears
                // it. 300 - 30 = 270, multiplied by the 1000 ms delay, gives an interval of
                // 270,000 ms between renewal rounds.
                if (notificationTimer == null)
                {
                    int commandCount = NOTIFICATION_CYCLE_LENGTH - 30;
                    notificationTimer = new System.Windows.Forms.Timer
                    {
                        Interval = commandCount * DEVICES_TIMER_DELAY,
                    };
                    notificationTimer.Tick += NotificationTimer_Tick;
                    notificationTimer.Start();
                }
            }
        }

        private void TurnOffReaderNotification()
        {
            // Sends the stop command to each reader still listed and connected, without reading
            // the replies. Readers that already delivered data were removed by
            // ALVARIOReader_DataReceived. The list is cleared and the timer discarded, so a second
            // call sends nothing.
            if (readerType == ReaderTypes.CardReaders || readerType == ReaderTypes.All)
            {
                foreach (IDeviceBase device in notifyingDevices)
                {
                    if (device != null && device.IsConnected())
                    {
                        switch (device.DeviceType)
                        {
                            case DeviceTypes.RD3:
                                var commandRequestTRD3 = new CommandSendDataRequest(device.DeviceID.ToString(), ReaderCommands.Blink(0x1), true);
                                ALVARIOReader.SendCommand(Commands.SendDataToReader, commandRequestTRD3.SerializeAsByteArray(), null);
                                break;
                            case DeviceTypes.RD5:
                                var commandRequestTRD5 = new CommandSendDataRequest(device.DeviceID.ToString(), ReaderCommands.Blink(0x0), true);
                                ALVARIOReader.SendCommand(Commands.SendDataToReader, commandRequestTRD5.SerializeAsByteArray(), response => { });
                                break;
                        }
                    }
                }

                notifyingDevices.Clear();
                notificationTimer?.Stop();
                notificationTimer?.Dispose();
                notificationTimer = null;
            }
        }

        //notification for devices configured for smart cards to be supplied
        private void NotificationTimer_Tick(object sender, EventArgs e)
        {
            // Renewal round: only RD5 readers are sent the command again.
            TurnOnReaderNotification(false);
        }

        private void ALVARIOReader_DataReceived(object sender, DataEventArgs args)
        {
            // Card and fingerprint data end the dialog. The sending reader is dropped from
            // notifyingDevices first, so the stop commands in FireDataReceivedCallback skip it.
            // Dialogs for certificate readers only ignore raw data and finish through
            // ButtonConfirm_Click.
            if (readerType == ReaderTypes.All || readerType == ReaderTypes.CardReaders || readerType == ReaderTypes.FingerprintReaders)
            {
                notifyingDevices = notifyingDevices.Where(x => x.DeviceID.ToString() != args.DeviceID).ToList();
                FireDataReceivedCallback(args);
            }
        }

        /// <summary>
        /// Runs on the UI thread. It stops polling and blinking, passes args to the caller with a
        /// null sender, then closes. Both received reader data and a successful certificate check
        /// end here.
        /// </summary>
        private void FireDataReceivedCallback(DataEventArgs args)
        {
            if (InvokeRequired)
            {
                DataReceivedCallback d = new DataReceivedCallback(FireDataReceivedCallback);
                Invoke(d, new object[] { args });
                return;
            }

            StopDevicesTimer();
            TurnOffReaderNotification();

            //passing to callback by reference can cause deadlock because we have a bunch of blocking methods in this dialog.
            //raising an event with args instead. caller will be able to grab data at his own 'pace' and hence reduce deadlock chances.
            onDataReceived?.Invoke(null, args);

            Close();
        }

        private void ALVARIOReader_StatusReceived(object sender, StatusEventArgs e)
        {
            // Tracks which smart-card readers hold a card. Events from devices outside
            // readerType's list, or not of a smart-card usage type, are ignored.
            if (readerType != ReaderTypes.All && readerType != ReaderTypes.CertificateReaders)
            {
                return;
            }

            bool closeForm = false;
            if (GetDevices().TryGetValue(e.DeviceID, out IDeviceBase device) &&
                (device.UsageType == DeviceUsageTypes.SmartcardReader || device.UsageType == DeviceUsageTypes.CombinedMifareSmartcardReader))
            {
                var eventType = (StatusEventTypes)e.EventType;
                switch (eventType)
                {
                    case StatusEventTypes.InFieldSmartcard:
                        smartCardDeviceIDsInFieldLock.EnterWriteLock();
                        try
                        {
                            // IDs are not duplicated. A real insert event and the startup probe's
                            // reply for the same reader leave a single entry.
                            if (!smartCardDeviceIDsInField.Contains(e.DeviceID))
                            {
                                smartCardDeviceIDsInField.Add(e.DeviceID);
                            }
                        }
                        finally
                        {
                            smartCardDeviceIDsInFieldLock.ExitWriteLock();
                        }
                        break;
                    case StatusEventTypes.OutFieldSmartcard:
                        bool cardRemoved = false;
                        smartCardDeviceIDsInFieldLock.EnterWriteLock();
                        try
                        {
                            if (smartCardDeviceIDsInField.Contains(e.DeviceID))
                            {
                                smartCardDeviceIDsInField.Remove(e.DeviceID);
                                cardRemoved = true;
                            }
                        }
                        finally
                        {
                            smartCardDeviceIDsInFieldLock.ExitWriteLock();
                        }

                        // Only a card seen in the field can leave it; the startup query's "no
                        // card" reply closes nothing.
                        if (CloseOnOutFieldSmartcard && cardRemoved)
                        {
                            closeForm = true;
                        }
                        break;
                }

                // Runs for every event type of a matching reader, not only insert and remove.
                // Loaded certificates are discarded, and the load timer restarts if a card
                // remains, so a burst of events leads to one certificate load.
                certificates = null;
                loadCertificateTimer?.Dispose();
                loadCertificateTimer = null;
                isSmartCardLoading = false;

                int count = 0;
                smartCardDeviceIDsInFieldLock.EnterReadLock();
                try
                {
                    count = smartCardDeviceIDsInField.Count;
                }
                finally
                {
                    smartCardDeviceIDsInFieldLock.ExitReadLock();
                }

                if (count > 0)
                {
                    // One-shot timer that calls LoadCertificateTimer_Ended after 2000 ms. The
                    // loading flag makes the description show the loading text meanwhile.
                    loadCertificateTimer = new System.Threading.Timer(LoadCertificateTimer_Ended, this, LOAD_CERTIFICATE_DELAY, Timeout.Infinite);
                    isSmartCardLoading = true;
                }

                UpdateStatus(true);
            }

            if (closeForm)
            {
                // Closing waits until after the forced redraw and takes place outside the lock.
                // CloseForm moves the call to the UI thread.
                CloseForm();
            }
        }

        private void CloseForm()
        {
            if (InvokeRequired)
            {
                CloseFormCallback d = new CloseFormCallback(CloseForm);
                Invoke(d, new object[] { });
                return;
            }

            Close();
        }

        private void ComboBoxCertificates_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the focus in the password box after another certificate is chosen.
            textBoxPassword.Focus();
        }

        private void TextBoxPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Enter acts like Confirm, with the dialog as sender.
                ButtonConfirm_Click(this, new EventArgs());
            }
        }

        private void CertificateFormEnabled(bool enabled)
        {
            if (InvokeRequired)
            {
                CertificateFormEnabledCallback d = new CertificateFormEnabledCallback(CertificateFormEnabled);
                Invoke(d, new object[] { enabled });
                return;
            }

            // The certificate controls stay disabled while a verification is pending, so a second
            // request cannot be sent. Every failure path enables them again.
            comboBoxCertificates.Enabled = enabled;
            textBoxPassword.Enabled = enabled;
            buttonConfirm.Enabled = enabled;
        }

        //verification of selected certificate with the smart cards
        private void ButtonConfirm_Click(object sender, EventArgs e)
        {
            // The card checks the PIN and returns a signed thumbprint. The certificate, found
            // locally by thumbprint, must then pass an X509 chain build. Only when both succeed is
            // the item, now carrying the signed thumbprint, returned to the caller. Each failure
            // clears the verifying flag, enables the form again and shows a message, and the
            // dialog stays open.
            string deviceID = string.Empty;

            // Relies on a selected item. UpdateCertificateForm selects index 0 whenever it shows
            // the form.
            var certificateItem = (CertificateItem)((ComboBoxItem)comboBoxCertificates.Items[comboBoxCertificates.SelectedIndex]).Value;
            string text = textBoxPassword.Text;

            smartCardDeviceIDsInFieldLock.EnterReadLock();
            try
            {
                if (smartCardDeviceIDsInField.Count > 0)
                {
                    deviceID = smartCardDeviceIDsInField[0];
                }
            }
            finally
            {
                smartCardDeviceIDsInFieldLock.ExitReadLock();
            }

            // Nothing is sent when no reader holds a card.
            if (string.IsNullOrEmpty(deviceID))
            {
                return;
            }

            CertificateFormEnabled(false);
            isSmartCardVerifying = true;
            // Forced redraw so the verifying text appears before the reply arrives.
            UpdateStatus(true);

            var request = new SendDataVerifyCertificateRequest();
            request.KeyNumber = (int)certificateItem.KeyNumber;
            request.Thumbprint = certificateItem.Thumbprint;
            request.Pin = text;
            var commandRequest = new CommandSendDataRequest(deviceID, request.SerializeAsByteArray(), true);

            ALVARIOReader.SendCommand(Commands.SendDataToReader, commandRequest.SerializeAsByteArray(), response =>
            {
                var commandResponse = new CommandSendDataResponse(response);
                if (commandResponse.Status == ResponseStatus.Success)
                {
                    var sendDataResponse = new SendDataVerifyCertificateResponse(commandResponse.Data);
                    if (!sendDataResponse.PinValid)
                    {
                        isSmartCardVerifying = false;
                        CertificateFormEnabled(true);
                        UpdateStatus(true);

                        ShowMessageBox(Resources.DevicesStatus.CertVerify, Resources.DevicesStatus.CertErrorCannotVerifyCertPassword, MessageBoxIcon.Error);
                        return;
                    }

                    bool isValidCert = false;
                    X509Chain chain = new X509Chain();
                    // Revocation is checked online; a status that cannot be had (no revocation list
                    // reachable) does not refuse the certificate, a revoked one does. The rest of
                    // the chain policy stays at its defaults.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    var certificate = CertificateHelpers.GetCertificate(certificateItem.Thumbprint);
                    try
                    {
                        // Example: Build fails with one status entry carrying only
                        // RevocationStatusUnknown and OfflineRevocation. Masking those flags
                        // leaves 0, so the certificate passes. An entry with NotTimeValid or
                        // Revoked leaves a bit set and fails, and so does a failed build with an
                        // empty status array.
                        isValidCert = chain.Build(certificate) || (chain.ChainStatus.Length > 0 && chain.ChainStatus.All(x =>
                            (x.Status & ~(X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation)) == 0));
                    }
                    catch
                    {
                        //continue with invalid cert
                    }

                    // An exception thrown by the build also ends here, because isValidCert stays
                    // false.
                    if (!isValidCert)
                    {
                        isSmartCardVerifying = false;
                        CertificateFormEnabled(true);
                        UpdateStatus(true);

                        ShowMessageBox(Resources.DevicesStatus.CertVerify, Resources.DevicesStatus.CertErrorCannotVerifyCertChain, MessageBoxIcon.Error);
                        return;
                    }

                    // The signature from the card is serialized with the item, so the caller
                    // receives both.
                    certificateItem.SignedThumbprint = sendDataResponse.SignedThumbprint;

                    // Packed as an EcryptToken result with Success status.
                    // FireDataReceivedCallback then hands it to the caller and closes the dialog.
                    var args = new DataEventArgs(deviceID, certificateItem.SerializeAsByteArray(), (short)RequestTypes.EcryptToken, (int)ResponseStatus.Success);
                    FireDataReceivedCallback(args);
                }
                else
                {
                    isSmartCardVerifying = false;
                    CertificateFormEnabled(true);
                    UpdateStatus(true);

                    ShowMessageBox(Resources.DevicesStatus.DeviceError, Resources.DevicesStatus.DeviceErrorCannotVerifyCert + "\n\n" + commandResponse.Error, MessageBoxIcon.Error);
                }
            });
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private int GetDropDownWidth(ComboBox myCombo)
        {
            // Returns the widest item text in pixels, measured with the combo font, so the
            // drop-down shows whole certificate lines. An empty list gives 0.
            int maxWidth = 0;
            int textWidth = 0;
            foreach (Object obj in myCombo.Items)
            {
                textWidth = TextRenderer.MeasureText(obj.ToString(), myCombo.Font).Width;
                if (textWidth > maxWidth)
                {
                    maxWidth = textWidth;
                }
            }

            return maxWidth;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Every way of closing ends here. Blinking is switched off before the client is
            // disposed, because the stop commands go through that client. The handlers are
            // detached before disposal. After FireDataReceivedCallback, the repeated stop calls do
            // nothing.
            StopDevicesTimer();
            TurnOffReaderNotification();
            ALVARIOReader.DataReceived -= ALVARIOReader_DataReceived;
            ALVARIOReader.StatusReceived -= ALVARIOReader_StatusReceived;
            ALVARIOReader.Dispose();

            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's components container. The reader client is disposed in
            // OnFormClosing, not here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBoxReader = new System.Windows.Forms.PictureBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelSubtitle = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.comboBoxCertificates = new System.Windows.Forms.ComboBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.buttonConfirm = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxReader
            // 
            this.pictureBoxReader.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBoxReader.Location = new System.Drawing.Point(16, 64);
            this.pictureBoxReader.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBoxReader.Name = "pictureBoxReader";
            this.pictureBoxReader.Size = new System.Drawing.Size(180, 195);
            this.pictureBoxReader.TabIndex = 0;
            this.pictureBoxReader.TabStop = false;
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(49, 391);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(114, 33);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelTitle.Location = new System.Drawing.Point(14, 15);
            this.labelTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTitle.MaximumSize = new System.Drawing.Size(186, 49);
            this.labelTitle.MinimumSize = new System.Drawing.Size(186, 16);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(186, 17);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Title";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(16, 265);
            this.labelDescription.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelDescription.MaximumSize = new System.Drawing.Size(180, 98);
            this.labelDescription.MinimumSize = new System.Drawing.Size(180, 16);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(180, 16);
            this.labelDescription.TabIndex = 0;
            this.labelDescription.Text = "Description";
            // 
            // labelSubtitle
            // 
            this.labelSubtitle.AutoSize = true;
            this.labelSubtitle.Location = new System.Drawing.Point(16, 36);
            this.labelSubtitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelSubtitle.MaximumSize = new System.Drawing.Size(180, 49);
            this.labelSubtitle.MinimumSize = new System.Drawing.Size(180, 16);
            this.labelSubtitle.Name = "labelSubtitle";
            this.labelSubtitle.Size = new System.Drawing.Size(180, 16);
            this.labelSubtitle.TabIndex = 0;
            this.labelSubtitle.Text = "Subtitle";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(16, 330);
            this.textBoxPassword.MaxLength = 50;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(180, 20);
            this.textBoxPassword.TabIndex = 2;
            this.textBoxPassword.UseSystemPasswordChar = true;
            this.textBoxPassword.Visible = false;
            // 
            // comboBoxCertificates
            // 
            this.comboBoxCertificates.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCertificates.FormattingEnabled = true;
            this.comboBoxCertificates.Location = new System.Drawing.Point(16, 290);
            this.comboBoxCertificates.Name = "comboBoxCertificates";
            this.comboBoxCertificates.Size = new System.Drawing.Size(180, 21);
            this.comboBoxCertificates.TabIndex = 1;
            this.comboBoxCertificates.Visible = false;
            this.comboBoxCertificates.SelectedIndexChanged += new System.EventHandler(this.ComboBoxCertificates_SelectedIndexChanged);
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(16, 315);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(79, 13);
            this.labelPassword.TabIndex = 4;
            this.labelPassword.Text = "Password/PIN:";
            this.labelPassword.Visible = false;
            // 
            // buttonConfirm
            // 
            this.buttonConfirm.Location = new System.Drawing.Point(49, 358);
            this.buttonConfirm.Name = "buttonConfirm";
            this.buttonConfirm.Size = new System.Drawing.Size(114, 25);
            this.buttonConfirm.TabIndex = 3;
            this.buttonConfirm.Text = "Verify";
            this.buttonConfirm.UseVisualStyleBackColor = true;
            this.buttonConfirm.Visible = false;
            this.buttonConfirm.Click += new System.EventHandler(this.ButtonConfirm_Click);
            // 
            // ReaderDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(213, 435);
            this.Controls.Add(this.buttonConfirm);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.comboBoxCertificates);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelSubtitle);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.pictureBoxReader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.Name = "ReaderDialog";
            this.Text = "ReaderForm";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxReader;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Label labelSubtitle;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.ComboBox comboBoxCertificates;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Button buttonConfirm;

        #region Callbacks

        /// <summary>
        /// Each delegate has the signature of a method that passes itself to Invoke when called off
        /// the UI thread.
        /// </summary>
        private delegate void UpdateStatusCallback(bool force = false);
        private delegate void ShowMessageBoxCallback(string caption, string text, MessageBoxIcon icon, bool close);
        private delegate void DataReceivedCallback(DataEventArgs data);
        private delegate void CloseFormCallback();
        private delegate void CertificateFormEnabledCallback(bool enabled);

        #endregion
    }
}
