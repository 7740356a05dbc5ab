/*
 * Keeps the storage type selection in the registry as a hex string and reads it back through
 * Mapper.ParseStorageType. A license without the Server module forces Local regardless of the
 * stored value. Registry and parse failures also end in Local or false rather than an exception.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using ALVARIO.License;
using ALVARIO.Log;
using ALVARIO.Server.Shared.Enums;

namespace ALVARIO.Server.Shared
{
    internal class StorageClientConfig
    {
        private readonly ALVARIOEventLog eventLog;
        private readonly RegistryKey baseRegistryKey;

        /// <summary>
        /// Opens the base key read-only as the other settings classes do; a failure leaves
        /// baseRegistryKey null, and GetStorageType then returns Local.
        /// </summary>
        public StorageClientConfig()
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
        /// The license check runs before the stored value is read, so an unlicensed Server module
        /// yields Local whatever is stored. The subkey is opened first, so a missing key is logged
        /// even in that case. A stored value that does not parse also gives Local.
        /// </summary>
        public StorageTypes GetStorageType()
        {
            RegistryKey registryKey = this.GetRegistryKey();
            using(LicenseInfo licenseInfo = new LicenseInfo(false))
            {
                // If the Server module is not licensed
                if(!licenseInfo.GetModules().Contains("Server"))
                {
                    // Can't use a remote server so always return a local storage type.
                    return StorageTypes.Local;
                }
            }

            if (registryKey != null)
            {
                var temp = registryKey.GetValue("StorageType");
                if (temp != null)
                {
                    return Mapper.ParseStorageType(temp);
                }
            }

            return StorageTypes.Local;
        }

        public bool SetStorageType(StorageTypes storageType)
        {
            RegistryKey registryKey = this.GetRegistryKey(true);
            if (registryKey != null)
            {
                try
                {
                    // Convert.ToString with base 16 writes lowercase hex without a prefix, so a
                    // value of 10 is stored as "0xa", which ParseStorageType reads back as 10.
                    string value = "0x" + Convert.ToString((int)storageType, 16);

                    registryKey.SetValue("StorageType", value);
                    return true;
                }
                catch (Exception ex)
                {
                    this.eventLog?.LogEntry("Failed to save storage configuration (Type).\n" + ex, System.Diagnostics.EventLogEntryType.Error);

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null, after logging, when the subkey is absent or cannot be opened; callers
        /// treat that as Local or false.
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
