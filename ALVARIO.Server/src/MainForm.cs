using ALVARIO.Forms;
using System;
using System.Windows.Forms;

namespace ALVARIO.Server
{
    /// <summary>
    /// The main window: opens the import, the login history and the licensed clients.
    /// </summary>
    internal class MainForm : ALVARIOForm
    {
        private const string LICENSE_MODULE_SERVER = "Server";

        private readonly Button buttonImport;
        private readonly Button buttonLoginHistory;
        private readonly Button buttonLicensedClients;

        public MainForm()
        {
            this.buttonImport = CreateButton(Resources.Buttons.Import, (sender, e) => new ImportForm(null).ShowDialog(this));
            this.buttonLoginHistory = CreateButton(Resources.Buttons.LoginHistory, (sender, e) => new LoginHistoryForm().ShowDialog(this));
            this.buttonLicensedClients = CreateButton(Resources.Buttons.LicensedClients, (sender, e) => new LicensedClientsForm().ShowDialog(this));

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(12) };
            panel.Controls.AddRange(new Control[] { this.buttonImport, this.buttonLoginHistory, this.buttonLicensedClients });
            this.Controls.Add(panel);

            this.Icon = Resources.Assets.ALVARIO;
            this.Text = Resources.Global.AppTitle;
            this.ClientSize = new System.Drawing.Size(250, 140);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            LicenseCheck.Perform(LICENSE_MODULE_SERVER);
        }

        private static Button CreateButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, Width = 220, Height = 30 };
            button.Click += click;
            return button;
        }
    }
}
