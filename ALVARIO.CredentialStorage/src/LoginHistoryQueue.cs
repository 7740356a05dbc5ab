/*
 * Places the login history queue file, under a fixed name, in the directory of this assembly. Each
 * add, read and delete is forwarded to LoginHistoryFile with that full path and a fixed global
 * mutex name.
 */
using ALVARIO.Services.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ALVARIO.CredentialStorage
{
    internal class LoginHistoryQueue
    {
        /// <summary>Define the database filename that will contain login history records.</summary>
        public const string LOGIN_HISTORY_FILE = "ALVARIO.LoginHistory.queue";
        /// <summary>Define unique mutex name provides global access to the login history file.</summary>
        private const string LOGIN_HISTORY_MUTEX = "ALVARIO_LoginHistory_Queue_Mutex";

        public static async Task<bool> AddRecordAsync(LoginHistoryModel model)
        {
            // The path is the assembly directory plus a backslash plus the file name. It is built
            // again on every call.
            return await LoginHistoryFile.AddRecordAsync(GetCurrentDirectory() + LOGIN_HISTORY_FILE, model, LOGIN_HISTORY_MUTEX);
        }

        public static async Task<IEnumerable<LoginHistoryModel>> GetRecordsAsync()
        {
            return await LoginHistoryFile.GetRecordsAsync(GetCurrentDirectory() + LOGIN_HISTORY_FILE, LOGIN_HISTORY_MUTEX);
        }

        public static async Task<bool> DeleteAsync(int count)
        {
            // The count goes to LoginHistoryFile unchanged. The overload below passes the same
            // path and mutex with no count.
            return await LoginHistoryFile.DeleteAsync(GetCurrentDirectory() + LOGIN_HISTORY_FILE, count, LOGIN_HISTORY_MUTEX);
        }

        public static async Task<bool> DeleteAsync()
        {
            return await LoginHistoryFile.DeleteAsync(GetCurrentDirectory() + LOGIN_HISTORY_FILE, LOGIN_HISTORY_MUTEX);
        }

        public static string GetCurrentDirectory()
        {
            return AssemblyDirectory + "\\";
        }

        private static string AssemblyDirectory
        {
            get
            {
                // EscapedCodeBase is a file URI. Unescaping its path turns sequences such as %20
                // back into characters before the directory part is taken.
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetAssembly(typeof(LoginHistoryQueue)).EscapedCodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
    }
}
