using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    public partial class DeviceForm : System.Windows.Forms.Form
    {
        private IList<string> selectedDeviceIDs;
        private IList<IDeviceBase> devices;
        private readonly Timer refreshTimer;
        private readonly DeviceTypes[] deviceTypes;
        private const int REFRESH_INTERVAL = 1000;
        private event EventHandler<DevicesEventArgs> onSave;

        /// <summary>
        /// A null selectedDeviceIDs list means no device starts checked. deviceTypes limits which
        /// devices DeviceUtils returns.
        /// </summary>
        public DeviceForm(string caption, EventHandler<DevicesEventArgs> onSave, IList<string> selectedDeviceIDs, params DeviceTypes[] deviceTypes)
        {
            this.deviceTypes = deviceTypes;

            if (selectedDeviceIDs != null)
            {
                this.selectedDeviceIDs = selectedDeviceIDs;
            }
            else
            {
                this.selectedDeviceIDs = new List<string>();
            }

            this.onSave = onSave;

            // Must run first, because the later steps set properties on the controls it creates.
            this.InitializeComponent();
            this.Text = caption;
            this.InitializeResources();
            this.GetDevices();
            this.BuildDeviceListView();

            // Started only after the list is built, since every tick reads both the list items and
            // the devices.
            this.refreshTimer = new Timer() { Interval = REFRESH_INTERVAL };
            this.refreshTimer.Tick += RefreshTimer_Tick;
            this.refreshTimer.Start();
        }

        private void InitializeResources()
        {
            this.Icon = Assets.ALVARIO;
            this.labelTitle.Text = Resources.Form.FormTitle;
            this.buttonSave.Text = Resources.Form.ButtonSave;
            this.buttonCancel.Text = Resources.Form.ButtonCancel;
            this.buttonRefresh.Text = Resources.Form.ButtonRefresh;
        }

        private void GetDevices()
        {
            this.devices = DeviceUtils.GetDevices(this.deviceTypes);
        }

        private void BuildDeviceListView()
        {
            // Holds one image per device type. The index is recorded before the image is added, so
            // it equals that image's position in the list.
            Dictionary<DeviceTypes, int> imageKeys = new Dictionary<DeviceTypes, int>();
            ImageList imageList = new ImageList() { ImageSize = new Size(64, 64) };

            foreach (var device in this.devices)
            {
                if (!imageKeys.ContainsKey(device.DeviceType))
                {
                    imageKeys.Add(device.DeviceType, imageList.Images.Count);

                    Bitmap bmp = new Bitmap(device.DeviceImage);
                    imageList.Images.Add(bmp);
                }
            }

            this.listViewDevices.CheckBoxes = true;
            // Replaces the designer's false value.
            this.listViewDevices.HideSelection = true;
            this.listViewDevices.View = View.LargeIcon;
            this.listViewDevices.LargeImageList = imageList;
            this.listViewDevices.ItemSelectionChanged += ListViewDevices_ItemSelectionChanged;

            this.listViewDevices.Items.Clear();
            foreach (var device in this.devices)
            {
                // The ID string is the only link from an item back to its device, both for
                // recoloring and for the saved selection.
                var lvTag = device.DeviceID.ToString();

                var lvItem = new ListViewItem(this.GetDeviceFullName(device), imageKeys[device.DeviceType])
                {
                    Tag = lvTag,
                    ForeColor = this.GetDeviceColor(device),
                    Checked = this.selectedDeviceIDs.Contains(device.DeviceID.ToString())
                };

                this.listViewDevices.Items.Add(lvItem);
            }
        }

        /// <summary>
        /// Recolors the existing items only. Devices that appear or disappear show up only after
        /// Refresh rebuilds the list.
        /// </summary>
        private void UpdateDeviceListView()
        {
            foreach (ListViewItem item in this.listViewDevices.Items)
            {
                var lvTag = (string)item.Tag;
                var device = this.devices.Where(x => x.DeviceID.ToString() == lvTag).SingleOrDefault();

                if (device != null)
                {
                    item.ForeColor = GetDeviceColor(device);
                }
            }
        }

        private string GetDeviceFullName(IDeviceBase device)
        {
            return device.Name + " (" + device.GetPortName() + ")";
        }

        /// <summary>
        /// Green means connected and gray means anything else. The timer reevaluates this every
        /// second.
        /// </summary>
        private Color GetDeviceColor(IDeviceBase device)
        {
            var color = device.IsConnected() ? Color.Green : Color.Gray;

            return color;
        }

        private IList<string> GetSelectedDeviceIDs()
        {
            List<string> res = new List<string>();

            foreach (ListViewItem item in this.listViewDevices.Items)
            {
                if (item.Checked)
                {
                    var deviceId = (string)item.Tag;

                    // Each ID is reported once, even when two items carry the same tag.
                    if (!res.Contains(deviceId))
                    {
                        res.Add(deviceId);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Clicking an item toggles its check box instead of selecting it. The selection is cleared
        /// at once, so nothing stays highlighted.
        /// </summary>
        private void ListViewDevices_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (e.Item.Selected)
            {
                e.Item.Selected = false;
                e.Item.Focused = false;
                e.Item.Checked = !e.Item.Checked;
            }
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            this.UpdateDeviceListView();
        }

        /// <summary>
        /// Does not close the form. onSave receives the IDs checked at this moment, and it may be
        /// null.
        /// </summary>
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            var args = new DevicesEventArgs(this.GetSelectedDeviceIDs());
            this.onSave?.Invoke(this, args);
        }

        /// <summary>
        /// The timer is stopped and disposed first, so no tick runs against a closing form.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.refreshTimer.Stop();
            this.refreshTimer.Dispose();
            base.OnClosing(e);
        }

        /// <summary>
        /// The timer is paused while the list is rebuilt. The current checks are captured first and
        /// matched again by ID string after the rebuild.
        /// </summary>
        private void ButtonRefresh_Click(object sender, EventArgs e)
        {
            this.refreshTimer.Stop();
            this.selectedDeviceIDs = this.GetSelectedDeviceIDs();
            this.GetDevices();
            this.BuildDeviceListView();
            this.refreshTimer.Start();
        }
    }
}
