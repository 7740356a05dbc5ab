// Stand-in for the Windows Script Host shell object (IWshRuntimeLibrary.WshShell, wshom.ocx), which
// cannot be had off Windows. SendKeys takes the WSH SendKeys syntax ("{TAB}", "^V", "+a", "~", "{F1 3}")
// and sends it to the window that has the keyboard focus: on Windows through
// System.Windows.Forms.SendKeys (the same syntax), elsewhere under X11 through xdotool (Debian package
// "xdotool"), which types literal text with "xdotool type" and keys with "xdotool key".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        private static readonly Dictionary<string, string> KEYS = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "TAB", "Tab" }, { "ENTER", "Return" }, { "ESC", "Escape" }, { "ESCAPE", "Escape" },
            { "END", "End" }, { "HOME", "Home" }, { "UP", "Up" }, { "DOWN", "Down" }, { "LEFT", "Left" }, { "RIGHT", "Right" },
            { "PGUP", "Prior" }, { "PGDN", "Next" }, { "BACKSPACE", "BackSpace" }, { "BS", "BackSpace" }, { "BKSP", "BackSpace" },
            { "DEL", "Delete" }, { "DELETE", "Delete" }, { "INS", "Insert" }, { "INSERT", "Insert" },
            { "CAPSLOCK", "Caps_Lock" }, { "NUMLOCK", "Num_Lock" }, { "SCROLLLOCK", "Scroll_Lock" }, { "BREAK", "Break" }, { "HELP", "Help" }, { "PRTSC", "Print" },
        };

        private static readonly Dictionary<char, string> MODIFIERS = new Dictionary<char, string>() { { '+', "shift" }, { '^', "ctrl" }, { '%', "alt" } };

        public void SendKeys(string Keys, object Wait = null)
        {
            if (string.IsNullOrEmpty(Keys))
            {
                return;
            }

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                System.Windows.Forms.SendKeys.SendWait(Keys);
                return;
            }

            StringBuilder text = new StringBuilder();
            int i = 0;
            while (i < Keys.Length)
            {
                char c = Keys[i];
                if (MODIFIERS.ContainsKey(c))
                {
                    // Modifiers hold for the next key, or for a group in parentheses.
                    List<string> modifiers = new List<string>();
                    while (i < Keys.Length && MODIFIERS.ContainsKey(Keys[i]))
                    {
                        modifiers.Add(MODIFIERS[Keys[i]]);
                        i++;
                    }
                    FlushText(text);
                    List<string> keys = new List<string>();
                    if (i < Keys.Length && Keys[i] == '(')
                    {
                        int end = Keys.IndexOf(')', i);
                        end = end < 0 ? Keys.Length : end;
                        for (int k = i + 1; k < end; k++)
                        {
                            keys.Add(KeyOfChar(Keys[k]));
                        }
                        i = Math.Min(end + 1, Keys.Length);
                    }
                    else if (i < Keys.Length)
                    {
                        keys.Add(ReadKey(Keys, ref i, out int repeat, out string literal) ?? KeyOfChar(literal.Length > 0 ? literal[0] : ' '));
                    }
                    foreach (string key in keys)
                    {
                        Xdotool("key --clearmodifiers " + string.Join("+", modifiers) + "+" + key);
                    }
                }
                else if (c == '~')
                {
                    FlushText(text);
                    Xdotool("key Return");
                    i++;
                }
                else if (c == '{')
                {
                    string key = ReadKey(Keys, ref i, out int repeat, out string literal);
                    if (key == null)
                    {
                        for (int r = 0; r < repeat; r++)
                        {
                            text.Append(literal);
                        }
                    }
                    else
                    {
                        FlushText(text);
                        for (int r = 0; r < repeat; r++)
                        {
                            Xdotool("key " + key);
                        }
                    }
                }
                else
                {
                    text.Append(c);
                    i++;
                }
            }
            FlushText(text);
        }

        /// <summary>
        /// Reads "{NAME}" or "{NAME n}" at i, or a single character. Returns the xdotool key
        /// name, or null with the literal text for a character in braces ("{+}", "{{}") or a plain
        /// character.
        /// </summary>
        private static string ReadKey(string keys, ref int i, out int repeat, out string literal)
        {
            repeat = 1;
            literal = string.Empty;
            if (keys[i] != '{')
            {
                literal = keys[i].ToString();
                i++;
                return null;
            }

            // "{}}" and "{{}" name the brace itself.
            int end = keys.IndexOf('}', Math.Min(i + 2, keys.Length));
            end = end < 0 ? keys.Length - 1 : end;
            string name = keys.Substring(i + 1, Math.Max(0, end - i - 1));
            i = end + 1;

            int space = name.LastIndexOf(' ');
            if (space > 0 && int.TryParse(name.Substring(space + 1), out int count))
            {
                repeat = count;
                name = name.Substring(0, space);
            }

            if (KEYS.TryGetValue(name, out string key))
            {
                return key;
            }
            if (name.Length > 1 && (name[0] == 'F' || name[0] == 'f') && int.TryParse(name.Substring(1), out int f) && f >= 1 && f <= 16)
            {
                return "F" + f;
            }
            literal = name;
            return null;
        }

        private static string KeyOfChar(char c)
        {
            if (char.IsLetterOrDigit(c))
            {
                return char.ToLowerInvariant(c).ToString();
            }
            return "0x" + ((int)c).ToString("x4");
        }

        private static void FlushText(StringBuilder text)
        {
            if (text.Length > 0)
            {
                Xdotool("type --delay 20 -- " + Quote(text.ToString()));
                text.Clear();
            }
        }

        /// <summary>
        /// One argument for the process command line: in double quotes, with quotes and the
        /// backslashes before them escaped.
        /// </summary>
        private static string Quote(string value)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                quoted.Append(c);
            }
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }

        private static void Xdotool(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
            }
        }
    }
}
