/*
 * Keeps one process-wide cached license, read from the ALVARIO.lic file next to the executing
 * assembly, and answers questions about it. The License getter loads the file on first use under a
 * shared reader-writer lock, hands out a new LicenseResponse built from the cached one, and may
 * then start a background refresh. Static async methods send Activate, Refresh, Deactivate or Info
 * calls to the remote API and, depending on the status in the returned license data, write or
 * delete the file. All file access goes through a named system mutex. A FileSystemWatcher clears
 * the cache on any change to the file, so the next read reloads it, and then raises
 * OnLicenseChanged.
 */
namespace ALVARIO.License
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    using LCS.Client;
    using LCS.Enums;
    using LCS.Models;
    using LCS.Server.LicenseProvider.SQL.Utils;
    using LCS.Utils;

    using ALVARIO.Version;

    internal class LicenseInfo : ILicenseInfo, IDisposable
    {
        #region Constants

        /// <summary>
        /// Name of a named operating-system mutex, so file reads, writes and deletes are serialized
        /// across every process that opens a mutex with this name, not only across threads of this
        /// process.
        /// </summary>
        private const string LICENSE_FILE_MUTEX = "ALVARIO.License.File";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Static, so one lock guards the static license cache for all instances: clones are taken
        /// under a read lock, while loading and clearing take the write lock.
        /// </summary>
        private static readonly ReaderWriterLockSlim licenseLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Set once from the constructor; only instances created with true start background
        /// refreshes from the License getter.
        /// </summary>
        private readonly bool autoRefresh;
        /// <summary>
        /// Static flag that makes further AutoRefresh calls skip while a due check or background
        /// refresh is pending; cleared when the refresh is not yet due or when DoAutoRefresh ends.
        /// </summary>
        private static bool autoRefreshInProgress = false;
        /// <summary>
        /// Created with initiallyOwned false, so this process owns it only between
        /// SetLicenseFileMutex and ReleaseLicenseFileMutex.
        /// </summary>
        private static readonly Mutex LicenseFileMutex = new Mutex(false, LICENSE_FILE_MUTEX);

        #endregion Fields

        #region Events

        public event EventHandler<EventArgs> OnLicenseChanged;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Assigns the static serviceInfo, versionInfo and watcher fields, so each new instance
        /// replaces the ones all instances share. The watcher covers only the file name ALVARIO.lic
        /// in the assembly directory, and create, change, rename and delete events all go to
        /// OnLicenseFileChanged.
        /// </summary>
        public LicenseInfo(bool autoRefresh = false, EventHandler<EventArgs> licenseChangedEventHandler = null)
        {
            serviceInfo = new ServiceInfo();
            versionInfo = new VersionInfo();
            watcher = new FileSystemWatcher(AssemblyDirectory, "ALVARIO.lic");
            // FileName reports creation, deletion and renaming, and LastWrite reports content
            // writes such as the one in SaveLicenseToFile.
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            watcher.Created += OnLicenseFileChanged;
            watcher.Changed += OnLicenseFileChanged;
            watcher.Renamed += OnLicenseFileChanged;
            watcher.Deleted += OnLicenseFileChanged;
            // Events are only raised from here on, after all handlers are attached.
            watcher.EnableRaisingEvents = true;
            this.autoRefresh = autoRefresh;

            if (licenseChangedEventHandler != null)
            {
                this.OnLicenseChanged += licenseChangedEventHandler;
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Only one thread at a time can hold the upgradeable lock, so the null check and the load
        /// happen once even when callers race. Returns null when the file is missing, empty or
        /// unreadable; the cache then stays null and the next call tries the file again.
        /// </summary>
        public ILicenseResponse License
        {
            get
            {
                ILicenseResponse response = null;

                licenseLock.EnterUpgradeableReadLock();
                try
                {
                    // The cache is null on first use or after the watcher cleared it; the thread
                    // upgrades to the write lock without releasing its hold, so no other thread
                    // can load in between.
                    if (license == null)
                    {
                        licenseLock.EnterWriteLock();

                        try
                        {
                            license = LoadLicenseFromFile();
                        }
                        finally
                        {
                            licenseLock.ExitWriteLock();
                        }
                    }

                    if (license != null)
                    {
                        // Callers get a new LicenseResponse built from the cached object, not the
                        // cached object itself.
                        response = new LicenseResponse(license);
                    }
                }
                finally
                {
                    licenseLock.ExitUpgradeableReadLock();
                }

                // Runs after the lock is released; AutoRefresh takes its own read lock to snapshot
                // the cache.
                this.AutoRefresh();

                return response;
            }
        }

        /// <summary>
        /// The refresh is due at autoRefreshAt if set, otherwise at the cached ResponseDate plus
        /// CHECK_FOR_NEW_LICENSE_DELAY. For example, with a ResponseDate of 10:00 UTC and a delay
        /// of one day, it is due at 10:00 UTC the next day. When due, DoAutoRefresh runs on a new
        /// thread so the getter returns without waiting on the network.
        /// </summary>
        private void AutoRefresh()
        {
            ILicenseResponse cloneLicense = null;

            licenseLock.EnterReadLock();
            try
            {
                if (license != null)
                {
                    cloneLicense = new LicenseResponse(license);
                }
            }
            finally
            {
                licenseLock.ExitReadLock();
            }

            if (cloneLicense != null && autoRefresh && autoRefreshInProgress == false)
            {
                autoRefreshInProgress = true;

                // GetValueOrDefault returns the ResponseDate-based time when autoRefreshAt is
                // null; adding TotalMilliseconds is the same as adding the TimeSpan, and the
                // result is compared with UTC now.
                if (autoRefreshAt.GetValueOrDefault(cloneLicense.ResponseDate.AddMilliseconds(Configuration.CHECK_FOR_NEW_LICENSE_DELAY.TotalMilliseconds)) <= DateTime.UtcNow)
                {
                    Thread thread = new Thread(this.DoAutoRefresh);
                    thread.Start();
                }
                else
                {
                    // Not due yet, so the flag is cleared and a later License read checks again.
                    autoRefreshInProgress = false;
                }
            }
        }

        /// <summary>
        /// Runs on the background thread and blocks only that thread on RefreshAsync through
        /// Task.Run and Result. It works from a fresh snapshot, because the cache may have changed
        /// since AutoRefresh decided.
        /// </summary>
        private void DoAutoRefresh()
        {
            ILicenseResponse clone = null;

            licenseLock.EnterReadLock();
            try
            {
                if (license != null)
                {
                    clone = new LicenseResponse(license);
                }
            }
            finally
            {
                licenseLock.ExitReadLock();
            }

            if (clone != null)
            {
                IServiceResponse result = Task.Run((Func<Task<IServiceResponse>>)(async () => await RefreshAsync(clone.LicenseCode))).Result;
                switch (result.Status)
                {
                    case ResponseStatus.Ok:

                        // RefreshAsync may have rewritten or deleted the file, so the cache is
                        // reloaded from disk; if the file is gone, the cache becomes null.
                        licenseLock.EnterWriteLock();

                        try
                        {
                            license = LoadLicenseFromFile();
                        }
                        finally
                        {
                            licenseLock.ExitWriteLock();
                        }

                        // With autoRefreshAt null, the next due time is again computed from the
                        // new ResponseDate.
                        autoRefreshAt = null;

                        break;

                    case ResponseStatus.Error:

                        // After a failed call, the next attempt waits one day; other statuses
                        // leave autoRefreshAt unchanged.
                        autoRefreshAt = DateTime.UtcNow.AddDays(1);
                        break;
                }
            }

            autoRefreshInProgress = false;
        }

        #endregion Properties

        #region StaticMembers

        private static FileSystemWatcher watcher;
        private static IServiceInfo serviceInfo;
        private static IVersionInfo versionInfo;
        private static ILicenseResponse license;
        private DateTime? autoRefreshAt;

        #endregion StaticMembers

        #region Methods

        /// <summary>
        /// Sends null hardware stamp and info, and passes the caller's serialized custom data as
        /// given. Only when the service status is Ok does the license data's own status decide: Ok
        /// writes the file, Warning leaves it as it is, and Error deletes it. Writing or deleting
        /// fires the watcher, which clears the cache. The service response is returned unchanged.
        /// </summary>
        public static async Task<IServiceResponse> ActivateAsync(string licenseCode, string customRequestDataSerialized)
        {
            IServiceResponse serviceResponse = await Api.CallAsync("Activate", licenseCode, null, null, customRequestDataSerialized);

            if (serviceResponse.Status == ResponseStatus.Ok)
            {
                LicenseResponse licenseResponse = new LicenseResponse(serviceResponse.LicenseData);
                switch (licenseResponse.Status)
                {
                    case LicenseResponseStatus.Ok:
                        // License saved...
                        SaveLicenseToFile(serviceResponse.LicenseData);
                        break;
                    case LicenseResponseStatus.Warning:
                        // License with warning...
                        break;

                    case LicenseResponseStatus.Error:

                        DeleteLicenseFile();
                        break;
                }
            }

            return serviceResponse;
        }

        /// <summary>
        /// Same dispatch as the ActivateAsync overload above, but it builds the custom data itself
        /// with the current product version. DoAutoRefresh uses this method.
        /// </summary>
        public static async Task<IServiceResponse> RefreshAsync(string licenseCode)
        {
            CustomRequestData customRequestData = new CustomRequestData
            {
                ProductVersion = versionInfo.CurrentVersion,
            };
            string customRequestDataSerialized = customRequestData.SerializeAsJSON();
            IServiceResponse serviceResponse = await Api.CallAsync("Refresh", licenseCode, null, null, customRequestDataSerialized);

            if (serviceResponse.Status == ResponseStatus.Ok)
            {
                LicenseResponse licenseResponse = new LicenseResponse(serviceResponse.LicenseData);
                switch (licenseResponse.Status)
                {
                    case LicenseResponseStatus.Ok:
                        // License refreshed...
                        SaveLicenseToFile(serviceResponse.LicenseData);
                        break;
                    case LicenseResponseStatus.Warning:
                        // License with warning...
                        break;

                    case LicenseResponseStatus.Error:

                        DeleteLicenseFile();
                        break;
                }
            }

            return serviceResponse;
        }

        /// <summary>
        /// Unlike the other calls, both Ok and Error delete the file here, and only Warning keeps
        /// it.
        /// </summary>
        public static async Task<IServiceResponse> DeactivateAsync(string licenseCode)
        {
            CustomRequestData customRequestData = new CustomRequestData
            {
                ProductVersion = versionInfo.CurrentVersion,
            };
            string customRequestDataSerialized = customRequestData.SerializeAsJSON();
            IServiceResponse serviceResponse = await Api.CallAsync("Deactivate", licenseCode, null, null, customRequestDataSerialized);

            if (serviceResponse.Status == ResponseStatus.Ok)
            {
                LicenseResponse licenseResponse = new LicenseResponse(serviceResponse.LicenseData);
                switch (licenseResponse.Status)
                {
                    case LicenseResponseStatus.Ok:

                        DeleteLicenseFile();
                        break;

                    case LicenseResponseStatus.Warning:

                        break;

                    case LicenseResponseStatus.Error:

                        DeleteLicenseFile();
                        break;
                }
            }

            return serviceResponse;
        }

        /// <summary>
        /// Same handling as RefreshAsync, with the Info action.
        /// </summary>
        public static async Task<IServiceResponse> InfoAsync(string licenseCode)
        {
            CustomRequestData customRequestData = new CustomRequestData
            {
                ProductVersion = versionInfo.CurrentVersion,
            };
            string customRequestDataSerialized = customRequestData.SerializeAsJSON();
            IServiceResponse serviceResponse = await Api.CallAsync("Info", licenseCode, null, null, customRequestDataSerialized);

            if (serviceResponse.Status == ResponseStatus.Ok)
            {
                LicenseResponse licenseResponse = new LicenseResponse(serviceResponse.LicenseData);
                switch (licenseResponse.Status)
                {
                    case LicenseResponseStatus.Ok:
                        // License info...
                        SaveLicenseToFile(serviceResponse.LicenseData);
                        break;
                    case LicenseResponseStatus.Warning:
                        // License with warning...
                        break;

                    case LicenseResponseStatus.Error:

                        DeleteLicenseFile();
                        break;
                }
            }

            return serviceResponse;
        }

        /// <summary>
        /// Returns null on success, the license's localized message when the service answered Ok
        /// but the license status is not Ok, and the service message otherwise. Writes the file
        /// only when saveLicenseFile is true and never deletes it.
        /// </summary>
        public static async Task<string> ActivateAsync(string licenseCode, string hardwareStamp, string hardwareInfo, bool saveLicenseFile)
        {
            CustomRequestData customRequestData = new CustomRequestData
            {
                ProductVersion = versionInfo.CurrentVersion,
            };
            string customRequestDataSerialized = customRequestData.SerializeAsJSON();
            IServiceResponse serviceResponse = await Api.CallAsync("Activate", licenseCode, hardwareStamp, hardwareInfo, customRequestDataSerialized);

            if (serviceResponse.Status == ResponseStatus.Ok)
            {
                LicenseResponse licenseResponse = new LicenseResponse(serviceResponse.LicenseData);
                if (licenseResponse.Status == LicenseResponseStatus.Ok)
                {
                    if (saveLicenseFile)
                    {
                        SaveLicenseToFile(serviceResponse.LicenseData);
                    }

                    return null;
                }
                else
                {
                    return licenseResponse.LocalizedMessage;
                }
            }

            return serviceResponse.Message;
        }

        /// <summary>
        /// Mirrors the ActivateAsync overload above: null on success, otherwise a message, and the
        /// file is deleted only on success with deleteLicenseFile set.
        /// </summary>
        public static async Task<string> DeactivateAsync(string licenseCode, string hardwareStamp, string hardwareInfo, bool deleteLicenseFile)
        {
            CustomRequestData customRequestData = new CustomRequestData
            {
                ProductVersion = versionInfo.CurrentVersion,
            };
            string customRequestDataSerialized = customRequestData.SerializeAsJSON();
            IServiceResponse serviceResponse = await Api.CallAsync("Deactivate", licenseCode, hardwareStamp, hardwareInfo, customRequestDataSerialized);

            if (serviceResponse.Status == ResponseStatus.Ok)
            {
                LicenseResponse licenseResponse = new LicenseResponse(serviceResponse.LicenseData);
                if (licenseResponse.Status == LicenseResponseStatus.Ok)
                {
                    if (deleteLicenseFile)
                    {
                        DeleteLicenseFile();
                    }

                    return null;
                }
                else
                {
                    return licenseResponse.LocalizedMessage;
                }
            }

            return serviceResponse.Message;
        }

        /// <summary>
        /// Disposes the static watcher, which holds the one created by the most recent constructor.
        /// </summary>
        public void Dispose()
        {
            watcher.Dispose();
        }

        /// <summary>
        /// Splits Modules on commas and semicolons, trims each entry, drops empty entries and exact
        /// duplicates, then appends Tools if it is absent. For example, "A; B,,A" gives A, B,
        /// Tools. Without an Ok license, the list is empty.
        /// </summary>
        public IList<string> GetModules()
        {
            List<string> moduleList = new List<string>();
            ILicenseResponse licenseResponse = License;
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                // This overload reads License a second time rather than reusing licenseResponse.
                CustomResponseData customResponseData = GetCustomResponseData();
                if (!string.IsNullOrEmpty(customResponseData.Modules))
                {
                    foreach (string module in customResponseData.Modules.Split(new char[] { ',', ';' }))
                    {
                        string trimModule = module.Trim();
                        if (!string.IsNullOrEmpty(trimModule))
                        {
                            if (!moduleList.Contains(trimModule))
                            {
                                moduleList.Add(trimModule);
                            }
                        }
                    }
                }

                if (!moduleList.Contains("Tools"))
                {
                    moduleList.Add("Tools");
                }
            }

            return moduleList;
        }

        public CustomResponseData GetCustomResponseData()
        {
            return GetCustomResponseData(License);
        }

        /// <summary>
        /// Falls back to a new default CustomResponseData when there is no Ok license, when the
        /// custom data is empty, or when JSON parsing throws, so parse errors never reach callers.
        /// </summary>
        private CustomResponseData GetCustomResponseData(ILicenseResponse licenseResponse)
        {
            CustomResponseData customResponseData = new CustomResponseData();
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok && !string.IsNullOrEmpty(licenseResponse.CustomResponseData))
            {
                try
                {
                    customResponseData = licenseResponse.CustomResponseData.DeserializeFromJSON<CustomResponseData>();
                }
                catch
                {
                    // Ignore exceptions...
                }
            }

            return customResponseData;
        }

        public bool IsLicenseActiveHardwareStamp()
        {
            return IsLicenseActiveHardwareStamp(License);
        }

        /// <summary>
        /// Passes when the local stamp is null or empty or exactly equals the stamp stored in the
        /// license.
        /// </summary>
        private bool IsLicenseActiveHardwareStamp(ILicenseResponse licenseResponse)
        {
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                string hardwareStamp = HwUtils.HardwareStamp;
                if (string.IsNullOrEmpty(hardwareStamp) || licenseResponse.HardwareStamp == hardwareStamp)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsLicenseActiveValidFrom()
        {
            return IsLicenseActiveValidFrom(License);
        }

        /// <summary>
        /// ValidFrom is moved back 60 seconds as a tolerance: with ValidFrom 12:00:30 and now
        /// 11:59:45, the shifted 11:59:30 is not later than now, so the check passes. A null
        /// ValidFrom means no start limit.
        /// </summary>
        private bool IsLicenseActiveValidFrom(ILicenseResponse licenseResponse)
        {
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                DateTime? validFrom = licenseResponse.ValidFrom?.AddSeconds(-60);
                DateTime now = DateTime.UtcNow;
                if (validFrom == null || validFrom <= now)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsLicenseActiveValidTo()
        {
            return IsLicenseActiveValidTo(License);
        }

        /// <summary>
        /// ValidTo is inclusive and has no tolerance; a null ValidTo means no end limit.
        /// </summary>
        private bool IsLicenseActiveValidTo(ILicenseResponse licenseResponse)
        {
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                DateTime? validTo = licenseResponse.ValidTo;
                DateTime now = DateTime.UtcNow;
                if (validTo == null || validTo >= now)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsLicenseActiveMaxVer()
        {
            return IsLicenseActiveMaxVer(License);
        }

        /// <summary>
        /// Does no Ok-license check of its own; without one, the default custom data's MaxVersion
        /// is passed on, and the result is whatever IsValidServiceVersion returns.
        /// </summary>
        private bool IsLicenseActiveMaxVer(ILicenseResponse licenseResponse)
        {
            CustomResponseData customResponseData = GetCustomResponseData(licenseResponse);

            return serviceInfo.IsValidServiceVersion(customResponseData.MaxVersion);
        }

        public bool IsLicenseActiveMaxVerDate()
        {
            return IsLicenseActiveMaxVerDate(License);
        }

        private bool IsLicenseActiveMaxVerDate(ILicenseResponse licenseResponse)
        {
            CustomResponseData customResponseData = GetCustomResponseData(licenseResponse);

            return serviceInfo.IsValidServiceBuildDateTimeUtc(customResponseData.MaxVersionDate);
        }

        public bool IsLicenseExists()
        {
            ILicenseResponse licenseResponse = License;
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first failing check; the two version checks each parse
        /// the custom data separately.
        /// </summary>
        public bool IsLicenseActive()
        {
            ILicenseResponse licenseResponse = License;

            return licenseResponse != null &&
                   licenseResponse.Status == LicenseResponseStatus.Ok &&
                   this.IsLicenseActiveHardwareStamp(licenseResponse) &&
                   this.IsLicenseActiveValidFrom(licenseResponse) &&
                   this.IsLicenseActiveValidTo(licenseResponse) &&
                   this.IsLicenseActiveMaxVer(licenseResponse) &&
                   this.IsLicenseActiveMaxVerDate(licenseResponse);
        }

        public bool IsLicenceFile()
        {
            ILicenseResponse licenseResponse = License;
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches one fixed license code exactly, including case.
        /// </summary>
        public bool IsLicenseTrial()
        {
            ILicenseResponse licenseResponse = License;

            return licenseResponse != null &&
                   licenseResponse.Status == LicenseResponseStatus.Ok &&
                   licenseResponse.LicenseCode == "TRIAL-ALVARIO";
        }

        public bool IsLicenseTools()
        {
            ILicenseResponse licenseResponse = License;

            return licenseResponse != null &&
                   licenseResponse.Status == LicenseResponseStatus.Ok &&
                   licenseResponse.LicenseCode == "TOOLS-ALVARIO";
        }

        public string GetLicenseCode()
        {
            ILicenseResponse licenseResponse = License;
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                return licenseResponse.LicenseCode;
            }

            return null;
        }

        public string GetHardwareStamp()
        {
            return HwUtils.HardwareStamp;
        }

        /// <summary>
        /// Null when there is no Ok license; otherwise the count from the custom data, which may
        /// itself be absent.
        /// </summary>
        public int? GetLicensesCount()
        {
            ILicenseResponse licenseResponse = License;
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                return GetLicensesCount(License);
            }

            return null;
        }

        private int? GetLicensesCount(ILicenseResponse licenseResponse)
        {
            CustomResponseData customResponseData = GetCustomResponseData(licenseResponse);

            return customResponseData.LicenseCount;
        }

        public int? GetModulesParam()
        {
            ILicenseResponse licenseResponse = License;
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                return GetModulesParam(License);
            }

            return null;
        }

        private int? GetModulesParam(ILicenseResponse licenseResponse)
        {
            CustomResponseData customResponseData = GetCustomResponseData(licenseResponse);

            return customResponseData.ModulesParam;
        }

        /// <summary>
        /// Returns three states: null when there is no Ok license, true when no MaxVersion is set,
        /// and otherwise the result of comparing against the given version.
        /// </summary>
        public bool? CanUseVersion(string version)
        {
            ILicenseResponse licenseResponse = License;
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                CustomResponseData customResponseData = GetCustomResponseData(licenseResponse);

                if (string.IsNullOrEmpty(customResponseData.MaxVersion))
                {
                    return true;
                }

                return serviceInfo.IsValidServiceVersion(customResponseData.MaxVersion, version);
            }

            return null;
        }

        /// <summary>
        /// versionCreation is read as a Windows file time, in 100-nanosecond ticks since 1601-01-01
        /// UTC. FromFileTimeUtc already returns a UTC value, so ToUniversalTime leaves it as it is.
        /// The version is allowed when MaxVersionDate is at or after that moment.
        /// </summary>
        public bool? CanUseVersionDate(long versionCreation)
        {
            ILicenseResponse licenseResponse = License;
            if (licenseResponse != null && licenseResponse.Status == LicenseResponseStatus.Ok)
            {
                CustomResponseData customResponseData = GetCustomResponseData(licenseResponse);

                if (customResponseData.MaxVersionDate == null)
                {
                    return true;
                }

                DateTime v = DateTime.FromFileTimeUtc(versionCreation).ToUniversalTime();

                return customResponseData.MaxVersionDate.Value >= v;
            }

            return null;
        }

        /// <summary>
        /// File.CreateText creates the file or truncates an existing one. Any exception gives
        /// false. The mutex is released in finally only if it was taken, and the write is attempted
        /// even when taking it failed.
        /// </summary>
        private static bool SaveLicenseToFile(string licenseData)
        {
            string licenseFile = LicenseFile;
            bool hasMutexHandle = false;
            try
            {
                hasMutexHandle = SetLicenseFileMutex();
                using (StreamWriter sw = File.CreateText(licenseFile))
                {
                    sw.Write(licenseData);
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                ReleaseLicenseFileMutex(hasMutexHandle);
            }
        }

        /// <summary>
        /// Returns null for a missing file, an empty file, or any exception, including one from the
        /// LicenseResponse constructor. Callers hold the licenseLock write lock, so the lock is
        /// always taken before the mutex.
        /// </summary>
        private static ILicenseResponse LoadLicenseFromFile()
        {
            string licenseFile = LicenseFile;
            ILicenseResponse licenseResponse = null;
            bool hasMutexHandle = false;
            try
            {
                hasMutexHandle = SetLicenseFileMutex();
                if (File.Exists(licenseFile))
                {
                    string licenseData = File.ReadAllText(licenseFile);
                    if (!string.IsNullOrEmpty(licenseData))
                    {
                        licenseResponse = new LicenseResponse(licenseData);
                    }
                }
            }
            catch
            {
                licenseResponse = null;
            }
            finally
            {
                ReleaseLicenseFileMutex(hasMutexHandle);
            }

            return licenseResponse;
        }

        /// <summary>
        /// True only when the file existed and was deleted; false when it was absent or deletion
        /// threw.
        /// </summary>
        private static bool DeleteLicenseFile()
        {
            string licenseFile = LicenseFile;
            bool hasMutexHandle = false;
            try
            {
                hasMutexHandle = SetLicenseFileMutex();
                if (File.Exists(licenseFile))
                {
                    File.Delete(licenseFile);
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                ReleaseLicenseFileMutex(hasMutexHandle);
            }
        }

        /// <summary>
        /// Runs on a watcher thread, and one save can produce several events, so this may run more
        /// than once. Clearing the cache makes the next License read reload from disk. Handlers are
        /// invoked outside the lock with a null sender.
        /// </summary>
        private void OnLicenseFileChanged(object source, FileSystemEventArgs e)
        {
            licenseLock.EnterWriteLock();

            try
            {
                license = null;
            }
            finally
            {
                licenseLock.ExitWriteLock();
            }

            this.OnLicenseChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// AbandonedMutexException means the previous owner ended without releasing the mutex; the
        /// wait still grants ownership, so true is returned and the caller releases it. Any other
        /// failure returns false, so ReleaseLicenseFileMutex does nothing.
        /// </summary>
        private static bool SetLicenseFileMutex()
        {
            try
            {
                LicenseFileMutex.WaitOne();
                return true;
            }
            catch (AbandonedMutexException)
            {
                // Clear AbandonedMutexException
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ReleaseMutex throws ApplicationException when the calling thread does not own the mutex;
        /// that exception is swallowed.
        /// </summary>
        private static void ReleaseLicenseFileMutex(bool hasHandle)
        {
            try
            {
                if (hasHandle)
                {
                    LicenseFileMutex.ReleaseMutex();
                }
            }
            catch (ApplicationException)
            {
                // Ignore exception...
            }
        }

        /// <summary>
        /// Builds the path with a backslash separator, as on Windows.
        /// </summary>
        private static string LicenseFile
        {
            get
            {
                return string.Format(@"{0}\ALVARIO.lic", AssemblyDirectory);
            }
        }

        /// <summary>
        /// Turns the assembly's code-base URI into a local path, unescaping sequences such as %20,
        /// and returns the folder that contains the assembly file.
        /// </summary>
        private static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().EscapedCodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        #endregion Methods
    }
}
