using System;
using System.Windows.Forms;

namespace ALVARIO.Server
{
	internal static class Program
	{
		[STAThread]
		internal static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
