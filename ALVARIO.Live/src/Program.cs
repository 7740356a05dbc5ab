/*
 * Starts the Windows Forms main window unless another instance is already running, in which case
 * it defers to that instance and exits.
 */
using ALVARIO.App;
using System;
using System.Linq;
using System.Windows.Forms;

namespace ALVARIO.Live
{
	internal static class Program
	{
		[STAThread]
		internal static void Main(string[] args)
		{
			if (!SingleInstance.Start())
			{
				// Show custom main form.
				SingleInstance.ShowFirstInstance();
				return;
			}

			// Any argument equal to -m makes MainForm receive true; null or empty args give false.
			bool minimize = args != null && args.Length > 0 && args.Contains("-m");

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(minimize));
		}
	}
}
