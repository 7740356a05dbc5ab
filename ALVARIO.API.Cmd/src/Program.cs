using ALVARIO.API.Cmd.Interfaces;
using System;

namespace ALVARIO.API.Cmd
{
	/// <summary>
	/// Runs one command: the first argument names it, with the output format glued to the name
	/// (GETDEVICES-JSON); no argument runs HELP.
	/// </summary>
	internal static class Program
	{
		private const uint ATTACH_PARENT_PROCESS = 0xFFFFFFFF;

		[STAThread]
		static void Main(string[] args)
		{
			// The kernel32 console functions exist on Windows only; elsewhere the standard output
			// is already the caller's console.
			bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
			if (windows && !NativeMethods.AttachConsole(ATTACH_PARENT_PROCESS))
			{
				NativeMethods.AllocConsole();
			}

			if (args.Length == 0)
			{
				args = new string[] { "HELP" };
			}

			ICommand command = CommandsList.GetCommandByName(args[0]);
			if (command == null)
			{
				Console.WriteLine("Unknown command " + args[0] + ". Type HELP to get list of all commands.");
			}
			else
			{
				Console.Write(command.Process(args));
			}

			if (windows)
			{
				NativeMethods.FreeConsole();
			}
		}
	}
}
