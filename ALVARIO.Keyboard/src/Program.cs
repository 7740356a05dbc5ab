using ALVARIO.App;
using System;
using System.Windows.Forms;

namespace ALVARIO.Keyboard
{
    internal static class Program
    {
        [STAThread]
        internal static void Main()
        {
            // A second start asks the running wedge to open its options and exits.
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
