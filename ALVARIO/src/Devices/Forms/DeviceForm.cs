/*
 * Shows the devices that a local or remote reader service reports as a checkable icon list, lets
 * the user choose which ones an app type uses, and saves that choice. The constructor first loads
 * the saved device IDs, then fetches the devices, and only then calls Init, which builds the list
 * and starts a timer that recolors items by connection state. Each operation branches on
 * IsLocalServer. Locally it calls the config object or DeviceUtils directly. Remotely it sends a
 * serialized command through the client and continues in a response callback, which can run on
 * another thread, so methods that touch controls re-enter themselves through Invoke. Saving locks
 * the buttons and timer until SaveDevicesConfigDone either raises onSave and closes, or restores
 * them. Right clicks open a context menu to configure a device, add an external reader or remove
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.Drawing;
using ALVARIO.Forms;
using ALVARIO.Devices.Enums;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices.Forms
{
    internal partial class DeviceForm : ALVARIOForm
    {
        /// <summary>
        /// Result callbacks for LoadDevicesConfig and GetDevices; in remote mode they are called
        /// from inside the client's response handler rather than before the method returns.
        /// </summary>
        public delegate void GetDevicesConfigCallbackDelegate(string[] deviceIDs);
        public delegate void GetDevicesCallbackDelegate(IDeviceBase[] devices);
        /// <summary>
        /// Private delegates used only so the matching method can call itself again through Invoke
        /// on the UI thread.
        /// </summary>
        private delegate void BuildDeviceListViewCallback();
        private delegate void InitCallback();
        private delegate void CloseCallback();
        private delegate void RefreshDeviceListCallback();
        private delegate void UpdateDeviceListViewCallback();
        private delegate void SaveDevicesConfigDoneCallback(bool success);
        private delegate void ShowErrorCallback(string text, string caption);

        /// <summary>
        /// IDs to show as checked; set from the saved config at startup and re-read from the
        /// checkboxes before each refresh, so a rebuild keeps the user's current ticks.
        /// </summary>
        private IList<string> selectedDeviceIDs;
        /// <summary>
        /// Latest device set from GetDevices, replaced whole on each refresh; read by list
        /// building, the timer recolor and the context menu lookups.
        /// </summary>
        private IList<IDeviceBase> devices;
        private readonly Timer refreshTimer;
        private readonly AppTypes appType;
        private readonly string serverName;
        private readonly DeviceTypes[] deviceTypes;
        private readonly IRDXReaderConfig alvarioConfig;
        private readonly IRDXReaderClient alvarioClient;
        private event EventHandler<DevicesEventArgs> onSave;
        /// <summary>
        /// Maps DeviceName to its index in imageList, so devices sharing a name share one image;
        /// entries are only ever added.
        /// </summary>
        private Dictionary<string, int> deviceImages = new Dictionary<string, int>();
        private ImageList imageList = new ImageList()
        {
            ImageSize = new Size(64, 64),
        };
        /// <summary>
        /// Recolor interval in milliseconds: 1000 for the local server, 10000 for a remote one.
        /// </summary>
        private const int LOCAL_REFRESH_INTERVAL = 1 * 1000;
        private const int REMOTE_REFRESH_INTERVAL = 10 * 1000;
        /// <summary>
        /// Set on right mouse down and cleared on mouse up, so the selection handler can tell a
        /// right click apart and leave the checkbox alone.
        /// </summary>
        private bool listViewRightClicked = false;
        /// <summary>
        /// Item most recently selected; the mouse handlers test the click point against its bounds
        /// to decide which menu applies.
        /// </summary>
        private ListViewItem listViewLastItem = null;

        public DeviceForm(AppTypes appType, DeviceTypes[] deviceTypes, EventHandler<DevicesEventArgs> onSave,
            string serverName = ".", Icon icon = null)
        {
            InitializeComponent();
            InitializeResources(icon);
            pictureBoxHelp.MouseEnter += new System.EventHandler(PictureBoxHelp_MouseEnter);
            pictureBoxHelp.MouseLeave += new System.EventHandler(PictureBoxHelp_MouseLeave);
            listViewDevices.MouseClick += new System.Windows.Forms.MouseEventHandler(ListViewDevices_MouseClick);
            listViewDevices.MouseDown += new System.Windows.Forms.MouseEventHandler(ListViewDevices_MouseDown);
            listViewDevices.MouseUp += new System.Windows.Forms.MouseEventHandler(ListViewDevices_MouseUp);

            this.appType = appType;
            this.serverName = serverName;
            this.deviceTypes = deviceTypes;
            this.onSave = onSave;

            // Null or empty is treated like ".", so IsLocalServer only has to compare against ".".
            if (string.IsNullOrEmpty(this.serverName)) {
                this.serverName = ".";
            }

            // Exactly one of alvarioConfig (local) and alvarioClient (remote) is set. The other
            // stays null.
            if (IsLocalServer()) {
                this.alvarioConfig = new ALVARIOReaderConfig();
            } else {
                this.alvarioClient = ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Default, ReaderTypes.All, serverName);
            }

            this.refreshTimer = new Timer()
            {
                Interval = IsLocalServer() ? LOCAL_REFRESH_INTERVAL : REMOTE_REFRESH_INTERVAL,
            };

            // Config is loaded before devices so selectedDeviceIDs is set when Init builds the
            // list. In remote mode both steps finish in response callbacks, possibly after the
            // constructor returns; until then Save and Refresh stay disabled as the designer
            // leaves them.
            LoadDevicesConfig((string[] deviceIDs) =>
            {
                selectedDeviceIDs = deviceIDs;

                GetDevices((devices) =>
                {
                    this.devices = devices.ToList();

                    Init();
                });

            });
        }

        private void InitializeResources(Icon icon)
        {
            // Falls back to the packaged icon when the caller passes none.
            this.Icon = (icon == null) ? Resources.Assets.ALVARIO : icon;
            Text = Resources.Form.Caption;
            labelTitle.Text = Resources.Form.Title;
            buttonSave.Text = Resources.Form.ButtonSave;
            buttonCancel.Text = Resources.Form.ButtonCancel;
            buttonRefresh.Text = Resources.Form.ButtonRefresh;
            pictureBoxHelp.Image = (Image)Resources.Assets.Help;
        }

        /// <summary>
        /// Runs once after the first load; the Tick handler is attached here only, and Save and
        /// Refresh are enabled only after the list exists.
        /// </summary>
        private void Init()
        {
            if (InvokeRequired) {
                InitCallback cmd = new InitCallback(Init);
                Invoke(cmd);
            } else {
                BuildDeviceListView();

                refreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
                refreshTimer.Start();
                buttonSave.Enabled = true;
                buttonRefresh.Enabled = true;
            }
        }

        /// <summary>
        /// Rebuilds the whole list from devices, using selectedDeviceIDs for the check state.
        /// </summary>
        private void BuildDeviceListView()
        {
            if (InvokeRequired) {
                BuildDeviceListViewCallback cmd = new BuildDeviceListViewCallback(BuildDeviceListView);
                Invoke(cmd);
            } else {

                // Adds a bitmap copy of DeviceImage to imageList the first time a DeviceName is
                // seen; later devices with that name reuse its index.
                foreach (var device in devices) {
                    if (!deviceImages.ContainsKey(device.DeviceName)) {
                        deviceImages.Add(device.DeviceName, imageList.Images.Count);
                        Bitmap bmp = new Bitmap(device.DeviceImage);
                        imageList.Images.Add(bmp);
                    }
                }

                listViewDevices.CheckBoxes = true;
                listViewDevices.HideSelection = true;
                listViewDevices.View = View.LargeIcon;
                listViewDevices.LargeImageList = imageList;
                listViewDevices.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(ListViewDevices_ItemSelectionChanged);


                // Devices whose GetPortName is null or empty get no item, so they can be neither
                // checked nor saved.
                listViewDevices.Items.Clear();
                foreach (var device in devices) {
                    var portName = device.GetPortName();
                    if (!string.IsNullOrEmpty(portName)) {
                        // Tag holds DeviceID as a string; GetSelectedDeviceIDs,
                        // UpdateDeviceListView and the context menu all match on this string.
                        ListViewItem item = new ListViewItem(GetDeviceFullName(device, portName), deviceImages[device.DeviceName])
                        {
                            Tag = device.DeviceID.ToString(),
                            ForeColor = GetDeviceColor(device),
                            Checked = selectedDeviceIDs.Contains(device.DeviceID.ToString())
                        };
                        listViewDevices.Items.Add(item);
                    }
                }

            }
        }

        /// <summary>
        /// Recolors only the existing items; it adds and removes none, so new or vanished devices
        /// show up only after a rebuild.
        /// </summary>
        private void UpdateDeviceListView()
        {
            if (InvokeRequired) {
                UpdateDeviceListViewCallback cmd = new UpdateDeviceListViewCallback(UpdateDeviceListView);
                Invoke(cmd);
            } else {

                foreach (ListViewItem item in listViewDevices.Items) {
                    string deviceID = (string)item.Tag;
                    // SingleOrDefault expects at most one device per ID string; items whose device
                    // is no longer in devices are skipped.
                    var device = devices.Where(x => x.DeviceID.ToString() == deviceID).SingleOrDefault();
                    if (device == null)
                        continue;

                    item.ForeColor = GetDeviceColor(device);
                }
            }
        }

        private string GetDeviceFullName(IDeviceBase device, string portName)
        {
            // A device named "Reader" on port "COM3" is shown as "Reader (COM3)".
            return device.Name + " (" + portName + ")";
        }

        private Color GetDeviceColor(IDeviceBase device)
        {
            // Green when IsConnected reports true, gray otherwise; used both when building and on
            // each timer tick.
            return device.IsConnected() ? System.Drawing.Color.Green : System.Drawing.Color.Gray;
        }

        /// <summary>
        /// Collects the tags of checked items in list order without duplicates; the result is an
        /// empty array when nothing is checked.
        /// </summary>
        private string[] GetSelectedDeviceIDs()
        {
            List<string> list = new List<string>();
            foreach (ListViewItem item in listViewDevices.Items) {
                if (item.Checked) {
                    string deviceID = (string)item.Tag;
                    if (list.Contains(deviceID) == false) {
                        list.Add(deviceID);
                    }
                }
            }
            return list.ToArray();
        }

        private void GetDevices(GetDevicesCallbackDelegate callback)
        {
            // Local lookup is synchronous, so the callback runs before GetDevices returns.
            if (IsLocalServer()) {
                var devices = DeviceUtils.GetDevices(deviceTypes).ToArray();
                callback(devices);
            } else {
                CommandGetDevicesRequest request = new CommandGetDevicesRequest(deviceTypes);
                this.alvarioClient.SendCommand(Commands.GetDevices, request.SerializeAsByteArray(), (byte[] response) =>
                {
                    var result = new CommandGetDevicesResponse(response);
                    // A failed status still calls back with an empty array, so the caller always
                    // proceeds and the list ends up empty.
                    if (result.Status == ResponseStatus.Success) {
                        callback(result.GetRemoteDevices());
                    } else {
                        callback(new IDeviceBase[] { });
                    }
                    return;
                });
            }
        }

        private void LoadDevicesConfig(GetDevicesConfigCallbackDelegate callback)
        {
            if (IsLocalServer()) {
                // When no config is stored for appType, or the remote status fails, the callback
                // gets an empty array and nothing starts checked.
                if (alvarioConfig.TryToGet(appType, out var devices)) {
                    var deviceIDs = devices.Select(x => x.DeviceID).ToArray();
                    callback(deviceIDs);
                } else {
                    callback(new string[] { });
                }
            } else {
                CommandGetDevicesConfigRequest request = new CommandGetDevicesConfigRequest();
                alvarioClient.SendCommand(Commands.GetDevicesConfiguration, request.SerializeAsByteArray(), (byte[] response) =>
                {
                    var responseData = new CommandGetDevicesConfigResponse(response);
                    if (responseData.Status == ResponseStatus.Success) {
                        callback(responseData.DeviceIDs);
                    } else {
                        callback(new string[] { });
                    }
                    return;
                });
            }
        }

        private void SaveDevicesConfig()
        {
            // Stops the timer and locks Save and Refresh so the list cannot change while the save
            // is pending; SaveDevicesConfigDone undoes this on failure.
            refreshTimer?.Stop();
            buttonSave.Enabled = false;
            buttonRefresh.Enabled = false;
            labelTitle.Text = Resources.Form.LabelSaveInProgress;
            labelTitle.ForeColor = System.Drawing.Color.Red;

            var deviceIDs = GetSelectedDeviceIDs();
            // The local store takes DeviceConfig objects, while the remote request below is built
            // from the raw ID strings.
            var deviceConfigs = deviceIDs.Select(x => { return (IDeviceConfig)new DeviceConfig(x); }).ToList();

            if (IsLocalServer()) {
                // On local success, SaveDevicesConfigDone runs first and closes the form; only
                // then does a short-lived client to "." send RefreshConfig with no payload and no
                // response callback.
                if (alvarioConfig.Save(appType, deviceConfigs)) {
                    SaveDevicesConfigDone(true);

                    using (var client = ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Default, ReaderTypes.All, ".")) {
                        client.SendCommand(Commands.RefreshConfig, null, null);
                    }
                } else {
                    SaveDevicesConfigDone(false);
                }
            } else {
                CommandSetDevicesConfigRequest request = new CommandSetDevicesConfigRequest(deviceIDs);
                alvarioClient.SendCommand(Commands.SetDevicesConfiguration, request.SerializeAsByteArray(), (byte[] response) =>
                {
                    var result = new CommandSetDevicesConfigResponse(response);
                    if (result.Status == ResponseStatus.Success) {
                        SaveDevicesConfigDone(true);
                    } else {
                        SaveDevicesConfigDone(false);
                    }
                });
            }
        }

        /// <summary>
        /// On success, restores the title, raises onSave with the IDs re-read from the checkboxes,
        /// and closes. On failure, it shows a message and re-enables the buttons and timer.
        /// </summary>
        private void SaveDevicesConfigDone(bool success)
        {
            if (InvokeRequired) {
                SaveDevicesConfigDoneCallback cmd = new SaveDevicesConfigDoneCallback(SaveDevicesConfigDone);
                Invoke(cmd, success);
            } else {
                labelTitle.Text = Resources.Form.Title;
                labelTitle.ForeColor = System.Drawing.Color.Black;

                if (success) {
                    DevicesEventArgs args = new DevicesEventArgs(GetSelectedDeviceIDs());
                    onSave?.Invoke(this, args);
                    Close();
                } else {
                    MessageBox.Show(Resources.Form.CannotSaveDeviceConfiguration, Resources.Form.ErrorSavingConfig);
                    buttonSave.Enabled = true;
                    buttonRefresh.Enabled = true;
                    refreshTimer?.Start();
                }
            }
        }

        /// <summary>
        /// True only for "." because the constructor already turned null or empty into ".".
        /// </summary>
        private bool IsLocalServer()
        {
            return (this.serverName == ".");
        }

        /// <summary>
        /// Turns selection into checkbox toggling. The selected item is deselected at once and
        /// remembered. A left click flips Checked, while a right click keeps the check state so the
        /// menu can use the item.
        /// </summary>
        private void ListViewDevices_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (e.Item.Selected) {
                listViewLastItem = e.Item;
                e.Item.Selected = false;
                e.Item.Focused = false;

                if (listViewRightClicked == false) {
                    e.Item.Checked = !e.Item.Checked;
                }
            }
        }

        private void ListViewDevices_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the right button sets the flag; the left button leaves it false.
            if (e.Button == MouseButtons.Right) {
                listViewRightClicked = true;
            }
        }

        private void ListViewDevices_MouseUp(object sender, MouseEventArgs e)
        {
            // Releases outside the last item, or when there is none, are forwarded to the click
            // handler so a right click on empty space can offer the add menu.
            listViewRightClicked = false;

            var itemToTest = listViewLastItem;
            if (itemToTest == null || !itemToTest.Bounds.Contains(e.Location)) {
                ListViewDevices_MouseClick(sender, e);
            }
        }

        /// <summary>
        /// Right click only. Over the last item of type RD3B_TCP it offers removal. Over any other
        /// item it offers configuration. Over empty space it offers to add an external reader when
        /// deviceTypes includes Any or RD3B_TCP.
        /// </summary>
        private void ListViewDevices_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) {
                var item = listViewLastItem;
                if (item != null && item.Bounds.Contains(e.Location)) {

                    string deviceID = (string)item.Tag;
                    // A device missing from the current set, for example after a refresh, shows no
                    // menu.
                    var device = devices.Where(x => x.DeviceID.ToString() == deviceID).FirstOrDefault();
                    if (device == null)
                        return;

                    if (device.DeviceType == DeviceTypes.RD3B_TCP) {
                        contextMenuStrip1.Items.Clear();
                        StringBuilder builder1 = new StringBuilder();
                        builder1.Append(Resources.Form.RemoveExternalReader);
                        builder1.Append(":");
                        builder1.AppendLine();
                        builder1.Append(GetDeviceFullName(device, device.GetPortName()));
                        // The removal runs only after a Yes in the confirmation box.
                        contextMenuStrip1.Items.Add(builder1.ToString(), Resources.Assets.IconRemove, (object obj, EventArgs args) =>
                        {
                            string devName = device.Name + " (" + device.GetPortName() + ")";
                            if (MessageBox.Show(String.Format(Resources.Form.ConfirmRemoveExternalReaderText, devName),
                                Resources.Form.ConfirmRemoveExternalReaderTitle,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) {
                                RemoveExternalDevice(deviceID);
                            }
                        });
                        contextMenuStrip1.Items[0].Enabled = true;
                        contextMenuStrip1.Show(Cursor.Position);
                    } else {

                        bool enableItem = false;
                        bool isConnected = device.IsConnected();

                        StringBuilder builder = new StringBuilder();
                        builder.Append(Resources.Form.ConfigureDevice);
                        builder.Append(":");
                        builder.AppendLine();
                        builder.Append(GetDeviceFullName(device, device.GetPortName()));

                        // Listed types get an "invalid" note and a disabled entry. Other
                        // disconnected devices get an "offline" note. Only connected RD3 or RD5
                        // devices enable the entry. For example, a connected RD3F stays disabled
                        // with a note, and a connected device of any unlisted type is disabled
                        // with no note.
                        if (device.DeviceType == DeviceTypes.RD3F ||
                            device.DeviceType == DeviceTypes.RD3F2 ||
                            device.DeviceType == DeviceTypes.RD3F3 ||
                            device.DeviceType == DeviceTypes.OMNIKEY_5x21 ||
                            device.DeviceType == DeviceTypes.SCL3711 ||
                            device.DeviceType == DeviceTypes.ACR122U ||
                            device.DeviceType == DeviceTypes.ACR1281U ||
                            device.DeviceType == DeviceTypes.AXAGON ||
                            device.DeviceType == DeviceTypes.DELL_KB813 ||
                            device.DeviceType == DeviceTypes.OMNIKEY_5422 ||
                            device.DeviceType == DeviceTypes.OMNIKEY_3121 ||
                            device.DeviceType == DeviceTypes.GEMALTO_CT30 ||
                            device.DeviceType == DeviceTypes.AKASA ||
                            device.DeviceType == DeviceTypes.GENERIC ||
                            device.DeviceType == DeviceTypes.RRD5 ||
                            device.DeviceType == DeviceTypes.EDK5X) {
                            builder.AppendLine();
                            builder.Append(Resources.Form.ConfigureDeviceInvalid);
                        } else if (!isConnected) {
                            builder.AppendLine();
                            builder.Append(Resources.Form.ConfigureDeviceOffline);
                        } else if (device.DeviceType == DeviceTypes.RD3 || device.DeviceType == DeviceTypes.RD5) {
                            enableItem = true;
                        }

                        contextMenuStrip1.Items.Clear();
                        contextMenuStrip1.Items.Add(builder.ToString(), device.DeviceImage, (object obj, EventArgs args) =>
                        {
                            // Opens the configuration dialog modally for this device ID on the
                            // same server.
                            using (var configForm = new DeviceConfigForm(appType, deviceID, serverName)) {
                                configForm.ShowDialog();
                            }
                        });
                        contextMenuStrip1.Items[0].Enabled = enableItem;
                        contextMenuStrip1.Show(Cursor.Position);
                    }
                } else if (deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.RD3B_TCP)) {
                    contextMenuStrip1.Items.Clear();
                    contextMenuStrip1.Items.Add(Resources.Form.AddExternalReader, Resources.Assets.IconAdd, (object obj, EventArgs args) =>
                    {
                        // The dialog receives both the config and the client, one of which is
                        // null, and calls ExternalDevice_Created so this list refreshes after a
                        // reader is added.
                        using (var configForm = new DeviceExternalForm(alvarioConfig, alvarioClient, IsLocalServer(), ExternalDevice_Created)) {
                            configForm.ShowDialog();
                        }
                    });
                    contextMenuStrip1.Items[0].Enabled = true;
                    contextMenuStrip1.Show(Cursor.Position);
                }
            }
        }

        private void RemoveExternalDevice(string deviceID)
        {
            if (IsLocalServer()) {
                // Local removal is synchronous, and its boolean result goes straight to
                // RemovedExternalDevice.
                bool success = alvarioConfig.RemoveExternalDevice(deviceID);
                RemovedExternalDevice(deviceID, success);
            } else {
                CommandRemoveExternalDeviceRequest request = new CommandRemoveExternalDeviceRequest(deviceID);
                alvarioClient.SendCommand(Commands.RemoveExternalDevice, request.SerializeAsByteArray(), (byte[] response) =>
                {
                    CommandRemoveExternalDeviceResponse result = new CommandRemoveExternalDeviceResponse(response);
                    // A successful status still passes result.Success, which can be false and then
                    // shows the generic error; a failed status shows the server's error text
                    // instead.
                    if (result.Status == ResponseStatus.Success) {
                        RemovedExternalDevice(deviceID, result.Success);
                    } else {
                        ShowError(Resources.FormExternal.ErrorDeviceNotRemoved + "\n" + result.Error, Resources.FormExternal.TitleUnexpectedError);
                    }
                });
            }
        }

        private void RemovedExternalDevice(string deviceID, bool success)
        {
            // A successful removal rebuilds the list through ExternalDevice_Removed.
            if (success) {
                ExternaDeviceEventArgs args = new ExternaDeviceEventArgs();
                args.DeviceID = deviceID;
                ExternalDevice_Removed(this, args);
            } else {
                ShowError(Resources.FormExternal.ErrorDeviceNotRemoved, Resources.FormExternal.TitleUnexpectedError);
            }
        }

        /// <summary>
        /// Marshals to the UI thread because remote removal reports errors from the response
        /// callback.
        /// </summary>
        private void ShowError(string text, string caption)
        {
            if (InvokeRequired) {
                ShowErrorCallback cmd = new ShowErrorCallback(ShowError);
                Invoke(cmd, text, caption);
            } else {
                MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ExternalDevice_Created(object sender, ExternaDeviceEventArgs e)
        {
            // Both create and remove events simply re-fetch the devices and rebuild the list.
            ButtonRefresh_Click(sender, EventArgs.Empty);
        }

        private void ExternalDevice_Removed(object sender, ExternaDeviceEventArgs e)
        {
            ButtonRefresh_Click(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Only recolors the current items; it fetches no devices.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            UpdateDeviceListView();
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            SaveDevicesConfig();
        }

        /// <summary>
        /// Rebuilds the list after a refresh fetch and restarts the timer; it re-enables Refresh
        /// but leaves Save as it was.
        /// </summary>
        private void RefreshDeviceList()
        {
            if (InvokeRequired) {
                RefreshDeviceListCallback cmd = new RefreshDeviceListCallback(RefreshDeviceList);
                Invoke(cmd);
            } else {
                BuildDeviceListView();

                refreshTimer?.Start();
                buttonRefresh.Enabled = true;
            }
        }

        private void ButtonRefresh_Click(object sender, EventArgs e)
        {
            // Can be reached from dialog or remote callbacks, so it re-invokes itself on the UI
            // thread.
            if (InvokeRequired) {
                Invoke(new EventHandler(ButtonRefresh_Click), sender, e);
                return;
            }
            buttonRefresh.Enabled = false;
            refreshTimer?.Stop();
            // Captures the current checks before the fetch so BuildDeviceListView keeps them on
            // the new items.
            selectedDeviceIDs = GetSelectedDeviceIDs();

            GetDevices((devices) =>
            {
                this.devices = devices.ToList();
                RefreshDeviceList();
            });
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Marshals Close in case this runs off the UI thread.
            if (InvokeRequired) {
                CloseCallback cmd = new CloseCallback(Close);
                Invoke(cmd);
            } else {
                Close();
            }
        }

        /// <summary>
        /// alvarioClient is null for the local server. The timer is stopped before disposal so no
        /// tick runs against a closing form.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            refreshTimer?.Stop();
            refreshTimer?.Dispose();
            alvarioClient?.Dispose();
            base.OnClosing(e);
        }

        private void PictureBoxHelp_Click(object sender, EventArgs e)
        {
            // Shows the help text in an information box.
            MessageBox.Show(Resources.Form.TipText, Resources.Form.TipTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        void PictureBoxHelp_MouseEnter(object sender, EventArgs e)
        {
            // Swaps to the hover image and a hand cursor; MouseLeave restores both.
            pictureBoxHelp.Image = (Image)Resources.Assets.HelpOver;
            pictureBoxHelp.Cursor = Cursors.Hand;
        }

        void PictureBoxHelp_MouseLeave(object sender, EventArgs e)
        {
            pictureBoxHelp.Image = (Image)Resources.Assets.Help;
            pictureBoxHelp.Cursor = Cursors.Default;
        }
    }
}
