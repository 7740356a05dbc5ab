/*
 * Keeps login-related settings in the local machine registry under a Settings subkey of the key
 * named by REGISTRY_ALVARIO_SUBKEY. Global values sit directly on Settings, while each user (keyed
 * by the credential identity's ToString) and each machine name gets its own subkey. Save methods
 * compare each value with what is stored, write only the differences, and keep an Updated tick
 * stamp, setting it on the passed model the first time something changes. Read methods rebuild the
 * models from the same values with zero, empty or -1 defaults. Every public method traps
 * exceptions and reports failure as false, null or -1 instead of throwing.
 */
using System;
using Microsoft.Win32;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Log;
using ALVARIO.Server.Shared.Models;

namespace ALVARIO.Server.Shared
{
    /// <summary>
    /// Class that exposes an interface for accessing local Registry where data is stored in Client Mode
    /// </summary>
    internal class ClientSetting
    {
        private readonly ALVARIOEventLog eventLog;
        /// <summary>
        /// Set once by the constructor and afterwards only checked for null, because GetRegistryKey
        /// reopens the full path on each call.
        /// </summary>
        private readonly RegistryKey baseRegistryKey;
        
        public ClientSetting()
        {
            eventLog = new ALVARIOEventLog();

            try
            {
                var lm = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW);
                // A missing second-level subkey makes OpenSubKey return null without an exception.
                // That leaves baseRegistryKey null and unlogged, and every later lookup then
                // yields nothing.
                baseRegistryKey = lm.OpenSubKey("SOFTWARE", false).OpenSubKey("Braribex", false);
            }
            catch (Exception exception)
            {
                baseRegistryKey = null;
                eventLog?.LogEntry($"Failed to open registry.\n{exception}", System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Mutates model.Updated when it stamps a first change, so the caller sees the timestamp
        /// that was stored. Any failure, including a null credentialIdentity or a null key from
        /// GetRegistryKey, is caught and returned as false.
        /// </summary>
        public bool SaveUserSettings(IRDXCredentialIdentity credentialIdentity, SettingsUserModel model)
        {
            try
            {
                var settingsKey = GetRegistryKey(true);
                var settingsSubKey = settingsKey.CreateSubKey(Configuration.REGISTRY_SETTINGS, true);
                // The user's subkey is named by credentialIdentity.ToString(), so readers must use
                // the same string form to find it. CreateSubKey creates Settings and the user key
                // on the first save.
                var alvarioUser = settingsSubKey.CreateSubKey(credentialIdentity.ToString(), true);

                var isModified = false;
                // Flags are DWORDs 1 or 0, and a missing value reads as 0, so saving false for a
                // fresh user key writes nothing and leaves isModified false.
                if ((int)alvarioUser.GetValue(Configuration.REGISTRY_SETTINGS_USER_AutoSignoutUse, 0) != (model.AutoSignout?1:0))
                {
                    alvarioUser.SetValue(Configuration.REGISTRY_SETTINGS_USER_AutoSignoutUse, model.AutoSignout ? 1 : 0);
                    isModified = true;
                }
                if ((int) alvarioUser.GetValue(Configuration.REGISTRY_SETTINGS_USER_FullSignoutUse, 0) != (model.FullSignout ? 1 : 0))
                {
                    alvarioUser.SetValue(Configuration.REGISTRY_SETTINGS_USER_FullSignoutUse, model.FullSignout ? 1 : 0);
                    isModified = true;
                }
                if ((int) alvarioUser.GetValue(Configuration.REGISTRY_SETTINGS_USER_PinUse, 0) != (model.PinUse ? 1 : 0))
                {
                    alvarioUser.SetValue(Configuration.REGISTRY_SETTINGS_USER_PinUse, model.PinUse ? 1 : 0);
                    isModified = true;
                }
                // A null PinHash never equals the stored string, which is at least empty. It is
                // therefore rewritten as empty on every save and counts as a change; the ?? is
                // needed because SetValue rejects null.
                if ((string)alvarioUser.GetValue(Configuration.REGISTRY_SETTINGS_USER_PinHash, string.Empty) != model.PinHash)
                {
                    alvarioUser.SetValue(Configuration.REGISTRY_SETTINGS_USER_PinHash, model.PinHash ?? string.Empty);
                    isModified = true;
                }
                if ((string)alvarioUser.GetValue(Configuration.REGISTRY_SETTINGS_USER_OnLoginCmd, string.Empty) != model.OnLoginCmd)
                {
                    alvarioUser.SetValue(Configuration.REGISTRY_SETTINGS_USER_OnLoginCmd, model.OnLoginCmd ?? string.Empty);
                    isModified = true;
                }

                // if user settings changed and is a first update - set timestamp
                if (isModified && model.Updated == 0)
                    model.Updated = DateTime.UtcNow.Ticks;

                // update timestamp
                if ((long)alvarioUser.GetValue(Configuration.REGISTRY_SETTINGS_Updated, 0L) != model.Updated)
                    alvarioUser.SetValue(Configuration.REGISTRY_SETTINGS_Updated, model.Updated, RegistryValueKind.QWord);
                return true;
            }
            catch{}

            return false;
        }

        public bool SaveGlobalSettings(SettingsGlobalModel model)
        {
            try
            {
                var settingsKey = GetRegistryKey(true);
                // Global values are stored directly on the Settings key, beside the per-user and
                // per-machine subkeys, so the value names they share with the user settings do not
                // collide.
                var settingsSubKey = settingsKey.CreateSubKey(Configuration.REGISTRY_SETTINGS, true);

                var isModified = false;
                if ((int)settingsSubKey.GetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_AutoSignoutUse, 0) != (model.AutoSignout ? 1 : 0))
                {
                    settingsSubKey.SetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_AutoSignoutUse, model.AutoSignout ? 1 : 0);
                    isModified = true;
                }
                
                if ((int)settingsSubKey.GetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_FullSignoutUse, 0) != (model.FullSignout ? 1 : 0))
                {
                    settingsSubKey.SetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_FullSignoutUse, model.FullSignout ? 1 : 0);
                    isModified = true;
                }

                if ((int)settingsSubKey.GetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_PinUse, 0) != (model.PinUse ? 1 : 0))
                {
                    settingsSubKey.SetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_PinUse, model.PinUse ? 1 : 0);
                    isModified = true;
                }

                if ((string)settingsSubKey.GetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_OnLoginCmd, string.Empty) != model.OnLoginCmd)
                {
                    settingsSubKey.SetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_OnLoginCmd, model.OnLoginCmd ?? string.Empty);
                    isModified = true;
                }

                // if global settings changing and is a first modification - set timestamp
                if (isModified && model.Updated == 0)
                    model.Updated = DateTime.UtcNow.Ticks;

                if ((long)settingsSubKey.GetValue(Configuration.REGISTRY_SETTINGS_Updated, 0L) != model.Updated)
                    settingsSubKey.SetValue(Configuration.REGISTRY_SETTINGS_Updated, model.Updated, RegistryValueKind.QWord);

                return true;
            }
            catch{}
            return false;
        }

        public bool SaveMachineSettings(string machineName, SettingsMachineModel model)
        {
            try
            {
                var settingsKey = GetRegistryKey(true);
                var settingsSubKey = settingsKey.CreateSubKey(Configuration.REGISTRY_SETTINGS, true);
                // The machine subkey sits under Settings beside the user subkeys and is named
                // exactly by machineName.
                var machine = settingsSubKey.CreateSubKey(machineName, true);

                var isModified = false;
                if ((int)machine.GetValue(Configuration.REGISTRY_SETTINGS_MACHINE_FutureProperty, 0) != (model.FutureProperty ? 1 : 0))
                {
                    machine.SetValue(Configuration.REGISTRY_SETTINGS_MACHINE_FutureProperty, model.FutureProperty ? 1 : 0);
                    isModified = true;
                }
                
                // if local machine settings changing and is a first modification - set timestamp
                if(isModified && model.Updated == 0)
                    model.Updated = DateTime.UtcNow.Ticks;
                
                if ((long)machine.GetValue(Configuration.REGISTRY_SETTINGS_Updated, 0L) != model.Updated)
                    machine.SetValue(Configuration.REGISTRY_SETTINGS_Updated, model.Updated, RegistryValueKind.QWord);

                return true;
            }
            catch{}

            return false;
        }

        /// <summary>
        /// Returns null for a null identity or on any exception, such as a value stored with an
        /// unexpected kind breaking a cast. When a key on the path is absent, it returns a model
        /// with untouched defaults instead.
        /// </summary>
        public SettingsUserModel GetUserSettings(IRDXCredentialIdentity credentialIdentity)
        {
            if(credentialIdentity == null)
                return null;

            try
            {
                var model = new SettingsUserModel();
                var alvarioRegistryKey = GetRegistryKey();
                if(alvarioRegistryKey != null)
                {
                    var settingsKey = alvarioRegistryKey.OpenSubKey(Configuration.REGISTRY_SETTINGS, false);
                    if(settingsKey != null)
                    {
                        var userSettings = settingsKey.OpenSubKey(credentialIdentity.ToString(), false);
                        if(userSettings != null)
                        {
                            model.AutoSignout = (int)userSettings.GetValue(Configuration.REGISTRY_SETTINGS_USER_AutoSignoutUse, 0) == 1;
                            model.FullSignout = (int)userSettings.GetValue(Configuration.REGISTRY_SETTINGS_USER_FullSignoutUse, 0) == 1;
                            model.PinUse = (int)userSettings.GetValue(Configuration.REGISTRY_SETTINGS_USER_PinUse, 0) == 1;
                            // The string defaults keep these non-null for a user key that lacks
                            // the values.
                            model.PinHash = (string)userSettings.GetValue(Configuration.REGISTRY_SETTINGS_USER_PinHash, string.Empty);
                            model.OnLoginCmd = (string)userSettings.GetValue(Configuration.REGISTRY_SETTINGS_USER_OnLoginCmd, string.Empty);
                            // Updated was written as a QWORD, so GetValue returns a long, and the
                            // 0L default keeps the cast valid when the value is absent.
                            model.Updated = (long)userSettings.GetValue(Configuration.REGISTRY_SETTINGS_Updated, 0L);
                        }
                    }
                }
                return model;
            }
            catch{}

            return null;
        }

        /// <summary>
        /// A missing Settings key gives a model with defaults; only an exception gives null.
        /// </summary>
        public SettingsGlobalModel GetGlobalSettings()
        {
            try
            {
                var model = new SettingsGlobalModel();
                var alvarioRegistryKey = GetRegistryKey();
                if (alvarioRegistryKey != null)
                {
                    var settingsKey = alvarioRegistryKey.OpenSubKey(Configuration.REGISTRY_SETTINGS, false);
                    if (settingsKey != null)
                    {
                        model.AutoSignout = (int)settingsKey.GetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_AutoSignoutUse, 0) == 1;
                        model.FullSignout = (int)settingsKey.GetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_FullSignoutUse, 0) == 1;
                        model.PinUse = (int)settingsKey.GetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_PinUse, 0) == 1;
                        model.OnLoginCmd = (string)settingsKey.GetValue(Configuration.REGISTRY_SETTINGS_GLOBAL_OnLoginCmd, string.Empty);
                        model.Updated = (long)settingsKey.GetValue(Configuration.REGISTRY_SETTINGS_Updated, 0L);
                    }
                }
                return model;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns null for a null or empty name or on an exception, and a default model when no
        /// subkey exists for machineName.
        /// </summary>
        public SettingsMachineModel GetMachineSettings(string machineName)
        {
            if (string.IsNullOrEmpty(machineName))
                return null;

            try
            {
                var model = new SettingsMachineModel();
                var alvarioRegistryKey = GetRegistryKey();
                if (alvarioRegistryKey != null)
                {
                    var settingsKey = alvarioRegistryKey.OpenSubKey(Configuration.REGISTRY_SETTINGS, false);
                    if (settingsKey != null)
                    {
                        var machineSettings = settingsKey.OpenSubKey(machineName, false);
                        if(machineSettings != null)
                        {
                            model.FutureProperty = (int)machineSettings.GetValue(Configuration.REGISTRY_SETTINGS_MACHINE_FutureProperty, 0) == 1;
                            model.Updated = (long)machineSettings.GetValue(Configuration.REGISTRY_SETTINGS_Updated, 0L);
                        }
                    }
                }
                return model;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// -1 stands for "no stamp" in every case where none can be read: a null identity, absent
        /// keys, an absent value or an exception.
        /// </summary>
        public long GetLastSyncStamp(IRDXCredentialIdentity credentialIdentity)
        {
            if (credentialIdentity == null)
                return -1;

            try
            {
                var alvarioRegistryKey = GetRegistryKey();
                if (alvarioRegistryKey != null)
                {
                    var settingsKey = alvarioRegistryKey.OpenSubKey(Configuration.REGISTRY_SETTINGS, false);
                    if (settingsKey != null)
                    {
                        var userSettings = settingsKey.OpenSubKey(credentialIdentity.ToString(), false);
                        if(userSettings != null)
                            return (long)userSettings.GetValue(Configuration.REGISTRY_STORAGE_LAST_SYNC_KEY, -1L);
                    }
                }
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// Shares the per-user subkey with SaveUserSettings but never touches its Updated stamp,
        /// and skips the write when the stored stamp already matches.
        /// </summary>
        public bool SetLastSyncStamp(IRDXCredentialIdentity credentialIdentity, long lastSyncStamp)
        {
            try
            {
                var settingsKey = GetRegistryKey(true);
                var settingsSubKey = settingsKey.CreateSubKey(Configuration.REGISTRY_SETTINGS, true);
                var alvarioUser = settingsSubKey.CreateSubKey(credentialIdentity.ToString(), true);
                if ((long)alvarioUser.GetValue(Configuration.REGISTRY_STORAGE_LAST_SYNC_KEY, -1L) != lastSyncStamp)
                    alvarioUser.SetValue(Configuration.REGISTRY_STORAGE_LAST_SYNC_KEY, lastSyncStamp, RegistryValueKind.QWord);
                return true;
            }
            catch{}

            return false;
        }

        private RegistryKey GetRegistryKey(bool writable = false)
        {
            // Returns null, after logging, when the parent key was never opened or the application
            // subkey cannot be opened. Callers that write then fail inside their try and return
            // false.
            RegistryKey alvarioRegistryKey = null;
            if (baseRegistryKey != null)
            {
                try
                {
                    // Opened afresh: on Mono, disposing another handle of the Braribex key drops the kept one.
                    alvarioRegistryKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW)
                        .OpenSubKey("SOFTWARE", false).OpenSubKey("Braribex", false).OpenSubKey(Configuration.REGISTRY_ALVARIO_SUBKEY, writable);
                    if (alvarioRegistryKey == null)
                        eventLog?.LogEntry("Failed to open ALVARIO registry key.\n", System.Diagnostics.EventLogEntryType.Error);
                }
                catch (Exception exception)
                {
                    eventLog?.LogEntry($"Failed to open ALVARIO registry key.\n{exception}", System.Diagnostics.EventLogEntryType.Error);
                }
            }

            return alvarioRegistryKey;
        }
    }
}
