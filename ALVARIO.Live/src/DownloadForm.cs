/*
 * Downloads the latest version's installer and offers to run it. The constructor sets the
 * localized texts and starts the download at once. A WebClient saves the file to the temp folder,
 * and its progress events drive the status label and bar. Completion enables Install, which runs
 * the file elevated, terminates the listed processes and exits the application. Cancel deletes the
 * file and closes the form, and every close cancels any running download.
 */
using ALVARIO.Forms;
using ALVARIO.Version;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace ALVARIO.Live
{
    internal class DownloadForm : ALVARIOForm
    {
        private readonly IVersionInfo versionInfo;

        /// <summary>
        /// Temp path of the download. It is set by StartDownload and later read by cancel and
        /// install.
        /// </summary>
        private string file = null;
        /// <summary>
        /// Non-null only while a download runs. Completion and cancellation dispose it and set it
        /// to null.
        /// </summary>
        private WebClient webClient = null;

        private IContainer components = null;
        private Label labelDownload;
        private ProgressBar progressBarDownload;
        private Button buttonCancel;
        private Button buttonInstall;
        private Label labelStatus;

        public DownloadForm(IVersionInfo versionInfo)
        {
            this.versionInfo = versionInfo;
            InitializeComponent();
            InitializeResources();

            StartDownload();
        }

        private void InitializeResources()
        {
            Icon = Resources.Assets.ALVARIO;
            Text = Resources.Global.AppTitleServer;

            labelDownload.Text = string.Format(Resources.Labels.DownloadInProgress, versionInfo.LatestVersion);
            labelStatus.Text = Resources.Labels.DownloadStatusPreparation;

            buttonInstall.Text = Resources.Buttons.Install;
            buttonCancel.Text = Resources.Buttons.Cancel;
        }

        public void StartDownload()
        {
            try
            {
                // A malformed DownloadUrl throws here and is handled by the catch: a message box,
                // then the form closes.
                var uri = new Uri(versionInfo.DownloadUrl);
                file = GetFile();

                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                webClient = new WebClient();
                webClient.DownloadProgressChanged += DownloadProgressChanged;
                webClient.DownloadFileCompleted += DownloadFileCompleted;
                webClient.DownloadFileAsync(uri, file);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Resources.Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            } 
        }

        private string GetFile()
        {
            var uri = new Uri(versionInfo.DownloadUrl);
            // For a URL path /files/setup.exe the segments are "/", "files/" and "setup.exe", so
            // the file becomes the temp path plus "setup.exe". GetTempPath ends with a separator,
            // so plain concatenation works.
            var name = uri.Segments[uri.Segments.Length - 1];

            return Path.GetTempPath() + name;
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            labelStatus.Text = GetCurrentStatus(e.BytesReceived, e.TotalBytesToReceive);
            // ProgressPercentage runs from 0 to 100, which matches the ProgressBar's default
            // range.
            progressBarDownload.Value = e.ProgressPercentage;
        }

        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // This handler also fires after CancelAsync, with Cancelled set. In that case no error
            // is shown and Install stays disabled.
            webClient?.Dispose();
            webClient = null;

            if (e.Error != null && !e.Cancelled)
            {
                MessageBox.Show(e.Error.Message, Resources.Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            if (!e.Cancelled)
            {
                labelDownload.Text = string.Format(Resources.Labels.DownloadCompleted, versionInfo.LatestVersion);
                labelStatus.Text = Resources.Labels.DownloadStatusCompleted;
                buttonInstall.Enabled = true;
            }
        }

        private void CancelDownload()
        {
            // The field is set to null so that a later completion callback's null-conditional
            // dispose does nothing.
            webClient?.CancelAsync();
            webClient?.Dispose();
            webClient = null;
        }

        private void buttonInstall_Click(object sender, EventArgs e)
        {
            buttonInstall.Enabled = false;
            labelStatus.Text = Resources.Labels.DownloadStatusInstalling;
            StartInstall();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            labelStatus.Text = Resources.Labels.DownloadStatusCancelling;

            // The delete is attempted before OnClosing cancels the download. Any failure is
            // ignored and the form still closes.
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch
            {
            }

            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close path runs this, including closes after errors or after Install starts.
            CancelDownload();
            base.OnClosing(e);
        }

        private string GetMegaBytesString(long bytes)
        {
            float megaBytes = 0;

            if (bytes > 0)
            {
                // For example, 1572864 bytes gives 1.5, shown as "1.50 MB". Zero or negative
                // values, such as -1 when the total size is unknown, show "0.00 MB".
                megaBytes = ((bytes / 1024f) / 1024f);
            }

            return string.Format("{0:0.00} MB", megaBytes);
        }

        private string GetCurrentStatus(long bytesReceived, long totalBytesToReceive)
        {
            var received = GetMegaBytesString(bytesReceived);
            var total = GetMegaBytesString(totalBytesToReceive);
            return string.Format(Resources.Labels.DownloadStatusInProgress, received, total);
        }

        private void StartInstall()
        {
            bool started = false;

            try
            {
                // Shell execution with the "runas" verb asks Windows to run the file with
                // elevation. A declined prompt throws and is caught below.
                var startInfo = new ProcessStartInfo(file) { UseShellExecute = true, Verb = "runas" };
                Process.Start(startInfo);
                started = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Resources.Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }

            // Only after a successful launch are processes with these names terminated and the
            // application exited.
            if (started)
            {
                KillProcess("ALVARIO.PasswordManager");
                KillProcess("ALVARIO.CredentialManager");
                KillProcess("ALVARIO.Keyboard");
                KillProcess("ALVARIO.Server");
                KillProcess("ALVARIO.Tools");
                Application.Exit();
            }
        }

        /// <summary>
        /// The catch surrounds the whole loop, so one failed Kill skips the remaining processes of
        /// that name. Other names are still attempted by their own calls.
        /// </summary>
        private void KillProcess(string name)
        {
            try
            {
                var processes = Process.GetProcessesByName(name);

                foreach (var process in processes)
                {
                    process.Kill();
                }
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer texts here are replaced by InitializeResources. Install starts disabled
        /// until the download completes, and Cancel is the CancelButton, so Escape triggers it.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelDownload = new Label();
            this.progressBarDownload = new ProgressBar();
            this.buttonCancel = new Button();
            this.buttonInstall = new Button();
            this.labelStatus = new Label();
            this.SuspendLayout();
            // 
            // labelDownload
            // 
            this.labelDownload.AutoSize = true;
            this.labelDownload.Location = new System.Drawing.Point(26, 22);
            this.labelDownload.Name = "labelDownload";
            this.labelDownload.Size = new System.Drawing.Size(276, 17);
            this.labelDownload.TabIndex = 0;
            this.labelDownload.Text = "Please wait while downloading new version";
            // 
            // progressBarDownload
            // 
            this.progressBarDownload.Cursor = Cursors.Default;
            this.progressBarDownload.Location = new System.Drawing.Point(26, 52);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new System.Drawing.Size(391, 23);
            this.progressBarDownload.Step = 1;
            this.progressBarDownload.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(230, 116);
            this.buttonCancel.Margin = new Padding(4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(187, 37);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonInstall
            // 
            this.buttonInstall.CausesValidation = false;
            this.buttonInstall.Enabled = false;
            this.buttonInstall.Location = new System.Drawing.Point(26, 116);
            this.buttonInstall.Margin = new Padding(4);
            this.buttonInstall.Name = "buttonInstall";
            this.buttonInstall.Size = new System.Drawing.Size(187, 37);
            this.buttonInstall.TabIndex = 1;
            this.buttonInstall.Text = "Install";
            this.buttonInstall.UseVisualStyleBackColor = true;
            this.buttonInstall.Click += new EventHandler(this.buttonInstall_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Location = new System.Drawing.Point(26, 84);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(62, 17);
            this.labelStatus.TabIndex = 0;
            this.labelStatus.Text = "Time left";
            // 
            // DownloadForm
            // 
            this.AcceptButton = this.buttonInstall;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(450, 169);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonInstall);
            this.Controls.Add(this.progressBarDownload);
            this.Controls.Add(this.labelDownload);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "DownloadForm";
            this.Text = "DownloadForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
