using ALVARIO.Devices;
using ALVARIO.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ALVARIO.CredentialManager
{
    /// <summary>
    /// Lets the user pick one of several connected readers; the reader picked last is preselected.
    /// </summary>
    internal class ChooseDeviceForm : ALVARIOForm
    {
        private readonly IList<DeviceIdentity> deviceIDs;
        private IContainer components;
        private Label labelTitle;
        private ListBox listBoxDevices;
        private Button buttonSelect;
        private Button buttonCancel;
        private event EventHandler<DeviceEventArgs> selectedHandler;

        /// <param name="devices">The readers to choose from, with the name shown for each.</param>
        /// <param name="selectedHandler">Called with the reader picked on <c>Select</c>.</param>
        /// <param name="lastSelected">The reader to preselect, or null.</param>
        public ChooseDeviceForm(IDictionary<DeviceIdentity, string> devices, EventHandler<DeviceEventArgs> selectedHandler, DeviceIdentity lastSelected)
        {
            this.selectedHandler = selectedHandler;
            InitializeComponent();
            InitializeResources();

            deviceIDs = devices.Keys.ToList();
            foreach (var deviceID in deviceIDs)
            {
                listBoxDevices.Items.Add(devices[deviceID]);
            }

            var index = lastSelected == null ? -1 : deviceIDs.IndexOf(lastSelected);
            listBoxDevices.SelectedIndex = index >= 0 ? index : 0;
        }

        private void InitializeResources()
        {
            Icon = Resources.Assets.ALVARIO;
            Text = Resources.Global.AppTitleCredential;

            labelTitle.Text = Resources.Labels.ChooseDevice;
            buttonSelect.Text = Resources.Buttons.Select;
            buttonCancel.Text = Resources.Buttons.Cancel;
        }

        private void ButtonSelect_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex >= 0)
            {
                selectedHandler?.Invoke(sender, new DeviceEventArgs(deviceIDs[listBoxDevices.SelectedIndex]));
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.labelTitle = new Label();
            this.listBoxDevices = new ListBox();
            this.buttonSelect = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new Point(23, 17);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.TabIndex = 0;
            // 
            // listBoxDevices
            // 
            this.listBoxDevices.Location = new Point(23, 45);
            this.listBoxDevices.Name = "listBoxDevices";
            this.listBoxDevices.Size = new Size(328, 100);
            this.listBoxDevices.TabIndex = 1;
            this.listBoxDevices.DoubleClick += new EventHandler(this.ButtonSelect_Click);
            // 
            // buttonSelect
            // 
            this.buttonSelect.Location = new Point(23, 160);
            this.buttonSelect.Name = "buttonSelect";
            this.buttonSelect.Size = new Size(160, 37);
            this.buttonSelect.TabIndex = 2;
            this.buttonSelect.UseVisualStyleBackColor = true;
            this.buttonSelect.Click += new EventHandler(this.ButtonSelect_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(191, 160);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(160, 37);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);
            // 
            // ChooseDeviceForm
            // 
            this.AcceptButton = this.buttonSelect;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(372, 215);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSelect);
            this.Controls.Add(this.listBoxDevices);
            this.Controls.Add(this.labelTitle);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ChooseDeviceForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
