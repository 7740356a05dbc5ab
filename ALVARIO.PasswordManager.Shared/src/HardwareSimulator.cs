using System;
using System.Runtime.InteropServices;

namespace ALVARIO.PasswordManager.Shared
{
	/// <summary>
	/// Mouse input for {WINDOW-CLICK}: user32 on Windows, xdotool under X11.
	/// </summary>
	internal static class HardwareSimulator
	{
		private const uint MOUSEEVENTF_LEFTDOWN = 0x0002;
		private const uint MOUSEEVENTF_LEFTUP = 0x0004;

		[DllImport("user32.dll")]
		private static extern bool SetCursorPos(int x, int y);

		[DllImport("user32.dll")]
		private static extern void mouse_event(uint flags, uint dx, uint dy, uint data, UIntPtr extraInfo);

		public static void MouseClick(int x, int y)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				SetCursorPos(x, y);
				mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, UIntPtr.Zero);
				mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, UIntPtr.Zero);
				return;
			}

			WindowsApi.Xdotool($"mousemove {x} {y} click 1");
		}
	}
}
