namespace ALVARIO.Devices.Forms
{
    internal partial class DeviceConfigForm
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
            this.labelColorRest = new System.Windows.Forms.Label();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.buttonColorRest = new System.Windows.Forms.Button();
            this.labelColorWaiting = new System.Windows.Forms.Label();
            this.labelColorReaded = new System.Windows.Forms.Label();
            this.buttonColorWaiting = new System.Windows.Forms.Button();
            this.buttonColorReaded = new System.Windows.Forms.Button();
            this.labelLightLength = new System.Windows.Forms.Label();
            this.trackBarLightLength = new System.Windows.Forms.TrackBar();
            this.trackBarLightIntensity = new System.Windows.Forms.TrackBar();
            this.labelLightIntensity = new System.Windows.Forms.Label();
            this.trackBarBeepPowerOn = new System.Windows.Forms.TrackBar();
            this.labelBeepPowerOn = new System.Windows.Forms.Label();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.buttonExit = new System.Windows.Forms.Button();
            this.groupBoxLight = new System.Windows.Forms.GroupBox();
            this.labelTrackBarLightIntensity = new System.Windows.Forms.Label();
            this.labelTrackBarLightLength = new System.Windows.Forms.Label();
            this.groupBoxSound = new System.Windows.Forms.GroupBox();
            this.labelTrackBarBeepReadedLength = new System.Windows.Forms.Label();
            this.labelTrackBarBeepPowerOn = new System.Windows.Forms.Label();
            this.checkBoxBeepReaded = new System.Windows.Forms.CheckBox();
            this.labelBeepReadedLength = new System.Windows.Forms.Label();
            this.trackBarBeepReadedLength = new System.Windows.Forms.TrackBar();
            this.checkBoxBeepWaiting = new System.Windows.Forms.CheckBox();
            this.pictureBoxReader = new System.Windows.Forms.PictureBox();
            this.buttonTest = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.labelStatus = new System.Windows.Forms.Label();
            this.progressBarTest = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLightLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLightIntensity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBeepPowerOn)).BeginInit();
            this.groupBoxLight.SuspendLayout();
            this.groupBoxSound.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBeepReadedLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).BeginInit();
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
            // labelColorRest
            // 
            this.labelColorRest.AutoSize = true;
            this.labelColorRest.Location = new System.Drawing.Point(15, 30);
            this.labelColorRest.Name = "labelColorRest";
            this.labelColorRest.Size = new System.Drawing.Size(125, 13);
            this.labelColorRest.TabIndex = 2;
            this.labelColorRest.Text = "Color of light in rest mode";
            // 
            // colorDialog1
            // 
            this.colorDialog1.AnyColor = true;
            // 
            // buttonColorRest
            // 
            this.buttonColorRest.Enabled = false;
            this.buttonColorRest.Location = new System.Drawing.Point(297, 25);
            this.buttonColorRest.Name = "buttonColorRest";
            this.buttonColorRest.Size = new System.Drawing.Size(23, 23);
            this.buttonColorRest.TabIndex = 7;
            this.buttonColorRest.UseVisualStyleBackColor = true;
            this.buttonColorRest.Click += new System.EventHandler(this.ButtonColorRest_Click);
            // 
            // labelColorWaiting
            // 
            this.labelColorWaiting.AutoSize = true;
            this.labelColorWaiting.Location = new System.Drawing.Point(15, 60);
            this.labelColorWaiting.Name = "labelColorWaiting";
            this.labelColorWaiting.Size = new System.Drawing.Size(167, 13);
            this.labelColorWaiting.TabIndex = 4;
            this.labelColorWaiting.Text = "Color of light while waiting for card";
            // 
            // labelColorReaded
            // 
            this.labelColorReaded.AutoSize = true;
            this.labelColorReaded.Location = new System.Drawing.Point(15, 90);
            this.labelColorReaded.Name = "labelColorReaded";
            this.labelColorReaded.Size = new System.Drawing.Size(142, 13);
            this.labelColorReaded.TabIndex = 5;
            this.labelColorReaded.Text = "Color of light on card reading";
            // 
            // buttonColorWaiting
            // 
            this.buttonColorWaiting.Enabled = false;
            this.buttonColorWaiting.Location = new System.Drawing.Point(297, 55);
            this.buttonColorWaiting.Name = "buttonColorWaiting";
            this.buttonColorWaiting.Size = new System.Drawing.Size(23, 23);
            this.buttonColorWaiting.TabIndex = 8;
            this.buttonColorWaiting.UseVisualStyleBackColor = true;
            this.buttonColorWaiting.Click += new System.EventHandler(this.ButtonColorWaiting_Click);
            // 
            // buttonColorReaded
            // 
            this.buttonColorReaded.Enabled = false;
            this.buttonColorReaded.Location = new System.Drawing.Point(297, 85);
            this.buttonColorReaded.Name = "buttonColorReaded";
            this.buttonColorReaded.Size = new System.Drawing.Size(23, 23);
            this.buttonColorReaded.TabIndex = 9;
            this.buttonColorReaded.UseVisualStyleBackColor = true;
            this.buttonColorReaded.Click += new System.EventHandler(this.ButtonColorReaded_Click);
            // 
            // labelLightLength
            // 
            this.labelLightLength.AutoSize = true;
            this.labelLightLength.Location = new System.Drawing.Point(15, 130);
            this.labelLightLength.Name = "labelLightLength";
            this.labelLightLength.Size = new System.Drawing.Size(151, 13);
            this.labelLightLength.TabIndex = 8;
            this.labelLightLength.Text = "Length of light on card reading";
            // 
            // trackBarLightLength
            // 
            this.trackBarLightLength.Enabled = false;
            this.trackBarLightLength.LargeChange = 1;
            this.trackBarLightLength.Location = new System.Drawing.Point(255, 125);
            this.trackBarLightLength.Maximum = 255;
            this.trackBarLightLength.Minimum = 1;
            this.trackBarLightLength.Name = "trackBarLightLength";
            this.trackBarLightLength.Size = new System.Drawing.Size(104, 45);
            this.trackBarLightLength.TabIndex = 10;
            this.trackBarLightLength.TickFrequency = 0;
            this.trackBarLightLength.Value = 1;
            this.trackBarLightLength.Scroll += new System.EventHandler(this.TrackBarLightLength_Scroll);
            // 
            // trackBarLightIntensity
            // 
            this.trackBarLightIntensity.Enabled = false;
            this.trackBarLightIntensity.Location = new System.Drawing.Point(255, 165);
            this.trackBarLightIntensity.Maximum = 255;
            this.trackBarLightIntensity.Name = "trackBarLightIntensity";
            this.trackBarLightIntensity.Size = new System.Drawing.Size(104, 45);
            this.trackBarLightIntensity.TabIndex = 11;
            this.trackBarLightIntensity.TickFrequency = 256;
            this.trackBarLightIntensity.Value = 1;
            this.trackBarLightIntensity.Scroll += new System.EventHandler(this.TrackBarLightIntensity_Scroll);
            // 
            // labelLightIntensity
            // 
            this.labelLightIntensity.AutoSize = true;
            this.labelLightIntensity.Location = new System.Drawing.Point(15, 170);
            this.labelLightIntensity.Name = "labelLightIntensity";
            this.labelLightIntensity.Size = new System.Drawing.Size(71, 13);
            this.labelLightIntensity.TabIndex = 10;
            this.labelLightIntensity.Text = "Light intensity";
            // 
            // trackBarBeepPowerOn
            // 
            this.trackBarBeepPowerOn.Enabled = false;
            this.trackBarBeepPowerOn.Location = new System.Drawing.Point(255, 25);
            this.trackBarBeepPowerOn.Maximum = 99;
            this.trackBarBeepPowerOn.Name = "trackBarBeepPowerOn";
            this.trackBarBeepPowerOn.Size = new System.Drawing.Size(104, 45);
            this.trackBarBeepPowerOn.TabIndex = 3;
            this.trackBarBeepPowerOn.TickFrequency = 100;
            this.trackBarBeepPowerOn.Value = 1;
            this.trackBarBeepPowerOn.Scroll += new System.EventHandler(this.TrackBarBeepPowerOn_Scroll);
            // 
            // labelBeepPowerOn
            // 
            this.labelBeepPowerOn.AutoSize = true;
            this.labelBeepPowerOn.Location = new System.Drawing.Point(15, 30);
            this.labelBeepPowerOn.Name = "labelBeepPowerOn";
            this.labelBeepPowerOn.Size = new System.Drawing.Size(141, 13);
            this.labelBeepPowerOn.TabIndex = 16;
            this.labelBeepPowerOn.Text = "Length of beep on power on";
            // 
            // buttonSave
            // 
            this.buttonSave.Enabled = false;
            this.buttonSave.Location = new System.Drawing.Point(15, 523);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(90, 30);
            this.buttonSave.TabIndex = 12;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // buttonReset
            // 
            this.buttonReset.CausesValidation = false;
            this.buttonReset.Enabled = false;
            this.buttonReset.Location = new System.Drawing.Point(109, 523);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(90, 30);
            this.buttonReset.TabIndex = 13;
            this.buttonReset.Text = "Reset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.ButtonReset_Click);
            // 
            // buttonExit
            // 
            this.buttonExit.CausesValidation = false;
            this.buttonExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonExit.Location = new System.Drawing.Point(299, 523);
            this.buttonExit.Name = "buttonCancel";
            this.buttonExit.Size = new System.Drawing.Size(90, 30);
            this.buttonExit.TabIndex = 15;
            this.buttonExit.Text = "Cancel";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.ButtonExit_Click);
            // 
            // groupBoxLight
            // 
            this.groupBoxLight.Controls.Add(this.labelTrackBarLightIntensity);
            this.groupBoxLight.Controls.Add(this.labelTrackBarLightLength);
            this.groupBoxLight.Controls.Add(this.labelColorRest);
            this.groupBoxLight.Controls.Add(this.buttonColorRest);
            this.groupBoxLight.Controls.Add(this.labelColorWaiting);
            this.groupBoxLight.Controls.Add(this.labelColorReaded);
            this.groupBoxLight.Controls.Add(this.buttonColorWaiting);
            this.groupBoxLight.Controls.Add(this.buttonColorReaded);
            this.groupBoxLight.Controls.Add(this.labelLightLength);
            this.groupBoxLight.Controls.Add(this.trackBarLightLength);
            this.groupBoxLight.Controls.Add(this.labelLightIntensity);
            this.groupBoxLight.Controls.Add(this.trackBarLightIntensity);
            this.groupBoxLight.Location = new System.Drawing.Point(15, 283);
            this.groupBoxLight.Name = "groupBoxLight";
            this.groupBoxLight.Size = new System.Drawing.Size(375, 216);
            this.groupBoxLight.TabIndex = 1;
            this.groupBoxLight.TabStop = false;
            this.groupBoxLight.Text = "Light";
            // 
            // labelTrackBarLightIntensity
            // 
            this.labelTrackBarLightIntensity.AutoSize = true;
            this.labelTrackBarLightIntensity.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelTrackBarLightIntensity.ForeColor = System.Drawing.Color.DarkGray;
            this.labelTrackBarLightIntensity.Location = new System.Drawing.Point(265, 189);
            this.labelTrackBarLightIntensity.Name = "labelTrackBarLightIntensity";
            this.labelTrackBarLightIntensity.Size = new System.Drawing.Size(14, 12);
            this.labelTrackBarLightIntensity.TabIndex = 31;
            this.labelTrackBarLightIntensity.Text = "...";
            this.labelTrackBarLightIntensity.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelTrackBarLightLength
            // 
            this.labelTrackBarLightLength.AutoSize = true;
            this.labelTrackBarLightLength.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelTrackBarLightLength.ForeColor = System.Drawing.Color.DarkGray;
            this.labelTrackBarLightLength.Location = new System.Drawing.Point(265, 149);
            this.labelTrackBarLightLength.Name = "labelTrackBarLightLength";
            this.labelTrackBarLightLength.Size = new System.Drawing.Size(14, 12);
            this.labelTrackBarLightLength.TabIndex = 29;
            this.labelTrackBarLightLength.Text = "...";
            this.labelTrackBarLightLength.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // groupBoxSound
            // 
            this.groupBoxSound.Controls.Add(this.labelTrackBarBeepReadedLength);
            this.groupBoxSound.Controls.Add(this.labelTrackBarBeepPowerOn);
            this.groupBoxSound.Controls.Add(this.checkBoxBeepReaded);
            this.groupBoxSound.Controls.Add(this.labelBeepReadedLength);
            this.groupBoxSound.Controls.Add(this.trackBarBeepReadedLength);
            this.groupBoxSound.Controls.Add(this.checkBoxBeepWaiting);
            this.groupBoxSound.Controls.Add(this.labelBeepPowerOn);
            this.groupBoxSound.Controls.Add(this.trackBarBeepPowerOn);
            this.groupBoxSound.Location = new System.Drawing.Point(15, 84);
            this.groupBoxSound.Name = "groupBoxSound";
            this.groupBoxSound.Size = new System.Drawing.Size(375, 181);
            this.groupBoxSound.TabIndex = 2;
            this.groupBoxSound.TabStop = false;
            this.groupBoxSound.Text = "Sound";
            // 
            // labelTrackBarBeepReadedLength
            // 
            this.labelTrackBarBeepReadedLength.AutoSize = true;
            this.labelTrackBarBeepReadedLength.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelTrackBarBeepReadedLength.ForeColor = System.Drawing.Color.DarkGray;
            this.labelTrackBarBeepReadedLength.Location = new System.Drawing.Point(265, 154);
            this.labelTrackBarBeepReadedLength.Name = "labelTrackBarBeepReadedLength";
            this.labelTrackBarBeepReadedLength.Size = new System.Drawing.Size(14, 12);
            this.labelTrackBarBeepReadedLength.TabIndex = 28;
            this.labelTrackBarBeepReadedLength.Text = "...";
            this.labelTrackBarBeepReadedLength.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelTrackBarBeepPowerOn
            // 
            this.labelTrackBarBeepPowerOn.AutoSize = true;
            this.labelTrackBarBeepPowerOn.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelTrackBarBeepPowerOn.ForeColor = System.Drawing.Color.DarkGray;
            this.labelTrackBarBeepPowerOn.Location = new System.Drawing.Point(265, 49);
            this.labelTrackBarBeepPowerOn.Name = "labelTrackBarBeepPowerOn";
            this.labelTrackBarBeepPowerOn.Size = new System.Drawing.Size(14, 12);
            this.labelTrackBarBeepPowerOn.TabIndex = 27;
            this.labelTrackBarBeepPowerOn.Text = "...";
            this.labelTrackBarBeepPowerOn.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // checkBoxBeepReaded
            // 
            this.checkBoxBeepReaded.AutoSize = true;
            this.checkBoxBeepReaded.Enabled = false;
            this.checkBoxBeepReaded.Location = new System.Drawing.Point(15, 100);
            this.checkBoxBeepReaded.Name = "checkBoxBeepReaded";
            this.checkBoxBeepReaded.Size = new System.Drawing.Size(128, 17);
            this.checkBoxBeepReaded.TabIndex = 5;
            this.checkBoxBeepReaded.Text = "Beep on card reading";
            this.checkBoxBeepReaded.UseVisualStyleBackColor = true;
            this.checkBoxBeepReaded.CheckedChanged += new System.EventHandler(this.CheckBoxBeepReaded_CheckedChanged);
            // 
            // labelBeepReadedLength
            // 
            this.labelBeepReadedLength.AutoSize = true;
            this.labelBeepReadedLength.Location = new System.Drawing.Point(15, 135);
            this.labelBeepReadedLength.Name = "labelBeepReadedLength";
            this.labelBeepReadedLength.Size = new System.Drawing.Size(156, 13);
            this.labelBeepReadedLength.TabIndex = 22;
            this.labelBeepReadedLength.Text = "Length of beep on card reading";
            // 
            // trackBarBeepReadedLength
            // 
            this.trackBarBeepReadedLength.Enabled = false;
            this.trackBarBeepReadedLength.Location = new System.Drawing.Point(255, 130);
            this.trackBarBeepReadedLength.Maximum = 99;
            this.trackBarBeepReadedLength.Minimum = 1;
            this.trackBarBeepReadedLength.Name = "trackBarBeepReadedLength";
            this.trackBarBeepReadedLength.Size = new System.Drawing.Size(104, 45);
            this.trackBarBeepReadedLength.TabIndex = 6;
            this.trackBarBeepReadedLength.TickFrequency = 99;
            this.trackBarBeepReadedLength.Value = 1;
            this.trackBarBeepReadedLength.Scroll += new System.EventHandler(this.TrackBarBeepReadedLength_Scroll);
            // 
            // checkBoxBeepWaiting
            // 
            this.checkBoxBeepWaiting.AutoSize = true;
            this.checkBoxBeepWaiting.Enabled = false;
            this.checkBoxBeepWaiting.Location = new System.Drawing.Point(15, 65);
            this.checkBoxBeepWaiting.Name = "checkBoxBeepWaiting";
            this.checkBoxBeepWaiting.Size = new System.Drawing.Size(141, 17);
            this.checkBoxBeepWaiting.TabIndex = 4;
            this.checkBoxBeepWaiting.Text = "Beep on waiting for card";
            this.checkBoxBeepWaiting.UseVisualStyleBackColor = true;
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
            this.buttonTest.Location = new System.Drawing.Point(204, 523);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new System.Drawing.Size(90, 30);
            this.buttonTest.TabIndex = 14;
            this.buttonTest.Text = "Test";
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.labelStatus.Location = new System.Drawing.Point(16, 503);
            this.labelStatus.MaximumSize = new System.Drawing.Size(375, 0);
            this.labelStatus.MinimumSize = new System.Drawing.Size(375, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(375, 13);
            this.labelStatus.TabIndex = 24;
            this.labelStatus.Text = "Status";
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelStatus.Visible = false;
            // 
            // progressBarTest
            // 
            this.progressBarTest.Location = new System.Drawing.Point(16, 517);
            this.progressBarTest.Margin = new System.Windows.Forms.Padding(0);
            this.progressBarTest.MarqueeAnimationSpeed = 0;
            this.progressBarTest.Name = "progressBarTest";
            this.progressBarTest.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.progressBarTest.Size = new System.Drawing.Size(374, 3);
            this.progressBarTest.Step = 1;
            this.progressBarTest.TabIndex = 25;
            this.progressBarTest.Value = 100;
            this.progressBarTest.Visible = false;
            // 
            // DeviceConfigForm
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonExit;
            this.ClientSize = new System.Drawing.Size(407, 569);
            this.Controls.Add(this.progressBarTest);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.pictureBoxReader);
            this.Controls.Add(this.groupBoxSound);
            this.Controls.Add(this.groupBoxLight);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.labelReader);
            this.Controls.Add(this.labelInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "DeviceConfigForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "DeviceConfigForm";
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLightLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLightIntensity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBeepPowerOn)).EndInit();
            this.groupBoxLight.ResumeLayout(false);
            this.groupBoxLight.PerformLayout();
            this.groupBoxSound.ResumeLayout(false);
            this.groupBoxSound.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBeepReadedLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Label labelReader;
        private System.Windows.Forms.Label labelColorRest;
        private System.Windows.Forms.ColorDialog colorDialog1;
        private System.Windows.Forms.Button buttonColorRest;
        private System.Windows.Forms.Label labelColorWaiting;
        private System.Windows.Forms.Label labelColorReaded;
        private System.Windows.Forms.Button buttonColorWaiting;
        private System.Windows.Forms.Button buttonColorReaded;
        private System.Windows.Forms.Label labelLightLength;
        private System.Windows.Forms.TrackBar trackBarLightLength;
        private System.Windows.Forms.TrackBar trackBarLightIntensity;
        private System.Windows.Forms.Label labelLightIntensity;
        private System.Windows.Forms.TrackBar trackBarBeepPowerOn;
        private System.Windows.Forms.Label labelBeepPowerOn;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonReset;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.GroupBox groupBoxLight;
        private System.Windows.Forms.GroupBox groupBoxSound;
        private System.Windows.Forms.PictureBox pictureBoxReader;
        private System.Windows.Forms.CheckBox checkBoxBeepWaiting;
        private System.Windows.Forms.Label labelBeepReadedLength;
        private System.Windows.Forms.TrackBar trackBarBeepReadedLength;
        private System.Windows.Forms.CheckBox checkBoxBeepReaded;
        private System.Windows.Forms.Label labelTrackBarLightIntensity;
        private System.Windows.Forms.Label labelTrackBarLightLength;
        private System.Windows.Forms.Label labelTrackBarBeepReadedLength;
        private System.Windows.Forms.Label labelTrackBarBeepPowerOn;
        private System.Windows.Forms.Button buttonTest;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ProgressBar progressBarTest;
    }
}
