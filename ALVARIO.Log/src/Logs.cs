/*
 * Appends lines to monthly log files in a logs folder beside the executing assembly. The
 * single-row overload delegates to the list overload, a shared lock serialises appends, and any
 * error is swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ALVARIO.Log
{
	static class Logs
	{
		public const string LOG_DIRECTORY = "logs";
		public const string LOG_FILE_IMPORT_REPORT = "import-report-{Y}-{M}.log";
		public static void LogToFile(string logFile, List<string> rows)
		{
			try
			{
				var now = DateTime.Now;
				// Month 3 is padded to 03, so the file names sort by year then month.
				var file = logFile.
					Replace("{Y}", now.Year.ToString()).
					Replace("{M}", now.Month.ToString().PadLeft(2, '0'));

				var folder = AssemblyDirectory + "\\" + LOG_DIRECTORY;
				Directory.CreateDirectory(folder);
				var filePath = folder + "\\" + file;
				lock (locker) 
				{
					using (StreamWriter w = File.AppendText(filePath))
					{
						foreach (var row in rows)
							w.WriteLine(row);
					}
				}
			}
			catch
			{

			}
		}
		public static void LogToFile(string logFile, string row)
		{
			LogToFile(logFile, new List<string>() { row });
		}

		// disk log lock
		private static readonly object locker = new object();
		private static string AssemblyDirectory
		{
			get
			{
				// The escaped code base is unescaped back into a plain path, so folders with
				// spaces resolve correctly.
				UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().EscapedCodeBase);
				return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
			}
		}
	}
}
