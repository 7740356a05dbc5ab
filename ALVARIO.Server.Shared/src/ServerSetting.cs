/*
 * Reads and writes server-side settings as values in one registry subkey under HKLM: several
 * string settings, including two hash strings, and one DWORD flag. The constructor opens a
 * read-only base key once, and each accessor reopens the subkey, with write access only for
 * setters. Getters return null or false when anything is missing, and setters log failures and
 * return false instead of throwing.
 */
using System;
using Microsoft.Win32;
using ALVARIO.Log;

namespace ALVARIO.Server.Shared
{
    internal class ServerSetting
    {
        private readonly ALVARIOEventLog eventLog;
        /// <summary>
        /// Read-only handle opened once; null after a failed open, in which case the getters return
        /// null or false and the setters return false.
        /// </summary>
        private readonly RegistryKey baseRegistryKey;

        /// <summary>
        /// OpenSubKey yields null for a missing key, so an absent last key leaves the field null
        /// without logging, while an absent SOFTWARE key throws on the chained call and is logged.
        /// </summary>
        public ServerSetting()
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
        /// Returned as the stored string; callers must parse the port themselves.
        /// </summary>
        public string GetServerPort()
        {
            RegistryKey registryKey = this.GetRegistryKey();
            if (registryKey != null)
            {
                var temp = registryKey.GetValue("ServerPort");
                if (temp != null)
                {
                    return (string)temp;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the port as text, so a non-numeric value is accepted here and only fails when a
        /// caller parses it.
        /// </summary>
        public bool SetServerPort(string port)
        {
            RegistryKey registryKey = this.GetRegistryKey(true);
            if (registryKey != null)
            {
                try
                {
                    registryKey.SetValue("ServerPort", port);
                    return true;
                }
                catch (Exception ex)
                {
                    this.eventLog?.LogEntry("Failed to save server setting (Port).\n" + ex, System.Diagnostics.EventLogEntryType.Error);

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Null when the value or the subkey is missing; an empty string is returned as stored.
        /// </summary>
        public string GetServerDomain()
        {
            RegistryKey registryKey = this.GetRegistryKey();
            if (registryKey != null)
            {
                var temp = registryKey.GetValue("ServerDomain");
                if (temp != null)
                {
                    return (string)temp;
                }
            }

            return null;
        }

        /// <summary>
        /// False when the subkey cannot be opened for writing or SetValue throws; the exception
        /// goes to the event log.
        /// </summary>
        public bool SetServerDomain(string domain)
        {
            RegistryKey registryKey = this.GetRegistryKey(true);
            if (registryKey != null)
            {
                try
                {
                    registryKey.SetValue("ServerDomain", domain);
                    return true;
                }
                catch (Exception ex)
                {
                    this.eventLog?.LogEntry("Failed to save server setting (Domain).\n" + ex, System.Diagnostics.EventLogEntryType.Error);

                    return false;
                }
            }

            return false;
        }


        /// <summary>
        /// Returns the stored text unchanged; no hashing or comparison happens in this class.
        /// </summary>
        public string GetServerMasterPasswordHash()
        {
            RegistryKey registryKey = this.GetRegistryKey();
            if (registryKey != null)
            {
                var temp = registryKey.GetValue("ServerMpHash");
                if (temp != null)
                {
                    return (string)temp;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false when the ALVARIO key cannot be opened for writing, for example without
        /// administrator rights.
        /// </summary>
        public bool SetServerMasterPasswordHash(string hash)
        {
            RegistryKey registryKey = this.GetRegistryKey(true);
            if (registryKey != null)
            {
                try
                {
                    // The hash is stored exactly as passed in, as a registry string.
                    registryKey.SetValue("ServerMpHash", hash);
                    return true;
                }
                catch (Exception ex)
                {
                    this.eventLog?.LogEntry("Failed to save server setting (Master password hash).\n" + ex, System.Diagnostics.EventLogEntryType.Error);

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Follows the same read pattern under its own value name; null when unset.
        /// </summary>
        public string GetServerWindowsUserAccountHash()
        {
            RegistryKey registryKey = this.GetRegistryKey();
            if (registryKey != null)
            {
                var temp = registryKey.GetValue("ServerWuaHash");
                if (temp != null)
                {
                    return (string)temp;
                }
            }

            return null;
        }

        public bool SetServerWindowsUserAccountHash(string hash)
        {
            RegistryKey registryKey = this.GetRegistryKey(true);
            if (registryKey != null)
            {
                try
                {
                    registryKey.SetValue("ServerWuaHash", hash);
                    return true;
                }
                catch (Exception ex)
                {
                    this.eventLog?.LogEntry("Failed to save server setting (Windows user account hash).\n" + ex, System.Diagnostics.EventLogEntryType.Error);

                    return false;
                }
            }

            return false;
        }


        /// <summary>
        /// Expects a DWORD; only 1 counts as true, so a missing value or 0 gives false.
        /// </summary>
        public bool GetServerIgnoreDomain()
        {
            RegistryKey registryKey = this.GetRegistryKey();
            if (registryKey != null)
            {
                var temp = registryKey.GetValue("ServerIgnoreDomain");
                if (temp != null)
                {
                    return ((int)temp) == 1;
                }
            }

            return false;
        }

        /// <summary>
        /// The parameter named disabled is the value written: true stores 1, false stores 0, and
        /// the default writes 1.
        /// </summary>
        public bool SetServerIgnoreDomain(bool disabled = true)
        {
            RegistryKey registryKey = this.GetRegistryKey(true);
            if (registryKey != null)
            {
                try
                {
                    registryKey.SetValue("ServerIgnoreDomain", disabled ? 1 : 0);
                    return true;
                }
                catch (Exception ex)
                {
                    this.eventLog?.LogEntry("Failed to save storage configuration (IgnoreDomain).\n" + ex, System.Diagnostics.EventLogEntryType.Error);

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Called on every access; a missing ALVARIO key is logged and null is returned.
        /// </summary>
        private RegistryKey GetRegistryKey(bool writable = false)
        {
            RegistryKey registryKey = null;
            if (this.baseRegistryKey != null)
            {
                try
                {
                    // Opening with writable true fails without enough rights; the exception is
                    // caught below and null is returned, which the setters turn into false.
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
