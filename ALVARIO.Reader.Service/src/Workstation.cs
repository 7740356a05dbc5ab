using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ALVARIO.Reader.Service
{
    /// <summary>
    /// The signed-in user of this workstation, and locking or signing out that user. On Windows
    /// through the terminal services API (the service runs in session 0, so it acts on the active
    /// console session); on other platforms through systemd's loginctl, and each action is also
    /// reported on the console.
    /// </summary>
    internal static class Workstation
    {
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        private const uint NO_SESSION = 0xFFFFFFFF;
        private const int WTSUserName = 5;
        private const int WTSDomainName = 7;

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, uint sessionId, int infoClass, out IntPtr buffer, out int bytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSDisconnectSession(IntPtr hServer, uint sessionId, bool wait);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSLogoffSession(IntPtr hServer, uint sessionId, bool wait);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// "DOMAIN\user" of the signed-in user, or null when nobody is signed in.
        /// </summary>
        public static string GetIdentity()
        {
            if (!IsWindows)
            {
                return Environment.UserDomainName + "\\" + Environment.UserName;
            }

            uint sessionId = WTSGetActiveConsoleSessionId();
            if (sessionId == NO_SESSION)
            {
                return null;
            }

            string user = QuerySessionString(sessionId, WTSUserName);
            if (string.IsNullOrEmpty(user))
            {
                return null;
            }
            return QuerySessionString(sessionId, WTSDomainName) + "\\" + user;
        }

        public static void Lock()
        {
            if (IsWindows)
            {
                // A disconnected console session shows the lock screen.
                WTSDisconnectSession(WTS_CURRENT_SERVER_HANDLE, WTSGetActiveConsoleSessionId(), false);
                return;
            }

            Console.WriteLine("WORKSTATION: lock");
            RunLoginctl("lock-sessions");
        }

        public static void Logout()
        {
            if (IsWindows)
            {
                WTSLogoffSession(WTS_CURRENT_SERVER_HANDLE, WTSGetActiveConsoleSessionId(), false);
                return;
            }

            Console.WriteLine("WORKSTATION: logout");
            RunLoginctl("terminate-seat seat0");
        }

        private static string QuerySessionString(uint sessionId, int infoClass)
        {
            if (!WTSQuerySessionInformation(WTS_CURRENT_SERVER_HANDLE, sessionId, infoClass, out IntPtr buffer, out _))
            {
                return null;
            }
            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }

        private static void RunLoginctl(string arguments)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo("loginctl", arguments) { UseShellExecute = false }))
                {
                    process?.WaitForExit(5000);
                }
            }
            catch (Exception)
            {
                // no systemd here: the report above is all there is
            }
        }
    }
}
