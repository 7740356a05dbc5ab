using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace ALVARIO.Devices.Forms
{
    /// <summary>
    /// Dialog that adds one TCP reader by IP address and port, either through the local
    /// configuration or through the remote server. It reports the identifier through the onCreated
    /// handler.
    /// </summary>
    internal class DeviceExternalForm : Form
    {
        /// <summary>
        /// Picks which of the next two fields is used: alvarioConfig when local, alvarioClient
        /// when remote.
        /// </summary>
        private readonly bool isLocalServer;                            // is the server local or remote?
        private readonly IRDXReaderConfig alvarioConfig;                    // reader configuration when is local
        private readonly IRDXReaderClient alvarioClient;                    // tcp client when the server is remote

        private System.ComponentModel.IContainer components;
        private Button buttonCancel;
        private Button buttonAdd;
        private TextBox textBoxHost;
        private Label labelHost;
        private TextBox textBoxPort;
        private Label labelPort;
        private ComboBox comboBoxReaders;
        private Label labelTitle;

        private event EventHandler<ExternaDeviceEventArgs> onCreated;   // event notification

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="alvarioConfig">configuration provider</param>
        public DeviceExternalForm(IRDXReaderConfig alvarioConfig, IRDXReaderClient alvarioClient, bool isLocalServer, EventHandler<ExternaDeviceEventArgs> onCreated)
        {
            InitializeComponent();
            InitializeResources();

            this.alvarioConfig = alvarioConfig;
            this.alvarioClient = alvarioClient;
            this.isLocalServer = isLocalServer;
            this.onCreated = onCreated;

            comboBoxReaders.DrawMode = DrawMode.OwnerDrawFixed;
            comboBoxReaders.DrawItem += ComboBoxReaders_DrawItem;
            // 30 pixels fits the 24 pixel icon and two text lines drawn at offsets 2 and 16.
            comboBoxReaders.ItemHeight = 30;
            BuildReaders();

            // Default port shown to the user; it can be edited before adding.
            textBoxPort.Text = "13001";
            textBoxHost.Select();
        }

        /// <summary>
        /// Initialize the form resources translations
        /// </summary>
        private void InitializeResources()
        {
            Icon = ALVARIO.Devices.Forms.Resources.Assets.ALVARIO;

            Text                    = ALVARIO.Devices.Forms.Resources.FormExternal.FormTitle;
            labelTitle.Text         = ALVARIO.Devices.Forms.Resources.FormExternal.LabelTitle;
            labelHost.Text          = ALVARIO.Devices.Forms.Resources.FormExternal.LabelHost;
            labelPort.Text          = ALVARIO.Devices.Forms.Resources.FormExternal.LabelPort;
            buttonAdd.Text          = ALVARIO.Devices.Forms.Resources.Buttons.Add;
            buttonCancel.Text       = ALVARIO.Devices.Forms.Resources.Buttons.Cancel;
        }

        /// <summary>
        /// Build the reader drop-down list
        /// </summary>
        private void BuildReaders()
        {
            comboBoxReaders.Items.Clear();
            comboBoxReaders.Items.Add
            (
                new DropDownItem
                (
                    string.Format("VID_{0}&PID_{1}", DeviceRD3B_TCP.DEVICE_VENDOR_ID, DeviceRD3B_TCP.DEVICE_PRODUCT_ID),
                    ALVARIO.Devices.Forms.Resources.FormExternal.DeviceRD3B_TCP,
                    ALVARIO.Devices.Forms.Resources.FormExternal.DeviceRD3B_TCP_Description,
                    ALVARIO.Devices.Resources.Assets.RD3B_TCP
                )
            );
            // BuildReaders always adds exactly one entry, so index 0 always exists.
            comboBoxReaders.SelectedIndex = 0;
        }

        /// <summary>
        /// Draw the drop-down item.
        /// </summary>
        private void ComboBoxReaders_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            ComboBox combobox = (ComboBox)sender;
            // The index is -1 when there is nothing to draw, such as an empty selection, so it is
            // skipped.
            if (e.Index >= 0 && e.Index < combobox.Items.Count)
            {
                // Only DropDownItem instances are added in BuildReaders, so this cast holds.
                DropDownItem device = (DropDownItem)combobox.Items[e.Index];

                // scale the image
                Bitmap image = ResizeImage(device.Image, 24, 24);

                // prepare the values to draw
                e.Graphics.DrawImage(image, e.Bounds.Left, e.Bounds.Top);
                // Text starts 8 pixels right of the icon, for example at Left + 32 for a 24 pixel
                // image.
                e.Graphics.DrawString(device.Text, e.Font, new SolidBrush(e.ForeColor), e.Bounds.Left + image.Width + 8, e.Bounds.Top + 2);
                e.Graphics.DrawString(device.Description, e.Font, new SolidBrush(e.ForeColor), e.Bounds.Left + image.Width + 8, e.Bounds.Top + 16);
            }
        }

        /// <summary>
        /// Resize image
        /// </summary>
        /// <param name="image">Image</param>
        /// <param name="width">the expected width</param>
        /// <param name="height">the expected height</param>
        private static Bitmap ResizeImage(Image image, int width, int height)
        {
            Rectangle destination = new Rectangle(0, 0, width, height);
            Bitmap bitmap = new Bitmap(width, height);
            // The bitmap takes the source resolution. DrawImage(image, x, y) sizes its output from
            // this resolution, not only from the pixel count.
            bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // SourceCopy replaces destination pixels instead of blending them onto the blank
                // bitmap.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // Mirrored wrapping keeps the bicubic filter from pulling in transparent
                    // pixels past the source edges, which would leave a faint border.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destination, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            // Each call returns a new bitmap owned by the caller.
            return bitmap;
        }

        /// <summary>
        /// Enable or disable the form depending on the process status
        /// </summary>
        /// <param name="enabled">true/false</param>
        private void FormEnabled(bool enabled)
        {
            if (this.InvokeRequired == true)
            {
                Invoke(new Action<bool>(FormEnabled), new object[] { enabled });
                return;
            }
            comboBoxReaders.Enabled = enabled;
            textBoxHost.Enabled = enabled;
            textBoxPort.Enabled = enabled;
            buttonAdd.Enabled = enabled;
            buttonCancel.Enabled = enabled;
        }

        /// <summary>
        /// invoked when the user wants to add
        /// </summary>
        private void ButtonAdd_Click(object sender, EventArgs e)
        {
            // The form stays disabled while the check and registration run, including any remote
            // round trips. Every failure path turns it back on, and success closes the form.
            FormEnabled(false);

            // IPv6 hex digits are lowercased so the same address typed in either case builds the
            // same "host:port" key.
            string text_host = textBoxHost.Text.Trim().ToLower();
            string text_port = textBoxPort.Text.Trim();

            IPAddress ip;

            // is a valid ip address?
            if (IPAddress.TryParse(text_host, out ip) == true)
            {
                int port;

                // is valid a port number?
                if (int.TryParse(text_port, out port) == false || (port < 1 || port > 65535))
                {
                    MessageBox.Show(ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDevicePortInvalid,
                    Resources.FormExternal.TitleError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    FormEnabled(true);
                    return;
                }

                // verify that devices exists
                VerifyDevices(text_host, port);
                // This path does not re-enable the form; VerifyDevices and what it calls either
                // re-enable it or close the dialog.
                return;
            }
            MessageBox.Show(ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDeviceIpInvalid, Resources.FormExternal.TitleError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            FormEnabled(true);
            return;
        }

        /// <summary>
        /// Verify that there are no other devices that use the same reader options
        /// </summary>
        /// <param name="host">specified host</param>
        /// <param name="port">specified port</param>
        private void VerifyDevices(string host, int port)
        {
            // selects the specific devices to query ...
            DeviceTypes[] filters = new List<DeviceTypes>() { DeviceTypes.RD3B_TCP }.ToArray();

            // scenario 1: when the server is local ... create the device dynmamically.
            if (isLocalServer == true)
            {
                // A local server reads the registered devices directly, with no network command.
                IList<IDeviceBase> devices = DeviceUtils.GetDevices(filters);
                VerifyDevicesIpAndPort(host, port, devices);
            }
            // scenario 2: when the server is remote ... let the server create the device dynamically.
            else
            {
                // gets all the supported devices
                CommandGetDevicesRequest request = new CommandGetDevicesRequest(filters);
                // The reply arrives in a callback. Results go through ShowError or
                // AddedExternalDevice, which move the work onto the UI thread.
                alvarioClient.SendCommand(Commands.GetDevices, request.SerializeAsByteArray(), (response) =>
                {
                    CommandGetDevicesResponse commandResponse = new CommandGetDevicesResponse(response);
                    if (commandResponse.Status == ResponseStatus.Success)
                    {
                        // The remote server's device list goes through the same duplicate check as
                        // the local list.
                        VerifyDevicesIpAndPort(host, port, commandResponse.GetRemoteDevices());
                        return;
                    }
                    // The server's error text is added on a new line after the localized message.
                    ShowError(ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDeviceNotCreated + "\n" + commandResponse.Error, ALVARIO.Devices.Forms.Resources.FormExternal.TitleUnexpectedError);
                    FormEnabled(true);
                    return;
                });
            }
        }

        /// <summary>
        /// Verify that there are no other devices that use the same connection ip and port
        /// </summary>
        /// <param name="host">specified host</param>
        /// <param name="port">specified port</param>
        /// <param name="devices">devices list</param>
        private void VerifyDevicesIpAndPort(string host, int port, IList<IDeviceBase> devices)
        {
            // This starts as true, so an empty device list always leads to adding the device.
            bool add_device = true;

            // verify that there are no other devices with the same connection parameters ...
            foreach (IDeviceBase device in devices)
            {
                if (device.GetPortName() == string.Format("{0}:{1}", host, port))
                {
                    add_device = false;
                    break;
                }
            }

            // if there are no other devices with the same parameters ... adds the device.
            if (add_device == true)
            {
                AddExternalDevice(host, port);
            }
            // issue error notification to the user.
            else
            {
                // A reader is already registered at this host and port, so nothing is added and
                // the user can edit the input.
                ShowError(ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDeviceAlreadyExists, ALVARIO.Devices.Forms.Resources.FormExternal.TitleError);
                FormEnabled(true);
            }
        }

        /// <summary>
        /// Add the new external device
        /// </summary>
        /// <param name="host">specified host</param>
        /// <param name="port">specified port</param>
        private void AddExternalDevice(string host, int port)
        {
            // scenario 1: when the server is local ... create the device dynmamically.
            if (isLocalServer == true)
            {
                // The same DeviceRD3B_TCP.DEVICE_PRODUCT_ID value and host and port are passed in both
                // the local and the remote branch.
                string deviceID = alvarioConfig.AddExternalDevice(DeviceRD3B_TCP.DEVICE_PRODUCT_ID, host, port);
                AddedExternalDevice(host, port, deviceID);
            }
            // scenario 2: when the server is remote ... let the server create the device dynamically.
            else
            {
                // the remote server creates the device and returns the device identifier
                CommandAddExternalDeviceRequest request = new CommandAddExternalDeviceRequest(DeviceRD3B_TCP.DEVICE_PRODUCT_ID, host, port);
                // The remote server returns the new identifier in the response.
                // AddedExternalDevice treats a missing identifier as failure.
                alvarioClient.SendCommand(Commands.AddExternalDevice, request.SerializeAsByteArray(), (response) =>
                {
                    CommandAddExternalDeviceResponse commandResponse = new CommandAddExternalDeviceResponse(response);
                    if (commandResponse.Status == ResponseStatus.Success)
                    {
                        AddedExternalDevice(host, port, commandResponse.DeviceID);
                        return;
                    }
                    ShowError(ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDeviceNotCreated + "\n" + commandResponse.Error, ALVARIO.Devices.Forms.Resources.FormExternal.TitleUnexpectedError);
                    FormEnabled(true);
                    return;
                });
            }
        }

        /// <summary>
        /// Marshals the device created notification to the UI thread
        /// </summary>
        /// <param name="host">specified host</param>
        /// <param name="port">specified port</param>
        /// <param name="deviceID">device identifier</param>
        private delegate void AddedExternalDeviceCallback(string host, int port, string deviceID);

        /// <summary>
        /// Invoked when the device is created
        /// </summary>
        /// <param name="host">specified host</param>
        /// <param name="port">specified port</param>
        /// <param name="deviceID">device identifier</param>
        private void AddedExternalDevice(string host, int port, string deviceID)
        {
            // This can be called from the client's response callback, so it re-enters itself on
            // the UI thread before touching the form.
            if (this.InvokeRequired == true)
            {
                AddedExternalDeviceCallback d = new AddedExternalDeviceCallback(AddedExternalDevice);
                Invoke(d, new object[] { host, port, deviceID });
                return;
            }

            // A null or empty identifier counts as a failed registration, and the dialog stays
            // open for another try.
            if (string.IsNullOrEmpty(deviceID) == false)
            {
                ExternaDeviceEventArgs device = new ExternaDeviceEventArgs(deviceID, host, port);
                // The caller's handler is optional; the dialog closes whether or not one was
                // supplied.
                onCreated?.Invoke(this, device);
                Close();
                return;
            }
            ShowError(Resources.FormExternal.ErrorDeviceNotCreated, Resources.FormExternal.TitleUnexpectedError);
            FormEnabled(true);
            return;
        }

        /// <summary>
        /// Marshals the error notification to the UI thread
        /// </summary>
        /// <param name="text">text error</param>
        /// <param name="caption">error caption</param>
        private delegate void ShowErrorCallback(string text, string caption);

        /// <summary>
        /// Show specified error
        /// </summary>
        /// <param name="text">text error</param>
        /// <param name="caption">error caption</param>
        private void ShowError(string text, string caption)
        {
            // Error messages from response callbacks are shown on the UI thread. Invoke blocks the
            // calling thread until the box is dismissed.
            if (this.InvokeRequired == true)
            {
                ShowErrorCallback d = new ShowErrorCallback(ShowError);
                Invoke(d, new object[] { text, caption });
                return;
            }
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Invoked when the user cancel the adding
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout of the form
        /// </summary>
        private void InitializeComponent()
        {
            buttonCancel = new Button();
            buttonAdd = new Button();
            textBoxHost = new TextBox();
            labelHost = new Label();
            textBoxPort = new TextBox();
            labelPort = new Label();
            comboBoxReaders = new ComboBox();
            labelTitle = new Label();
            SuspendLayout();
            // 
            // buttonCancel
            // 
            buttonCancel.CausesValidation = false;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(138, 132);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(120, 30);
            buttonCancel.TabIndex = 5;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new EventHandler(ButtonCancel_Click);
            // 
            // buttonAdd
            // 
            buttonAdd.Location = new Point(12, 132);
            buttonAdd.Name = "buttonAdd";
            buttonAdd.Size = new Size(120, 30);
            buttonAdd.TabIndex = 4;
            buttonAdd.Text = "Add";
            buttonAdd.UseVisualStyleBackColor = true;
            buttonAdd.Click += new EventHandler(ButtonAdd_Click);
            // 
            // textBoxHost
            // 
            textBoxHost.Location = new Point(12, 97);
            textBoxHost.Margin = new Padding(2);
            textBoxHost.MaxLength = 50;
            textBoxHost.Name = "textBoxHost";
            textBoxHost.Size = new Size(156, 20);
            textBoxHost.TabIndex = 2;
            // 
            // labelHost
            // 
            labelHost.AutoSize = true;
            labelHost.Location = new Point(12, 79);
            labelHost.Margin = new Padding(2, 0, 2, 0);
            labelHost.Name = "labelHost";
            labelHost.Size = new Size(57, 13);
            labelHost.TabIndex = 8;
            labelHost.Text = "IP address";
            // 
            // textBoxPort
            // 
            textBoxPort.Location = new Point(172, 97);
            textBoxPort.Margin = new Padding(2);
            textBoxPort.MaxLength = 5;
            textBoxPort.Name = "textBoxPort";
            textBoxPort.Size = new Size(86, 20);
            textBoxPort.TabIndex = 3;
            // 
            // labelPort
            // 
            labelPort.AutoSize = true;
            labelPort.Location = new Point(171, 79);
            labelPort.Margin = new Padding(2, 0, 2, 0);
            labelPort.Name = "labelPort";
            labelPort.Size = new Size(26, 13);
            labelPort.TabIndex = 11;
            labelPort.Text = "Port";
            // 
            // comboBoxReaders
            // 
            comboBoxReaders.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxReaders.FormattingEnabled = true;
            comboBoxReaders.ItemHeight = 13;
            comboBoxReaders.Location = new Point(12, 30);
            comboBoxReaders.Name = "comboBoxReaders";
            comboBoxReaders.Size = new Size(245, 21);
            comboBoxReaders.TabIndex = 1;
            // 
            // labelTitle
            // 
            labelTitle.AutoSize = true;
            labelTitle.Location = new Point(11, 10);
            labelTitle.Margin = new Padding(2, 0, 2, 0);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new Size(101, 13);
            labelTitle.TabIndex = 13;
            labelTitle.Text = "Add external device";
            // 
            // DeviceExternalForm
            // 
            AcceptButton = buttonAdd;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(273, 182);
            Controls.Add(labelTitle);
            Controls.Add(comboBoxReaders);
            Controls.Add(labelPort);
            Controls.Add(textBoxPort);
            Controls.Add(textBoxHost);
            Controls.Add(labelHost);
            Controls.Add(buttonCancel);
            Controls.Add(buttonAdd);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "DeviceExternalForm";
            Text = "DeviceExternalForm";
            ResumeLayout(false);
            PerformLayout();
        }
    }

    /// <summary>
    /// The combo box item
    /// </summary>
    internal sealed class ComboBoxItem
    {
        public string Text { get; set; }
        public object Value { get; set; }

        public ComboBoxItem() { }

        public ComboBoxItem(string text, object value)
        {
            Text = text;
            Value = value;
        }

        /// <summary>
        /// The ComboBox shows items by their ToString, so this makes Text the displayed label.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
