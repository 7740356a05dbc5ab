/*
 * Lets the user choose which devices of the given types an app should use, either on this machine
 * (server name ".") or on a remote reader server reached through a UDP client. Construction loads
 * the saved selection of device IDs, then the list of available devices, and only then builds the
 * checkbox list view and enables Save and Refresh. A timer recolours items by connection state,
 * Refresh fetches the devices again while keeping the current checks, and Save stores the checked
 * IDs before raising the onSave callback and closing. Right-clicks open menus to configure a
 * device or to add or remove an external reader. Remote replies can arrive off the UI thread, so
 * every method that touches controls re-invokes itself on that thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Forms;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;

namespace ALVARIO.Devices.Forms
{
    internal partial class DeviceForm : ALVARIOForm
    {
        /// <summary>
        /// Selects whose device configuration is loaded and saved. It is also passed to the client
        /// factory and to DeviceConfigForm.
        /// </summary>
        private readonly AppTypes appType;
        /// <summary>
        /// "." means this machine and any other value names a remote server. The constructor turns
        /// null or empty into ".".
        /// </summary>
        private readonly string serverName;
        /// <summary>
        /// Filters which devices are listed. It is also checked for Serial or External to decide
        /// whether right-clicking empty space offers "add external reader".
        /// </summary>
        private readonly DeviceTypes[] deviceTypes;
        /// <summary>
        /// Stays null until the first GetDevices callback and is replaced as a whole on each
        /// refresh. List items are matched to it by comparing their Tag with DeviceID.ToString().
        /// </summary>
        private IList<ALVARIO.Devices.Interfaces.IDeviceBase> devices = null;
        /// <summary>
        /// Maps each DeviceName to its index in imageList, so devices that share a name share one
        /// icon. Entries are never removed, so the indices stay valid across rebuilds.
        /// </summary>
        private Dictionary<string, int> deviceImages = new Dictionary<string, int>();
        private ImageList imageList = new ImageList() { ImageSize = new Size(64, 64) };
        /// <summary>
        /// Each tick only recolours the existing items. The interval depends on whether the server
        /// is local or remote.
        /// </summary>
        private readonly Timer refreshTimer;
        private readonly IRDXReaderConfig alvarioConfig;
        private readonly IRDXReaderClient alvarioClient;
        /// <summary>
        /// IDs to pre-check when the list is built. They come from the saved configuration at
        /// first, and on refresh from the current checkboxes, so unsaved choices survive a rebuild.
        /// </summary>
        private IList<string> selectedDeviceIDs;
        /// <summary>
        /// Raised only after a successful save, with the IDs checked at that moment.
        /// </summary>
        private event EventHandler<DevicesEventArgs> onSave;
        /// <summary>
        /// One second for a local server and ten seconds for a remote one, the latter to keep
        /// network traffic down.
        /// </summary>
        private const int LOCAL_REFRESH_INTERVAL = 1 * 1000;
        private const int REMOTE_REFRESH_INTERVAL = 10 * 1000;
        /// <summary>
        /// Set when the right button goes down and cleared when it comes up. While it is set,
        /// selecting an item does not toggle its checkbox.
        /// </summary>
        private bool listViewRightClicked = false;
        /// <summary>
        /// The item most recently selected. A right-click counts as "on a device" only if it falls
        /// inside this item's bounds.
        /// </summary>
        private ListViewItem listViewLastItem = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceForm(AppTypes appType, DeviceTypes[] deviceTypes, EventHandler<DevicesEventArgs> onSave, string serverName = ".", Icon icon = null)
        {
            // The designer-created controls must exist before InitializeResources writes their
            // texts and images.
            InitializeComponent();
            InitializeResources(icon);

            // These mouse handlers are wired here rather than in the designer code.
            pictureBoxHelp.MouseEnter += PictureBoxHelp_MouseEnter;
            pictureBoxHelp.MouseLeave += PictureBoxHelp_MouseLeave;
            listViewDevices.MouseClick += ListViewDevices_MouseClick;
            listViewDevices.MouseDown += ListViewDevices_MouseDown;
            listViewDevices.MouseUp += ListViewDevices_MouseUp;

            this.appType = appType;
            this.serverName = serverName;
            this.deviceTypes = deviceTypes;
            this.onSave = onSave;
            // An empty server name is normalised so that IsLocalServer treats it as local.
            if (String.IsNullOrEmpty(this.serverName))
            {
                this.serverName = ".";
            }
            // Exactly one of alvarioConfig and alvarioClient is set and the other stays null.
            // Every use is guarded by IsLocalServer, and DeviceExternalForm receives both.
            if (IsLocalServer())
            {
                // In local mode the configuration is read and written directly, without a client.
                this.alvarioConfig = new ALVARIOReaderConfig();
            }
            else
            {
                // In remote mode a UDP client is used for every request. OnClosing disposes it.
                this.alvarioClient = ALVARIOReaderClientFactory.Instance(appType, ClientTypes.UDP, ReaderTypes.READER, this.serverName);
            }
            // The timer is created stopped; Init starts it once the list exists.
            this.refreshTimer = new Timer
            {
                Interval = (IsLocalServer() ? LOCAL_REFRESH_INTERVAL : REMOTE_REFRESH_INTERVAL)
            };

            // The device fetch starts only inside the config callback, so selectedDeviceIDs is set
            // before BuildDeviceListView reads it. In remote mode both callbacks run from response
            // handlers, which is why Init marshals to the UI thread. Until Init runs, Save and
            // Refresh stay disabled as the designer left them.
            LoadDevicesConfig((deviceIDs) =>
            {
                this.selectedDeviceIDs = deviceIDs;
                this.GetDevices((devices) =>
                {
                    this.devices = devices.ToList();
                    this.Init();
                });
            });
        }

        /// <summary>
        /// Initializes resources
        /// </summary>
        private void InitializeResources(Icon icon)
        {
            // Falls back to the library's own icon when the caller passes none.
            this.Icon = (icon == null ? Resources.Assets.ALVARIO : icon);
            this.Text = Resources.Form.Caption;
            this.labelTitle.Text = Resources.Form.Title;
            this.buttonSave.Text = Resources.Form.ButtonSave;
            this.buttonCancel.Text = Resources.Form.ButtonCancel;
            this.buttonRefresh.Text = Resources.Form.ButtonRefresh;
            this.pictureBoxHelp.Image = Resources.Assets.Help;
        }

        /// <summary>
        /// Init method
        /// </summary>
        private void Init()
        {
            // Init can be reached from a client response thread, so it re-invokes itself on the UI
            // thread before touching controls.
            if (this.InvokeRequired)
            {
                var d = new InitCallback(Init);
                this.Invoke(d);
            }
            else
            {
                // The list is built before Save is enabled, so a save always reads checks from a
                // populated list.
                this.BuildDeviceListView();
                this.refreshTimer.Tick += this.RefreshTimer_Tick;
                this.refreshTimer.Start();
                this.buttonSave.Enabled = true;
                this.buttonRefresh.Enabled = true;
            }
        }

        /// <summary>
        /// Save devices configuration method
        /// </summary>
        private void SaveDevicesConfig()
        {
            // Stops the timer and disables both buttons so nothing rebuilds or resaves the list
            // mid-save. The title turns red as a progress hint until SaveDevicesConfigDone
            // restores it.
            this.refreshTimer?.Stop();
            this.buttonSave.Enabled = false;
            this.buttonRefresh.Enabled = false;
            this.labelTitle.Text = Resources.Form.LabelSaveInProgress;
            this.labelTitle.ForeColor = System.Drawing.Color.Red;

            // Reads the live checkbox state, not selectedDeviceIDs. Each ID becomes one
            // DeviceConfig.
            string[] deviceIDs = this.GetSelectedDeviceIDs();
            List<IDeviceConfig> configList = deviceIDs.Select(x => new DeviceConfig(x)).ToList<IDeviceConfig>();

            if (IsLocalServer())
            {
                // After a successful local save, SaveDevicesConfigDone raises onSave and closes
                // the form. A DevicesConfigChanged command with no payload and no reply handler
                // then goes to the local reader through a short-lived client that the using block
                // disposes.
                if (this.alvarioConfig.Save(this.appType, configList))
                {
                    this.SaveDevicesConfigDone(true);

                    using (IRDXReaderClient client = ALVARIOReaderClientFactory.Instance(this.appType, ClientTypes.UDP, ReaderTypes.READER, "."))
                    {
                        client.SendCommand(Commands.DevicesConfigChanged, null, null);
                    }
                }
                else
                {
                    this.SaveDevicesConfigDone(false);
                }
            }
            else
            {
                // In remote mode only the array of IDs is sent, and the reply status alone decides
                // success or failure.
                CommandSetDevicesConfigRequest request = new CommandSetDevicesConfigRequest(deviceIDs);
                this.alvarioClient.SendCommand(Commands.SetDevicesConfig, request.SerializeAsByteArray(), (response) =>
                {
                    // The reply is parsed from the raw response bytes.
                    CommandSetDevicesConfigResponse commandResponse = new CommandSetDevicesConfigResponse(response);
                    if (commandResponse.Status == ResponseStatus.Success)
                    {
                        this.SaveDevicesConfigDone(true);
                    }
                    else
                    {
                        this.SaveDevicesConfigDone(false);
                    }
                });
            }
        }

        /// <summary>
        /// Build device ListView method
        /// </summary>
        private void BuildDeviceListView()
        {
            // Called both from Init and from RefreshDeviceList, so it marshals to the UI thread if
            // needed.
            if (this.InvokeRequired)
            {
                var d = new BuildDeviceListViewCallback(BuildDeviceListView);
                this.Invoke(d);
            }
            else
            {
                // The first pass registers one image per new DeviceName, using the image count
                // before the add as the index. For example, with 2 images stored, the next new
                // name gets index 2, and its bitmap is appended as the third image.
                foreach (IDeviceBase device in devices)
                {
                    if (!deviceImages.ContainsKey(device.DeviceName))
                    {
                        deviceImages.Add(device.DeviceName, imageList.Images.Count);

                        // The device image is copied into a new Bitmap before it is added to the
                        // image list.
                        System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(device.DeviceImage);
                        imageList.Images.Add(bmp);
                    }
                }
                // The view settings are applied again on every build.
                listViewDevices.CheckBoxes = true;
                listViewDevices.HideSelection = true;
                listViewDevices.View = View.LargeIcon;
                listViewDevices.LargeImageList = imageList;
                listViewDevices.ItemSelectionChanged += ListViewDevices_ItemSelectionChanged;
                // The items are cleared and rebuilt from devices, so removed devices disappear and
                // new ones appear.
                listViewDevices.Items.Clear();
                foreach (IDeviceBase device in devices)
                {
                    // Devices whose port name is null or empty are left out of the list.
                    string portName = device.GetPortName();
                    if (!String.IsNullOrEmpty(portName))
                    {
                        string name = GetDeviceFullName(device, portName);
                        // The Tag holds the DeviceID as a string, and later lookups and
                        // GetSelectedDeviceIDs read it back. An item starts checked when its ID is
                        // in selectedDeviceIDs.
                        ListViewItem item = new ListViewItem(name, deviceImages[device.DeviceName])
                        {
                            Tag = device.DeviceID.ToString(),
                            ForeColor = GetDeviceColor(device),
                            Checked = this.selectedDeviceIDs.Contains(device.DeviceID.ToString())
                        };
                        listViewDevices.Items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Update device ListView method
        /// </summary>
        private void UpdateDeviceListView()
        {
            // Runs on every timer tick and marshals to the UI thread if needed.
            if (this.InvokeRequired)
            {
                var d = new UpdateDeviceListViewCallback(UpdateDeviceListView);
                this.Invoke(d);
            }
            else
            {
                // Only recolours existing items and never adds or removes any. An item whose ID no
                // longer matches a device keeps its last colour.
                foreach (ListViewItem item in this.listViewDevices.Items)
                {
                    string deviceID = (string)item.Tag;
                    // SingleOrDefault returns null when no device matches and throws if more than
                    // one device has the same ID string.
                    IDeviceBase device = (devices.Where(x => x.DeviceID.ToString() == deviceID)).SingleOrDefault();
                    if (device != null)
                    {
                        item.ForeColor = GetDeviceColor(device);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the full device name
        /// </summary>
        private string GetDeviceFullName(IDeviceBase device, string portName)
        {
            // For example, Name "Reader" with port "COM3" gives "Reader (COM3)".
            return (device.Name + " (" + portName + ")");
        }

        /// <summary>
        /// Green when IsConnected is true, gray otherwise. This is called for every listed item on
        /// each tick.
        /// </summary>
        private Color GetDeviceColor(IDeviceBase device)
        {
            if (device.IsConnected())
            {
                return System.Drawing.Color.Green;
            }
            return System.Drawing.Color.Gray;
        }
        /// <summary>
        /// Returns the list of selected device IDs
        /// </summary>
        private string[] GetSelectedDeviceIDs()
        {
            // Collects the Tags of the checked items in list order, dropping repeats. Nothing
            // checked gives an empty array.
            List<string> deviceIDs = new List<string>();
            foreach (ListViewItem item in this.listViewDevices.Items)
            {
                if (item.Checked)
                {
                    string deviceID = (string)item.Tag;
                    if (!deviceIDs.Contains(deviceID))
                    {
                        deviceIDs.Add(deviceID);
                    }
                }
            }
            return deviceIDs.ToArray();
        }

        /// <summary>
        /// Passes the array of available devices to the callback
        /// </summary>
        private void GetDevices(GetDevicesCallbackDelegate callback)
        {
            // In local mode the callback runs at once on the calling thread. In remote mode it
            // runs inside the response handler, and a failed status passes an empty array, so
            // callers still go on and build an empty list.
            if (IsLocalServer())
            {
                IDeviceBase[] devices = DeviceUtils.GetDevices(this.deviceTypes).ToArray();
                callback(devices);
            }
            else
            {
                CommandGetDevicesRequest request = new CommandGetDevicesRequest(this.deviceTypes);
                this.alvarioClient.SendCommand(Commands.GetDevices, request.SerializeAsByteArray(), (response) =>
                {
                    CommandGetDevicesResponse commandResponse = new CommandGetDevicesResponse(response);
                    if (commandResponse.Status == ResponseStatus.Success)
                    {
                        callback(commandResponse.GetRemoteDevices());
                    }
                    else
                    {
                        callback(new IDeviceBase[0]);
                    }
                });
            }
        }
        /// <summary>
        /// Passes the saved device IDs to the callback. A missing local configuration or a failed
        /// remote reply passes an empty array, so nothing starts checked.
        /// </summary>
        private void LoadDevicesConfig(GetDevicesConfigCallbackDelegate callback)
        {
            IList<DeviceConfig> configList;
            if (IsLocalServer())
            {
                if (this.alvarioConfig.TryToGet(this.appType, out configList))
                {
                    string[] deviceIDs = configList.Select(x => x.DeviceID).ToArray();
                    callback(deviceIDs);
                }
                else
                {
                    callback(new string[0]);
                }
            }
            else
            {
                CommandGetDevicesConfigRequest request = new CommandGetDevicesConfigRequest();
                this.alvarioClient.SendCommand(Commands.GetDevicesConfig, request.SerializeAsByteArray(), (response) =>
                {
                    CommandGetDevicesConfigResponse commandResponse = new CommandGetDevicesConfigResponse(response);
                    if (commandResponse.Status == ResponseStatus.Success)
                    {
                        callback(commandResponse.DeviceIDs);
                    }
                    else
                    {
                        callback(new string[0]);
                    }
                });
            }
        }

        /// <summary>
        /// Callback executed after devices configuration save operation
        /// </summary>
        private void SaveDevicesConfigDone(bool success)
        {
            // Remote save replies arrive on the client's thread, so this re-invokes itself with
            // the same success flag.
            if (this.InvokeRequired)
            {
                var d = new SaveDevicesConfigDoneCallback(SaveDevicesConfigDone);
                this.Invoke(d, new object[] { success });
            }
            else
            {
                // Restores the title text and colour that SaveDevicesConfig changed.
                this.labelTitle.Text = Resources.Form.Title;
                this.labelTitle.ForeColor = System.Drawing.Color.Black;
                if (success)
                {
                    // The IDs are read from the list again at completion and handed to onSave
                    // before the form closes.
                    DevicesEventArgs args = new DevicesEventArgs(this.GetSelectedDeviceIDs());
                    this.onSave?.Invoke(this, args);
                    this.Close();
                }
                else
                {
                    // On failure the user is told, then both buttons and the timer are restored so
                    // the save can be retried.
                    MessageBox.Show(Resources.Form.CannotSaveDeviceConfiguration, Resources.Form.ErrorSavingConfig);
                    this.buttonSave.Enabled = true;
                    this.buttonRefresh.Enabled = true;
                    this.refreshTimer?.Start();
                }
            }
        }

        /// <summary>
        /// Returns if the client is local or not
        /// </summary>
        private bool IsLocalServer()
        {
            // Only the exact string "." counts as local. Any other name, even one naming this
            // machine, takes the remote path.
            return (this.serverName == ".");
        }

        /// <summary>
        /// Capture selection changes
        /// </summary>
        private void ListViewDevices_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Turns a selection into a checkbox toggle. The item is deselected and unfocused at
            // once, so the highlight never shows, and a left-click flips the check. During a
            // right-click the flag stops the toggle, and the item is only remembered for the
            // context menu.
            if (e.Item.Selected)
            {
                this.listViewLastItem = e.Item;
                e.Item.Selected = false;
                e.Item.Focused = false;
                if (!listViewRightClicked)
                {
                    e.Item.Checked = !e.Item.Checked;
                }
            }
        }

        /// <summary>
        /// Capture mouse down event
        /// </summary>
        private void ListViewDevices_MouseDown(object sender, MouseEventArgs e)
        {
            // Marks the right button as held, so the selection that follows does not toggle the
            // checkbox.
            if (e.Button == MouseButtons.Right)
            {
                this.listViewRightClicked = true;
            }
        }

        /// <summary>
        /// Capture mouse up event
        /// </summary>
        private void ListViewDevices_MouseUp(object sender, MouseEventArgs e)
        {
            // Clears the flag. If the pointer is not over the remembered item, the event is
            // forwarded to MouseClick, so releasing over empty space can still open the add-reader
            // menu.
            this.listViewRightClicked = false;
            if (this.listViewLastItem == null || !this.listViewLastItem.Bounds.Contains(e.Location))
            {
                this.ListViewDevices_MouseClick(sender, e);
            }
        }

        /// <summary>
        /// Capture mouse click event
        /// </summary>
        private void ListViewDevices_MouseClick(object sender, MouseEventArgs e)
        {
            // Only right-clicks open menus; left-clicks are handled through selection changes.
            if (e.Button == MouseButtons.Right)
            {
                // A click counts as "on a device" only if it lies within the bounds of the last
                // selected item.
                if (listViewLastItem != null && listViewLastItem.Bounds.Contains(e.Location))
                {
                    string deviceID = (string)listViewLastItem.Tag;
                    // The device is looked up again by the Tag ID in the current devices list.
                    IDeviceBase device = (devices.Where(x => x.DeviceID.ToString() == deviceID)).FirstOrDefault();
                    if (device != null)
                    {
                        // An external device gets a single, always-enabled menu entry to remove
                        // it.
                        if (device.DeviceType == DeviceTypes.External)
                        {
                            this.contextMenuStrip1.Items.Clear();
                            StringBuilder builder = new StringBuilder();
                            builder.Append(Resources.Form.RemoveExternalReader);
                            builder.Append(":");
                            builder.AppendLine();
                            builder.Append(this.GetDeviceFullName(device, device.GetPortName()));
                            // Removal runs only after the user answers Yes in the confirmation box
                            // that names the device.
                            this.contextMenuStrip1.Items.Add(builder.ToString(), Resources.Assets.IconRemove, (obj, args) =>
                            {
                                string deviceFullName = (device.Name + " (" + device.GetPortName() + ")");
                                if (MessageBox.Show(String.Format(Resources.Form.ConfirmRemoveExternalReaderText, deviceFullName), Resources.Form.ConfirmRemoveExternalReaderTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                                {
                                    this.RemoveExternalDevice(deviceID);
                                }
                            });
                            this.contextMenuStrip1.Items[0].Enabled = true;
                            this.contextMenuStrip1.Show(Cursor.Position);
                        }
                        else
                        {
                            // Every other device gets one "configure" entry, enabled only when it
                            // is a connected COMServer or COMClient. Types in the list below get
                            // an "invalid" note, a disconnected device gets an "offline" note, and
                            // any other connected type stays disabled without a note.
                            bool enabled = false;
                            bool connected = device.IsConnected();
                            StringBuilder builder = new StringBuilder();
                            builder.Append(Resources.Form.ConfigureDevice);
                            builder.Append(":");
                            builder.AppendLine();
                            builder.Append(this.GetDeviceFullName(device, device.GetPortName()));
                            if (device.DeviceType == DeviceTypes.TCPServer
                                || device.DeviceType == DeviceTypes.HTTPServer
                                || device.DeviceType == DeviceTypes.HTTPClient
                                || device.DeviceType == DeviceTypes.DummyReader
                                || device.DeviceType == DeviceTypes.MQTT
                                || device.DeviceType == DeviceTypes.ALVARIO100
                                || device.DeviceType == DeviceTypes.ALVARIO1000
                                || device.DeviceType == DeviceTypes.ALVARIO200
                                || device.DeviceType == DeviceTypes.ALVARIO2000
                                || device.DeviceType == DeviceTypes.ALVARIO300
                                || device.DeviceType == DeviceTypes.ALVARIO3000
                                || device.DeviceType == DeviceTypes.ALVARIOImpinj
                                || device.DeviceType == DeviceTypes.Printer
                                || (int)device.DeviceType == 1001
                                || device.DeviceType == DeviceTypes.Modbus
                                || device.DeviceType == DeviceTypes.OpcUA
                                )
                            {
                                builder.AppendLine();
                                builder.Append(Resources.Form.ConfigureDeviceInvalid);
                            }
                            else if (!connected)
                            {
                                builder.AppendLine();
                                builder.Append(Resources.Form.ConfigureDeviceOffline);
                            }
                            else if (device.DeviceType == DeviceTypes.COMServer
                                    || device.DeviceType == DeviceTypes.COMClient
                                    )
                            {
                                enabled = true;
                            }
                            this.contextMenuStrip1.Items.Clear();
                            // Opens DeviceConfigForm modally for this device, with the same app
                            // type and server.
                            this.contextMenuStrip1.Items.Add(builder.ToString(), device.DeviceImage, (obj, args) =>
                            {
                                using (DeviceConfigForm form = new DeviceConfigForm(this.appType, deviceID, this.serverName))
                                {
                                    form.ShowDialog();
                                }
                            });
                            this.contextMenuStrip1.Items[0].Enabled = enabled;
                            this.contextMenuStrip1.Show(Cursor.Position);
                        }
                    }
                }
                else if (this.deviceTypes.Contains(DeviceTypes.Serial) || this.deviceTypes.Contains(DeviceTypes.External))
                {
                    this.contextMenuStrip1.Items.Clear();
                    this.contextMenuStrip1.Items.Add(Resources.Form.AddExternalReader, Resources.Assets.IconAdd, (obj, args) =>
                    {
                        // The new form gets whichever of config and client is set, plus
                        // ExternalDevice_Created, which refreshes this list once a device is
                        // created.
                        using (DeviceExternalForm form = new DeviceExternalForm(this.alvarioConfig, this.alvarioClient, IsLocalServer(), this.ExternalDevice_Created))
                        {
                            form.ShowDialog();
                        }
                    });
                    this.contextMenuStrip1.Items[0].Enabled = true;
                    this.contextMenuStrip1.Show(Cursor.Position);
                }
            }
        }

        /// <summary>
        /// Removes an external device
        /// </summary>
        private void RemoveExternalDevice(string deviceID)
        {
            // In local mode the removal is done directly and its result handled at once.
            if (IsLocalServer())
            {
                bool success = this.alvarioConfig.RemoveExternalDevice(deviceID);
                this.RemovedExternalDevice(deviceID, success);
            }
            else
            {
                CommandRemoveExternalDeviceRequest request = new CommandRemoveExternalDeviceRequest(deviceID);
                // In remote mode a failed status shows an error with the server's error text. A
                // good status still defers to the reply's Success flag.
                this.alvarioClient.SendCommand(Commands.RemoveExternalDevice, request.SerializeAsByteArray(), (response) =>
                {
                    CommandRemoveExternalDeviceResponse commandResponse = new CommandRemoveExternalDeviceResponse(response);
                    if (commandResponse.Status == ResponseStatus.Success)
                    {
                        this.RemovedExternalDevice(deviceID, commandResponse.Success);
                    }
                    else
                    {
                        ShowError(Resources.FormExternal.ErrorDeviceNotRemoved + "\n" + commandResponse.Error, Resources.FormExternal.TitleUnexpectedError);
                    }
                });
            }
        }

        /// <summary>
        /// Reacts to device removed
        /// </summary>
        private void RemovedExternalDevice(string deviceID, bool success)
        {
            if (success)
            {
                // A successful removal refreshes the list through ExternalDevice_Removed.
                ExternaDeviceEventArgs args = new ExternaDeviceEventArgs();
                args.DeviceID = deviceID;
                this.ExternalDevice_Removed(this, args);
            }
            else
            {
                ShowError(Resources.FormExternal.ErrorDeviceNotRemoved, Resources.FormExternal.TitleUnexpectedError);
            }
        }

        /// <summary>
        /// Shows error message
        /// </summary>
        private void ShowError(string text, string caption)
        {
            // May be called from a client response thread, so it marshals before showing the box.
            if (this.InvokeRequired)
            {
                var d = new ShowErrorCallback(ShowError);
                this.Invoke(d, new object[] { text, caption });
            }
            else
            {
                MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// ExternalDevice_Created event handler
        /// </summary>
        private void ExternalDevice_Created(object sender, ExternaDeviceEventArgs e)
        {
            // Reloads the devices so the new external reader appears.
            this.ButtonRefresh_Click(sender, EventArgs.Empty);
        }

        /// <summary>
        /// ExternalDevice_Removed event handler
        /// </summary>
        private void ExternalDevice_Removed(object sender, ExternaDeviceEventArgs e)
        {
            this.ButtonRefresh_Click(sender, EventArgs.Empty);
        }

        /// <summary>
        /// RefreshTimer_Tick event handler
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Only recolours items; the device list itself changes only through Refresh.
            this.UpdateDeviceListView();
        }

        /// <summary>
        /// ButtonSave_Click event handler
        /// </summary>
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            this.SaveDevicesConfig();
        }

        /// <summary>
        /// Refresh list of devices
        /// </summary>
        private void RefreshDeviceList()
        {
            // Called from the GetDevices callback, which may run on a client thread.
            if (this.InvokeRequired)
            {
                var d = new RefreshDeviceListCallback(RefreshDeviceList);
                this.Invoke(d);
            }
            else
            {
                // Rebuilds the list, then restarts the timer and re-enables Refresh. Save is left
                // as it was.
                this.BuildDeviceListView();
                this.refreshTimer?.Start();
                this.buttonRefresh.Enabled = true;
            }
        }

        /// <summary>
        /// ButtonRefresh_Click event handler
        /// </summary>
        private void ButtonRefresh_Click(object sender, EventArgs e)
        {
            // Can be reached from remote reply handlers through the external-device events, so it
            // re-invokes itself on the UI thread and returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler(ButtonRefresh_Click), sender, e);
                return;
            }
            this.buttonRefresh.Enabled = false;
            this.refreshTimer?.Stop();
            // The current checks are captured before the fetch, so the rebuild re-checks them even
            // though they are unsaved. Checked devices that are no longer returned drop out.
            this.selectedDeviceIDs = this.GetSelectedDeviceIDs();
            this.GetDevices((devices) =>
            {
                this.devices = devices.ToList();
                this.RefreshDeviceList();
            });
        }

        /// <summary>
        /// ButtonCancel_Click event handler
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Close must run on the UI thread.
            if (this.InvokeRequired)
            {
                var d = new CloseCallback(Close);
                this.Invoke(d);
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// OnClosing event handler
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // The timer and the remote client are released when the form closes. In local mode
            // alvarioClient is null, so its dispose is skipped.
            this.refreshTimer?.Stop();
            this.refreshTimer?.Dispose();
            this.alvarioClient?.Dispose();
            base.OnClosing(e);
        }

        /// <summary>
        /// PictureBoxHelp_Click event handler
        /// </summary>
        private void PictureBoxHelp_Click(object sender, EventArgs e)
        {
            // Shows the usage tip.
            MessageBox.Show(Resources.Form.TipText, Resources.Form.TipTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// PictureBoxHelp_MouseEnter event handler
        /// </summary>
        private void PictureBoxHelp_MouseEnter(object sender, EventArgs e)
        {
            // Swaps in the hover image and a hand cursor; MouseLeave reverses both.
            this.pictureBoxHelp.Image = Resources.Assets.HelpOver;
            this.pictureBoxHelp.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// PictureBoxHelp_MouseLeave event handler
        /// </summary>
        private void PictureBoxHelp_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBoxHelp.Image = Resources.Assets.Help;
            this.pictureBoxHelp.Cursor = Cursors.Default;
        }

        /// <summary>
        /// These delegates let the listed methods re-invoke themselves through Control.Invoke. The
        /// two public ones give the callback shapes for GetDevices and LoadDevicesConfig.
        /// </summary>
        private delegate void BuildDeviceListViewCallback();
        private delegate void CloseCallback();
        public delegate void GetDevicesCallbackDelegate(IDeviceBase[] devices);
        public delegate void GetDevicesConfigCallbackDelegate(string[] deviceIDs);
        private delegate void InitCallback();
        private delegate void RefreshDeviceListCallback();
        private delegate void SaveDevicesConfigDoneCallback(bool success);
        private delegate void ShowErrorCallback(string text, string caption);
        private delegate void UpdateDeviceListViewCallback();
    }
}
