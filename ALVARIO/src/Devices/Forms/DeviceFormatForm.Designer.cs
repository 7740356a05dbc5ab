namespace ALVARIO.Devices.Forms
{
    partial class DeviceFormatForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.labelInfo = new System.Windows.Forms.Label();
            this.labelReader = new System.Windows.Forms.Label();
            this.labelLength = new System.Windows.Forms.Label();
            this.labelOutputFormat = new System.Windows.Forms.Label();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.buttonExit = new System.Windows.Forms.Button();
            this.groupBoxLength = new System.Windows.Forms.GroupBox();
            this.comboBoxLength = new System.Windows.Forms.ComboBox();
            this.radioButtonSCF = new System.Windows.Forms.RadioButton();
            this.radioButtonSCO = new System.Windows.Forms.RadioButton();
            this.groupBoxFormat = new System.Windows.Forms.GroupBox();
            this.checkBoxWiegandParity = new System.Windows.Forms.CheckBox();
            this.numericUpDownCWB = new System.Windows.Forms.NumericUpDown();
            this.labelCWB = new System.Windows.Forms.Label();
            this.comboBoxFormat = new System.Windows.Forms.ComboBox();
            this.pictureBoxReader = new System.Windows.Forms.PictureBox();
            this.buttonTest = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxOrder = new System.Windows.Forms.GroupBox();
            this.checkBoxSW = new System.Windows.Forms.CheckBox();
            this.checkBoxRE = new System.Windows.Forms.CheckBox();
            this.checkBoxRB = new System.Windows.Forms.CheckBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.progressBarTest = new System.Windows.Forms.ProgressBar();
            this.groupBoxLength.SuspendLayout();
            this.groupBoxFormat.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCWB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).BeginInit();
            this.groupBoxOrder.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelInfo
            // 
            this.labelInfo.AutoSize = true;
            this.labelInfo.Location = new System.Drawing.Point(13, 49);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(16, 13);
            this.labelInfo.TabIndex = 0;
            this.labelInfo.Text = "...";
            // 
            // labelReader
            // 
            this.labelReader.AutoSize = true;
            this.labelReader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelReader.Location = new System.Drawing.Point(12, 18);
            this.labelReader.Name = "labelReader";
            this.labelReader.Size = new System.Drawing.Size(56, 18);
            this.labelReader.TabIndex = 1;
            this.labelReader.Text = "Reader";
            // 
            // labelLength
            // 
            this.labelLength.AutoSize = true;
            this.labelLength.Location = new System.Drawing.Point(15, 30);
            this.labelLength.Name = "labelLength";
            this.labelLength.Size = new System.Drawing.Size(79, 13);
            this.labelLength.TabIndex = 2;
            this.labelLength.Text = "Length of code";
            // 
            // labelOutputFormat
            // 
            this.labelOutputFormat.AutoSize = true;
            this.labelOutputFormat.Location = new System.Drawing.Point(15, 30);
            this.labelOutputFormat.Name = "labelOutputFormat";
            this.labelOutputFormat.Size = new System.Drawing.Size(95, 13);
            this.labelOutputFormat.TabIndex = 16;
            this.labelOutputFormat.Text = "Output data format";
            // 
            // buttonSave
            // 
            this.buttonSave.Enabled = false;
            this.buttonSave.Location = new System.Drawing.Point(15, 476);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(90, 30);
            this.buttonSave.TabIndex = 10;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // buttonReset
            // 
            this.buttonReset.CausesValidation = false;
            this.buttonReset.Enabled = false;
            this.buttonReset.Location = new System.Drawing.Point(109, 476);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(90, 30);
            this.buttonReset.TabIndex = 11;
            this.buttonReset.Text = "Reset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.ButtonReset_Click);
            // 
            // buttonExit
            // 
            this.buttonExit.CausesValidation = false;
            this.buttonExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonExit.Location = new System.Drawing.Point(299, 476);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(90, 30);
            this.buttonExit.TabIndex = 13;
            this.buttonExit.Text = "Cancel";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.ButtonExit_Click);
            // 
            // groupBoxLength
            // 
            this.groupBoxLength.Controls.Add(this.comboBoxLength);
            this.groupBoxLength.Controls.Add(this.radioButtonSCF);
            this.groupBoxLength.Controls.Add(this.radioButtonSCO);
            this.groupBoxLength.Controls.Add(this.labelLength);
            this.groupBoxLength.Location = new System.Drawing.Point(16, 230);
            this.groupBoxLength.Name = "groupBoxLength";
            this.groupBoxLength.Size = new System.Drawing.Size(375, 132);
            this.groupBoxLength.TabIndex = 1;
            this.groupBoxLength.TabStop = false;
            this.groupBoxLength.Text = "Length";
            // 
            // comboBoxLength
            // 
            this.comboBoxLength.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLength.Enabled = false;
            this.comboBoxLength.FormattingEnabled = true;
            this.comboBoxLength.Location = new System.Drawing.Point(188, 27);
            this.comboBoxLength.Name = "comboBoxLength";
            this.comboBoxLength.Size = new System.Drawing.Size(170, 21);
            this.comboBoxLength.TabIndex = 4;
            // 
            // radioButtonSCF
            // 
            this.radioButtonSCF.AutoSize = true;
            this.radioButtonSCF.Enabled = false;
            this.radioButtonSCF.Location = new System.Drawing.Point(18, 93);
            this.radioButtonSCF.Name = "radioButtonSCF";
            this.radioButtonSCF.Size = new System.Drawing.Size(173, 17);
            this.radioButtonSCF.TabIndex = 6;
            this.radioButtonSCF.TabStop = true;
            this.radioButtonSCF.Text = "4 bytes (EMmarin and MIFARE)";
            this.radioButtonSCF.UseVisualStyleBackColor = true;
            // 
            // radioButtonSCO
            // 
            this.radioButtonSCO.AutoSize = true;
            this.radioButtonSCO.Enabled = false;
            this.radioButtonSCO.Location = new System.Drawing.Point(18, 69);
            this.radioButtonSCO.Name = "radioButtonSCO";
            this.radioButtonSCO.Size = new System.Drawing.Size(198, 17);
            this.radioButtonSCO.TabIndex = 5;
            this.radioButtonSCO.TabStop = true;
            this.radioButtonSCO.Text = "5 bytes (EMmarin), 7 bytes (MIFARE)";
            this.radioButtonSCO.UseVisualStyleBackColor = true;
            // 
            // groupBoxFormat
            // 
            this.groupBoxFormat.Controls.Add(this.checkBoxWiegandParity);
            this.groupBoxFormat.Controls.Add(this.numericUpDownCWB);
            this.groupBoxFormat.Controls.Add(this.labelCWB);
            this.groupBoxFormat.Controls.Add(this.comboBoxFormat);
            this.groupBoxFormat.Controls.Add(this.labelOutputFormat);
            this.groupBoxFormat.Location = new System.Drawing.Point(15, 84);
            this.groupBoxFormat.Name = "groupBoxFormat";
            this.groupBoxFormat.Size = new System.Drawing.Size(375, 128);
            this.groupBoxFormat.TabIndex = 2;
            this.groupBoxFormat.TabStop = false;
            this.groupBoxFormat.Text = "Format";
            // 
            // checkBoxWiegandParity
            // 
            this.checkBoxWiegandParity.AutoSize = true;
            this.checkBoxWiegandParity.Enabled = false;
            this.checkBoxWiegandParity.Location = new System.Drawing.Point(18, 63);
            this.checkBoxWiegandParity.Name = "checkBoxWiegandParity";
            this.checkBoxWiegandParity.Size = new System.Drawing.Size(212, 17);
            this.checkBoxWiegandParity.TabIndex = 3;
            this.checkBoxWiegandParity.Text = "Don't verify the Wiegand protocol parity";
            this.checkBoxWiegandParity.UseVisualStyleBackColor = true;
            // 
            // numericUpDownCWB
            // 
            this.numericUpDownCWB.Location = new System.Drawing.Point(189, 93);
            this.numericUpDownCWB.Maximum = new decimal(new int[] { 6, 0, 0, 0 });
            this.numericUpDownCWB.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownCWB.Name = "numericUpDownCWB";
            this.numericUpDownCWB.Size = new System.Drawing.Size(60, 20);
            this.numericUpDownCWB.TabIndex = 2;
            this.numericUpDownCWB.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // labelCWB
            // 
            this.labelCWB.AutoSize = true;
            this.labelCWB.Location = new System.Drawing.Point(16, 95);
            this.labelCWB.Name = "labelCWB";
            this.labelCWB.Size = new System.Drawing.Size(90, 13);
            this.labelCWB.TabIndex = 18;
            this.labelCWB.Text = "Convert from byte";
            this.labelCWB.Visible = false;
            // 
            // comboBoxFormat
            // 
            this.comboBoxFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFormat.Enabled = false;
            this.comboBoxFormat.FormattingEnabled = true;
            this.comboBoxFormat.Location = new System.Drawing.Point(189, 27);
            this.comboBoxFormat.Name = "comboBoxFormat";
            this.comboBoxFormat.Size = new System.Drawing.Size(170, 21);
            this.comboBoxFormat.TabIndex = 1;
            this.comboBoxFormat.SelectedIndexChanged += new System.EventHandler(this.ComboBoxFormat_SelectedIndexChanged);
            // 
            // pictureBoxReader
            // 
            this.pictureBoxReader.Location = new System.Drawing.Point(330, 12);
            this.pictureBoxReader.Name = "pictureBoxReader";
            this.pictureBoxReader.Size = new System.Drawing.Size(60, 60);
            this.pictureBoxReader.TabIndex = 23;
            this.pictureBoxReader.TabStop = false;
            // 
            // buttonTest
            // 
            this.buttonTest.CausesValidation = false;
            this.buttonTest.Enabled = false;
            this.buttonTest.Location = new System.Drawing.Point(204, 476);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new System.Drawing.Size(90, 30);
            this.buttonTest.TabIndex = 12;
            this.buttonTest.Text = "Test";
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // groupBoxOrder
            // 
            this.groupBoxOrder.Controls.Add(this.checkBoxSW);
            this.groupBoxOrder.Controls.Add(this.checkBoxRE);
            this.groupBoxOrder.Controls.Add(this.checkBoxRB);
            this.groupBoxOrder.Location = new System.Drawing.Point(16, 378);
            this.groupBoxOrder.Name = "groupBoxOrder";
            this.groupBoxOrder.Size = new System.Drawing.Size(375, 75);
            this.groupBoxOrder.TabIndex = 3;
            this.groupBoxOrder.TabStop = false;
            this.groupBoxOrder.Text = "Order of bits/bytes";
            // 
            // checkBoxSW
            // 
            this.checkBoxSW.AutoSize = true;
            this.checkBoxSW.Enabled = false;
            this.checkBoxSW.Location = new System.Drawing.Point(273, 33);
            this.checkBoxSW.Name = "checkBoxSW";
            this.checkBoxSW.Size = new System.Drawing.Size(82, 17);
            this.checkBoxSW.TabIndex = 9;
            this.checkBoxSW.Text = "HI-LO swap";
            this.checkBoxSW.UseVisualStyleBackColor = true;
            // 
            // checkBoxRE
            // 
            this.checkBoxRE.AutoSize = true;
            this.checkBoxRE.Enabled = false;
            this.checkBoxRE.Location = new System.Drawing.Point(147, 33);
            this.checkBoxRE.Name = "checkBoxRE";
            this.checkBoxRE.Size = new System.Drawing.Size(85, 17);
            this.checkBoxRE.TabIndex = 8;
            this.checkBoxRE.Text = "Reverse bits";
            this.checkBoxRE.UseVisualStyleBackColor = true;
            // 
            // checkBoxRB
            // 
            this.checkBoxRB.AutoSize = true;
            this.checkBoxRB.Enabled = false;
            this.checkBoxRB.Location = new System.Drawing.Point(18, 33);
            this.checkBoxRB.Name = "checkBoxRB";
            this.checkBoxRB.Size = new System.Drawing.Size(94, 17);
            this.checkBoxRB.TabIndex = 7;
            this.checkBoxRB.Text = "Reverse bytes";
            this.checkBoxRB.UseVisualStyleBackColor = true;
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.labelStatus.Location = new System.Drawing.Point(15, 457);
            this.labelStatus.MaximumSize = new System.Drawing.Size(375, 0);
            this.labelStatus.MinimumSize = new System.Drawing.Size(375, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(375, 13);
            this.labelStatus.TabIndex = 25;
            this.labelStatus.Text = "Status";
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelStatus.Visible = false;
            // 
            // progressBarTest
            // 
            this.progressBarTest.Location = new System.Drawing.Point(16, 471);
            this.progressBarTest.Margin = new System.Windows.Forms.Padding(0);
            this.progressBarTest.MarqueeAnimationSpeed = 0;
            this.progressBarTest.Name = "progressBarTest";
            this.progressBarTest.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.progressBarTest.Size = new System.Drawing.Size(374, 3);
            this.progressBarTest.Step = 1;
            this.progressBarTest.TabIndex = 26;
            this.progressBarTest.Value = 100;
            this.progressBarTest.Visible = false;
            // 
            // DeviceFormatForm
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonExit;
            this.ClientSize = new System.Drawing.Size(407, 522);
            this.Controls.Add(this.progressBarTest);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.groupBoxOrder);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.pictureBoxReader);
            this.Controls.Add(this.groupBoxFormat);
            this.Controls.Add(this.groupBoxLength);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.labelReader);
            this.Controls.Add(this.labelInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "DeviceFormatForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "DeviceFormatForm";
            this.groupBoxLength.ResumeLayout(false);
            this.groupBoxLength.PerformLayout();
            this.groupBoxFormat.ResumeLayout(false);
            this.groupBoxFormat.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCWB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).EndInit();
            this.groupBoxOrder.ResumeLayout(false);
            this.groupBoxOrder.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Label labelReader;
        private System.Windows.Forms.Label labelLength;
        private System.Windows.Forms.Label labelOutputFormat;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonReset;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.GroupBox groupBoxLength;
        private System.Windows.Forms.GroupBox groupBoxFormat;
        private System.Windows.Forms.PictureBox pictureBoxReader;
        private System.Windows.Forms.Button buttonTest;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ComboBox comboBoxFormat;
        private System.Windows.Forms.GroupBox groupBoxOrder;
        private System.Windows.Forms.ComboBox comboBoxLength;
        private System.Windows.Forms.RadioButton radioButtonSCF;
        private System.Windows.Forms.RadioButton radioButtonSCO;
        private System.Windows.Forms.CheckBox checkBoxRE;
        private System.Windows.Forms.CheckBox checkBoxRB;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ProgressBar progressBarTest;
        private System.Windows.Forms.Label labelCWB;
        private System.Windows.Forms.NumericUpDown numericUpDownCWB;
        private System.Windows.Forms.CheckBox checkBoxSW;
        private System.Windows.Forms.CheckBox checkBoxWiegandParity;
    }
}
