using ALVARIO.App;
using System;
using System.Windows.Forms;

namespace ALVARIO.CredentialManager
{
    internal static class Program
    {
        [STAThread]
        internal static void Main()
        {
            // A second start brings the running instance's login window to the front and exits
            // (LoginForm.WndProc handles WM_SHOWFIRSTINSTANCE).
            if (!SingleInstance.Start())
            {
                SingleInstance.ShowFirstInstance();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The login form is the root: the main form re-shows it when it closes.
            Application.Run(new LoginForm());
        }
    }
}
