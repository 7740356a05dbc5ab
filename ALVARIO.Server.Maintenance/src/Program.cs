/*
 * Loads every stored login history record, drops duplicates and writes the remaining records back
 * through the same database object. Main reads all records with an all-time filter and passes them
 * to ProcessLoginHistory. It then moves the existing history file to a backup name with
 * RenameFileToBak, and only after that calls AddRecordsAsync. If the file is missing or the rename
 * fails, nothing is written. The program waits for a key press before it exits.
 */
using ALVARIO.Server.Db;
using ALVARIO.Server.Db.Models;
using ALVARIO.Services.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ALVARIO.Server.Maintenance
{
    class Program
    {
        static void Main(string[] args)
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            Log.ReportInfo(string.Format("ALVARIO.Server.Maintenance v{0} started.", version));

            // Without the file there is nothing to clean, so the database is never opened.
            if (File.Exists(LoginHistoryDatabase.LOGIN_HISTORY_FILE))
            {
                using (LoginHistoryDatabase database = new LoginHistoryDatabase())
                {
                    Log.ReportInfo("Retrieving login history. This process may take a few minutes, thank you for your patience.");

                    LoginHistoryFilter filter = new LoginHistoryFilter
                    {
                        TimeRange = LoginHistoryFilterTimeRange.AllTime
                    };

                    // Task.Run(...).Result blocks Main until the asynchronous read finishes, and
                    // any exception surfaces wrapped in an AggregateException.
                    var storedRecords = Task
                        .Run(async () =>
                    {
                        return await database.GetRecordsAsync(filter, null);
                    })
                        .Result;

                    Log.ReportInfo("Login history has been successfully retrieved.");
                    Log.ReportInfo("Processing the data. Please wait, this may take a moment.");

                    var loginHistory = ProcessLoginHistory(storedRecords).ToList();

                    Log.ReportInfo("Saving the updated login history. Hang tight, this won’t take long!");

                    // The records are written only after the old file has moved aside; if the move
                    // fails, nothing is written and the original file stays where it was.
                    if (RenameFileToBak(LoginHistoryDatabase.LOGIN_HISTORY_FILE))
                    {
                        // AddRecordsAsync reports its outcome as a bool, which picks the message
                        // below.
                        if (Task.Run(async () =>
                        {
                            return await database.AddRecordsAsync(loginHistory);
                        })
                            .Result)
                        {
                            Log.ReportInfo("Login history has been succesfully updated.");
                            Log.ReportInfo("Now we are done. Thanks for your time!");
                        }
                        else
                        {
                            Log.ReportInfo("Login history has not been updated.");
                        }
                    }
                    else
                    {
                        Log.ReportInfo("Login history could not been updated.");
                    }

                }
            }
            else
            {
                Log.ReportInfo("Login history file not found.");
            }

            Console.WriteLine("Press any key to continue ...");
            Console.ReadKey();
        }

        /// <summary>
        /// Keeps the first occurrence of each record in input order and counts the later copies.
        /// For the inputs A, B, A, the result is A, B with one duplicate counted. Each item is
        /// checked against every record already kept, so the work grows with the square of the
        /// record count.
        /// </summary>
        static List<LoginHistoryModel> ProcessLoginHistory(IEnumerable<LoginHistoryModel> loginHistory)
        {
            List<LoginHistoryModel> result = new List<LoginHistoryModel>();
            int duplicitRecCount = 0;
            foreach (LoginHistoryModel item in loginHistory)
            {
                // What counts as a duplicate is decided entirely by LoginHistoryModel.Equals.
                if (result.Where(x => x.Equals(item)).Any() == false)
                {
                    result.Add(item);
                }
                else
                {
                    duplicitRecCount++;
                }
            }

            Log.ReportInfo(string.Format("Removed {0} duplicit records.", duplicitRecCount));

            return result;
        }

        /// <summary>
        /// Moves the file to the first free backup name in the same folder, dropping its original
        /// extension. Returns whether the move succeeded, and logs any failure instead of throwing.
        /// </summary>
        static bool RenameFileToBak(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var newFilePath = Path.Combine(directory, fileName + ".bak");
            var counter = 1;

            // Existing backups are never overwritten: with "ALVARIO.LoginHistory.bak" present,
            // the next name tried is "ALVARIO.LoginHistory.bak1", then ".bak2".
            while (File.Exists(newFilePath))
            {
                newFilePath = Path.Combine(directory, string.Format("{0}.bak{1}", fileName, counter));
                counter++;
            }

            try
            {
                // File.Move throws if the target already exists, which the probing loop above
                // avoids.
                File.Move(filePath, newFilePath);
                return true;
            }
            catch (Exception ex)
            {
                // Rename failures are reported through ReportInfo, so they carry no ERROR: prefix.
                Log.ReportInfo("Exception while trying to rename the login history file.");
                Log.ReportInfo("Exception: " + ex.Message);
            }
            return false;
        }
    }
}
