/*
 * Kernel32 imports that create a console, detach from it, or attach to another process's console.
 */
using System.Runtime.InteropServices;

namespace ALVARIO.API.Cmd
{
	static class NativeMethods
	{
		[DllImport("Kernel32")]
		public static extern void AllocConsole();

		[DllImport("Kernel32")]
		public static extern void FreeConsole();

		[DllImport("kernel32.dll")]
		public static extern bool AttachConsole(uint dwProcessId);
	}
}
