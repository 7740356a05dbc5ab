using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ALVARIO.App
{
    /// <summary>
    /// Window calls the programs make: on Windows through user32, elsewhere through the form itself.
    /// </summary>
    internal static class WinApi
    {
        public static void BringToFront(IntPtr handle)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                ShowWindow(handle, SW_SHOWNORMAL);
                SetForegroundWindow(handle);
                return;
            }

            (Control.FromHandle(handle) as Form)?.Activate();
        }

        private const int SW_SHOWNORMAL = 1;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
