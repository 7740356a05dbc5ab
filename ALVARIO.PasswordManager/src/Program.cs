using ALVARIO.App;
using System;
using System.Windows.Forms;

namespace ALVARIO.PasswordManager
{
    internal static class Program
    {
        [STAThread]
        internal static void Main()
        {
            // A second start wakes the running instance, which asks for the sign-in and opens its
            // window, and exits.
            if (!SingleInstance.Start())
            {
                SingleInstance.ShowFirstInstance();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
