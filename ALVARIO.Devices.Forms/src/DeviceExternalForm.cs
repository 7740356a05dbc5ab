/*
 * Dialog that registers a TCP/IP reader by IP address and port. On Add it checks the input,
 * fetches the existing TCP/IP devices, and refuses a host:port pair that is already in use. Both
 * the lookup and the creation run either in-process, through DeviceUtils and the config, or
 * remotely, as commands sent through the client whose replies come back in callbacks. Because
 * those callbacks may run off the UI thread, every path that touches controls first marshals back
 * to it. Controls stay disabled from the click until success closes the form or an error
 * re-enables them.
 */
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Resources;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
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
    internal class DeviceExternalForm : Form
    {
        #region Events

        /// <summary>
        /// Handler supplied by the caller; it is raised only when a non-empty device id comes back,
        /// just before the form closes.
        /// </summary>
        private event EventHandler<ExternaDeviceEventArgs> onCreated;

        #endregion

        #region Properties

        /// <summary>
        /// Chooses the path for both steps: true uses DeviceUtils and alvarioConfig directly, false
        /// sends GET_DEVICES and ADD_REMOTE_DEVICE through alvarioClient.
        /// </summary>
        private readonly bool isLocalServer;

        private readonly IRDXReaderConfig alvarioConfig;

        private readonly IRDXReaderClient alvarioClient;

        #endregion

        #region Constructors

        public DeviceExternalForm(IRDXReaderConfig alvarioConfig, IRDXReaderClient alvarioClient, bool isLocalServer, EventHandler<ExternaDeviceEventArgs> onCreated)
        {
            // Must run first, since InitializeResources and the combo setup below use the controls
            // it creates.
            InitializeComponent();
            InitializeResources();

            this.alvarioConfig = alvarioConfig;
            this.alvarioClient = alvarioClient;
            this.isLocalServer = isLocalServer;
            this.onCreated = onCreated;

            comboBoxReaders.DrawMode = DrawMode.OwnerDrawFixed;
            comboBoxReaders.DrawItem += ComboBoxReaders_DrawItem;
            // Overrides the designer's 13 px so each row fits a 24 px icon beside two text lines,
            // drawn at top+2 and top+16.
            comboBoxReaders.ItemHeight = 30;
            BuildReaders();

            // Pre-fills the port with 13001; the host box gets focus so the user starts typing the
            // address.
            textBoxPort.Text = 13001.ToString();
            textBoxHost.Select();
        }

        #endregion

        #region Form core

        private void InitializeResources()
        {
            Icon = ALVARIO.Devices.Forms.Resources.Assets.ALVARIO;
            Text = ALVARIO.Devices.Forms.Resources.FormExternal.FormTitle;
            labelTitle.Text = ALVARIO.Devices.Forms.Resources.FormExternal.LabelTitle;
            labelHost.Text = ALVARIO.Devices.Forms.Resources.FormExternal.LabelHost;
            labelPort.Text = ALVARIO.Devices.Forms.Resources.FormExternal.LabelPort;
            buttonAdd.Text = ALVARIO.Devices.Forms.Resources.Buttons.Add;
            buttonCancel.Text = ALVARIO.Devices.Forms.Resources.Buttons.Cancel;
        }

        /// <summary>
        /// Fills the reader list with a single RD3B TCP entry, keyed
        /// "VID_&lt;vendor&gt;&amp;PID_&lt;product&gt;" from that device's constants. Selecting
        /// index 0 keeps the drop-down list from showing blank.
        /// </summary>
        private void BuildReaders()
        {
            comboBoxReaders.Items.Clear();
            comboBoxReaders.Items.Add(new DropDownItem(
                $"VID_{Devices.DeviceRD3B_TCP.DEVICE_VENDOR_ID}&PID_{Devices.DeviceRD3B_TCP.DEVICE_PRODUCT_ID}",
                ALVARIO.Devices.Forms.Resources.FormExternal.DeviceRD3B_TCP,
                ALVARIO.Devices.Forms.Resources.FormExternal.DeviceRD3B_TCP_Description,
                ALVARIO.Devices.Resources.Assets.RD3B_TCP
            ));
            comboBoxReaders.SelectedIndex = 0;
        }

        /// <summary>
        /// Owner-draw handler for the reader list. The index check skips drawing when Index is -1,
        /// which happens when the combo paints with no item. Layout: a 24×24 icon at the left edge,
        /// then text at x = left + 24 + 8 = left + 32, with the name at top+2 and the description
        /// at top+16.
        /// </summary>
        private void ComboBoxReaders_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            ComboBox comboBox = (ComboBox)sender;
            if (e.Index >= 0 && e.Index < comboBox.Items.Count)
            {
                DropDownItem item = (DropDownItem)comboBox.Items[e.Index];

                Bitmap imageResize = ResizeImage(item.Image, 24, 24);
                e.Graphics.DrawImage(imageResize, e.Bounds.Left, e.Bounds.Top);
                e.Graphics.DrawString(item.Text, e.Font, new SolidBrush(e.ForeColor), e.Bounds.Left + imageResize.Width + 8, e.Bounds.Top + 2);
                e.Graphics.DrawString(item.Description, e.Font, new SolidBrush(e.ForeColor), e.Bounds.Left + imageResize.Width + 8, e.Bounds.Top + 16);
            }
        }

        /// <summary>
        /// Scales the whole source image into a new width×height bitmap using high-quality settings
        /// and copies the source DPI onto it. SourceCopy overwrites destination pixels instead of
        /// blending with them. TileFlipXY mirrors pixels past the edges, so bicubic sampling at the
        /// border does not pull in a dark or transparent fringe.
        /// </summary>
        private static Bitmap ResizeImage(Image image, int width, int height)
        {
            Rectangle destRect = new Rectangle(0, 0, width, height);
            Bitmap destImage = new Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (ImageAttributes wrapMode = new ImageAttributes())
                {
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }
            return destImage;
        }

        /// <summary>
        /// Callable from any thread: when off the UI thread it re-invokes itself there. Cancel is
        /// disabled too, so the dialog cannot be closed or resubmitted while a request is pending.
        /// </summary>
        private void FormEnabled(bool enabled)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(FormEnabled), enabled);
                return;
            }
            comboBoxReaders.Enabled = enabled;
            textBoxHost.Enabled = enabled;
            textBoxPort.Enabled = enabled;
            buttonAdd.Enabled = enabled;
            buttonCancel.Enabled = enabled;
        }

        #endregion

        #region Button and links

        private void ButtonAdd_Click(object sender, EventArgs e)
        {
            // Inputs are locked before validation, so every failure branch below must call
            // FormEnabled(true).
            FormEnabled(false);

            // The host must parse as a literal IPv4 or IPv6 address, so a name such as
            // "reader.local" is rejected. Lower-casing keeps hex digits in IPv6 text consistent
            // for the duplicate check.
            string host = textBoxHost.Text.Trim().ToLower();
            string port = textBoxPort.Text.Trim();

            if (IPAddress.TryParse(host, out IPAddress ipAddress))
            {
                // Accepts 1 through 65535 only. For example, "0", "70000" or "abc" all show the
                // port error. The text box also caps input at 5 characters.
                if (int.TryParse(port, out int numberPort) && numberPort >= 1 && numberPort <= 65535)
                {
                    VerifyDevices(host, numberPort);
                }
                else
                {
                    MessageBox.Show(ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDevicePortInvalid, ALVARIO.Devices.Forms.Resources.FormExternal.TitleError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    FormEnabled(true);
                }
            }
            else
            {
                MessageBox.Show(ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDeviceIpInvalid, ALVARIO.Devices.Forms.Resources.FormExternal.TitleError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                FormEnabled(true);
            }
        }

        /// <summary>
        /// Asks only for TCPIP devices. The local branch runs synchronously. The remote branch
        /// continues in the GET_DEVICES callback, which shows the server's error text and
        /// re-enables the form when the status is not OK.
        /// </summary>
        private void VerifyDevices(string host, int port)
        {
            DeviceTypes[] deviceTypes = new List<DeviceTypes>() {
                DeviceTypes.TCPIP
            }.ToArray();

            if (isLocalServer)
            {
                IList<Interfaces.IDeviceBase> localDevices = DeviceUtils.GetDevices(deviceTypes);
                VerifyDevicesIpAndPort(host, port, localDevices);
            }
            else
            {
                CommandGetDevicesRequest requestCommand = new CommandGetDevicesRequest(deviceTypes);
                alvarioClient.SendCommand(ALVARIO.Reader.Shared.Enums.Commands.GET_DEVICES, requestCommand.SerializeAsByteArray(), (response) =>
                {
                    CommandGetDevicesResponse command = new CommandGetDevicesResponse(response);

                    if (command.Status == ALVARIO.Reader.Shared.Enums.ResponseStatus.OK)
                    {
                        VerifyDevicesIpAndPort(host, port, command.GetRemoteDevices());
                    }
                    else
                    {
                        ShowError($"{ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDeviceNotCreated}\n{command.Error}", ALVARIO.Devices.Forms.Resources.FormExternal.TitleUnexpectedError);
                        FormEnabled(true);
                    }
                });
            }
        }

        private void VerifyDevicesIpAndPort(string host, int port, IList<Interfaces.IDeviceBase> devices)
        {
            bool check = true;
            foreach (Interfaces.IDeviceBase device in devices)
            {
                if (device.GetPortName() == $"{host}:{port}")
                {
                    check = false;
                    break;
                }
            }

            if (check)
            {
                AddExternalDevice(host, port);
            }
            else
            {
                ShowError(ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDeviceAlreadyExists, ALVARIO.Devices.Forms.Resources.FormExternal.TitleError);
                FormEnabled(true);
            }    
        }

        /// <summary>
        /// Passes "0001" with the host and port on both paths. Locally the new id is returned
        /// directly; remotely it comes from the response's DeviceID once the status is OK.
        /// </summary>
        private void AddExternalDevice(string host, int port)
        {
            if (isLocalServer)
            {
                string deviceID = alvarioConfig.AddExternalDevice("0001", host, port);
                AddedExternalDevice(host, port, deviceID);
            }
            else
            {
                CommandAddExternalDeviceRequest requestCommand = new CommandAddExternalDeviceRequest("0001", host, port);
                alvarioClient.SendCommand(ALVARIO.Reader.Shared.Enums.Commands.ADD_REMOTE_DEVICE, requestCommand.SerializeAsByteArray(), (response) =>
                {
                    CommandAddExternalDeviceResponse command = new CommandAddExternalDeviceResponse(response);

                    if (command.Status == ALVARIO.Reader.Shared.Enums.ResponseStatus.OK)
                    {
                        AddedExternalDevice(host, port, command.DeviceID);
                    }
                    else
                    {
                        ShowError($"{ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDeviceNotCreated}\n{command.Error}", ALVARIO.Devices.Forms.Resources.FormExternal.TitleUnexpectedError);
                        FormEnabled(true);
                    }
                });
            }
        }

        private delegate void AddedExternalDeviceCallback(string host, int port, string deviceID);

        /// <summary>
        /// Final step of a successful add, reached either directly or from a client callback. When
        /// called off the UI thread it re-invokes itself there through the delegate and blocks
        /// until that call finishes. A null or empty id counts as failure. The event is raised
        /// before Close so the handler runs while the form still exists.
        /// </summary>
        private void AddedExternalDevice(string host, int port, string deviceID)
        {
            if (InvokeRequired)
            {
                var callback = new AddedExternalDeviceCallback(AddedExternalDevice);
                Invoke(callback, new object[] { host, port, deviceID });
            }
            else
            {
                if (!String.IsNullOrEmpty(deviceID))
                {
                    ExternaDeviceEventArgs args = new ExternaDeviceEventArgs(deviceID, host, port);
                    onCreated?.Invoke(this, args);
                    Close();
                }
                else
                {
                    ShowError(ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDeviceNotCreated, ALVARIO.Devices.Forms.Resources.FormExternal.TitleUnexpectedError);
                    FormEnabled(true);
                }
            }            
        }

        private delegate void ShowErrorCallback(string text, string caption);

        /// <summary>
        /// Shows the error box on the UI thread, re-invoking itself there when called from a client
        /// callback.
        /// </summary>
        private void ShowError(string text, string caption)
        {
            if (InvokeRequired)
            {
                var callback = new ShowErrorCallback(ShowError);
                Invoke(callback, new object[] { text, caption });
            }
            else
            {
                MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// The designer also gives this button DialogResult.Cancel and sets it as the form's
        /// CancelButton, so Escape has the same effect.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Designer

        private System.ComponentModel.IContainer components = null;

        private Button buttonCancel;
        private Button buttonAdd;
        private TextBox textBoxHost;
        private Label labelHost;
        private TextBox textBoxPort;
        private Label labelPort;
        private ComboBox comboBoxReaders;
        private Label labelTitle;

        /// <summary>
        /// Designer-generated cleanup: the components container is disposed only on an explicit
        /// Dispose, not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonCancel = new Button();
            this.buttonAdd = new Button();
            this.textBoxHost = new TextBox();
            this.labelHost = new Label();
            this.textBoxPort = new TextBox();
            this.labelPort = new Label();
            this.comboBoxReaders = new ComboBox();
            this.labelTitle = new Label();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(138, 132);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(120, 30);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new Point(12, 132);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new Size(120, 30);
            this.buttonAdd.TabIndex = 4;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.ButtonAdd_Click);
            // 
            // textBoxHost
            // 
            this.textBoxHost.Location = new Point(12, 97);
            this.textBoxHost.Margin = new Padding(2);
            this.textBoxHost.MaxLength = 50;
            this.textBoxHost.Name = "textBoxHost";
            this.textBoxHost.Size = new Size(156, 20);
            this.textBoxHost.TabIndex = 2;
            // 
            // labelHost
            // 
            this.labelHost.AutoSize = true;
            this.labelHost.Location = new Point(12, 79);
            this.labelHost.Margin = new Padding(2, 0, 2, 0);
            this.labelHost.Name = "labelHost";
            this.labelHost.Size = new Size(57, 13);
            this.labelHost.TabIndex = 8;
            this.labelHost.Text = "IP address";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Location = new Point(172, 97);
            this.textBoxPort.Margin = new Padding(2);
            this.textBoxPort.MaxLength = 5;
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new Size(86, 20);
            this.textBoxPort.TabIndex = 3;
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new Point(171, 79);
            this.labelPort.Margin = new Padding(2, 0, 2, 0);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new Size(26, 13);
            this.labelPort.TabIndex = 11;
            this.labelPort.Text = "Port";
            // 
            // comboBoxReaders
            // 
            this.comboBoxReaders.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxReaders.FormattingEnabled = true;
            this.comboBoxReaders.ItemHeight = 13;
            this.comboBoxReaders.Location = new Point(12, 30);
            this.comboBoxReaders.Name = "comboBoxReaders";
            this.comboBoxReaders.Size = new Size(245, 21);
            this.comboBoxReaders.TabIndex = 1;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new Point(11, 10);
            this.labelTitle.Margin = new Padding(2, 0, 2, 0);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(101, 13);
            this.labelTitle.TabIndex = 13;
            this.labelTitle.Text = "Add external device";
            // 
            // DeviceExternalForm
            // 
            this.AcceptButton = this.buttonAdd;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(273, 182);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.comboBoxReaders);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.textBoxHost);
            this.Controls.Add(this.labelHost);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonAdd);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "DeviceExternalForm";
            this.Text = "DeviceExternalForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }

    /// <summary>
    /// Simple text/value pair for list controls. ToString returns Text, so a ComboBox holding one
    /// displays its Text.
    /// </summary>
    internal sealed class ComboBoxItem
    {
        public string Text { get; set; }
        public object Value { get; set; }

        public ComboBoxItem()
        {
        }

        public ComboBoxItem(string text, object value)
        {
            Text = text;
            Value = value;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
