using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using ALVARIO.Forms.Resources;
using ALVARIO.Version;

namespace ALVARIO.Forms
{
    public class AboutForm : Form
    {
        /// <summary>
        /// Both service objects are created in the constructor before any Build method reads them.
        /// </summary>
        private readonly IVersionInfo versionInfo;
        private readonly IServiceInfo serviceInfo;

        private System.ComponentModel.IContainer components;
        private PictureBox pictureBoxALVARIO;
        private PictureBox pictureBoxLogo;
        private Button buttonClose;
        private Label labelApplication;
        private Label labelBuild;
        private Label labelCopyright;
        private LinkLabel linkLabelWeb;
        private LinkLabel linkLabelSupport;

        public AboutForm()
        {
            InitializeComponent();
            // Must follow InitializeComponent because it writes to controls that only exist after
            // that call; it replaces designer text such as "Close" with resource strings.
            InitializeResources();
            serviceInfo = new ServiceInfo();
            versionInfo = new VersionInfo();
            // The Build methods read versionInfo and serviceInfo, so they must run after the two
            // assignments above or they would hit null fields.
            BuildLabelApplication();
            BuildLabelBuild();
            BuildCopyright();
        }

        private void InitializeResources()
        {
            Icon = Assets.ALVARIO;
            Text = About.AboutTitle;
            pictureBoxALVARIO.Image = Assets.ALVARIOTile;
            pictureBoxLogo.Image = Assets.BraribexLogo;
            buttonClose.Text = Buttons.Close;
        }

        private void BuildLabelApplication()
        {
            var version = versionInfo.CurrentVersion;
            // Reports the bitness of the operating system, not of the process, so a 32-bit process
            // on 64-bit Windows still shows "64bit".
            var arch = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
            labelApplication.Text = $"ALVARIO v{version} ({arch})";
        }

        private void BuildLabelBuild()
        {
            // A null build time leaves the label blank instead of showing the designer placeholder
            // "Build".
            var datetime = serviceInfo.GetServiceBuildDateTimeUtc();
            if (datetime != null)
            {
                // The stored value is UTC and is converted to local time before it is formatted
                // with the current culture's short date and time patterns.
                var day = datetime.Value.ToLocalTime().ToShortDateString();
                var time = datetime.Value.ToLocalTime().ToShortTimeString();
                var build = $"{day} {time}";
                // About.LabelBuild is a format string whose {0} receives the date and time joined
                // by one space.
                labelBuild.Text = string.Format(About.LabelBuild, build);
            }
            else
            {
                labelBuild.Text = string.Empty;
            }
        }

        private void BuildCopyright()
        {
            // The end year comes from the local clock, so the range in the text moves forward each
            // year without a rebuild.
            var today = DateTime.Today.Year;
            var copyright = $"Copyright © {2019} - {today} BRARIBEX s. r. o.";
            labelCopyright.Text = copyright;
        }

        private void LinkLabelWeb_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Any failure to launch the browser is swallowed so that a click can never throw
                // out of the event handler.
                Process.Start("https://www.cardlogin.example/");
            }
            catch
            {
                // ignored
            }
        }

        private void LinkLabelSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start("https://support.vendor.example/");
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Releases the designer's component container only when called for managed disposal, then
        /// lets the base form release its own resources.
        /// </summary>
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
            pictureBoxALVARIO = new PictureBox();
            pictureBoxLogo = new PictureBox();
            buttonClose = new Button();
            labelApplication = new Label();
            labelBuild = new Label();
            labelCopyright = new Label();
            linkLabelWeb = new LinkLabel();
            linkLabelSupport = new LinkLabel();
            ((System.ComponentModel.ISupportInitialize)pictureBoxALVARIO).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pictureBoxLogo).BeginInit();
            SuspendLayout();
            // 
            // pictureBoxALVARIO
            // 
            pictureBoxALVARIO.BackgroundImageLayout = ImageLayout.Center;
            pictureBoxALVARIO.Location = new Point(0, 0);
            pictureBoxALVARIO.Name = "pictureBoxALVARIO";
            pictureBoxALVARIO.Size = new Size(202, 219);
            pictureBoxALVARIO.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBoxALVARIO.TabIndex = 1;
            pictureBoxALVARIO.TabStop = false;
            // 
            // pictureBoxLogo
            // 
            pictureBoxLogo.BackgroundImageLayout = ImageLayout.Center;
            pictureBoxLogo.Location = new Point(215, 12);
            pictureBoxLogo.Name = "pictureBoxLogo";
            pictureBoxLogo.Size = new Size(244, 56);
            pictureBoxLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBoxLogo.TabIndex = 2;
            pictureBoxLogo.TabStop = false;
            // 
            // buttonClose
            // 
            buttonClose.CausesValidation = false;
            buttonClose.DialogResult = DialogResult.Cancel;
            buttonClose.Location = new Point(273, 178);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(120, 30);
            buttonClose.TabIndex = 3;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            // 
            // labelApplication
            // 
            labelApplication.AutoSize = true;
            labelApplication.Location = new Point(215, 81);
            labelApplication.Name = "labelApplication";
            labelApplication.Size = new Size(59, 13);
            labelApplication.TabIndex = 5;
            labelApplication.Text = "Application";
            // 
            // labelBuild
            // 
            labelBuild.AutoSize = true;
            labelBuild.Location = new Point(215, 101);
            labelBuild.Name = "labelBuild";
            labelBuild.Size = new Size(30, 13);
            labelBuild.TabIndex = 6;
            labelBuild.Text = "Build";
            // 
            // labelCopyright
            // 
            labelCopyright.AutoSize = true;
            labelCopyright.Location = new Point(215, 127);
            labelCopyright.Name = "labelCopyright";
            labelCopyright.Size = new Size(51, 13);
            labelCopyright.TabIndex = 7;
            labelCopyright.Text = "Copyright";
            // 
            // linkLabelWeb
            // 
            linkLabelWeb.AutoSize = true;
            linkLabelWeb.Location = new Point(215, 149);
            linkLabelWeb.Name = "linkLabelWeb";
            linkLabelWeb.Size = new Size(95, 13);
            linkLabelWeb.TabIndex = 1;
            linkLabelWeb.TabStop = true;
            linkLabelWeb.Text = "cardlogin.example";
            linkLabelWeb.LinkClicked += LinkLabelWeb_LinkClicked;
            // 
            // linkLabelSupport
            // 
            linkLabelSupport.AutoSize = true;
            linkLabelSupport.Location = new Point(365, 149);
            linkLabelSupport.Name = "linkLabelSupport";
            linkLabelSupport.Size = new Size(94, 13);
            linkLabelSupport.TabIndex = 2;
            linkLabelSupport.TabStop = true;
            linkLabelSupport.Text = "support.vendor.example";
            linkLabelSupport.TextAlign = ContentAlignment.TopRight;
            linkLabelSupport.LinkClicked += LinkLabelSupport_LinkClicked;
            // 
            // AboutForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonClose;
            CausesValidation = false;
            ClientSize = new Size(472, 219);
            Controls.Add(linkLabelSupport);
            Controls.Add(linkLabelWeb);
            Controls.Add(labelCopyright);
            Controls.Add(labelBuild);
            Controls.Add(labelApplication);
            Controls.Add(buttonClose);
            Controls.Add(pictureBoxLogo);
            Controls.Add(pictureBoxALVARIO);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "AboutForm";
            Text = "AboutForm";
            ((System.ComponentModel.ISupportInitialize)pictureBoxALVARIO).EndInit();
            ((System.ComponentModel.ISupportInitialize)pictureBoxLogo).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
