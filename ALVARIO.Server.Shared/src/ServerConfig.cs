/*
 * Wraps registry access for the client's connection settings. The constructor opens a read-only
 * base key once, and each getter or setter reopens the subkey through GetRegistryKey, asking for
 * write access only when setting or removing. ServerComm reads GetStorageHost and GetStoragePort
 * to choose its endpoint. Failures to open or write are sent to the event log, and setters report
 * them through their bool result.
 */
using System;
using ALVARIO.Log;
using Microsoft.Win32;

namespace ALVARIO.Server.Shared
{
    /// <summary>
    /// Reads and writes connection settings under HKLM SOFTWARE\Braribex\ALVARIO. Getters return null
    /// or false whenever the key or value is absent.
    /// </summary>
    internal class ServerConfig
    {
        private readonly ALVARIOEventLog eventLog;
        /// <summary>
        /// Opened once by the constructor as a read-only handle. It is null after a failed open,
        /// which makes the getters return null or false and the setters return false.
        /// </summary>
        private readonly RegistryKey baseRegistryKey;

        /// <summary>
        /// OpenSubKey returns null for a missing key. A missing last key therefore leaves the field
        /// null without a log entry, while a missing SOFTWARE key makes the chained call throw, and
        /// that exception is logged.
        /// </summary>
        public ServerConfig()
        {
            this.eventLog = new ALVARIOEventLog();

            try
            {
                this.baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW)
                    .OpenSubKey("SOFTWARE", false)
                    .OpenSubKey("Braribex", false);
            }
            catch (Exception ex)
            {
                this.baseRegistryKey = null;

                this.eventLog?.LogEntry("Failed to open registry.\n" + ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Expects a string value and returns it exactly as stored, without parsing; null when the
        /// value or the subkey is absent.
        /// </summary>
        public string GetAlvarioServer()
        {
            RegistryKey registryKey = this.GetRegistryKey();
            if (registryKey != null)
            {
                var temp = registryKey.GetValue("AlvarioServer");
                if (temp != null)
                {
                    return (string)temp;
                }
            }

            return null;
        }

        /// <summary>
        /// Needs write access to the subkey. The existence check avoids the ArgumentException that
        /// DeleteValue throws for a missing value, so removing twice is harmless.
        /// </summary>
        public void RemoveAlvarioServer()
        {
            RegistryKey registryKey = this.GetRegistryKey(true);
            if (registryKey != null && registryKey.GetValue("AlvarioServer") != null)
            {
                registryKey.DeleteValue("AlvarioServer");
            }
        }

        public string GetStorageHost()
        {
            RegistryKey registryKey = this.GetRegistryKey();
            if (registryKey != null)
            {
                var temp = registryKey.GetValue("AlvarioServerHost");
                if (temp != null)
                {
                    return (string)temp;
                }
            }

            return null;
        }

        /// <summary>
        /// Stores the host as a registry string, which GetStorageHost reads back with a string
        /// cast. False means the key could not be opened for writing or the write threw and was
        /// logged.
        /// </summary>
        public bool SetStorageHost(string host)
        {
            RegistryKey registryKey = this.GetRegistryKey(true);
            if (registryKey != null)
            {
                try
                {
                    registryKey.SetValue("AlvarioServerHost", host);
                    return true;
                }
                catch (Exception ex)
                {
                    this.eventLog?.LogEntry("Failed to save storage configuration (Host).\n" + ex, System.Diagnostics.EventLogEntryType.Error);

                    return false;
                }
            }

            return false;
        }

        public string GetStoragePort()
        {
            RegistryKey registryKey = this.GetRegistryKey();
            if (registryKey != null)
            {
                var temp = registryKey.GetValue("AlvarioServerPort");
                if (temp != null)
                {
                    return (string)temp;
                }
            }

            return null;
        }

        /// <summary>
        /// The port is stored as text, not as a number, so ServerComm parses it and uses its
        /// default when parsing fails, for example for "abc".
        /// </summary>
        public bool SetStoragePort(string port)
        {
            RegistryKey registryKey = this.GetRegistryKey(true);
            if (registryKey != null)
            {
                try
                {
                    registryKey.SetValue("AlvarioServerPort", port);
                    return true;
                }
                catch (Exception ex)
                {
                    this.eventLog?.LogEntry("Failed to save storage configuration (Port).\n" + ex, System.Diagnostics.EventLogEntryType.Error);

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Expects a DWORD as written by SetServerLicensingDisabled; only 1 means true, so 0, 2 or
        /// a missing value all give false.
        /// </summary>
        public bool GetServerLicensingDisabled()
        {
            RegistryKey registryKey = this.GetRegistryKey();
            if (registryKey != null)
            {
                var temp = registryKey.GetValue("DisabledServerLicensing");
                if (temp != null)
                {
                    return ((int)temp) == 1;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes 1 or 0 as an int, which the registry stores as a DWORD; calling without an
        /// argument writes 1.
        /// </summary>
        public bool SetServerLicensingDisabled(bool disabled = true)
        {
            RegistryKey registryKey = this.GetRegistryKey(true);
            if (registryKey != null)
            {
                try
                {
                    registryKey.SetValue("DisabledServerLicensing", disabled ? 1 : 0);
                    return true;
                }
                catch (Exception ex)
                {
                    this.eventLog?.LogEntry("Failed to save storage configuration (ServerLicensingDisabled).\n" + ex, System.Diagnostics.EventLogEntryType.Error);

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Reopens the subkey on every call, with write access only when asked. It returns null
        /// when the base key is missing, when the subkey is absent, or when opening fails, for
        /// instance for lack of write rights under HKLM, and it logs the last two cases.
        /// </summary>
        private RegistryKey GetRegistryKey(bool writable = false)
        {
            RegistryKey registryKey = null;
            if (this.baseRegistryKey != null)
            {
                try
                {
                    registryKey = this.baseRegistryKey.OpenSubKey("ALVARIO", writable);
                    if (registryKey == null)
                    {
                        this.eventLog?.LogEntry("Failed to open ALVARIO registry key.\n", System.Diagnostics.EventLogEntryType.Error);
                    }
                }
                catch (Exception ex)
                {
                    this.eventLog?.LogEntry("Failed to open ALVARIO registry key.\n" + ex, System.Diagnostics.EventLogEntryType.Error);
                }
            }

            return registryKey;
        }
    }
}
