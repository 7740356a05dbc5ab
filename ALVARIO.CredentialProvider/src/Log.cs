using System;
using System.Runtime.CompilerServices;

namespace ALVARIO.CredentialProvider
{
    /// <summary>
    /// The plug-in's trace: every call from LogonUI and the steps of the on-demand logon, one line each, in the
    /// monthly log file beside the library.
    /// </summary>
    internal static class Log
    {
        private const string LOG_FILE = "credential-provider-{Y}-{M}.log";

        public static void LogMethodCall(string args, [CallerMemberName] string method = null)
        {
            LogFile(method + "(" + args + ")");
        }

        public static void LogFile(string text)
        {
            global::ALVARIO.Log.Logs.LogToFile(LOG_FILE, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text);
        }
    }
}
