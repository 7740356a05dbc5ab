using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ALVARIO.App
{
    /// <summary>
    /// Keeps one instance of a program running: Start tells whether this process is the first one, and
    /// ShowFirstInstance asks the first one to show its window (its forms receive WM_SHOWFIRSTINSTANCE).
    /// On Windows a named mutex and a broadcast window message; elsewhere, where neither reaches another
    /// process, a file naming the first process and a signal file in the temporary folder.
    /// </summary>
    internal static class SingleInstance
    {
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        private static readonly string AppName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;

        public static readonly int WM_SHOWFIRSTINSTANCE = IsWindows ? RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|" + AppName) : 0x8000 + 0x51;

        private static Mutex mutex;
        private static FileSystemWatcher signalWatcher;
        private static readonly List<Form> forms = new List<Form>();

        private static string SignalFile => Path.Combine(Path.GetTempPath(), AppName + ".show");

        public static bool Start()
        {
            if (IsWindows)
            {
                bool onlyInstance;
                mutex = new Mutex(true, "Local\\" + AppName, out onlyInstance);
                return onlyInstance;
            }

            // Another process holds the instance while the process named in the file runs this program.
            string pidFile = Path.Combine(Path.GetTempPath(), AppName + ".pid");
            int pid;
            if (File.Exists(pidFile) && int.TryParse(File.ReadAllText(pidFile), out pid) && pid != Process.GetCurrentProcess().Id && IsRunning(pid))
                return false;

            File.WriteAllText(pidFile, Process.GetCurrentProcess().Id.ToString());

            signalWatcher = new FileSystemWatcher(Path.GetTempPath(), Path.GetFileName(SignalFile));
            signalWatcher.Created += (sender, e) => ShowForms();
            signalWatcher.Changed += (sender, e) => ShowForms();
            signalWatcher.EnableRaisingEvents = true;

            // Mono drops a form from Application.OpenForms when its handle is re-created (ShowInTaskbar) until it is
            // shown again, so the forms are remembered from when they open until they close: the signal reaches hidden
            // ones, as the broadcast does.
            Application.Idle += (sender, e) =>
            {
                lock (forms)
                    foreach (Form form in Application.OpenForms.Cast<Form>().Except(forms).ToList())
                    {
                        forms.Add(form);
                        form.FormClosed += (closed, args) => { lock (forms) forms.Remove(form); };
                    }
            };
            return true;
        }

        public static void ShowFirstInstance()
        {
            if (IsWindows)
            {
                PostMessage((IntPtr)HWND_BROADCAST, WM_SHOWFIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero);
                return;
            }

            File.WriteAllText(SignalFile, DateTime.UtcNow.ToString("o"));
        }

        /// <summary>
        /// Hands WM_SHOWFIRSTINSTANCE to the window procedure of each open or hidden form, on the UI thread.
        /// </summary>
        private static void ShowForms()
        {
            List<Form> shown;
            lock (forms)
                shown = forms.Where(form => !form.IsDisposed).ToList();
            Form first = shown.FirstOrDefault();
            if (first == null)
                return;

            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            first.BeginInvoke((Action)(() =>
            {
                foreach (Form form in shown.Where(form => !form.IsDisposed))
                    wndProc.Invoke(form, new object[] { Message.Create(form.Handle, WM_SHOWFIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero) });
            }));
        }

        private static bool IsRunning(int pid)
        {
            try
            {
                string commandLine = "/proc/" + pid + "/cmdline";
                return !Process.GetProcessById(pid).HasExited && (!File.Exists(commandLine) || File.ReadAllText(commandLine).Contains(AppName));
            }
            catch (Exception)
            {
                return false;
            }
        }

        private const int HWND_BROADCAST = 0xffff;

        [DllImport("user32")]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        private static extern int RegisterWindowMessage(string message);
    }
}
