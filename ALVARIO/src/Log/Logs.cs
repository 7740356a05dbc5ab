using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ALVARIO.Log
{
    /// <summary>
    /// Appends log rows under a "logs" folder beside the executing assembly, with {Y} and {M} in
    /// the file name replaced by the current year and two-digit month.
    /// </summary>
    static class Logs
    {
        public static void LogToFile(string logFile, List<string> rows)
        {
            try
            {
                DateTime now = DateTime.Now;
                // Example: "import-report-{Y}-{M}.log" in March 2024 becomes
                // "import-report-2024-03.log", so each month gets its own file.
                string file = logFile.Replace("{Y}", "" + now.Year).Replace("{M}", ("" + now.Month).PadLeft(2, '0'));
                string dir = AssemblyDirectory + "\\" + LOG_DIRECTORY;
                Directory.CreateDirectory(dir);
                string path = dir + "\\" + file;
                // One static lock serialises writers within this process only; other processes
                // appending to the same file are not coordinated.
                lock (locker)
                {
                    using (StreamWriter sw = File.AppendText(path))
                    {
                        foreach (var row in rows)
                        {
                            sw.WriteLine(row);
                        }
                    }
                }
            }
            catch { }
        }

        public static void LogToFile(string logFile, string row)
        {
            LogToFile(logFile, new List<string>() { row });
        }

        public const string LOG_DIRECTORY = "logs";
        public const string LOG_FILE_IMPORT_REPORT = "import-report-{Y}-{M}.log";

        #region Helpers

        static readonly object locker = new object();
        /// <summary>
        /// Uses the assembly's code base rather than its current location, then unescapes the URI
        /// path so spaces and other escaped characters become a normal file path.
        /// </summary>
        static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().EscapedCodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        #endregion
    }
}
