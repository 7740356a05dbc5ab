/*
 * Types a stored credential sequence into another window, or pastes it. Perform starts a separate
 * STA thread. On that thread ParseSequence splits the sequence into command tokens and single
 * characters. PerformThread then builds up literal characters and escaped field values in one text
 * buffer. Before each named key or delay, and once at the end, SendText sends that buffer, so the
 * output keeps the order of the sequence. {WINDOW-CLICK} clicks inside the target window, using
 * its rectangle from Win32 or from xdotool.
 */
using ALVARIO.Forms;
using ALVARIO.PasswordManager.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using WshShell = IWshRuntimeLibrary.WshShell;

namespace ALVARIO.PasswordManager.Shared
{
	internal static class AutoType
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		[DllImport("user32.dll")]
		private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

		public static void Perform(AutoTypeModel model)
		{
			// The clipboard path in SendText uses Windows Forms Clipboard, which needs a
			// single-threaded apartment. Perform returns without waiting for the typing to finish.
			var thread = new System.Threading.Thread(() => PerformThread(model));
			thread.SetApartmentState(System.Threading.ApartmentState.STA);
			thread.Start();
		}
		private static void PerformThread(AutoTypeModel model)
		{
			var shell = new WshShell();
			// Example: if {USERNAME} and {TAB} are listed commands, "{USERNAME}{TAB}x" becomes
			// ["{USERNAME}", "{TAB}", "x"].
			var list = ParseSequence(model.Sequence);

			string text = string.Empty;

			foreach (string item in list)
			{
				switch (item)
				{
					case "{USERNAME}":
						// Concatenating a null field adds nothing to the buffer.
						text += Escape(model.Username, model.Keypress);
						break;
					case "{PASSWORD}":
						text += Escape(model.Password, model.Keypress);
						break;
					case "{WINDOWS-DOMAIN}":
						text += Escape(model.WinDomain, model.Keypress);
						break;
					case "{WINDOWS-USERNAME}":
						text += Escape(model.WinUsername, model.Keypress);
						break;
					case "{WINDOWS-PASSWORD}":
						text += Escape(model.WinPassword, model.Keypress);
						break;
					case "{WINDOW-CLICK}":
						WindowClick(model.WindowHandle);
						break;
					case "{TAB}":
					case "{ESC}":
					case "{END}":
					case "{F10}":
					case "{F11}":
					case "{F12}":
					case "{ENTER}":
					case "{RIGHT}":
					case "{UP}":
					case "{F1}":
					case "{F2}":
					case "{F3}":
					case "{F4}":
					case "{F5}":
					case "{F6}":
					case "{F7}":
					case "{F8}":
					case "{F9}":
					case "{DOWN}":
					case "{LEFT}":
					case "{HOME}":
					case "{PGDN}":
					case "{PGUP}":
						// Text collected so far is sent first, so the key lands after it.
						SendText(shell, ref text, model.Keypress);
						shell.SendKeys(item);
						break;
					case "{DELAY-100}":
						SendText(shell, ref text, model.Keypress);
						System.Threading.Thread.Sleep(100);
						break;
					case "{DELAY-1000}":
						SendText(shell, ref text, model.Keypress);
						System.Threading.Thread.Sleep(1000);
						break;
					default:
						// Unhandled tokens are added unescaped, so in keypress mode SendKeys reads
						// them as its own syntax.
						text += item;
						break;
				}
			}

			// Sends whatever text follows the last key or delay.
			SendText(shell, ref text, model.Keypress);
		}
		/// <summary>
		/// In keypress mode the text is SendKeys text: the characters SendKeys reads as commands
		/// are put in braces, so that a value is typed as it is.
		/// </summary>
		private static string Escape(string value, bool keypress)
		{
			// Example: "a+b{c}" becomes "a{+}b{{}c{}}". Null and non-keypress values pass through
			// unchanged.
			return keypress && value != null ? Regex.Replace(value, @"[+^%~(){}\[\]]", "{$0}") : value;
		}
		private static void SendText(WshShell shell, ref string text, bool keypress)
		{
			try
			{
				if (!string.IsNullOrEmpty(text))
				{
					if (keypress)
					{
						shell.SendKeys(text);
					}
					else
					{
						// The sleeps give the target window time to read the clipboard before and
						// after the "^V" (Ctrl+V) paste, and the clipboard is then cleared.
						System.Windows.Forms.Clipboard.SetText(text);
						System.Threading.Thread.Sleep(100);
						shell.SendKeys("^V");
						System.Threading.Thread.Sleep(100);
						System.Windows.Forms.Clipboard.Clear();
					}

					text = string.Empty;
				}
			}
			catch
			{
				// On any failure the pending text is dropped, so it is not sent again with the
				// next flush.
				text = string.Empty;
			}
		}
		private static void WindowClick(IntPtr hWnd)
		{
			try
			{
				// The short-circuit skips a zero handle. Only the branch that runs assigns rect.
				if (hWnd != IntPtr.Zero && (Environment.OSVersion.Platform == PlatformID.Win32NT ? GetWindowRect(hWnd, out RECT rect) : GetX11WindowRect(hWnd, out rect)))
				{
					int width = rect.Right - rect.Left;
					int height = rect.Bottom - rect.Top;

					// The click point is 10 pixels right of and 100 below the top-left corner.
					// Example: a window at (200,50) sized 800x600 is clicked at (210,150).
					if (width > 10 && height > 100)
					{
						int x = rect.Left + 10;
						int y = rect.Top + 100;

						HardwareSimulator.MouseClick(x, y);
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Off Windows the rectangle comes from xdotool: the window's WIDTH= and HEIGHT=, then X= and Y= of the pointer
		/// moved to the window's corner (getwindowgeometry's own X= and Y= are off under a reparenting window manager).
		/// </summary>
		private static bool GetX11WindowRect(IntPtr hWnd, out RECT rect)
		{
			var values = new Dictionary<string, int>();
			// Only lines with a single '=' are kept, and later keys overwrite earlier ones. That
			// is how getmouselocation's X and Y replace the geometry's. Null output yields no
			// pairs, so the method returns false.
			foreach (string[] pair in (WindowsApi.Xdotool($"getwindowgeometry --shell {hWnd} mousemove --window {hWnd} 0 0 getmouselocation --shell") ?? string.Empty).Split('\n').Select(x => x.Split('=')).Where(x => x.Length == 2))
			{
				values[pair[0]] = int.Parse(pair[1]);
			}
			rect = new RECT();
			if (!values.ContainsKey("HEIGHT"))
			{
				return false;
			}
			rect.Left = values["X"];
			rect.Top = values["Y"];
			rect.Right = rect.Left + values["WIDTH"];
			rect.Bottom = rect.Top + values["HEIGHT"];
			return true;
		}

		private static List<string> ParseSequence(string sequence)
		{
			List<string> resultList = new List<string>();

			var commands = GetAllCommands();

			// Matching is first-match in list order. If one command is a prefix of another,
			// whichever comes first in the list wins. Text that starts no command becomes
			// one-character tokens.
			while (sequence.Length > 0)
			{
				bool match = false;

				foreach (string item in commands)
				{
					if (sequence.StartsWith(item))
					{
						resultList.Add(item);

						sequence = sequence.Substring(item.Length, sequence.Length - item.Length);

						match = true;
						break;
					}
				}

				if (!match)
				{
					resultList.Add(sequence[0].ToString());

					sequence = sequence.Substring(1, sequence.Length - 1);
				}
			}

			return resultList;
		}
		/// <summary>
		/// Flattens every command group in the order SequenceCommands.COMMANDS enumerates them.
		/// </summary>
		private static List<string> GetAllCommands()
		{
			List<string> commandsList = new List<string>();

			foreach (var item in SequenceCommands.COMMANDS)
			{
				commandsList.AddRange(item.Value);
			}

			return commandsList;
		}
	}
}
