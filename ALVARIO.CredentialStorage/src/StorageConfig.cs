using Microsoft.Win32;
using ALVARIO.CredentialStorage.Resources;
using ALVARIO.Log;
using System;
using System.Diagnostics;

namespace ALVARIO.CredentialStorage
{
    /// <summary>
    /// Represents storage configuration.
    /// </summary>
    internal class StorageConfig
    {
        private readonly ALVARIOEventLog eventLog;
        /// <summary>Root key for the Braribex registry directory.</summary>
        private readonly RegistryKey baseRegistryKey;

        /// <summary>
        /// Initialize a new instance of <see cref="StorageConfig"/> class.
        /// </summary>
        public StorageConfig()
        {
            eventLog = new ALVARIOEventLog();
            try
            {
                // Opened read-only. If SOFTWARE\Braribex is missing, OpenSubKey returns null and
                // the next call in the chain throws. The catch then leaves baseRegistryKey null,
                // and every getter and setter reports false.
                baseRegistryKey = RegistryKey.OpenBaseKey(Configuration.REGISTRY_HIVE, Configuration.REGISTRY_VIEW).OpenSubKey(Configuration.REGISTRY_ROOT_SUBKEY, false).OpenSubKey(Configuration.REGISTRY_BRARIBEX_SUBKEY, false);
            }
            catch (Exception ex)
            {
                baseRegistryKey = null;
                eventLog?.LogEntry(Errors.ErrorRegistryRead + ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Returns true when the value is absent. It returns false when the key cannot be opened or
        /// the stored value is not an int.
        /// </summary>
        public bool GetStorageAutoSwitch()
        {
            RegistryKey alvarioKey = GetRegistryKey();
            if (alvarioKey != null)
            {
                object switchValue = alvarioKey.GetValue(Configuration.REGISTRY_STORAGE_AUTO_SWITCH_KEY);
                if (switchValue != null)
                {
                    try
                    {
                        // Only exactly 1 counts as enabled. Any other integer disables the switch.
                        return ((int)switchValue) == 1;
                    }
                    catch { }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stores 1 or 0. This needs write access to the machine hive, and failures are logged and
        /// return false.
        /// </summary>
        public bool SetStorageAutoSwitch(bool autoSwitch)
        {
            RegistryKey alvarioKey = GetRegistryKey(true);
            if (alvarioKey != null)
            {
                try
                {
                    alvarioKey.SetValue(Configuration.REGISTRY_STORAGE_AUTO_SWITCH_KEY, autoSwitch ? 1 : 0);
                    return true;
                }
                catch (Exception ex)
                {
                    eventLog?.LogEntry(Errors.ErrorRegistryWrite + ex, EventLogEntryType.Error);
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the value is absent. It returns false when the key cannot be opened or
        /// the stored value is not an int.
        /// </summary>
        public bool GetStorageAutoSave()
        {
            RegistryKey alvarioKey = GetRegistryKey();
            if (alvarioKey != null)
            {
                object saveValue = alvarioKey.GetValue(Configuration.REGISTRY_STORAGE_AUTO_SAVE_KEY);
                if (saveValue != null)
                {
                    try
                    {
                        // Only exactly 1 counts as enabled. Any other integer disables autosave.
                        return ((int)saveValue) == 1;
                    }
                    catch { }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stores 1 or 0. This needs write access to the machine hive, and failures are logged and
        /// return false.
        /// </summary>
        public bool SetStorageAutoSave(bool autoSave)
        {
            RegistryKey alvarioKey = GetRegistryKey(true);
            if (alvarioKey != null)
            {
                try
                {
                    alvarioKey.SetValue(Configuration.REGISTRY_STORAGE_AUTO_SAVE_KEY, autoSave ? 1 : 0);
                    return true;
                }
                catch (Exception ex)
                {
                    eventLog?.LogEntry(Errors.ErrorRegistryWrite + ex, EventLogEntryType.Error);
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Gets a subkey (ALVARIO) under Braribex from <see cref="baseRegistryKey"/> field.
        /// </summary>
        /// <returns><see cref="RegistryKey"/> if successful; <see langword="null"/> otherwise.</returns>
        private RegistryKey GetRegistryKey(bool writable = false)
        {
            RegistryKey alvarioKey = null;
            if (baseRegistryKey != null)
            {
                try
                {
                    // Opened for writing only when requested, so readers do not need write rights.
                    // A missing ALVARIO key returns null and logs the event.
                    alvarioKey = baseRegistryKey.OpenSubKey(Configuration.REGISTRY_ALVARIO_SUBKEY, writable);
                    if (alvarioKey == null)
                    {
                        eventLog?.LogEntry(Errors.ErrorRegistryRead, EventLogEntryType.Error);
                    }
                }
                catch (Exception ex)
                {
                    eventLog?.LogEntry(Errors.ErrorRegistryRead + "\n" + ex.ToString(), EventLogEntryType.Error);
                }
            }
            return alvarioKey;
        }
    }
}
