using ALVARIO.PasswordManager.Shared.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace ALVARIO.PasswordManager.Shared
{
	/// <summary>
	/// The open windows and the foreground window for auto-type. On Windows through user32; on
	/// other platforms the X11 windows are read through xdotool (Debian package "xdotool").
	/// </summary>
	internal static class WindowsApi
	{
		private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
		private static extern IntPtr User32GetForegroundWindow();

		[DllImport("user32.dll")]
		private static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern bool IsWindowVisible(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

		[DllImport("user32.dll")]
		private static extern int GetWindowTextLength(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

		private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

		public static IntPtr GetForegroundWindow()
		{
			if (IsWindows)
			{
				return User32GetForegroundWindow();
			}

			// Without a window manager (plain Xvfb) there is no active window, only the focus.
			string output = Xdotool("getwindowfocus");
			return long.TryParse(output?.Trim(), out long id) ? new IntPtr(id) : IntPtr.Zero;
		}

		public static WindowInfoModel GetCurrentWindow()
		{
			IntPtr handle = GetForegroundWindow();
			return IsWindows ? GetWindowInfo(handle) : GetX11Windows("getwindowfocus").Find(x => x.Handle == handle) ?? new WindowInfoModel() { Handle = handle, Title = string.Empty };
		}

		/// <summary>
		/// Visible windows with a title. initial is true while the caller holds no list yet; the
		/// list is read the same way either way.
		/// </summary>
		public static IEnumerable<WindowInfoModel> GetWindows(bool initial)
		{
			if (!IsWindows)
			{
				return GetX11Windows("search --onlyvisible --name .");
			}

			List<WindowInfoModel> windows = new List<WindowInfoModel>();
			EnumWindows((hWnd, lParam) =>
			{
				if (IsWindowVisible(hWnd) && GetWindowTextLength(hWnd) > 0)
				{
					windows.Add(GetWindowInfo(hWnd));
				}
				return true;
			}, IntPtr.Zero);
			return windows;
		}

		private static WindowInfoModel GetWindowInfo(IntPtr handle)
		{
			StringBuilder title = new StringBuilder(GetWindowTextLength(handle) + 1);
			GetWindowText(handle, title, title.Capacity);
			GetWindowThreadProcessId(handle, out uint processId);
			return CreateWindowInfo(handle, title.ToString(), (int)processId);
		}

		private static WindowInfoModel CreateWindowInfo(IntPtr handle, string title, int processId)
		{
			string processName = string.Empty;
			try
			{
				if (processId > 0)
				{
					processName = Process.GetProcessById(processId).ProcessName;
				}
			}
			catch { }

			// A remote desktop window is titled "host - Remote Desktop Connection": the host is
			// what RDP entries are matched against.
			string additionalInfo = null;
			if (processName.Equals("mstsc", StringComparison.OrdinalIgnoreCase) && title.Contains(" - "))
			{
				additionalInfo = title.Substring(0, title.LastIndexOf(" - ")).Trim();
			}

			return new WindowInfoModel() { Handle = handle, Title = title, ProcessName = processName, AdditionalInfo = additionalInfo };
		}

		/// <summary>
		/// Runs an xdotool command that prints window ids, then reads each window's pid and name
		/// in the same shell.
		/// </summary>
		private static List<WindowInfoModel> GetX11Windows(string windowsCommand)
		{
			List<WindowInfoModel> windows = new List<WindowInfoModel>();
			string script = "for w in $(xdotool " + windowsCommand + " 2>/dev/null); do echo \"$w|$(xdotool getwindowpid $w 2>/dev/null)|$(xdotool getwindowname $w 2>/dev/null)\"; done";
			string output = Run("/bin/sh", "-c \"" + script.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
			foreach (string line in (output ?? string.Empty).Split('\n'))
			{
				string[] parts = line.Split(new char[] { '|' }, 3);
				if (parts.Length == 3 && long.TryParse(parts[0], out long id) && parts[2].Length > 0)
				{
					int.TryParse(parts[1], out int pid);
					windows.Add(CreateWindowInfo(new IntPtr(id), parts[2], pid));
				}
			}
			return windows;
		}

		/// <summary>Runs xdotool and returns what it prints, or null when it cannot be run.</summary>
		internal static string Xdotool(string arguments)
		{
			return Run("xdotool", arguments);
		}

		private static string Run(string file, string arguments)
		{
			try
			{
				using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true }))
				{
					string output = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					return output;
				}
			}
			catch
			{
				return null;
			}
		}
	}
}
