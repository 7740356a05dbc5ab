/*
 * Shows a fixed-size WinForms dialog that waits for data from a reader client and tells the user,
 * by picture and text, which configured card or fingerprint reader to use or connect. The
 * constructor creates the reader client and configuration, then Init lays out the optional
 * ReaderDialogContent, sends blink commands to connected RD3/RD5 card readers, shows the current
 * status and starts a 1000 ms polling timer. Each poll refreshes the service configuration if
 * device defaults changed, notifies card readers that newly appeared and redraws the status. The
 * first DataReceived event stores its arguments in ReceivedData and closes the form. Closing,
 * whether from data or Cancel, stops both timers, sends the turn-off commands and disposes the
 * client.
 */
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Client.Resources;
using ALVARIO.Reader.Shared.ReaderOperations;

namespace ALVARIO.Reader.Client
{
    using ALVARIO.Devices;
    using ALVARIO.Reader.Config;
    using ALVARIO.Reader.Shared;
    using ALVARIO.Reader.Shared.Enums;
    using ALVARIO.Reader.Shared.Requests;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// ReaderDialog.
    /// </summary>
    internal class ReaderDialog : Form
    {
        /// <summary>
        /// The application type.
        /// </summary>
        private readonly AppTypes appType;

        /// <summary>
        /// The client type.
        /// </summary>
        private readonly ClientTypes clientType;

        /// <summary>
        /// The reader type.
        /// </summary>
        private readonly ReaderTypes readerType;

        /// <summary>
        /// The dialog content.
        /// </summary>
        private readonly ReaderDialogContent content;

        /// <summary>
        /// The reader client.
        /// </summary>
        private readonly IRDXReaderClient ALVARIOReader;

        /// <summary>
        /// The reader configuration.
        /// </summary>
        private readonly IRDXReaderConfig ALVARIOConfig;

        /// <summary>
        /// The devices timer.
        /// </summary>
        private Timer devicesTimer;

        /// <summary>
        /// The devices timer delay in milliseconds.
        /// </summary>
        private const int DEVICES_TIMER_DELAY = 1000;

        /// <summary>
        /// The default description label height.
        /// </summary>
        private const int DEFAULT_DESCRIPTION_HEIGHT = 20;

        /// <summary>
        /// The initial cancel button position.
        /// </summary>
        private int initialButtonPosition;

        /// <summary>
        /// The initial form height.
        /// </summary>
        private int initialFormHeight;

        /// <summary>
        /// The notification timer.
        /// </summary>
        private Timer notificationTimer;

        /// <summary>
        /// The notification cycle length.
        /// </summary>
        private const int NOTIFICATION_CYCLE_LENGTH = 300;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// These controls are created in InitializeComponent. At run time only the picture,
        /// description and Cancel button are moved; the title and subtitle are only hidden when a
        /// content object gives no text for them.
        /// </summary>
        private PictureBox pictureBoxReader;
        private Button buttonCancel;
        private Label labelTitle;
        private Label labelDescription;
        private Label labelSubtitle;

        /// <summary>
        /// Gets or sets ReceivedData.
        /// </summary>
        public DataEventArgs ReceivedData { get; set; }

        /// <summary>
        /// The current devices status.
        /// </summary>
        private DevicesStatus devicesStatus = new DevicesStatus();

        /// <summary>
        /// The devices being notified.
        /// </summary>
        private IList<IDeviceBase> notifyingDevices = new List<IDeviceBase>();

        /// <summary>
        /// Initializes a new instance of the ReaderDialog class.
        /// </summary>
        /// <param name="appType">The appType.</param>
        /// <param name="clientType">The clientType.</param>
        /// <param name="readerType">The readerType.</param>
        /// <param name="content">The content.</param>
        public ReaderDialog(AppTypes appType, ClientTypes clientType, ReaderTypes readerType, ReaderDialogContent content = null)
        {
            // The three type values are stored first because GetDeviceTypes, the reader client and
            // the notification code all read them. Content may stay null, which leaves the
            // designer layout untouched.
            this.appType = appType;
            this.clientType = clientType;
            this.readerType = readerType;
            this.content = content;

            // Initialize components
            InitializeComponent();
            // Runs after InitializeComponent because it writes to buttonCancel, which exists only
            // once the designer code has created it.
            InitializeResources();

            // Creates ALVARIO reader client.
            this.ALVARIOReader = new ALVARIOReaderClient(this.appType, this.clientType, this.readerType, ".");
            // The handler is attached before Init, so data that arrives while the dialog is still
            // starting is already handled. OnFormClosing detaches it and disposes the client.
            this.ALVARIOReader.DataReceived += this.ALVARIOReader_DataReceived;

            // Load configurations on device changed.
            this.ALVARIOConfig = new ALVARIOReaderConfig();
            // Device defaults are updated for AppTypes.CredentialProvider, not for this.appType.
            // When that call reports a change, the service is told to reload its configuration,
            // and the same check repeats on every devices-timer tick. Init must come after this
            // point because it reads ALVARIOConfig and sends through ALVARIOReader.
            if (this.ALVARIOConfig.TryToUpdateDefaultAppTypeDevices(AppTypes.CredentialProvider))
            {
                // Refresh ALVARIO service configuration.
                this.ALVARIOReader.SendCommand(Commands.RefreshConfig, null);
            }

            // Initializes dialog.
            this.Init();
        }

        /// <summary>
        /// Inits the content.
        /// </summary>
        private void Init()
        {
            // Initialize content.
            this.InitializeContent();

            // Starts reader notificating.
            TurnOnReaderNotification();

            // Set initial status.
            this.UpdateStatus();

            // Starts devices timer.
            this.StartDevicesTimer();
        }

        /// <summary>
        /// Gets the device types configuration.
        /// </summary>
        /// <returns></returns>
        private IList<DeviceTypes> GetDeviceTypes()
        {
            // Each reader type maps to a fixed list: All to Any, CardReaders to RD3 and RD5,
            // FingerprintReaders to RD3F, and any other value to DeviceTypes.None. The array
            // handed to DeviceUtils.GetDevices therefore always has at least one entry.
            var result = new List<DeviceTypes>();

            switch (readerType)
            {
                // All device types.
                case ReaderTypes.All:

                    result.Add(DeviceTypes.Any);

                    break;

                // Card reader device types.
                case ReaderTypes.CardReaders:

                    result.Add(DeviceTypes.RD3);
                    result.Add(DeviceTypes.RD5);

                    break;

                // Finger reader device types.
                case ReaderTypes.FingerprintReaders:

                    result.Add(DeviceTypes.RD3F);

                    break;

                default:

                    result.Add(DeviceTypes.None);

                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <returns></returns>
        private IDictionary<string, IDeviceBase> GetDevices()
        {
            // Detected devices are requested for the types chosen by GetDeviceTypes from this
            // dialog's reader type.
            var devices = DeviceUtils.GetDevices(GetDeviceTypes().ToArray());

            // Keys are DeviceID strings so they can be matched against the string DeviceID of each
            // DeviceConfig. Two devices with the same ID string would make ToDictionary throw an
            // ArgumentException.
            return devices.ToDictionary(k => k.DeviceID.ToString(), v => v);
        }

        /// <summary>
        /// Gets the devices configurations.
        /// </summary>
        /// <returns></returns>
        private IList<DeviceConfig> GetDevicesConfigurations()
        {
            IList<DeviceConfig> devices;

            // The bool returned by TryToGet is not checked, so callers get whatever the out value
            // holds. GetDescription, GetDevicesStatus and GetNotificationDevices each handle a
            // null list.
            this.ALVARIOConfig.TryToGet(this.appType, out devices);

            return devices;
        }

        /// <summary>
        /// Initializes the form resources.
        /// </summary>
        private void InitializeResources()
        {
            // Replaces the designer's literal "Cancel" with the text from the Buttons resource.
            this.buttonCancel.Text = Buttons.Cancel;
        }

        /// <summary>
        /// Initialize content from properties.
        /// </summary>
        private void InitializeContent()
        {
            // Content exists.
            if (this.content != null)
            {
                // Current positions.
                var titlePosition = this.labelTitle.Top;
                // Positions are copied into locals, shifted there and written back once. A hidden
                // title or subtitle moves everything below it up by the gap to the next element.
                // With the designer layout, a missing title removes 48 − 19 = 29 and a missing
                // subtitle then removes 46 − 19 = 27. The description goes from 322 to 266, the
                // button from 354 to 298, and the form shrinks by 56.
                var subtitlePosition = this.labelSubtitle.Top;
                var picturePosition = this.pictureBoxReader.Top;
                var descriptionPosition = this.labelDescription.Top;
                var buttonPosition = this.buttonCancel.Top;
                // this.Height is the outer window height, not the ClientSize set by the designer,
                // and it is reduced by the same gaps as the controls.
                var formHeight = this.Height;

                // Icon content exists.
                if (this.content.Icon != null)
                {
                    // Set content icon.
                    this.Icon = this.content.Icon;
                    // ShowIcon is switched off when no icon is given, so the title bar shows no
                    // default form icon.
                    this.ShowIcon = true;
                }
                else
                {
                    // Hide form icon.
                    this.ShowIcon = false;
                }

                // Caption content exists.
                if (!string.IsNullOrEmpty(this.content.Caption))
                {
                    // Set content caption.
                    this.Text = this.content.Caption;
                }
                else
                {
                    // Empty form caption.
                    this.Text = string.Empty;
                }

                // Title content exists.
                if (!string.IsNullOrEmpty(this.content.Title))
                {
                    // Set content title.
                    this.labelTitle.Text = this.content.Title;
                }
                else
                {
                    // Hides label and adjusts positions.
                    this.labelTitle.Visible = false;
                    // subtitlePosition is shifted too, although labelSubtitle.Top is not written
                    // back. The shifted value is only used to measure the subtitle gap in the next
                    // block.
                    var titleDifference = subtitlePosition - titlePosition;
                    subtitlePosition -= titleDifference;
                    picturePosition -= titleDifference;
                    descriptionPosition -= titleDifference;
                    buttonPosition -= titleDifference;
                    formHeight -= titleDifference;
                }

                // Subtitle content exists.
                if (!string.IsNullOrEmpty(this.content.Subtitle))
                {
                    // Set content subtitle.
                    this.labelSubtitle.Text = this.content.Subtitle;
                }
                else
                {
                    // Hides label and adjusts positions.
                    this.labelSubtitle.Visible = false;
                    // With the title hidden, subtitlePosition already holds the title's old top.
                    // The gap removed here therefore spans the original subtitle-to-picture
                    // distance, which is 75 − 48 = 27 in either case.
                    var subtitleDifference = picturePosition - subtitlePosition;
                    picturePosition -= subtitleDifference;
                    descriptionPosition -= subtitleDifference;
                    buttonPosition -= subtitleDifference;
                    formHeight -= subtitleDifference;
                }

                // Set positions.
                this.pictureBoxReader.Top = picturePosition;
                // Clearing the designer text "Description" before SizeChanged is wired lets the
                // auto-size label settle at its 20-pixel minimum height. That matches
                // DEFAULT_DESCRIPTION_HEIGHT, the baseline LabelDescription_SizeChanged measures
                // growth from.
                this.labelDescription.Text = string.Empty;
                this.labelDescription.Top = descriptionPosition;
                this.buttonCancel.Top = buttonPosition;
                this.Height = formHeight;

                // Store initial UI values.
                this.initialButtonPosition = buttonPosition;
                // These are the baseline for LabelDescription_SizeChanged. Without content they
                // stay 0, but then that handler is never attached, so the button and form do not
                // follow the description's height.
                this.initialFormHeight = formHeight;

                // Add resize event.
                this.labelDescription.SizeChanged += this.LabelDescription_SizeChanged;

                // Sets initial image and description
                this.pictureBoxReader.Image = this.GetPicture(this.devicesStatus);
                // devicesStatus is still the default-constructed DevicesStatus from the field
                // initializer here, so this first picture and text reflect that value until Init
                // calls UpdateStatus. Setting the text already fires LabelDescription_SizeChanged
                // if the label changes height.
                this.labelDescription.Text = this.GetDescription(this.devicesStatus);
            }
        }

        /// <summary>
        /// LabelDescription_SizeChanged.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void LabelDescription_SizeChanged(object sender, EventArgs e)
        {
            // Gets the difference between label labelDescription height and initial height.
            var heightDifference = (this.labelDescription.Height - DEFAULT_DESCRIPTION_HEIGHT);

            // Add difference to buttonCancel and form initial values.
            var buttonPosition = this.initialButtonPosition + heightDifference;
            // Example: if a longer description makes the label 40 pixels tall, the difference is
            // 20. The button then sits 20 below initialButtonPosition and the form is 20 taller.
            // The label's MaximumSize caps its height at 120, so growth stops at 100.
            var formHeight = this.initialFormHeight + heightDifference;

            // Sets new UI values.
            this.buttonCancel.Top = buttonPosition;
            // Values are always computed from the stored initial values, not the current ones, so
            // repeated size changes never accumulate.
            this.Height = formHeight;
        }

        /// <summary>
        /// StartDevicesTimer.
        /// </summary>
        /// <returns></returns>
        private void StartDevicesTimer()
        {
            // System.Windows.Forms.Timer raises Tick on the UI thread, so DevicesTimer_Tick can
            // update controls directly. The first tick comes DEVICES_TIMER_DELAY (1000 ms) after
            // Start.
            this.devicesTimer = new Timer();
            this.devicesTimer.Interval = DEVICES_TIMER_DELAY;
            this.devicesTimer.Tick += this.DevicesTimer_Tick;
            this.devicesTimer.Start();
        }

        /// <summary>
        /// StopDevicesTimer.
        /// </summary>
        /// <returns></returns>
        private void StopDevicesTimer()
        {
            // The null-conditional calls let this run when the timer was never created or is
            // already stopped. Clearing the field drops the reference after disposal.
            this.devicesTimer?.Stop();
            this.devicesTimer?.Dispose();
            this.devicesTimer = null;
        }

        /// <summary>
        /// DevicesTimer_Tick.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void DevicesTimer_Tick(object sender, EventArgs e)
        {
            // Load configurations on device changed.
            if (this.ALVARIOConfig.TryToUpdateDefaultAppTypeDevices(AppTypes.CredentialProvider))
            {
                // Refresh ALVARIO service configuration.
                this.ALVARIOReader.SendCommand(Commands.RefreshConfig, null);
            }

            // This local shadows the field of the same name. The comparison below is between the
            // freshly polled list and the list stored by the last TurnOnReaderNotification.
            var notifyingDevices = this.GetNotificationDevices();

            // A change is either a different count or any polled device whose ID is missing from
            // the stored list. For example, stored {A} and polled {A, B} triggers
            // TurnOnReaderNotification, which skips A and blinks only B. Stored {A} and polled {B}
            // has equal counts but is caught by the second test.
            if (notifyingDevices.Count != this.notifyingDevices.Count 
                || notifyingDevices.Where(x => !this.notifyingDevices.Where(z => z.DeviceID.ToString() == x.DeviceID.ToString()).Any()).Any())
            {
                // Resets blinking cycle is right away to avoid light keeps turn off.
                this.TurnOnReaderNotification();
            }

            // Updates current status.
            UpdateStatus();
        }

        /// <summary>
        /// UpdateStatus.
        /// </summary>
        private void UpdateStatus()
        {
            // Gets current devices status.
            var status = this.GetDevicesStatus();

            // Device status has changed.
            if (!this.GetDevices().Equals(status))
            {
                // Updates UI content.
                this.pictureBoxReader.Image = this.GetPicture(status);
                // UpdateStatus runs once from Init and then on every tick. Setting the text can
                // resize the auto-size label and so move the button and form through
                // LabelDescription_SizeChanged when content was given.
                this.labelDescription.Text = this.GetDescription(status);

                // Store current status.
                this.devicesStatus = status;
            }
        }

        /// <summary>
        /// GetDescription.
        /// </summary>
        /// <param name="status">The current status.</param>
        /// <returns></returns>
        private string GetDescription(DevicesStatus status) 
        {
            // Messages are chosen in a fixed order: no configured device, both connected, card
            // connected, finger connected, both found, card found, finger found, none found. For
            // example, a connected card reader with a fingerprint reader that is only found gives
            // UseCardDevice.
            var devices = this.GetDevicesConfigurations();

            // A null or empty configuration list wins over any device status.
            if (devices == null || devices.Count == 0) 
            {
                // Each branch uses the caller's text from content.Resources when content exists
                // and that text is not null or empty; otherwise it uses the built-in
                // Resources.DevicesStatus string.
                if (this.content == null) 
                {
                    return Resources.DevicesStatus.NoDeviceConfigured;
                }
                else if (string.IsNullOrEmpty(this.content.Resources.NoDeviceConfigured))
                {
                    return Resources.DevicesStatus.NoDeviceConfigured;
                }
                else
                {
                    return this.content.Resources.NoDeviceConfigured;
                }
            } 
            else if (status.CardDevice.Connected && status.FingerDevice.Connected) 
            {
                if (this.content == null)
                {
                    return Resources.DevicesStatus.UseAnyDevice;
                }
                else if (string.IsNullOrEmpty(this.content.Resources.UseAnyDevice))
                {
                    return Resources.DevicesStatus.UseAnyDevice;
                }
                else
                {
                    return this.content.Resources.UseAnyDevice;
                }
            }
            else if (status.CardDevice.Connected)
            {
                if (this.content == null)
                {
                    return Resources.DevicesStatus.UseCardDevice;
                }
                else if (string.IsNullOrEmpty(this.content.Resources.UseCardDevice))
                {
                    return Resources.DevicesStatus.UseCardDevice;
                }
                else
                {
                    return this.content.Resources.UseCardDevice;
                }
            }
            else if (status.FingerDevice.Connected)
            {
                if (this.content == null)
                {
                    return Resources.DevicesStatus.UseFingerDevice;
                }
                else if (string.IsNullOrEmpty(this.content.Resources.UseFingerDevice))
                {
                    return Resources.DevicesStatus.UseFingerDevice;
                }
                else
                {
                    return this.content.Resources.UseFingerDevice;
                }
            }
            else if (status.CardDevice.Found && status.FingerDevice.Found)
            {
                // The Found branches are reached only when neither device is connected, because
                // every connected case has already returned.
                if (this.content == null)
                {
                    return Resources.DevicesStatus.ConnectAnyDevice;
                }
                else if (string.IsNullOrEmpty(this.content.Resources.ConnectAnyDevice))
                {
                    return Resources.DevicesStatus.ConnectAnyDevice;
                }
                else
                {
                    return this.content.Resources.ConnectAnyDevice;
                }
            }
            else if (status.CardDevice.Found)
            {
                if (this.content == null)
                {
                    return Resources.DevicesStatus.ConnectCardDevice;
                }
                else if (string.IsNullOrEmpty(this.content.Resources.ConnectCardDevice))
                {
                    return Resources.DevicesStatus.ConnectCardDevice;
                }
                else
                {
                    return this.content.Resources.ConnectCardDevice;
                }
            }
            else if (status.FingerDevice.Found) 
            {
                if (this.content == null)
                {
                    return Resources.DevicesStatus.ConnectFingerDevice;
                }
                else if (string.IsNullOrEmpty(this.content.Resources.ConnectFingerDevice))
                {
                    return Resources.DevicesStatus.ConnectFingerDevice;
                }
                else
                {
                    return this.content.Resources.ConnectFingerDevice;
                }
            }
            else
            {
                // Reached when configurations exist but neither the card nor the finger device is
                // connected or found.
                if (this.content == null)
                {
                    return Resources.DevicesStatus.NoDeviceFound;
                }
                else if (string.IsNullOrEmpty(this.content.Resources.NoDeviceFound))
                {
                    return Resources.DevicesStatus.NoDeviceFound;
                }
                else
                {
                    return this.content.Resources.NoDeviceFound;
                }
            }
        }

        /// <summary>
        /// GetPicture.
        /// </summary>
        /// <param name="status">The current status.</param>
        /// <returns></returns>
        private Bitmap GetPicture(DevicesStatus status) => status.FingerDevice.Connected
            ? Assets.TileFinger
            : status.CardDevice.Connected
                ? Assets.TileCard
                : Assets.TileNone;

        /// <summary>
        /// GetDevicesStatus.
        /// </summary>
        /// <returns></returns>
        private DevicesStatus GetDevicesStatus()
        {
            // Gets connected devices.
            var devices = new List<IDeviceBase>();

            // Gets available devices.
            var configurations = this.GetDevicesConfigurations();
            // Available devices are matched by each configuration's DeviceID. A configured device
            // that is not detected is left out, and detected devices without a configuration are
            // ignored.
            var availableDevices = this.GetDevices();

            // Adds devices to status.
            if (configurations != null)
            {
                foreach (var device in configurations)
                {
                    IDeviceBase availableDevice;

                    // A key that maps to a null device is skipped as well.
                    if (availableDevices.TryGetValue(device.DeviceID, out availableDevice) && availableDevice != null)
                    {
                        devices.Add(availableDevice);
                    }
                }
            }

            // Returns current devices status.
            return DeviceUtils.GetDevicesStatus(devices);
        }

        /// <summary>
        /// Gets the notification devices;
        /// </summary>
        /// <returns></returns>
        private IList<IDeviceBase> GetNotificationDevices()
        {
            // Gets connected devices.
            var devices = new List<IDeviceBase>();

            // Gets the available configurations.
            var configurations = this.GetDevicesConfigurations();

            // Configurations exist.
            if (configurations != null)
            {
                // Gets available connected devices.
                var availableDevices = this.GetDevices();

                // Adds devices to status.
                foreach (var device in configurations)
                {
                    IDeviceBase availableDevice;

                    // Unlike GetDevicesStatus, a device must also report IsConnected and be RD3 or
                    // RD5. Configured fingerprint readers and other types are never returned, and
                    // the result keeps the configuration order.
                    if (availableDevices.TryGetValue(device.DeviceID, out availableDevice) 
                        && availableDevice != null
                        && availableDevice.IsConnected())
                    {
                        // Only card readers.
                        switch (availableDevice.DeviceType)
                        {
                            // Allows RD3 and RD5 only.
                            case DeviceTypes.RD3:
                            case DeviceTypes.RD5:
                                devices.Add(availableDevice);

                                break;

                            default:

                                // Here continue moves on to the next configuration, with the same
                                // effect as break, since nothing follows the switch inside the
                                // loop.
                                continue;
                        }
                    }
                }
            }

            // Returns current devices status.
            return devices;
        }

        /// <summary>
        /// Controls reader's light notification.
        /// </summary>
        /// <param name="firstCycle">The first cycle flag.</param>
        /// <returns></returns>
        private void TurnOnReaderNotification(bool firstCycle = true)
        {
            // Only CardReaders and All dialogs notify readers, so a FingerprintReaders dialog
            // never creates the notification timer. After the loop, the whole polled list,
            // including skipped devices, replaces notifyingDevices; DevicesTimer_Tick compares
            // against that list.
            if (this.readerType == ReaderTypes.CardReaders || this.readerType == ReaderTypes.All)
            {
                // Gets available connected devices.
                var devices = this.GetNotificationDevices();

                // Notifies devices.
                foreach (var device in devices)
                {
                    // Device is valid and connected.
                    if (device != null && device.IsConnected())
                    {
                        // First cycle and device has already been notifyed.
                        if (firstCycle && this.notifyingDevices.Where(x => x.DeviceID.ToString() == device.DeviceID.ToString()).Any())
                        {
                            // On a first cycle, a device already in notifyingDevices is skipped. A
                            // devices-timer tick therefore only starts notifying readers that
                            // newly appeared.
                            continue;
                        }

                        switch (device.DeviceType)
                        {
                            case DeviceTypes.RD3:

                                // Only notify on first cycle.
                                if (!firstCycle)
                                {
                                    // Timer-driven repeats (firstCycle false) resend only to RD5
                                    // readers. An RD3 gets the command once while it stays in
                                    // notifyingDevices.
                                    continue;
                                }

                                // The device ID string, the Blink(600) payload and the flag are
                                // wrapped in a CommandSendDataRequest and sent as bytes with
                                // Commands.SendDataToReader.
                                var rD3Request = new CommandSendDataRequest(device.DeviceID.ToString(), ReaderCommands.Blink(600), true);
                                this.ALVARIOReader.SendCommand(Commands.SendDataToReader, rD3Request.SerializeAsByteArray());

                                break;

                            case DeviceTypes.RD5:

                                var rD5Request = new CommandSendDataRequest(device.DeviceID.ToString(), ReaderCommands.Blink(600), true);
                                // The RD5 request uses the overload that takes a response
                                // callback, and the callback discards whatever comes back.
                                this.ALVARIOReader.SendCommand(Commands.SendDataToReader, rD5Request.SerializeAsByteArray(), (response) => 
                                {
                                    // Ignore response.
                                });

                                break;

                            default:

                                continue;
                        }
                    }
                }

                // Keeps notifying devices in case the light is shut down.
                this.notifyingDevices = devices;

                // Starts timer.
                if (this.notificationTimer == null)
                {
                    // The timer is created once and keeps running until TurnOffReaderNotification.
                    // 300 − 30 = 270, and 270 × DEVICES_TIMER_DELAY gives an interval of 270000
                    // ms, which is 30 steps of 1000 ms short of NOTIFICATION_CYCLE_LENGTH such
                    // steps.
                    var cycleLength = NOTIFICATION_CYCLE_LENGTH - 30;

                    this.notificationTimer = new Timer();
                    this.notificationTimer.Interval = cycleLength * DEVICES_TIMER_DELAY;
                    this.notificationTimer.Tick += this.NotificationTimer_Tick;
                    this.notificationTimer.Start();
                }
            }
        }

        /// <summary>
        /// Controls reader's light notification.
        /// </summary>
        /// <returns></returns>
        private void TurnOffReaderNotification()
        {
            // Uses the same reader-type check as TurnOnReaderNotification, so for
            // FingerprintReaders nothing is sent and there is no timer to stop, because none was
            // made.
            if (this.readerType == ReaderTypes.CardReaders || this.readerType == ReaderTypes.All)
            {
                // Notifies devices.
                foreach (var device in this.notifyingDevices)
                {
                    // Device is valid and connected.
                    if (device != null && device.IsConnected())
                    {
                        // Only devices still reporting IsConnected get a command. RD3 readers
                        // receive Blink(1) and RD5 readers Blink(0), the RD5 again through the
                        // callback overload with its response ignored.
                        switch (device.DeviceType)
                        {
                            case DeviceTypes.RD3:

                                var request3 = new CommandSendDataRequest(device.DeviceID.ToString(), ReaderCommands.Blink(1), true);
                                this.ALVARIOReader.SendCommand(Commands.SendDataToReader, request3.SerializeAsByteArray());

                                break;

                            case DeviceTypes.RD5:

                                var request5 = new CommandSendDataRequest(device.DeviceID.ToString(), ReaderCommands.Blink(0), true);
                                this.ALVARIOReader.SendCommand(Commands.SendDataToReader, request5.SerializeAsByteArray(), (response) =>
                                {
                                    // Ignore response.
                                });

                                break;

                            default:

                                continue;
                        }
                    }
                }

                // Restart blinking memory list.
                this.notifyingDevices.Clear();

                // Stops notification timer.
                this.notificationTimer?.Stop();
                // After the list is cleared and the timer disposed, a later
                // TurnOnReaderNotification would treat every reader as new and create a fresh
                // timer.
                this.notificationTimer?.Dispose();
                this.notificationTimer = null;
            }
        }

        /// <summary>
        /// NotificationTimer_Tick.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void NotificationTimer_Tick(object sender, EventArgs e)
        {
            // Keeps notifying devices.
            TurnOnReaderNotification(false);
        }

        /// <summary>
        /// ALVARIOReader_DataReceived.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        private void ALVARIOReader_DataReceived(object sender, DataEventArgs args)
        {
            // The reader that delivered the data is dropped from notifyingDevices, so the turn-off
            // pass run from OnFormClosing sends it no command. args.DeviceID is compared against
            // each DeviceID as a string, and a new list is built rather than removing in place.
            this.notifyingDevices = this.notifyingDevices.Where(x => x.DeviceID.ToString() != args.DeviceID).ToList();

            // Close happens inside FireDataReceivedCallback, which first moves the call onto the
            // UI thread.
            this.FireDataReceivedCallback(args);
        }

        /// <summary>        
        /// Fires DataReceivedCallback to handle the data from ALVARIOReader.DataReceived
        /// </summary>
        /// <param name="args"></param>   
        private void FireDataReceivedCallback(DataEventArgs args)
        {
            // When the event arrives off the UI thread, the call is marshalled with Invoke. Invoke
            // blocks until the UI-thread run finishes, and this call then returns without touching
            // the form.
            if (this.InvokeRequired)
            {
                var d = new DataReceivedCallback(this.FireDataReceivedCallback);
                this.Invoke(d, new object[] { args });

                return;
            }

            // ReceivedData is set only here. A caller reading it after the dialog closes through
            // Cancel therefore finds it still null.
            this.ReceivedData = args;

            // Close goes through OnFormClosing, which tears down the timers, the reader
            // notification and the client.
            this.Close();
        }

        /// <summary>
        /// ButtonCancel_Click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // buttonCancel also carries DialogResult.Cancel and is the form's CancelButton, so the
            // Escape key reaches the same close path.
            this.Close();
        }

        /// <summary>
        /// OnFormClosing.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns></returns>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The devices timer stops first so no tick runs after the client is disposed.
            // Notification is turned off before Dispose because that step still sends commands
            // through ALVARIOReader.
            this.StopDevicesTimer();
            this.TurnOffReaderNotification();
            // Detaching the handler before Dispose stops further DataReceived events from calling
            // back into this form.
            this.ALVARIOReader.DataReceived -= this.ALVARIOReader_DataReceived;
            this.ALVARIOReader.Dispose();

            // Base
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when managed resources are being released. The
            // controls in Controls are disposed by base.Dispose.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBoxReader = new System.Windows.Forms.PictureBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelSubtitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxReader
            // 
            this.pictureBoxReader.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBoxReader.Location = new System.Drawing.Point(22, 75);
            this.pictureBoxReader.Name = "pictureBoxReader";
            this.pictureBoxReader.Size = new System.Drawing.Size(240, 240);
            this.pictureBoxReader.TabIndex = 0;
            this.pictureBoxReader.TabStop = false;
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(65, 354);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(152, 41);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelTitle.Location = new System.Drawing.Point(18, 19);
            this.labelTitle.MaximumSize = new System.Drawing.Size(248, 60);
            this.labelTitle.MinimumSize = new System.Drawing.Size(248, 20);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(248, 20);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Title";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(22, 322);
            this.labelDescription.MaximumSize = new System.Drawing.Size(240, 120);
            this.labelDescription.MinimumSize = new System.Drawing.Size(240, 20);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(240, 20);
            this.labelDescription.TabIndex = 0;
            this.labelDescription.Text = "Description";
            // 
            // labelSubtitle
            // 
            this.labelSubtitle.AutoSize = true;
            this.labelSubtitle.Location = new System.Drawing.Point(22, 48);
            this.labelSubtitle.MaximumSize = new System.Drawing.Size(240, 60);
            this.labelSubtitle.MinimumSize = new System.Drawing.Size(240, 20);
            this.labelSubtitle.Name = "labelSubtitle";
            this.labelSubtitle.Size = new System.Drawing.Size(240, 20);
            this.labelSubtitle.TabIndex = 0;
            this.labelSubtitle.Text = "Subtitle";
            // 
            // ReaderDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(284, 409);
            this.Controls.Add(this.labelSubtitle);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.pictureBoxReader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ReaderDialog";
            this.Text = "ReaderForm";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Callback used to handle received data on the UI thread.
        /// </summary>
        /// <param name="data">The data.</param>
        private delegate void DataReceivedCallback(DataEventArgs data);
    }
}
