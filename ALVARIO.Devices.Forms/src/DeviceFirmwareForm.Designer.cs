namespace ALVARIO.Devices.Forms
{
    partial class DeviceFirmwareForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBoxReader = new System.Windows.Forms.PictureBox();
            this.labelReader = new System.Windows.Forms.Label();
            this.labelInfo = new System.Windows.Forms.Label();
            this.buttonExit = new System.Windows.Forms.Button();
            this.textBoxFilePath = new System.Windows.Forms.TextBox();
            this.buttonFileSelect = new System.Windows.Forms.Button();
            this.labelFileTitle = new System.Windows.Forms.Label();
            this.buttonFileUpdate = new System.Windows.Forms.Button();
            this.progressBarFile = new System.Windows.Forms.ProgressBar();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageOnline = new System.Windows.Forms.TabPage();
            this.textBoxOnlineReport = new System.Windows.Forms.TextBox();
            this.progressBarOnline = new System.Windows.Forms.ProgressBar();
            this.buttonOnlineUpdate = new System.Windows.Forms.Button();
            this.labelNewVersion = new System.Windows.Forms.Label();
            this.buttonOnlineCheck = new System.Windows.Forms.Button();
            this.tabPageFromFile = new System.Windows.Forms.TabPage();
            this.textBoxFileReport = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPageOnline.SuspendLayout();
            this.tabPageFromFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBoxReader
            // 
            this.pictureBoxReader.Location = new System.Drawing.Point(330, 12);
            this.pictureBoxReader.Name = "pictureBoxReader";
            this.pictureBoxReader.Size = new System.Drawing.Size(60, 60);
            this.pictureBoxReader.TabIndex = 26;
            this.pictureBoxReader.TabStop = false;
            // 
            // labelReader
            // 
            this.labelReader.AutoSize = true;
            this.labelReader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelReader.Location = new System.Drawing.Point(12, 18);
            this.labelReader.Name = "labelReader";
            this.labelReader.Size = new System.Drawing.Size(56, 18);
            this.labelReader.TabIndex = 25;
            this.labelReader.Text = "Reader";
            // 
            // labelInfo
            // 
            this.labelInfo.AutoSize = true;
            this.labelInfo.Location = new System.Drawing.Point(13, 49);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(16, 13);
            this.labelInfo.TabIndex = 24;
            this.labelInfo.Text = "...";
            // 
            // buttonExit
            // 
            this.buttonExit.CausesValidation = false;
            this.buttonExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonExit.Location = new System.Drawing.Point(155, 356);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(90, 30);
            this.buttonExit.TabIndex = 9;
            this.buttonExit.Text = "Close";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.ButtonExit_Click);
            // 
            // textBoxFilePath
            // 
            this.textBoxFilePath.Location = new System.Drawing.Point(16, 40);
            this.textBoxFilePath.Name = "textBoxFilePath";
            this.textBoxFilePath.Size = new System.Drawing.Size(223, 20);
            this.textBoxFilePath.TabIndex = 5;
            this.textBoxFilePath.TextChanged += new System.EventHandler(this.TextBoxFilePath_TextChanged);
            // 
            // buttonFileSelect
            // 
            this.buttonFileSelect.Location = new System.Drawing.Point(245, 38);
            this.buttonFileSelect.Name = "buttonFileSelect";
            this.buttonFileSelect.Size = new System.Drawing.Size(109, 23);
            this.buttonFileSelect.TabIndex = 6;
            this.buttonFileSelect.Text = "Select file";
            this.buttonFileSelect.UseVisualStyleBackColor = true;
            this.buttonFileSelect.Click += new System.EventHandler(this.ButtonFileSelect_Click);
            // 
            // labelFileTitle
            // 
            this.labelFileTitle.AutoSize = true;
            this.labelFileTitle.Location = new System.Drawing.Point(15, 24);
            this.labelFileTitle.Name = "labelFileTitle";
            this.labelFileTitle.Size = new System.Drawing.Size(98, 13);
            this.labelFileTitle.TabIndex = 2;
            this.labelFileTitle.Text = "Select firmware file:";
            // 
            // buttonFileUpdate
            // 
            this.buttonFileUpdate.Location = new System.Drawing.Point(16, 90);
            this.buttonFileUpdate.Name = "buttonFileUpdate";
            this.buttonFileUpdate.Size = new System.Drawing.Size(151, 23);
            this.buttonFileUpdate.TabIndex = 7;
            this.buttonFileUpdate.Text = "Update";
            this.buttonFileUpdate.UseVisualStyleBackColor = true;
            this.buttonFileUpdate.Visible = false;
            this.buttonFileUpdate.Click += new System.EventHandler(this.ButtonFileUpdate_Click);
            // 
            // progressBarFile
            // 
            this.progressBarFile.Location = new System.Drawing.Point(16, 119);
            this.progressBarFile.Name = "progressBarFile";
            this.progressBarFile.Size = new System.Drawing.Size(338, 23);
            this.progressBarFile.TabIndex = 8;
            this.progressBarFile.Visible = false;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageOnline);
            this.tabControl1.Controls.Add(this.tabPageFromFile);
            this.tabControl1.Location = new System.Drawing.Point(16, 89);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(374, 261);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.Visible = false;
            // 
            // tabPageOnline
            // 
            this.tabPageOnline.Controls.Add(this.textBoxOnlineReport);
            this.tabPageOnline.Controls.Add(this.progressBarOnline);
            this.tabPageOnline.Controls.Add(this.buttonOnlineUpdate);
            this.tabPageOnline.Controls.Add(this.labelNewVersion);
            this.tabPageOnline.Controls.Add(this.buttonOnlineCheck);
            this.tabPageOnline.Location = new System.Drawing.Point(4, 22);
            this.tabPageOnline.Name = "tabPageOnline";
            this.tabPageOnline.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageOnline.Size = new System.Drawing.Size(366, 235);
            this.tabPageOnline.TabIndex = 0;
            this.tabPageOnline.Text = "Online";
            this.tabPageOnline.UseVisualStyleBackColor = true;
            // 
            // textBoxOnlineReport
            // 
            this.textBoxOnlineReport.Location = new System.Drawing.Point(15, 148);
            this.textBoxOnlineReport.Multiline = true;
            this.textBoxOnlineReport.Name = "textBoxOnlineReport";
            this.textBoxOnlineReport.ReadOnly = true;
            this.textBoxOnlineReport.Size = new System.Drawing.Size(339, 71);
            this.textBoxOnlineReport.TabIndex = 4;
            this.textBoxOnlineReport.Visible = false;
            // 
            // progressBarOnline
            // 
            this.progressBarOnline.Location = new System.Drawing.Point(16, 119);
            this.progressBarOnline.Name = "progressBarOnline";
            this.progressBarOnline.Size = new System.Drawing.Size(338, 23);
            this.progressBarOnline.TabIndex = 9;
            this.progressBarOnline.Visible = false;
            // 
            // buttonOnlineUpdate
            // 
            this.buttonOnlineUpdate.Location = new System.Drawing.Point(16, 90);
            this.buttonOnlineUpdate.Name = "buttonOnlineUpdate";
            this.buttonOnlineUpdate.Size = new System.Drawing.Size(151, 23);
            this.buttonOnlineUpdate.TabIndex = 3;
            this.buttonOnlineUpdate.Text = "Update";
            this.buttonOnlineUpdate.UseVisualStyleBackColor = true;
            this.buttonOnlineUpdate.Visible = false;
            this.buttonOnlineUpdate.Click += new System.EventHandler(this.ButtonOnlineUpdate_Click);
            // 
            // labelNewVersion
            // 
            this.labelNewVersion.AutoSize = true;
            this.labelNewVersion.Location = new System.Drawing.Point(14, 54);
            this.labelNewVersion.MaximumSize = new System.Drawing.Size(336, 0);
            this.labelNewVersion.MinimumSize = new System.Drawing.Size(336, 0);
            this.labelNewVersion.Name = "labelNewVersion";
            this.labelNewVersion.Size = new System.Drawing.Size(336, 13);
            this.labelNewVersion.TabIndex = 10;
            this.labelNewVersion.Text = "New version ...";
            // 
            // buttonOnlineCheck
            // 
            this.buttonOnlineCheck.Location = new System.Drawing.Point(15, 18);
            this.buttonOnlineCheck.Name = "buttonOnlineCheck";
            this.buttonOnlineCheck.Size = new System.Drawing.Size(152, 23);
            this.buttonOnlineCheck.TabIndex = 2;
            this.buttonOnlineCheck.Text = "Check for new version";
            this.buttonOnlineCheck.UseVisualStyleBackColor = true;
            this.buttonOnlineCheck.Click += new System.EventHandler(this.ButtonOnlineCheck_Click);
            // 
            // tabPageFromFile
            // 
            this.tabPageFromFile.Controls.Add(this.textBoxFileReport);
            this.tabPageFromFile.Controls.Add(this.labelFileTitle);
            this.tabPageFromFile.Controls.Add(this.progressBarFile);
            this.tabPageFromFile.Controls.Add(this.textBoxFilePath);
            this.tabPageFromFile.Controls.Add(this.buttonFileUpdate);
            this.tabPageFromFile.Controls.Add(this.buttonFileSelect);
            this.tabPageFromFile.Location = new System.Drawing.Point(4, 22);
            this.tabPageFromFile.Name = "tabPageFromFile";
            this.tabPageFromFile.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageFromFile.Size = new System.Drawing.Size(366, 235);
            this.tabPageFromFile.TabIndex = 1;
            this.tabPageFromFile.Text = "From file";
            this.tabPageFromFile.UseVisualStyleBackColor = true;
            // 
            // textBoxFileReport
            // 
            this.textBoxFileReport.Location = new System.Drawing.Point(15, 148);
            this.textBoxFileReport.Multiline = true;
            this.textBoxFileReport.Name = "textBoxFileReport";
            this.textBoxFileReport.ReadOnly = true;
            this.textBoxFileReport.Size = new System.Drawing.Size(339, 71);
            this.textBoxFileReport.TabIndex = 8;
            this.textBoxFileReport.Visible = false;
            // 
            // DeviceFirmwareForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(407, 396);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.pictureBoxReader);
            this.Controls.Add(this.labelReader);
            this.Controls.Add(this.labelInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "DeviceFirmwareForm";
            this.Text = "DeviceFirmwareForm";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReader)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPageOnline.ResumeLayout(false);
            this.tabPageOnline.PerformLayout();
            this.tabPageFromFile.ResumeLayout(false);
            this.tabPageFromFile.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxReader;
        private System.Windows.Forms.Label labelReader;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.Label labelFileTitle;
        private System.Windows.Forms.Button buttonFileSelect;
        private System.Windows.Forms.TextBox textBoxFilePath;
        private System.Windows.Forms.ProgressBar progressBarFile;
        private System.Windows.Forms.Button buttonFileUpdate;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageOnline;
        private System.Windows.Forms.ProgressBar progressBarOnline;
        private System.Windows.Forms.Button buttonOnlineUpdate;
        private System.Windows.Forms.Label labelNewVersion;
        private System.Windows.Forms.Button buttonOnlineCheck;
        private System.Windows.Forms.TabPage tabPageFromFile;
        private System.Windows.Forms.TextBox textBoxOnlineReport;
        private System.Windows.Forms.TextBox textBoxFileReport;
    }
}
