using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ALVARIO.Utils
{
    /// <summary>
    /// Provides methods for checking whether a service or a process with a given name is running.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ServiceChecker
    {
        /// <summary>
        /// Imports from the Win32 service control manager API; a zero handle means the call failed.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManager", SetLastError = true)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenService", SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "QueryServiceStatus", SetLastError = true)]
        private static extern bool QueryServiceStatus(IntPtr hService, out SERVICE_STATUS lpServiceStatus);

        [DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);

        [DllImport("psapi.dll", EntryPoint = "EnumProcesses", SetLastError = true)]
        private static extern bool EnumProcesses([Out] uint[] lpidProcess, uint cb, out uint lpcbNeeded);

        [DllImport("kernel32.dll", EntryPoint = "OpenProcess", SetLastError = true)]
        private static extern IntPtr OpenProcess(ProcessAccessFlags processAccess, bool bInheritHandle, uint processId);

        [DllImport("psapi.dll", EntryPoint = "GetModuleBaseName", SetLastError = true)]
        private static extern int GetModuleBaseName(IntPtr hProcess, IntPtr hModule, [Out] StringBuilder lpBaseName, int nSize);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        public static bool ServiceRunning(string serviceName)
        {
            // A service counts as running if the service control manager reports it running, or if
            // some process has that name. Returns false only when neither check matches.
            return ServiceRunningAsService(serviceName) || ServiceRunningAsConsole(serviceName);
        }

        public static bool ServiceRunningAsService(string serviceName)
        {
            const uint SC_MANAGER_CONNECT = 0x0001;
            const uint SERVICE_QUERY_STATUS = 0x0004;

            // Null machine and database names select the local machine's default service database.
            // Connect access is enough to open a service for querying. If the manager can't be
            // opened, the service is reported as not running.
            IntPtr hSCManager = OpenSCManager(null, null, SC_MANAGER_CONNECT);
            if (hSCManager == IntPtr.Zero)
            {
                return false;
            }

            // An unknown service name and denied access both give a zero handle here, and both
            // report "not running". The manager handle is released before returning.
            IntPtr hService = OpenService(hSCManager, serviceName, SERVICE_QUERY_STATUS);
            if (hService == IntPtr.Zero)
            {
                CloseServiceHandle(hSCManager);
                return false;
            }

            SERVICE_STATUS serviceStatus = default(SERVICE_STATUS);
            bool running = false;
            if (QueryServiceStatus(hService, out serviceStatus))
            {
                // Only the running state counts. Start-pending and stop-pending report false.
                running = (serviceStatus.dwCurrentState == ServiceState.SERVICE_RUNNING);
            }

            // The service handle is closed before the manager handle it was opened through.
            CloseServiceHandle(hService);
            CloseServiceHandle(hSCManager);

            return running;
        }

        private static bool ServiceRunningAsConsole(string serviceName)
        {
            // Holds up to 1024 process IDs. If more processes exist, the list is cut off at the
            // buffer and the rest are not checked.
            uint[] processIds = new uint[1024]; // 4096 bytes.
            if (!EnumProcesses(processIds, (uint)(processIds.Length * sizeof(uint)), out var bytesReturned))
            {
                return false;
            }

            // bytesReturned is a byte count, so 400 bytes means 100 process IDs.
            int numProcesses = (int)(bytesReturned / sizeof(uint));
            for (int index = 0; index < numProcesses; index++)
            {
                // Processes that can't be opened with these rights return a zero handle and are
                // skipped.
                IntPtr hProcess = OpenProcess(ProcessAccessFlags.QueryLimitedInformation | ProcessAccessFlags.VirtualMemoryRead, false, processIds[index]);
                if (hProcess != IntPtr.Zero)
                {
                    try
                    {
                        StringBuilder processName = new StringBuilder(260);
                        // A zero module handle asks for the main executable's name. A result of 0
                        // means the call failed, and that process is skipped.
                        int result = GetModuleBaseName(hProcess, IntPtr.Zero, processName, processName.Capacity);
                        if (result > 0)
                        {
                            // Case-insensitive match with or without the extension, so "foo"
                            // matches "FOO.EXE".
                            if (string.Equals(processName.ToString(), serviceName, StringComparison.OrdinalIgnoreCase)
                            || (string.Equals(processName.ToString(), serviceName + ".exe", StringComparison.OrdinalIgnoreCase)))
                            {
                                return true;
                            }
                        }
                    }
                    catch { }
                    finally
                    {
                        // Also runs on the early return above, so the matching process's handle is
                        // closed too.
                        CloseHandle(hProcess);
                    }
                }
            }

            return false;
        }

        [Flags]
        private enum ProcessAccessFlags : uint
        {
            QueryLimitedInformation = 0x1000,
            VirtualMemoryRead = 0x0010,
        }

        private struct SERVICE_STATUS
        {
            public uint dwServiceType;
            public uint dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
        }

        private static class ServiceState
        {
            public const uint SERVICE_STOPPED = 0x00000001;
            public const uint SERVICE_START_PENDING = 0x00000002;
            public const uint SERVICE_STOP_PENDING = 0x00000003;
            public const uint SERVICE_RUNNING = 0x00000004;
        }
    }
}
