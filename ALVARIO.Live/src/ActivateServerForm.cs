using System;
using System.Windows.Forms;
using ALVARIO.Server.Shared.Results;
using LCS.Utils;

namespace ALVARIO.Live
{
    /// <summary>
    /// Represents the form for activating by an ALVARIO Server: it asks the server at the given host and port for a
    /// licence code for this device and hands the code on to the activation.
    /// </summary>
    internal class ActivateServerForm : ActivationForm
    {
        #region Private Fields

        private Label labelHost;
        private TextBox textboxHost;
        private Label labelPort;
        private TextBox textboxPort;
        private Label labelStatus;
        private Button buttonSubmit;
        private Button buttonCancel;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivateServerForm"/> class.
        /// </summary>
        public ActivateServerForm() : base()
        {
            InitializeComponent();
            InitializeResources();
        }

        #endregion Public Constructors

        #region Private Methods

        private void InitializeComponent()
        {
            this.labelHost = new Label { AutoSize = true, Location = new System.Drawing.Point(20, 11) };
            this.textboxHost = new TextBox { Location = new System.Drawing.Point(23, 31), Size = new System.Drawing.Size(242, 20), TabIndex = 1 };
            this.labelPort = new Label { AutoSize = true, Location = new System.Drawing.Point(20, 62) };
            this.textboxPort = new TextBox { Location = new System.Drawing.Point(23, 82), Size = new System.Drawing.Size(80, 20), TabIndex = 2 };
            this.labelStatus = new Label { AutoSize = false, Location = new System.Drawing.Point(20, 112), Size = new System.Drawing.Size(245, 30) };
            this.buttonSubmit = new Button { Location = new System.Drawing.Point(23, 151), Size = new System.Drawing.Size(116, 30), TabIndex = 3 };
            this.buttonCancel = new Button { Location = new System.Drawing.Point(149, 151), Size = new System.Drawing.Size(116, 30), TabIndex = 4, CausesValidation = false, DialogResult = DialogResult.Cancel };
            this.buttonSubmit.Click += new EventHandler(this.ButtonSubmit_Click);
            this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);

            this.AcceptButton = this.buttonSubmit;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(286, 197);
            this.Controls.AddRange(new Control[] { labelHost, textboxHost, labelPort, textboxPort, labelStatus, buttonSubmit, buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ActivateServerForm";
        }

        /// <summary>
        /// Initializes the resources such as text to be displayed on buttons, labels etc.
        /// </summary>
        private void InitializeResources()
        {
            Icon = Resources.Assets.ALVARIO;
            Text = Resources.Global.AppTitleServer;

            labelHost.Text = Resources.Labels.LabelRemoteHost;
            labelPort.Text = Resources.Labels.LabelRemotePort;
            buttonSubmit.Text = Resources.Buttons.ActivateServer;
            buttonCancel.Text = Resources.Buttons.Cancel;
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private async void ButtonSubmit_Click(object sender, EventArgs e)
        {
            int port;
            if (textboxHost.Text.Length == 0 || !int.TryParse(textboxPort.Text, out port))
            {
                labelStatus.Text = Resources.Errors.ServerError;
                return;
            }

            buttonSubmit.Enabled = false;
            labelStatus.Text = Resources.Labels.SearchingServer;

            string host = textboxHost.Text;
            ResultGetLicense result;
            using (var remoteMethods = new RemoteMethods(host, port))
            {
                result = await remoteMethods.GetLicense(HwUtils.HardwareStamp, Environment.MachineName);
            }

            buttonSubmit.Enabled = true;

            // The server answers a licence code for this device; the activation itself goes on as for a code typed in.
            if (result.Success && !string.IsNullOrEmpty(result.LicenseCode))
            {
                labelStatus.Text = string.Empty;
                OnActivateClick?.Invoke(sender, new LicenseCodeEventArgs(string.Empty, string.Empty, result.LicenseCode));
            }
            else
            {
                labelStatus.Text = string.IsNullOrEmpty(result.Error) ? Resources.Errors.ServerError : result.Error;
            }
        }

        #endregion Private Methods
    }
}
