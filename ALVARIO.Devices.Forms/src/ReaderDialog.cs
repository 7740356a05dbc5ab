/*
 * A WinForms dialog that waits for a card, a finger or a smart-card certificate on a configured
 * reader, passes the resulting data to the onDataReceived handler and then closes. A one-second
 * devices timer checks configured and detected devices, redraws the picture and description when
 * their status changes, and starts blink notifications on connected keyboard and ALVARIO5 readers;
 * a second timer renews those blinks. Smart-card in and out events keep a lock-guarded list of
 * device IDs and arm a two-second one-shot timer that loads the card's certificates into a picker
 * with a PIN box. Confirming sends a verify request, checks the certificate chain and fires
 * onDataReceived with the signed certificate item. Calls from other threads go through Invoke, and
 * closing the form stops every timer and notification and disposes the reader client.
 */
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.ReaderOperations;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ALVARIO.Reader.Shared.Helpers;
using ALVARIO.Reader.Shared.Models;
using System.Security.Cryptography.X509Certificates;
using ALVARIO.Reader.Shared.Response;
using System.Threading;
using ALVARIO.Forms;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Enums;

namespace ALVARIO.Devices.Forms
{
    internal partial class ReaderDialog : ALVARIOForm
    {
        private readonly AppTypes appType;
        private readonly ClientTypes clientType;
        private readonly ReaderTypes readerType;

        /// <summary>
        /// Replaced by a default with empty title and subtitle when the constructor gets null, so
        /// after InitializeContent it is never null.
        /// </summary>
        private ReaderDialogContent content;

        /// <summary>
        /// When set, a smart card leaving a reader on which it had been seen closes the dialog
        /// without passing on any data.
        /// </summary>
        public bool CloseOnOutFieldSmartcard { get; set; }

        /// <summary>
        /// Created by the factory in the constructor, and disposed in OnFormClosing after both
        /// event handlers are removed.
        /// </summary>
        private readonly IRDXReaderClient ALVARIOReader;
        private readonly IRDXReaderConfig ALVARIOConfig;
        private System.Windows.Forms.Timer devicesTimer;
        /// <summary>
        /// Tick interval of the devices timer in milliseconds. TurnOnReaderNotification also
        /// multiplies by it to turn seconds into milliseconds.
        /// </summary>
        private const int DEVICES_TIMER_DELAY = 1000;

        /// <summary>
        /// The description label's expected height. UpdateControlsPositions shifts the lower
        /// controls by however much the auto-sized label differs from it.
        /// </summary>
        private const int DEFAULT_DESCRIPTION_HEIGHT = 20;
        /// <summary>
        /// Cancel button top, form height and certificate combo top as laid out once by
        /// InitializeContent with the certificate block collapsed. UpdateControlsPositions always
        /// computes from these and never from the current positions.
        /// </summary>
        private int initialButtonPosition;
        private int initialFormHeight;
        private int initialCertificateFormPosition;

        /// <summary>
        /// Height of the certificate picker block (combo, PIN label, PIN box, confirm button),
        /// which is removed from the layout at start and added back while certificates are shown.
        /// </summary>
        private const int CERTIFICATE_FORM_HEIGHT = 100;

        /// <summary>
        /// The status last drawn, compared in UpdateStatus so that the picture and text are redrawn
        /// only when something has changed.
        /// </summary>
        private DevicesStatus devicesStatus = new DevicesStatus();

        private System.Windows.Forms.Timer notificationTimer;
        private const int NOTIFICATION_CYCLE_LENGTH = 300;
        /// <summary>
        /// Per-round map from each blinked device to its reply status. Entries start as Pending and
        /// are overwritten by ProcessNotificationDeviceResponse.
        /// </summary>
        private IDictionary<DeviceIdentity, ResponseStatus> devicesToNotify;

        /// <summary>
        /// Set the first time an occupied-device error is shown and never cleared, so that box
        /// appears at most once per dialog.
        /// </summary>
        private bool occupiedBoxShowed;

        /// <summary>
        /// The notification devices from the last TurnOnReaderNotification round. The devices timer
        /// compares against it to find new readers, and TurnOffReaderNotification stops the blink
        /// on each one.
        /// </summary>
        private IList<IDeviceBase> notifyingDevices = new List<IDeviceBase>();

        /// <summary>
        /// Guards smartCardDeviceIDsInField, which is written by reader status events and read by
        /// the one-shot load timer, by GetDescription and by the confirm handler.
        /// </summary>
        private readonly ReaderWriterLockSlim smartCardDeviceIDsInFieldLock = new ReaderWriterLockSlim();
        private List<string> smartCardDeviceIDsInField = new List<string>();
        /// <summary>
        /// isSmartCardLoading covers the two-second wait plus the certificate request;
        /// isSmartCardVerifying covers the PIN verify request. GetDescription picks its text from
        /// both.
        /// </summary>
        private bool isSmartCardLoading;
        private bool isSmartCardVerifying;
        /// <summary>
        /// The certificates reported by the card in the field. Null or empty keeps the picker
        /// hidden, and every smart-card status event resets it to null.
        /// </summary>
        private List<CertificateItem> certificates;
        /// <summary>
        /// One-shot thread-pool timer that fires LoadCertificateTimer_Ended once,
        /// LOAD_CERTIFICATE_DELAY ms after the latest smart-card status event.
        /// </summary>
        private System.Threading.Timer loadCertificateTimer;
        private const int LOAD_CERTIFICATE_DELAY = 2000;

        /// <summary>
        /// Caller's handler, invoked with a null sender right before the dialog closes on a
        /// successful read or a verified certificate.
        /// </summary>
        private event EventHandler<DataEventArgs> onDataReceived;

        /// <summary>
        /// Sets the reader and content settings before InitializeComponent, which builds the
        /// controls that InitializeResources and Init then use. The reader events are hooked before
        /// Init, so status replies to Init's own requests reach their handlers.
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

            ALVARIOReader = ALVARIOReaderClientFactory.Instance(appType, clientType, readerType, ".");
            ALVARIOReader.DataReceived += ALVARIOReader_DataReceived;
            ALVARIOReader.StatusReceived += ALVARIOReader_StatusReceived;

            ALVARIOConfig = new ALVARIOReaderConfig();
            // When this call reports true, a Destroy command goes to the reader client with no
            // payload and no reply handler. The devices timer repeats the same check on every
            // tick.
            if (ALVARIOConfig.TryToUpdateDefaultAppTypeDevices(AppTypes.Client))
            {
                ALVARIOReader.SendCommand(Commands.Destroy, null, null);
            }
            Init();
        }

        /// <summary>
        /// Order matters: the layout must be fixed before UpdateStatus draws into it, and the first
        /// notification round runs before the timer that later compares against notifyingDevices.
        /// Only Auto and Certificate dialogs ask whether a card is already in the field.
        /// </summary>
        private void Init()
        {
            InitializeContent();
            TurnOnReaderNotification();
            UpdateStatus();
            StartDevicesTimer();
            if (readerType == ReaderTypes.Auto || readerType == ReaderTypes.Certificate)
            {
                CheckInField();
            }
        }

        /// <summary>
        /// Maps the dialog's reader type to the device types that are looked up.
        /// SecureKeyboard2NFCandNew is listed under both Card and Certificate, and an unknown
        /// reader type yields a single NotSet entry.
        /// </summary>
        private IList<Devices.Enums.DeviceTypes> GetDeviceTypes()
        {
            List<Devices.Enums.DeviceTypes> result = new List<Devices.Enums.DeviceTypes>();
            switch (this.readerType)
            {
                case ReaderTypes.Auto:
                    result.Add(Devices.Enums.DeviceTypes.EmbeddedFinger);
                    result.Add(Devices.Enums.DeviceTypes.ZeroKit);
                    result.Add(Devices.Enums.DeviceTypes.ZeroKid);
                    break;
                case ReaderTypes.Card:
                    result.Add(Devices.Enums.DeviceTypes.ALVARIOKeyboard);
                    result.Add(Devices.Enums.DeviceTypes.ALVARIO5);
                    result.Add(Devices.Enums.DeviceTypes.ZeroKt2);
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard2);
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard2New);
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard2NewNFCand);
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard2NFCand);
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard2NFCandNew);
                    break;
                case ReaderTypes.Finger:
                    result.Add(Devices.Enums.DeviceTypes.ALVARIOKeyboardFinger);
                    result.Add(Devices.Enums.DeviceTypes.ALVARIO5Finger);
                    result.Add(Devices.Enums.DeviceTypes.ZeroKit2);
                    break;
                case ReaderTypes.Certificate:
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard3);
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard3lg);
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard2NFCandNew);
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard3New);
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard3NFCand);
                    result.Add(Devices.Enums.DeviceTypes.SecureKeyboard3NewNFCand);
                    result.Add(Devices.Enums.DeviceTypes.MobileApplication);
                    break;
                default:
                    result.Add(Devices.Enums.DeviceTypes.NotSet);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Keys the detected devices by the string form of their ID, which matches the IDs in the
        /// configuration and in reader events. ToDictionary throws if two devices share an ID
        /// string.
        /// </summary>
        private IDictionary<string, Devices.Interfaces.IDeviceBase> GetDevices()
        {
            return DeviceUtils.GetDevices(GetDeviceTypes().ToArray()).ToDictionary(k => k.DeviceID.ToString(), v => v);
        }

        /// <summary>
        /// The success flag of TryToGet is ignored, so the list may be null. GetDescription,
        /// GetDevicesStatus and GetNotificationDevices each handle null.
        /// </summary>
        private IList<DeviceConfig> GetDevicesConfigurations()
        {
            ALVARIOConfig.TryToGet(appType, out IList<DeviceConfig> list);
            return list;
        }

        /// <summary>
        /// Replaces the placeholder texts with localized captions. The password label gets a
        /// trailing colon.
        /// </summary>
        private void InitializeResources()
        {
            buttonCancel.Text = Resources.Buttons.Cancel;
            buttonConfirm.Text = Resources.Buttons.Confirm;
            labelPassword.Text = Resources.ReaderDialog.LabelPassword + ":";
        }

        /// <summary>
        /// Collapses the layout for whatever content is missing and records the result as the
        /// baseline for UpdateControlsPositions. With the controls as first laid out (title 15,
        /// subtitle 36, picture 64) and an empty title, dif is 36−15 = 21, so the picture moves to
        /// 43 and every control below it, the form height and the combo also move up 21. An empty
        /// subtitle then removes the gap between the picture and the subtitle in the same way.
        /// </summary>
        private void InitializeContent()
        {
            if (content == null)
            {
                content = new ReaderDialogContent
                {
                    Title = string.Empty,
                    Subtitle = string.Empty,
                    Icon = Resources.Assets.ALVARIO,
                    Caption = "ALVARIO"
                };
            }

            int labelTitleTop = labelTitle.Top;
            int labelSubtitleTop = labelSubtitle.Top;
            int pictureBoxReaderTop = pictureBoxReader.Top;
            int labelDescriptionTop = labelDescription.Top;
            int comboBoxCertificatesTop = comboBoxCertificates.Top;
            // The cancel button and form height start CERTIFICATE_FORM_HEIGHT less, so the
            // certificate block is hidden by default. UpdateControlsPositions adds it back only
            // while certificates are listed.
            int buttonCancelTop = buttonCancel.Top - CERTIFICATE_FORM_HEIGHT;
            int formHeight = this.Height - CERTIFICATE_FORM_HEIGHT;

            if (content.Icon != null)
            {
                this.Icon = content.Icon;
                this.ShowIcon = true;
            }
            else
            {
                this.ShowIcon = false;
            }

            if (!String.IsNullOrEmpty(content.Caption))
            {
                this.Text = content.Caption;
            }
            else
            {
                this.Text = String.Empty;
            }

            if (!String.IsNullOrEmpty(content.Title))
            {
                this.labelTitle.Text = content.Title;
            }
            else
            {
                this.labelTitle.Visible = false;
                // Uses the local subtitle top, so the later subtitle step measures its gap from
                // the already shifted value.
                int dif = labelSubtitleTop - labelTitleTop;
                labelSubtitleTop = labelSubtitleTop - dif;
                pictureBoxReaderTop = pictureBoxReaderTop - dif;
                labelDescriptionTop = labelDescriptionTop - dif;
                buttonCancelTop = buttonCancelTop - dif;
                formHeight = formHeight - dif;
                comboBoxCertificatesTop = comboBoxCertificatesTop - dif;
            }

            if (!String.IsNullOrEmpty(content.Subtitle))
            {
                this.labelSubtitle.Text = content.Subtitle;
            }
            else
            {
                this.labelSubtitle.Visible = false;
                int dif = pictureBoxReaderTop - labelSubtitleTop;
                pictureBoxReaderTop = pictureBoxReaderTop - dif;
                labelDescriptionTop = labelDescriptionTop - dif;
                buttonCancelTop = buttonCancelTop - dif;
                formHeight = formHeight - dif;
                comboBoxCertificatesTop = comboBoxCertificatesTop - dif;
            }

            this.pictureBoxReader.Top = pictureBoxReaderTop;

            this.labelDescription.Text = String.Empty;
            this.labelDescription.Top = labelDescriptionTop;

            this.buttonCancel.Top = buttonCancelTop;
            this.Height = formHeight;

            initialButtonPosition = buttonCancelTop;
            initialFormHeight = formHeight;
            initialCertificateFormPosition = comboBoxCertificatesTop;

            // Draws the initial picture and text from the empty status; the first UpdateStatus
            // replaces them once a real status differs.
            this.pictureBoxReader.Image = GetPicture(devicesStatus);
            this.labelDescription.Text = GetDescription(devicesStatus);

            // InitializeContent runs once, from Init, so this handler is attached only once.
            textBoxPassword.KeyDown += TextBoxPassword_KeyDown;

            UpdateControlsPositions();
        }

        /// <summary>
        /// Moves the lower controls by the description label's growth beyond 20 pixels. For
        /// example, a label 48 high gives an offset of 28: with certificates shown, the combo sits
        /// at baseline+28, the PIN label, box and confirm button at +25, +40 and +68 below it, and
        /// the cancel button and form grow by 28+100.
        /// </summary>
        private void UpdateControlsPositions()
        {
            int offset = labelDescription.Height - DEFAULT_DESCRIPTION_HEIGHT;

            int offsetCertificateMode = 0;
            if (certificates != null && certificates.Count > 0)
            {
                int comboBoxCertificatesTop = initialCertificateFormPosition + offset;
                comboBoxCertificates.Top = comboBoxCertificatesTop;
                labelPassword.Top = comboBoxCertificatesTop + 25;
                textBoxPassword.Top = comboBoxCertificatesTop + 40;
                buttonConfirm.Top = comboBoxCertificatesTop + 68;

                offsetCertificateMode = CERTIFICATE_FORM_HEIGHT;
            }

            int buttonTop = initialButtonPosition + offset + offsetCertificateMode;
            int height = initialFormHeight + offset + offsetCertificateMode;

            this.buttonCancel.Top = buttonTop;
            this.Height = height;
        }


        /// <summary>
        /// Each tick rechecks the configuration, the notification devices and the status. Being a
        /// Forms timer, it ticks on the UI thread.
        /// </summary>
        private void StartDevicesTimer()
        {
            devicesTimer = new System.Windows.Forms.Timer();
            devicesTimer.Interval = DEVICES_TIMER_DELAY;
            devicesTimer.Tick += DevicesTimer_Tick;
            devicesTimer.Start();
        }

        /// <summary>
        /// Safe to call when the timer is already gone; the close paths and OnFormClosing may each
        /// call it in turn.
        /// </summary>
        private void StopDevicesTimer()
        {
            devicesTimer?.Stop();
            devicesTimer?.Dispose();
            devicesTimer = null;
        }

        /// <summary>
        /// Runs once a second on the UI thread.
        /// </summary>
        private void DevicesTimer_Tick(object sender, EventArgs e)
        {
            // Notification
            if (ALVARIOConfig.TryToUpdateDefaultAppTypeDevices(AppTypes.Client))
            {
                ALVARIOReader.SendCommand(Commands.Destroy, null, null);
            }
            IList<IDeviceBase> notificationDevices = GetNotificationDevices();
            // A new round starts when the set of notification devices changes, compared by count
            // or by an ID missing from notifyingDevices. For example, with A blinking and B newly
            // connected, the counts 2 and 1 differ; the round skips A, which is already notifying,
            // and blinks only B.
            if (notificationDevices.Count != notifyingDevices.Count ||
                notificationDevices.Where(x => !notifyingDevices.Where(z => z.DeviceID.ToString() == x.DeviceID.ToString()).Any()).Any())
            {
                TurnOnReaderNotification();
            }

            // Content
            UpdateStatus();
        }

        /// <summary>
        /// Marshals itself to the UI thread when called from a reader callback or a timer thread.
        /// force redraws even when the status equals the last one, which the certificate flow needs
        /// because its flags are not part of DevicesStatus.
        /// </summary>
        private void UpdateStatus(bool force = false)
        {
            if (this.InvokeRequired)
            {
                UpdateStatusCallback callback = new UpdateStatusCallback(UpdateStatus);
                this.Invoke(callback, new object[] { force });
            }
            else
            {
                DevicesStatus status = GetDevicesStatus();
                // Hides the certificate and card devices from the status when the dialog's reader
                // type does not use them, so neither the text nor the picture mentions them. The
                // finger device is never masked here.
                if (readerType != ReaderTypes.Certificate && readerType != ReaderTypes.Auto)
                {
                    status.CertificateDevice.Connected = false;
                }
                if (readerType != ReaderTypes.Card && readerType != ReaderTypes.Auto)
                {
                    status.CardDevice.Connected = false;
                }
                if (force || !status.Equals(devicesStatus))
                {
                    this.pictureBoxReader.Image = GetPicture(status);
                    this.labelDescription.Text = GetDescription(status);
                    devicesStatus = status;
                    // Rebuilds the certificate picker before repositioning, since
                    // UpdateControlsPositions decides the layout from whether certificates are
                    // listed.
                    UpdateCertificateForm();
                    UpdateControlsPositions();
                }
            }
        }

        /// <summary>
        /// Asks the card in the given reader for its certificates. The reply handler stores the
        /// list, clears the loading flag and forces a redraw, which shows the picker through
        /// UpdateCertificateForm. On failure the list is cleared and an error box is shown, but the
        /// dialog stays open.
        /// </summary>
        private void LoadCertificates(string deviceID)
        {
            // A fresh load ends any earlier verify state, so GetDescription does not report
            // verifying for the new card.
            isSmartCardVerifying = false;

            var prepareSendDataRequest = new SendDataGetCertificatesRequest();
            var commandRequest = new CommandSendDataRequest(deviceID, prepareSendDataRequest.SerializeAsByteArray(), true);
            ALVARIOReader.SendCommand(Commands.SendData, commandRequest.SerializeAsByteArray(), response =>
            {
                var commandResponse = new CommandSendDataResponse(response);
                if (commandResponse.Status == ResponseStatus.Success)
                {
                    SendDataGetCertificatesResponse sendDataResponse = new SendDataGetCertificatesResponse(commandResponse.Data);
                    this.certificates = sendDataResponse.Certificates;

                    isSmartCardLoading = false;
                    UpdateStatus(force: true);
                }
                else
                {
                    this.certificates = null;
                    isSmartCardLoading = false;
                    UpdateStatus(force: true);

                    ShowMessageBox(Resources.DevicesStatus.DeviceError,
                        $"{Resources.DevicesStatus.DeviceErrorCannotReadCert}\n\n{commandResponse.Error}",
                        MessageBoxIcon.Error);
                }
            });            
        }

        /// <summary>
        /// Runs on a thread-pool thread after the two-second delay. It drops its own timer, then
        /// loads certificates for the first device ID still in the field. If the card was removed
        /// in the meantime, the list is empty and nothing is sent.
        /// </summary>
        private void LoadCertificateTimer_Ended(object state)
        {
            loadCertificateTimer?.Dispose();
            loadCertificateTimer = null;

            string deviceID = null;
            smartCardDeviceIDsInFieldLock.EnterReadLock();
            try
            {
                if(smartCardDeviceIDsInField.Count > 0)
                {
                    deviceID = smartCardDeviceIDsInField.First();
                }
            }
            finally
            {
                smartCardDeviceIDsInFieldLock.ExitReadLock();
            }
            if (!String.IsNullOrEmpty(deviceID))
            {
                LoadCertificates(deviceID);
            }
        }

        /// <summary>
        /// Fills the combo with certificates that the local store returns by thumbprint and whose
        /// validity covers today's date; any others are skipped. If none remain, the list is
        /// cleared and UpdateStatus is forced again; that second pass takes the empty branch and
        /// hides the block, so the recursion stops after one level.
        /// </summary>
        private bool UpdateCertificateForm()
        {
            if (certificates != null && certificates.Count > 0)
            {
                comboBoxCertificates.Items.Clear();
                textBoxPassword.Text = string.Empty;
                var dictionary = CertificateHelpers.GetCertificatesByThumbprint(certificates.Select(x => x.Thumbprint).ToList());

                foreach (var item in certificates)
                {
                    if (dictionary.TryGetValue(item.Thumbprint, out X509Certificate2 certificate))
                    {
                        if (certificate.NotBefore <= DateTime.Today && DateTime.Today <= certificate.NotAfter)
                        {
                            // Replace removes every "CN=" in the subject and issuer text, not only
                            // the leading one.
                            var text = string.Format(Resources.ReaderDialog.CertItem, certificate.Subject.Replace("CN=", ""), certificate.Issuer.Replace("CN=", ""), certificate.NotBefore.ToShortDateString(), certificate.NotAfter.ToShortDateString());
                            comboBoxCertificates.Items.Add(new ComboBoxItem(text, item));
                        }
                    }
                }

                if (comboBoxCertificates.Items.Count > 0)
                {
                    // Selecting index 0 is what ButtonConfirm_Click relies on: it reads the
                    // selected item without checking for -1.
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
                    comboBoxCertificates.Items.Clear();
                    textBoxPassword.Text = string.Empty;
                    comboBoxCertificates.Visible = false;
                    labelPassword.Visible = false;
                    textBoxPassword.Visible = false;
                    buttonConfirm.Visible = false;
                    this.certificates = null;
                    isSmartCardLoading = false;
                    UpdateStatus(force: true);
                    return false;
                }
            }
            else
            {
                comboBoxCertificates.Items.Clear();
                textBoxPassword.Text = string.Empty;
                comboBoxCertificates.Visible = false;
                labelPassword.Visible = false;
                textBoxPassword.Visible = false;
                buttonConfirm.Visible = false;
                return false;
            }
        }

        /// <summary>
        /// Picks the status text in a fixed priority: no configuration, then a card in the field
        /// with its certificate states, then connected devices from all three down to one, then
        /// found devices in the same order, and finally none found. Each text prefers a non-empty
        /// override from content.Resources over the built-in resource. For example, card and
        /// certificate connected without a finger device gives UseCardOrCertificateDevice.
        /// </summary>
        private String GetDescription(DevicesStatus status)
        {
            var deviceConfigs = GetDevicesConfigurations();
            if (deviceConfigs == null || deviceConfigs.Count == 0)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.NoDeviceConfigured;
                }
                if (String.IsNullOrEmpty(content.Resources.NoDeviceConfigured))
                {
                    return Resources.DevicesStatus.NoDeviceConfigured;
                }
                return content.Resources.NoDeviceConfigured;
            }

            bool inFieldSmartcard = false;
            smartCardDeviceIDsInFieldLock.EnterReadLock();
            try
            {
                inFieldSmartcard = smartCardDeviceIDsInField.Count > 0;
            }
            finally
            {
                smartCardDeviceIDsInFieldLock.ExitReadLock();
            }

            // A card in the field outranks every device state. Loading comes first, an empty list
            // means no certificates, and verifying applies only once a list exists.
            if (inFieldSmartcard)
            {
                if (isSmartCardLoading)
                {
                    return Resources.DevicesStatus.CertStatusLoading;                    
                }
                if (certificates == null || certificates.Count == 0)
                {
                    return Resources.DevicesStatus.CertStatusNotFound;
                }
                if(isSmartCardVerifying)
                {
                    return Resources.DevicesStatus.CertStatusVerifying;
                }
                return Resources.DevicesStatus.CertStatusVerify;
            }
            if (status.CardDevice.Connected && status.FingerDevice.Connected && status.CertificateDevice.Connected)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.UseAnyDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.UseAnyDevice))
                {
                    return Resources.DevicesStatus.UseAnyDevice;
                }
                return content.Resources.UseAnyDevice;
            }
            if (status.CardDevice.Connected && status.FingerDevice.Connected)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.UseCardOrFingerDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.UseCardOrFingerDevice))
                {
                    return Resources.DevicesStatus.UseCardOrFingerDevice;
                }
                return content.Resources.UseCardOrFingerDevice;
            }
            if (status.CardDevice.Connected && status.CertificateDevice.Connected)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.UseCardOrCertificateDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.UseCardOrCertificateDevice))
                {
                    return Resources.DevicesStatus.UseCardOrCertificateDevice;
                }
                return content.Resources.UseCardOrCertificateDevice;
            }
            if (status.FingerDevice.Connected && status.CertificateDevice.Connected)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.UseFingerOrCertificateDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.UseFingerOrCertificateDevice))
                {
                    return Resources.DevicesStatus.UseFingerOrCertificateDevice;
                }
                return content.Resources.UseFingerOrCertificateDevice;
            }
            if (status.CardDevice.Connected)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.UseCardDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.UseCardDevice))
                {
                    return Resources.DevicesStatus.UseCardDevice;
                }
                return content.Resources.UseCardDevice;
            }
            if (status.FingerDevice.Connected)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.UseFingerDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.UseFingerDevice))
                {
                    return Resources.DevicesStatus.UseFingerDevice;
                }
                return content.Resources.UseFingerDevice;
            }
            if (status.CertificateDevice.Connected)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.UseCertificateDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.UseCertificateDevice))
                {
                    return Resources.DevicesStatus.UseCertificateDevice;
                }
                return content.Resources.UseCertificateDevice;
            }
            if (status.CardDevice.Found && status.FingerDevice.Found && status.CertificateDevice.Found)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.ConnectAnyDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.ConnectAnyDevice))
                {
                    return Resources.DevicesStatus.ConnectAnyDevice;
                }
                return content.Resources.ConnectAnyDevice;
            }
            if (status.CardDevice.Found && status.FingerDevice.Found)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.ConnectCardOrFingerDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.ConnectCardOrFingerDevice))
                {
                    return Resources.DevicesStatus.ConnectCardOrFingerDevice;
                }
                return content.Resources.ConnectCardOrFingerDevice;
            }
            if (status.CardDevice.Found && status.CertificateDevice.Found)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.ConnectCardOrCertificateDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.ConnectCardOrCertificateDevice))
                {
                    return Resources.DevicesStatus.ConnectCardOrCertificateDevice;
                }
                return content.Resources.ConnectCardOrCertificateDevice;
            }
            if (status.FingerDevice.Found && status.CertificateDevice.Found)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.ConnectFingerOrCertificateDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.ConnectFingerOrCertificateDevice))
                {
                    return Resources.DevicesStatus.ConnectFingerOrCertificateDevice;
                }
                return content.Resources.ConnectFingerOrCertificateDevice;
            }
            if (status.CardDevice.Found)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.ConnectCardDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.ConnectCardDevice))
                {
                    return Resources.DevicesStatus.ConnectCardDevice;
                }
                return content.Resources.ConnectCardDevice;
            }
            if (status.FingerDevice.Found)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.ConnectFingerDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.ConnectFingerDevice))
                {
                    return Resources.DevicesStatus.ConnectFingerDevice;
                }
                return content.Resources.ConnectFingerDevice;
            }
            if (status.CertificateDevice.Found)
            {
                if (content == null || content.Resources == null)
                {
                    return Resources.DevicesStatus.ConnectCertificateDevice;
                }
                if (String.IsNullOrEmpty(content.Resources.ConnectCertificateDevice))
                {
                    return Resources.DevicesStatus.ConnectCertificateDevice;
                }
                return content.Resources.ConnectCertificateDevice;
            }
            if (content == null || content.Resources == null)
            {
                return Resources.DevicesStatus.NoDeviceFound;
            }
            if (String.IsNullOrEmpty(content.Resources.NoDeviceFound))
            {
                return Resources.DevicesStatus.NoDeviceFound;
            }
            return content.Resources.NoDeviceFound;
        }

        /// <summary>
        /// Picture priority is finger, then certificate, then card, which differs from the
        /// card-first order of the texts in GetDescription.
        /// </summary>
        private Bitmap GetPicture(DevicesStatus status)
        {
            if (status.FingerDevice.Connected)
            {
                return Resources.Assets.TileFinger;
            }
            if (status.CertificateDevice.Connected)
            {
                return Resources.Assets.TileCertificate;
            }
            if (status.CardDevice.Connected)
            {
                return Resources.Assets.TileCard;
            }
            return Resources.Assets.TileNone;
        }

        /// <summary>
        /// Only devices that are both configured and currently detected count; a configured ID with
        /// no detected device is skipped. A null configuration gives the status of an empty list.
        /// </summary>
        private DevicesStatus GetDevicesStatus()
        {
            List<IDeviceBase> devices = new List<IDeviceBase>();
            var deviceConfigs = GetDevicesConfigurations();
            var allDevices = GetDevices();

            foreach (var deviceConfig in deviceConfigs ?? new List<DeviceConfig>())
            {
                if (allDevices.TryGetValue(deviceConfig.DeviceID, out IDeviceBase device) && device != null)
                {
                    devices.Add(device);
                }
            }

            return DeviceUtils.GetDevicesStatus(devices);
        }

        /// <summary>
        /// Returns an empty list when there is no configuration. The IsConnected check makes the
        /// list follow readers being plugged in or removed between ticks.
        /// </summary>
        private IList<IDeviceBase> GetNotificationDevices()
        {
            List<IDeviceBase> devices = new List<IDeviceBase>();
            var deviceConfigs = GetDevicesConfigurations();
            if (deviceConfigs != null)
            {
                var allDevices = GetDevices();

                foreach (var deviceConfig in deviceConfigs)
                {
                    // Only connected ALVARIOKeyboard and ALVARIO5 devices blink. Other
                    // configured readers never receive notification commands.
                    if (allDevices.TryGetValue(deviceConfig.DeviceID, out IDeviceBase device) && device != null && device.IsConnected())
                    {
                        switch(device.DeviceType)
                        {
                            case DeviceTypes.ALVARIOKeyboard:
                                devices.Add(device);
                                break;
                            case DeviceTypes.ALVARIO5:
                                devices.Add(device);
                                break;
                        }                        
                    }
                }
            }

            return devices;
        }

        /// <summary>
        /// Reply handler for blink requests. It records the status only for devices of the current
        /// round, so a reply to an earlier round's request changes nothing.
        /// </summary>
        private void ProcessNotificationDeviceResponse(byte[] response)
        {
            CommandSendDataResponse responseFormatted = new CommandSendDataResponse(response);
            var deviceID = new DeviceIdentity(responseFormatted.DeviceID);
            // The round's dictionary, taken once: each TurnOnReaderNotification call makes a new one.
            var devicesToNotify = this.devicesToNotify;
            lock (devicesToNotify)
            {
                if (devicesToNotify.ContainsKey(deviceID))
                {
                    devicesToNotify[deviceID] = responseFormatted.Status;
                }
            }

            // Nothing is decided until every device of the round has replied.
            bool waiting = false;
            lock (devicesToNotify)
            {
                if (devicesToNotify.Where(x => x.Value == ResponseStatus.Pending).Any())
                {
                    waiting = true;
                }
            }

            if (!waiting)
            {
                // An error closes the dialog only when no device succeeded or reported itself
                // disconnected. For example, one Occupied and one Success reply show nothing; two
                // Occupied replies show the occupied box once and close. The error text comes from
                // the reply that completed the round.
                if (!devicesToNotify.Where(x => x.Value == ResponseStatus.Success || x.Value == ResponseStatus.DeviceDisconnected).Any())
                {
                    if (devicesToNotify.Where(x => x.Value == ResponseStatus.DeviceOccupied).Any())
                    {
                        if (!occupiedBoxShowed)
                        {
                            ShowMessageBox(Resources.DevicesStatus.DeviceError,
                                $"{Resources.DevicesStatus.DeviceErrorCannotOpen}\n\n{responseFormatted.Error}",
                                MessageBoxIcon.Error, close: true);
                            occupiedBoxShowed = true;
                        }
                    }
                    else if (devicesToNotify.Where(x => x.Value == ResponseStatus.DeviceError).Any())
                    {
                        ShowMessageBox(Resources.DevicesStatus.DeviceError,
                            $"{Resources.DevicesStatus.DeviceErrorText}\n\n{responseFormatted.Error}",
                            MessageBoxIcon.Error, close: true);
                    }
                }
            }
        }

        /// <summary>
        /// Marshals itself to the UI thread. With close, the timers and blinks are stopped before
        /// the modal box, because its message loop would otherwise keep the Forms timers ticking,
        /// and the form closes after the user confirms.
        /// </summary>
        private void ShowMessageBox(string caption, string text, MessageBoxIcon icon, bool close = false)
        {
            if (this.InvokeRequired)
            {
                ShowMessageBoxCallback callback = new ShowMessageBoxCallback(ShowMessageBox);
                this.Invoke(callback, new object[] { caption, text, icon, close });
            }
            else
            {
                if (close)
                {
                    StopDevicesTimer();
                    TurnOffReaderNotification();
                }
                MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
                if (close)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Builds one round of blink requests for Card and Auto dialogs. On the first cycle only
        /// readers not yet in notifyingDevices are blinked; renewals from the notification timer
        /// re-blink every ALVARIO5. The blink argument is 2 × NOTIFICATION_CYCLE_LENGTH = 600.
        /// </summary>
        private void TurnOnReaderNotification(bool firstCycle = true)
        {
            if (readerType == ReaderTypes.Card || readerType == ReaderTypes.Auto)
            {
                // A fresh dictionary on every call drops the statuses of the previous round.
                // ProcessNotificationDeviceResponse then only counts replies to this round's
                // requests. It is filled before replies can see it.
                var devicesToNotify = new Dictionary<DeviceIdentity, ResponseStatus>();

                var notificationDevices = GetNotificationDevices();
                foreach (var device in notificationDevices)
                {
                    if (device != null && device.IsConnected())
                    {
                        if (!firstCycle || !notifyingDevices.Where(x => x.DeviceID.ToString() == device.DeviceID.ToString()).Any())
                        {
                            switch (device.DeviceType)
                            {
                                case DeviceTypes.ALVARIOKeyboard:
                                    // A ALVARIOKeyboard gets its blink only once, on the first
                                    // cycle. Only ALVARIO5 devices are re-sent on refresh.
                                    if (!firstCycle)
                                    {
                                        // continue inside the switch moves on to the next device
                                        // of the foreach loop.
                                        continue;
                                    }

                                    devicesToNotify.Add(device.DeviceID, ResponseStatus.Pending);
                                    break;
                                case DeviceTypes.ALVARIO5:
                                    devicesToNotify.Add(device.DeviceID, ResponseStatus.Pending);
                                    break;
                            }
                        }
                    }
                }

                // The dictionary is published before any request goes out, so replies always find
                // the round they belong to.
                this.devicesToNotify = devicesToNotify;
                foreach (var device in devicesToNotify.ToList())
                {
                    var readerRequest = new CommandSendDataRequest(device.Key.ToString(), ReaderCommands.Blink(NOTIFICATION_CYCLE_LENGTH * 2), true);
                    ALVARIOReader.SendCommand(Commands.SendData, readerRequest.SerializeAsByteArray(), new Action<byte[]>(ProcessNotificationDeviceResponse));
                }


                // Records every current notification device, including those skipped this round,
                // so the next tick does not treat them as new.
                notifyingDevices = notificationDevices;

                // Only one renewal timer exists; later rounds reuse it until
                // TurnOffReaderNotification disposes it.
                if (notificationTimer == null)
                {
                    // Interval is (300 − 30) × 1000 = 270 000 ms, so ALVARIO5 blinking is renewed
                    // every 270 s. DEVICES_TIMER_DELAY serves here only as a
                    // milliseconds-per-second factor.
                    int miliSeconds = NOTIFICATION_CYCLE_LENGTH - 30;
                    notificationTimer = new System.Windows.Forms.Timer();
                    notificationTimer.Interval = miliSeconds * DEVICES_TIMER_DELAY;
                    notificationTimer.Tick += NotificationTimer_Tick;
                    notificationTimer.Start();
                }
            }
        }

        /// <summary>
        /// Sends the stop blink to each connected device still in notifyingDevices, then empties it
        /// and drops the renewal timer. A second call does nothing beyond the timer checks, because
        /// the list is already empty.
        /// </summary>
        private void TurnOffReaderNotification()
        {
            if (readerType == ReaderTypes.Card || readerType == ReaderTypes.Auto)
            {
                foreach (var device in notifyingDevices)
                {
                    if (device != null && device.IsConnected())
                    {
                        switch (device.DeviceType)
                        {
                            case DeviceTypes.ALVARIOKeyboard:
                                // Keyboards and ALVARIO5 are stopped with different blink
                                // arguments, 1 and 0. Keep each value with its own device type.
                                var readerRequestA = new CommandSendDataRequest(device.DeviceID.ToString(), ReaderCommands.Blink(1), true);
                                ALVARIOReader.SendCommand(Commands.SendData, readerRequestA.SerializeAsByteArray(), null);
                                break;
                            case DeviceTypes.ALVARIO5:
                                var readerRequestT = new CommandSendDataRequest(device.DeviceID.ToString(), ReaderCommands.Blink(0), true);
                                ALVARIOReader.SendCommand(Commands.SendData, readerRequestT.SerializeAsByteArray(), response => { });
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

        /// <summary>
        /// Renewal round: firstCycle false re-sends the blink to ALVARIO5 readers and skips
        /// keyboards.
        /// </summary>
        private void NotificationTimer_Tick(object sender, EventArgs e)
        {
            TurnOnReaderNotification(false);
        }

        /// <summary>
        /// Certificate dialogs ignore raw data; they finish only through ButtonConfirm_Click. The
        /// sending device is removed from notifyingDevices first, so the close that follows sends
        /// no stop blink to the reader that just read.
        /// </summary>
        private void ALVARIOReader_DataReceived(object sender, DataEventArgs args)
        {
            if (readerType == ReaderTypes.Auto ||
                readerType == ReaderTypes.Card ||
                readerType == ReaderTypes.Finger)
            {
                notifyingDevices = notifyingDevices.Where(x => x.DeviceID.ToString() != args.DeviceID).ToList();
                FireDataReceivedCallback(args);
                return;
            }
        }

        /// <summary>
        /// Marshals itself to the UI thread, stops the timers and blinks, passes the data to the
        /// caller's handler and then closes. OnFormClosing repeats the stops, which by then do
        /// nothing.
        /// </summary>
        private void FireDataReceivedCallback(DataEventArgs args)
        {
            if (this.InvokeRequired)
            {
                DataReceivedCallback d = new DataReceivedCallback(FireDataReceivedCallback);
                this.Invoke(d, new object[] { args });
            }
            else
            {
                StopDevicesTimer();
                TurnOffReaderNotification();
                onDataReceived?.Invoke(null, args);
                this.Close();
            }
        }

        /// <summary>
        /// Handles smart-card in and out events for Auto and Certificate dialogs, from the reader
        /// or from ProcessIsInFieldResponse. Events from unknown devices or devices of other usage
        /// types are ignored.
        /// </summary>
        private void ALVARIOReader_StatusReceived(object sender, StatusEventArgs e)
        {
            if (readerType != ReaderTypes.Auto && readerType != ReaderTypes.Certificate)
            {
                return;
            }

            bool closeForm = false;

            var devices = GetDevices();
            if (devices.TryGetValue(e.DeviceID, out IDeviceBase device))
            {
                if (device.UsageType == DeviceUsageTypes.SmartCard ||
                    device.UsageType == DeviceUsageTypes.SmartCardWithKeyboard)
                {
                    switch ((StatusEventTypes)e.EventType)
                    {
                        case StatusEventTypes.InFieldSmartcard:
                            smartCardDeviceIDsInFieldLock.EnterWriteLock();
                            try
                            {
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

                            // The card is removed from the list before closing, so the list is
                            // consistent if anything still reads it during the close. Only a card
                            // seen in the field can leave it; the startup query's "no card" reply
                            // closes nothing.
                            if (CloseOnOutFieldSmartcard && cardRemoved)
                            {
                                closeForm = true;
                            }
                            break;
                    }

                    // Any smart-card event, including an event type the switch does not match,
                    // discards the loaded certificates and any pending load, then waits two
                    // seconds again if a card is still present. For example, inserting card X
                    // gives the list {X}, shows loading, and LoadCertificates(X) runs 2000 ms
                    // later; a new event within those two seconds restarts the wait.
                    this.certificates = null;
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

                    if(count > 0)
                    {
                        // A period of -1 makes the timer fire once and not repeat.
                        loadCertificateTimer = new System.Threading.Timer(LoadCertificateTimer_Ended, this, LOAD_CERTIFICATE_DELAY, -1);
                        isSmartCardLoading = true;
                    }

                    UpdateStatus(force: true);
                }
            }
            // Closing happens after the lock is released and the status is redrawn; CloseForm
            // marshals itself to the UI thread.
            if (closeForm)
            {
                CloseForm();
            }
        }

        /// <summary>
        /// Turns the reply to an in-field query into a synthetic in or out status event for the
        /// same device, so the startup check and live events share one path. Non-success replies
        /// are dropped.
        /// </summary>
        private void ProcessIsInFieldResponse(byte[] response)
        {
            var commandResponse = new CommandSendDataResponse(response);
            if (commandResponse.Status == ResponseStatus.Success)
            {
                var sendDataResponse = new SendDataIsInFieldResponse(commandResponse.Data);
                string deviceID = commandResponse.DeviceID;
                if (sendDataResponse.IsInFieldSmartcard)
                {
                    var inFieldArgs = new StatusEventArgs(deviceID, (byte)StatusEventTypes.InFieldSmartcard);
                    ALVARIOReader_StatusReceived(null, inFieldArgs);
                    return;
                }
                var outFieldArgs = new StatusEventArgs(deviceID, (byte)StatusEventTypes.OutFieldSmartcard);
                ALVARIOReader_StatusReceived(null, outFieldArgs);
            }
        }

        /// <summary>
        /// Marshals itself to the UI thread, because StatusReceived may run on another thread.
        /// </summary>
        private void CloseForm()
        {
            if (this.InvokeRequired)
            {
                CloseFormCallback d = new CloseFormCallback(CloseForm);
                this.Invoke(d);
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Keeps the PIN box focused after each choice, so Enter confirms at once.
        /// </summary>
        private void ComboBoxCertificates_SelectedIndexChanged(object sender, EventArgs e)
        {
            textBoxPassword.Focus();
        }

        /// <summary>
        /// Enter in the PIN box acts as a click on the confirm button.
        /// </summary>
        private void TextBoxPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ButtonConfirm_Click(this, new EventArgs());
            }
        }

        private delegate void CertificateFormEnabledCallback(bool enabled);
        /// <summary>
        /// Marshals itself to the UI thread. It locks the picker, PIN box and button while a verify
        /// request is pending and unlocks them on failure.
        /// </summary>
        private void CertificateFormEnabled(bool enabled)
        {
            if (this.InvokeRequired)
            {
                CertificateFormEnabledCallback callback = new CertificateFormEnabledCallback(CertificateFormEnabled);
                this.Invoke(callback, new object[] { enabled });
            }
            else
            {
                comboBoxCertificates.Enabled = enabled;
                textBoxPassword.Enabled = enabled;
                buttonConfirm.Enabled = enabled;
            }
        }

        /// <summary>
        /// Sends the chosen certificate's key number, thumbprint and PIN to the first reader with a
        /// card in the field. It returns quietly when no card is present. The form is disabled and
        /// the status shows verifying until the reply handler either re-enables it with an error
        /// box or finishes the dialog.
        /// </summary>
        private void ButtonConfirm_Click(object sender, EventArgs e)
        {
            var deviceID = string.Empty;
            var certificateItem = (CertificateItem)((ComboBoxItem)comboBoxCertificates.Items[comboBoxCertificates.SelectedIndex]).Value;
            var pin = textBoxPassword.Text;

            smartCardDeviceIDsInFieldLock.EnterReadLock();
            try
            {
                if(smartCardDeviceIDsInField.Count > 0)
                {
                    deviceID = smartCardDeviceIDsInField[0];
                }
            }
            finally
            {
                smartCardDeviceIDsInFieldLock.ExitReadLock();
            }

            if (string.IsNullOrEmpty(deviceID))
            {
                return;
            }            

            CertificateFormEnabled(false);
            isSmartCardVerifying = true;
            UpdateStatus(force: true);

            var prepareSendDataRequest = new SendDataVerifyCertificateRequest();
            prepareSendDataRequest.KeyNumber = (int)certificateItem.KeyNumber;
            prepareSendDataRequest.Thumbprint = certificateItem.Thumbprint;
            prepareSendDataRequest.Pin = pin;
            var commandRequest = new CommandSendDataRequest(deviceID, prepareSendDataRequest.SerializeAsByteArray(), true);
            ALVARIOReader.SendCommand(Commands.SendData, commandRequest.SerializeAsByteArray(), response =>
            {
                var commandResponse = new CommandSendDataResponse(response);
                if (commandResponse.Status == ResponseStatus.Success)
                {
                    SendDataVerifyCertificateResponse sendDataResponse = new SendDataVerifyCertificateResponse(commandResponse.Data);
                    // A wrong PIN only re-enables the form with an error; the dialog stays open
                    // for another try.
                    if (!sendDataResponse.PinValid)
                    {
                        isSmartCardVerifying = false;
                        CertificateFormEnabled(true);
                        UpdateStatus(force: true);
                        ShowMessageBox(Resources.DevicesStatus.CertVerify,
                            Resources.DevicesStatus.CertErrorCannotVerifyCertPassword,
                            MessageBoxIcon.Error);
                        return;
                    }

                    bool chainValid = false;
                    X509Chain chain = new X509Chain();
                    // Revocation is checked online; a status that cannot be had (no revocation list
                    // reachable) does not refuse the certificate, a revoked one does. An exception
                    // from Build counts the same as an invalid chain.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    var certificate = CertificateHelpers.GetCertificate(certificateItem.Thumbprint);
                    try
                    {
                        // Accepted if Build succeeds, or if every chain status element carries
                        // only revocation-unknown or offline flags. For example,
                        // RevocationStatusUnknown|OfflineRevocation masks to 0 and passes;
                        // NotTimeValid leaves a bit set and fails. A failed Build with an empty
                        // status array fails too.
                        chainValid = chain.Build(certificate) || (chain.ChainStatus.Length > 0 && chain.ChainStatus.All(x =>
                            (x.Status & ~(X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation)) == 0));
                    }
                    catch
                    {

                    }                    
                    
                    if (!chainValid)
                    {
                        isSmartCardVerifying = false;
                        CertificateFormEnabled(true);
                        UpdateStatus(force: true);
                        ShowMessageBox(Resources.DevicesStatus.CertVerify,
                            Resources.DevicesStatus.CertErrorCannotVerifyCertChain,
                            MessageBoxIcon.Error);
                        return;
                    }

                    // The card's signature over the thumbprint goes into the item, which is
                    // serialized as the event payload; the device ID is the reader that verified.
                    certificateItem.SignedThumbprint = sendDataResponse.SignedThumbprint;
                    DataEventArgs dataEventArgs = new DataEventArgs(deviceID, certificateItem.SerializeAsByteArray(), (short)DataEventTypes.EventReady_CERT, 0);
                    FireDataReceivedCallback(dataEventArgs);
                }
                else
                {
                    isSmartCardVerifying = false;
                    CertificateFormEnabled(true);
                    UpdateStatus(force: true);

                    ShowMessageBox(Resources.DevicesStatus.DeviceError,
                        $"{Resources.DevicesStatus.DeviceErrorCannotVerifyCert}\n\n{commandResponse.Error}",
                        MessageBoxIcon.Error);
                }
            });            
        }

        /// <summary>
        /// Also reached through Escape, because the form's CancelButton is this button.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Delegate signatures for the Invoke calls; each matches the method that re-invokes itself
        /// on the UI thread.
        /// </summary>
        private delegate void ShowMessageBoxCallback(string caption, string text, MessageBoxIcon icon, bool close);
        private delegate void CloseFormCallback();
        private delegate void DataReceivedCallback(DataEventArgs data);
        private delegate void UpdateStatusCallback(bool force = false);

        /// <summary>
        /// Returns the widest measured text among the items' ToString values in the combo's font,
        /// or 0 when the combo is empty; it is called only after at least one item is added.
        /// </summary>
        private int GetDropDownWidth(ComboBox myCombo)
        {
            int maxWidth = 0;
            int temp = 0;
            foreach (var obj in myCombo.Items)
            {
                temp = TextRenderer.MeasureText(obj.ToString(), myCombo.Font).Width;
                if (temp > maxWidth)
                {
                    maxWidth = temp;
                }
            }
            return maxWidth;
        }

        /// <summary>
        /// The load timer is disposed first, so it cannot start a certificate request against a
        /// client that is about to be disposed. The handlers are removed before Dispose, so no late
        /// reader event reaches a closing form.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            loadCertificateTimer?.Dispose();
            loadCertificateTimer = null;
            StopDevicesTimer();
            TurnOffReaderNotification();
            ALVARIOReader.DataReceived -= new EventHandler<DataEventArgs>(ALVARIOReader_DataReceived);
            ALVARIOReader.StatusReceived -= ALVARIOReader_StatusReceived;
            ALVARIOReader.Dispose();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Disposes the component container when one exists, then the base form.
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
        /// Lays out the controls. The combo at 290 and the PIN label, box and confirm button at
        /// +25, +40 and +68 match the offsets in UpdateControlsPositions; the cancel button at 391
        /// includes the 100-pixel certificate block that InitializeContent removes.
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

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBoxReader;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Label labelSubtitle;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.ComboBox comboBoxCertificates;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Button buttonConfirm;
    }
}
