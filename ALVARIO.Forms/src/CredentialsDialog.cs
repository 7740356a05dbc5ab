using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Security.Principal;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using Microsoft.Win32;

using ALVARIO.Forms.Resources;

// http://stackoverflow.com/questions/17148477/lock-down-and-auto-logon-windows-7-pro-station-without-using-sysinternals
// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380100%28v=vs.85%29.aspx
// https://msdn.microsoft.com/pl-pl/library/8atchex9.aspx
// https://msdn.microsoft.com/en-us/library/windows/desktop/bb773352%28v=vs.85%29.aspx

namespace ALVARIO.Forms
{
    public static class CredentialsDialog
    {
        /// <summary>
        /// Field order and sequential layout must match the native structure, because it is passed
        /// by reference to credui.dll.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        /// <summary>
        /// Values are bit flags that can be combined; GetCredentials passes only CREDUIWIN_GENERIC.
        /// </summary>
        public enum PromptForWindowsCredentialsFlags
        {
            // Flags copied from wincred.h in the Windows 7 SDK.
            CREDUIWIN_GENERIC = 0x1,
            CREDUIWIN_CHECKBOX = 0x2,
            CREDUIWIN_AUTHPACKAGE_ONLY = 0x10,
            CREDUIWIN_IN_CRED_ONLY = 0x20,
            CREDUIWIN_ENUMERATE_ADMINS = 0x100,
            CREDUIWIN_ENUMERATE_CURRENT_USER = 0x200,
            CREDUIWIN_SECURE_PROMPT = 0x1000,
            CREDUIWIN_PACK_32_WOW = 0x10000000
        }

        /// <summary>
        /// Members after an explicit value are numbered on from it: Network is 3, Batch 4, Service
        /// 5, NetworkCleartext 8 and NewCredentials 9.
        /// </summary>
        public enum LogonTypes : uint
        {
            Interactive = 2,
            Network,
            Batch,
            Service,
            Unlock = 7,
            NetworkCleartext,
            NewCredentials
        }

        public enum LogonProviders : uint
        {
            Default,    // default for platform (use this for most cases)
            WinNT35,
            WinNT40,    // uses NTLM
            WinNT50     // negotiates Kerb or NTLM
        }

        /// <summary>
        /// Used as the timer's due time, so the prompt must be shown and focused within this delay
        /// for the autofill keystrokes to land in it.
        /// </summary>
        private const int POPULATE_WINDOWS_IDENTITY_DELAY = 1000; // [ms]

        #region logon errors

        /// <summary>
        /// A property rather than a field, so the resource is read on each access.
        /// </summary>
        public static string DEFAULT_LOGON_ERROR => LogonErrors._0;

        public const int ERROR_PASSWORD_MUST_CHANGE = 0x773;    // 1907
        public const int ERROR_LOGON_FAILURE = 0x52E;           // 1326
        public const int ERROR_ACCOUNT_RESTRICTION = 0x52F;     // 1327
        public const int ERROR_ACCOUNT_DISABLED = 0x533;        // 1331
        public const int ERROR_INVALID_LOGON_HOURS = 0x530;     // 1328
        public const int ERROR_NO_LOGON_SERVERS = 0x51F;        // 1311
        public const int ERROR_INVALID_WORKSTATION = 0x531;     // 1329
        public const int ERROR_ACCOUNT_LOCKED_OUT = 0x775;      // 1909
        public const int ERROR_ACCOUNT_EXPIRED = 0x701;         // 1793
        public const int ERROR_PASSWORD_EXPIRED = 0x532;        // 1330

        #endregion

        #region DllImports

        /// <summary>
        /// SetLastError = true is what allows ValidateCredentials to read the failure reason with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(String principal, String authority, String password, LogonTypes logonType, LogonProviders logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Frees the credential buffer that the prompt allocates and returns through
        /// refOutAuthBuffer.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern void CoTaskMemFree(IntPtr ptr);

        [DllImport(@"credui.dll", CharSet = CharSet.Auto)]
        public static extern int CredUIPromptForWindowsCredentials(ref CREDUI_INFO uiInfo,
                                                                    int authError,
                                                                    ref uint authPackage,
                                                                    IntPtr InAuthBuffer,
                                                                    uint InAuthBufferSize,
                                                                    out IntPtr refOutAuthBuffer,
                                                                    out uint refOutAuthBufferSize,
                                                                    ref bool fSave,
                                                                    PromptForWindowsCredentialsFlags flags);

        /// <summary>
        /// Each pcchMax argument passes in the capacity of its StringBuilder in characters.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        public static extern bool CredUnPackAuthenticationBuffer(int dwFlags,
                                                                    IntPtr pAuthBuffer,
                                                                    uint cbAuthBuffer,
                                                                    StringBuilder pszUserName,
                                                                    ref int pcchMaxUserName,
                                                                    StringBuilder pszDomainName,
                                                                    ref int pcchMaxDomainname,
                                                                    StringBuilder pszPassword,
                                                                    ref int pcchMaxPassword);
        #endregion

        /// <summary>
        /// Returns null when the prompt is cancelled or fails, or when the buffer cannot be
        /// unpacked; the timer is disposed on both paths.
        /// </summary>
        public static NetworkCredential GetCredentials(string caption, string message, bool populateWindowsIndentity = true)
        {
            System.Threading.Timer getCredentialsTimer = null;

            // The timer fires once (period Infinite) on a thread-pool thread, while the modal
            // prompt call below blocks this thread.
            if(populateWindowsIndentity)
                getCredentialsTimer = new System.Threading.Timer(GetCredentialsTimer_Ended, null, POPULATE_WINDOWS_IDENTITY_DELAY, Timeout.Infinite);

            CREDUI_INFO credui = new CREDUI_INFO();
            // The native side checks cbSize, so it must be set to the marshaled size of the struct
            // before the call.
            credui.cbSize = Marshal.SizeOf(credui);
            credui.pszCaptionText = caption;
            credui.pszMessageText = message;

            uint authPackage = 0;
            bool save = false;
            CredentialsDialog.PromptForWindowsCredentialsFlags flags = CredentialsDialog.PromptForWindowsCredentialsFlags.CREDUIWIN_GENERIC;
            IntPtr outCredBuffer;
            uint outCredBufferSize;

            //Show the dialog
            int result = CredentialsDialog.CredUIPromptForWindowsCredentials(
                ref credui,
                0,
                ref authPackage,
                IntPtr.Zero,
                0,

                out outCredBuffer,
                out outCredBufferSize,
                ref save,
                flags);

            // Each buffer holds 100 characters; a longer user name, domain or password makes
            // unpacking fail, and the method then returns null.
            StringBuilder username = new StringBuilder(100);
            StringBuilder password = new StringBuilder(100);
            StringBuilder domain = new StringBuilder(100);

            int maxUserName = 100;
            int maxDomain = 100;
            int maxPassword = 100;

            // A result of 0 means the user confirmed the prompt; only then is the buffer unpacked.
            if (result == 0 && CredentialsDialog.CredUnPackAuthenticationBuffer(1, outCredBuffer, outCredBufferSize, username, ref maxUserName, domain, ref maxDomain, password, ref maxPassword))
            {
                // The native buffer is freed once its contents have been copied into the
                // StringBuilders.
                CredentialsDialog.CoTaskMemFree(outCredBuffer);

                var userName = username.ToString();
                var passwordText = password.ToString();
                var domainName = domain.ToString();

                if (string.IsNullOrEmpty(domainName))
                    ParseUserName(ref userName, ref domainName);

                // If there is still no domain, the part before the backslash of the current
                // account is used, e.g. "PC01\admin" gives "PC01"; an account name without a
                // backslash leaves it empty.
                if (string.IsNullOrEmpty(domainName))
                {
                    var currentUser = WindowsIdentity.GetCurrent().Name;
                    if (currentUser.Contains("\\"))
                        domainName = currentUser.Split('\\')[0];
                }

                var networkCredential = new NetworkCredential(
                   userName,
                   passwordText,
                   domainName);

                // Disposing stops a timer that has not fired yet, for instance when the prompt
                // closes before the delay ends.
                getCredentialsTimer?.Dispose();

                return networkCredential;
            }

            getCredentialsTimer?.Dispose();

            return null;
        }

        /// <summary>
        /// Keyed by the Win32 error code that ValidateCredentials returns through errorCode.
        /// </summary>
        public static Dictionary<int, string> LOGON_USER_ERRORS = new Dictionary<int, string>()
        {
            { ERROR_PASSWORD_MUST_CHANGE, LogonErrors._1907 },
            { ERROR_LOGON_FAILURE, LogonErrors._1326 },
            { ERROR_ACCOUNT_RESTRICTION, LogonErrors._1327 },
            { ERROR_ACCOUNT_DISABLED, LogonErrors._1331 },
            { ERROR_INVALID_LOGON_HOURS, LogonErrors._1328 },
            { ERROR_NO_LOGON_SERVERS, LogonErrors._1311 },
            { ERROR_INVALID_WORKSTATION, LogonErrors._1329 },
            { ERROR_ACCOUNT_LOCKED_OUT, LogonErrors._1909 },
            { ERROR_ACCOUNT_EXPIRED, LogonErrors._1793 },
            { ERROR_PASSWORD_EXPIRED, LogonErrors._1330 },
        };

        /// <summary>
        /// errorCode stays 0 on success and on failure holds the last Win32 error, read right after
        /// LogonUser so no later call can overwrite it. The logon token is closed in finally, so
        /// only the yes/no outcome leaves the method.
        /// </summary>
        public static bool ValidateCredentials(string username, string password, string domain, out int errorCode)
        {
            errorCode = 0;

            bool result = false;
            IntPtr token = IntPtr.Zero;

            try
            {
                // Uses an interactive logon with the platform's default provider.
                if (LogonUser(username, domain, password, LogonTypes.Interactive, LogonProviders.Default, out token))
                    result = true;
                else
                    errorCode = Marshal.GetLastWin32Error();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                CloseHandle(token);
            }

            return result;
        }

        /// <summary>
        /// Timer callbacks run on the thread pool; a new STA thread is started because the
        /// Clipboard class requires a single-threaded apartment.
        /// </summary>
        private static void GetCredentialsTimer_Ended(object state)
        {
            var thread = new Thread(PopulateWindowsIdentity);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private static void PopulateWindowsIdentity()
        {
            try
            {
                // Creates a COM object by class id and casts it to WshShell in order to send
                // keystrokes to the focused window.
                WshShell shell = (WshShell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));

                var identity = WindowsIdentity.GetCurrent();
                string[] userParts = identity.Name.Split('\\');

                if (userParts.Length > 0)
                {
                    Clipboard.SetText(userParts[1]);

                    shell.SendKeys("^V");
                    shell.SendKeys("{TAB}");
                    Thread.Sleep(100);
                    Clipboard.Clear();
                }
            }
            catch
            {
                // ignored
            }
        }

        public static void ParseUserName(ref string username, ref string domain)
        {
            var i = username.IndexOf('\\');

            if (i > -1)
            {
                domain = username.Substring(0, i);
                if (username.Length > i)
                    username = username.Substring(i + 1, username.Length - (i + 1));
                else
                    username = string.Empty;
            }
        }

        /// <summary>
        /// Returns true only when the Winlogon value AutoAdminLogon is the string "1"; a missing
        /// value, a non-string value or any error reading the registry gives false.
        /// </summary>
        public static bool AutoAdminLogon()
        {
            var result = false;

            RegistryHive hive = RegistryHive.LocalMachine;
            // Choosing the view from the OS bitness makes a 32-bit process on 64-bit Windows read
            // the native 64-bit hive instead of the redirected one.
            RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;

            try
            {
                // A missing subkey makes OpenSubKey return null, so the next call in the chain
                // throws; the catch below turns that into false.
                var value = RegistryKey.OpenBaseKey(hive, view)
                    .OpenSubKey("SOFTWARE", false)
                    .OpenSubKey("Microsoft", false)
                    .OpenSubKey("Windows NT", false)
                    .OpenSubKey("CurrentVersion", false)
                    .OpenSubKey("Winlogon", false)
                    .GetValue("AutoAdminLogon");

                if (value != null)
                {
                    result = (value as string) == "1";
                }
            }
            catch
            {
                // ignored
            }

            return result;
        }
    }
}
