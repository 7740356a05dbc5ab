/*
 * Writes each message to the console and appends it, with a timestamp, to a per-month log file in
 * a logs folder next to the running assembly. ReportInfo and ReportError both go through
 * LogToFile, which rebuilds the full path from AssemblyDirectory, LogFilePath and LogFileName on
 * every call, so a new file starts when the month changes. Appends are serialized by a shared
 * lock, and any exception while writing the file is caught and ignored.
 */
using System;
using System.IO;

namespace ALVARIO.Server.Maintenance
{
    /// <summary>
    /// Reports program state changes to the console and to monthly log files.
    /// </summary>
    public static class Log
    {
        private const string LOG_DIRECTORY = "logs";
        /// <summary>
        /// LogFileName fills {Y} with the current year and {M} with the two-digit month.
        /// </summary>
        private const string LOG_FILE_NAME = "ALVARIO.Server.Maintenance-{Y}-{M}.log";

        /// <summary>
        /// One lock shared by every caller, so concurrent appends to the same file do not collide.
        /// </summary>
        private static readonly object locker = new object();

        public static void ReportInfo(string message)
        {
            Console.WriteLine(message);
            LogToFile(message);
        }

        public static void ReportError(string message)
        {
            // The prefix has no space after the colon, so the output reads like "ERROR:disk full".
            Console.WriteLine("ERROR:" + message);
            LogToFile("ERROR:" + message);
        }

        static void LogToFile(string message)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists, so calling it for
                // every message is harmless.
                Directory.CreateDirectory(LogFilePath);
                string logFile = LogFilePath + "\\" + LogFileName;
                var time = DateTime.Now;
                string timestamp = time.ToShortDateString() + " " + time.ToLongTimeString();
                lock (locker)
                {
                    // AppendText creates the file if it is missing, and the writer is disposed
                    // inside the lock so the file is closed before another thread opens it.
                    using (StreamWriter sw = File.AppendText(logFile))
                    {
                        sw.WriteLine(timestamp + " -> " + message);
                    }
                }
            }
            catch { }
        }

        static string LogFileName
        {
            get
            {
                var t = DateTime.Now;
                // The month is padded to two digits, so March 2024 gives
                // "ALVARIO.Server.Maintenance-2024-03.log" and the files sort by name.
                return LOG_FILE_NAME.Replace("{Y}", t.Year.ToString())
                     .Replace("{M}", t.Month.ToString().PadLeft(2, '0'));
            }
        }
        static string LogFilePath
        {
            get
            {
                return AssemblyDirectory + "\\" + LOG_DIRECTORY;
            }
        }

        static string AssemblyDirectory
        {
            get
            {
                // EscapedCodeBase is a file URI, so its path is unescaped before the directory
                // part is taken.
                var uriBuilder = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase);
                return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
            }
        }
    }
}
