/*
 * Keeps login history records in a data file next to the assembly and answers filtered, sorted
 * queries over them. Writes go straight to the file through LoginHistoryFile, always with the same
 * mutex name. Reads load the whole file once into an in-memory list, and later adds extend that
 * list, so it stays in step without rereading. GetRecordsAsync narrows the list by a time range,
 * then by text, type and status, and then sorts it. Dispose drops the cached list, so the next
 * query loads the file again.
 */
using ALVARIO.Server.Db.Models;
using ALVARIO.Services.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ALVARIO.Server.Db
{
    internal class LoginHistoryDatabase : IDisposable
    {
        #region Constants

        /// <summary>
        /// File name appended to the assembly directory to form the path used by every read and
        /// write.
        /// </summary>
        public const string LOGIN_HISTORY_FILE = "ALVARIO.LoginHistory.dat";
        /// <summary>
        /// The same mutex name is passed to each LoginHistoryFile call, for both reads and writes.
        /// </summary>
        public const string LOGIN_HISTORY_MUTEX = "ALVARIO_LoginHistory_Database_Mutex";

        #endregion

        #region Private fields

        /// <summary>
        /// Whole file contents, loaded on the first query; null until then and after Dispose, and
        /// while it is null the add methods write only to the file.
        /// </summary>
        IList<LoginHistoryModel> records;
        /// <summary>
        /// Deferred time-range query built on records, reused as long as the requested TimeRange
        /// equals filteredRecordsTimeRange.
        /// </summary>
        IEnumerable<LoginHistoryModel> filteredRecords;
        LoginHistoryFilterTimeRange filteredRecordsTimeRange;

        #endregion

        #region Public methods

        public LoginHistoryDatabase() { }

        public async Task<bool> AddRecordAsync(LoginHistoryModel model)
        {
            // The file is written first; its result is only returned and does not stop the cache
            // update below.
            var res = await LoginHistoryFile.AddRecordAsync($@"{GetCurrentDirectory()}{LOGIN_HISTORY_FILE}", model, LOGIN_HISTORY_MUTEX);

            // Appended only if the cache was already loaded; otherwise the record is picked up
            // when the file is first read.
            records?.Add(model);

            return res;
        }
        public async Task<bool> AddRecordsAsync(IList<LoginHistoryModel> items)
        {
            // Batch form of AddRecordAsync: one file call for all items, then each item is
            // appended to a loaded cache whatever the write returned.
            var res = await LoginHistoryFile.AddRecordsAsync($@"{GetCurrentDirectory()}{LOGIN_HISTORY_FILE}", items, LOGIN_HISTORY_MUTEX);

            if(records != null)
            {
                foreach (var item in items)
                    records.Add(item);
            }

            return res;
        }
        /// <summary>
        /// progressEventHandler is only passed on to the file load, so it is used on the first call
        /// alone.
        /// </summary>
        public async Task<IEnumerable<LoginHistoryModel>> GetRecordsAsync(LoginHistoryFilter filter, EventHandler<ProgressEventArgs> progressEventHandler = null)
        {
            var filePath = $@"{GetCurrentDirectory()}{LOGIN_HISTORY_FILE}";

            // Loads the file only once; later calls, including ones with another filter, reuse the
            // list.
            if (records == null)
                records = await LoginHistoryFile.GetRecordsAsync(filePath, LOGIN_HISTORY_MUTEX, progressEventHandler);

            // The LINQ operators below are deferred, so this task only assembles the query; the
            // filtering and sorting run when the caller enumerates the result, against the records
            // list as it is at that moment.
            return await Task.Run(() =>
            {
                var now = DateTime.UtcNow;
                // Range bounds are taken from the current UTC time at the moment of the call, at
                // midnight on the first day of the month and of the year.
                var startOfThisMonth = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                var startOfThisYear = new DateTime(now.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                IEnumerable<LoginHistoryModel> currentRecords = Enumerable.Empty<LoginHistoryModel>();

                // Reuses the previous time-range query when the range is unchanged; since it is a
                // deferred query over records, reuse still sees records added since it was built.
                if (filteredRecords == null || filter.TimeRange != filteredRecordsTimeRange)
                {
                    switch (filter.TimeRange)
                    {
                        case LoginHistoryFilterTimeRange.ThisMonth:
                            currentRecords = records.Where(x => x.Stamp >= startOfThisMonth);
                            break;
                        case LoginHistoryFilterTimeRange.LastMonth:
                            // Keeps everything from the first day of the previous month onward, so
                            // this month's records are included too; AddMonths(-1) crosses into
                            // the previous year when now is in January.
                            currentRecords = records.Where(x => x.Stamp >= startOfThisMonth.AddMonths(-1));
                            break;
                        case LoginHistoryFilterTimeRange.ThisYear:
                            currentRecords = records.Where(x => x.Stamp >= startOfThisYear);
                            break;
                        case LoginHistoryFilterTimeRange.LastYear:
                            // Keeps everything from the start of the previous year onward, this
                            // year's records included.
                            currentRecords = records.Where(x => x.Stamp >= startOfThisYear.AddYears(-1));
                            break;
                        case LoginHistoryFilterTimeRange.AllTime:
                        default:
                            // AllTime reads the cached list directly, so entries added later are
                            // seen like in the other ranges.
                            currentRecords = records.AsEnumerable();
                            break;
                    }

                    filteredRecordsTimeRange = filter.TimeRange;
                    filteredRecords = currentRecords.AsEnumerable();
                }
                else
                    currentRecords = filteredRecords.AsEnumerable();

                // A null or empty field adds no filter; a non-empty one keeps records whose field,
                // lowercased, contains the lowercased search, so "adm" matches "Admin".
                if (!string.IsNullOrEmpty(filter.Domain))
                {
                    var search = filter.Domain.ToLower();
                    currentRecords = currentRecords.Where(x => x.Domain.ToLower().Contains(search));
                }

                if (!string.IsNullOrEmpty(filter.User))
                {
                    var search = filter.User.ToLower();
                    currentRecords = currentRecords.Where(x => x.User.ToLower().Contains(search));
                }

                if (!string.IsNullOrEmpty(filter.Host))
                {
                    var search = filter.Host.ToLower();
                    currentRecords = currentRecords.Where(x => x.Host.ToLower().Contains(search));
                }

                if (!string.IsNullOrEmpty(filter.Identifier))
                {
                    var search = filter.Identifier.ToLower();
                    currentRecords = currentRecords.Where(x => x.Identifier.ToLower().Contains(search));
                }

                // All, or any value not listed here, leaves the type unfiltered.
                switch (filter.Type)
                {
                    case LoginHistoryFilterType.Card:
                        currentRecords = currentRecords.Where(x => x.Type == LoginHistoryType.Card);
                        break;
                    case LoginHistoryFilterType.Fingerprint:
                        currentRecords = currentRecords.Where(x => x.Type == LoginHistoryType.Fingerprint);
                        break;
                    case LoginHistoryFilterType.Certificate:
                        currentRecords = currentRecords.Where(x => x.Type == LoginHistoryType.Certificate);
                        break;
                    case LoginHistoryFilterType.Other:
                        currentRecords = currentRecords.Where(x => x.Type == LoginHistoryType.Other);
                        break;
                    case LoginHistoryFilterType.Logout:
                        // Logout matches both Logout and LogoutAuto records.
                        currentRecords = currentRecords.Where(x => x.Type == LoginHistoryType.Logout || x.Type == LoginHistoryType.LogoutAuto);
                        break;
                }

                // All, or any value not listed here, leaves the status unfiltered.
                switch (filter.Status)
                {
                    case LoginHistoryFilterStatus.Success:
                        currentRecords = currentRecords.Where(x => x.Status == LoginHistoryStatus.Success);
                        break;
                    case LoginHistoryFilterStatus.Error:
                        currentRecords = currentRecords.Where(x => x.Status == LoginHistoryStatus.Error);
                        break;
                    case LoginHistoryFilterStatus.InvalidCredentials:
                        currentRecords = currentRecords.Where(x => x.Status == LoginHistoryStatus.InvalidCredentials);
                        break;
                }

                // Each column sorts ascending unless Order is Descending.
                switch (filter.Sort)
                {
                    case LoginHistoryFilterSortColumn.Stamp:
                        if (filter.Order == SortOrder.Descending)
                            currentRecords = currentRecords.OrderByDescending(x => x.Stamp);
                        else
                            currentRecords = currentRecords.OrderBy(x => x.Stamp);
                        break;
                    case LoginHistoryFilterSortColumn.Domain:
                        if (filter.Order == SortOrder.Descending)
                            currentRecords = currentRecords.OrderByDescending(x => x.Domain);
                        else
                            currentRecords = currentRecords.OrderBy(x => x.Domain);
                        break;
                    case LoginHistoryFilterSortColumn.User:
                        if (filter.Order == SortOrder.Descending)
                            currentRecords = currentRecords.OrderByDescending(x => x.User);
                        else
                            currentRecords = currentRecords.OrderBy(x => x.User);
                        break;
                    case LoginHistoryFilterSortColumn.Host:
                        if (filter.Order == SortOrder.Descending)
                            currentRecords = currentRecords.OrderByDescending(x => x.Host);
                        else
                            currentRecords = currentRecords.OrderBy(x => x.Host);
                        break;
                    case LoginHistoryFilterSortColumn.Identifier:
                        if (filter.Order == SortOrder.Descending)
                            currentRecords = currentRecords.OrderByDescending(x => x.Identifier);
                        else
                            currentRecords = currentRecords.OrderBy(x => x.Identifier);
                        break;
                    case LoginHistoryFilterSortColumn.Type:
                        if (filter.Order == SortOrder.Descending)
                            currentRecords = currentRecords.OrderByDescending(x => x.Type);
                        else
                            currentRecords = currentRecords.OrderBy(x => x.Type);
                        break;
                    case LoginHistoryFilterSortColumn.Status:
                        if (filter.Order == SortOrder.Descending)
                            currentRecords = currentRecords.OrderByDescending(x => x.Status);
                        else
                            currentRecords = currentRecords.OrderBy(x => x.Status);
                        break;
                    // Only reached by values outside the named columns, which fall back to newest
                    // first.
                    default:
                        currentRecords = currentRecords.OrderByDescending(x => x.Stamp);
                        break;
                }

                return currentRecords;
            });
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Directory of this assembly with a trailing backslash, so the file name can be appended
        /// directly.
        /// </summary>
        static string GetCurrentDirectory()
        {
            return $"{AssemblyDirectory}\\";
        }

        #endregion

        #region Private properties

        static string AssemblyDirectory
        {
            get
            {
                //No files are loaded during this query, since we request only the codebase entry.
                var codeBase = Assembly.GetAssembly(typeof(LoginHistoryDatabase)).EscapedCodeBase;
                // UriBuilder.Path gives the path part of the file URI, still percent-escaped, so
                // it is unescaped before taking the directory; for example "%20" becomes a space.
                var uriBuilder = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uriBuilder.Path);
                return Path.GetDirectoryName(path);
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Releases the cached list and query so the next GetRecordsAsync reloads from the file,
        /// then forces a full garbage collection and waits for pending finalizers before returning.
        /// </summary>
        public void Dispose()
        {
            records?.Clear();
            records = null;
            filteredRecords = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion
    }
}
