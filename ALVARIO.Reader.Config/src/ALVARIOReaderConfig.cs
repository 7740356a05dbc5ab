/*
 * Stores per-application device lists and fingerprint template formats as values under one
 * registry key, with the application type's numeric value in each value name. Every read and write
 * reopens that key through GetRegistryKey, starting from the base key that the constructor opens
 * once. If the base key could not be opened, every registry method returns false. When no value is
 * stored, a read falls back to the tables in Configuration and writes those defaults back, so a
 * read can also change the registry. The grouping getters and the device-update method are built
 * on the single-type read and save methods.
 */
using ALVARIO.Devices;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Log;
using ALVARIO.Reader.Shared;

using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ALVARIO.Reader.Config
{
    /// <summary>
    /// Each method reports failure through its return value rather than by throwing. The
    /// implementation logs caught exceptions to the event log.
    /// </summary>
    internal interface IRDXReaderConfig
    {
        bool Save(AppTypes appType, IList<IDeviceConfig> deviceConfigurations);
        bool SaveFingerprintTemplateFormat(AppTypes appType, FingerprintTemplateFormats fingerprintTemplateFormat);
        bool TryToGet(AppTypes appType, out IList<DeviceConfig> deviceConfigurations);
        bool TryToGetFingerprintTemplateFormat(AppTypes appType, out FingerprintTemplateFormats fingerprintTemplateFormat);
        IDictionary<IDeviceConfig, IList<AppTypes>> GetConfigurations();
        IDictionary<FingerprintTemplateFormats, IList<AppTypes>> GetFingerprintTemplateFormats();
        string AddExternalDevice(string productId, string host, int port);
        bool RemoveExternalDevice(string deviceID);
        bool TryToUpdateDefaultAppTypeDevices(AppTypes appType);
    }

    class ALVARIOReaderConfig : IRDXReaderConfig
    {
        private readonly ALVARIOEventLog eventLog;
        /// <summary>
        /// Opened read-only once and kept for the object's lifetime. It is null when any step of
        /// the path failed, and then GetRegistryKey returns null for every call.
        /// </summary>
        private readonly RegistryKey baseRegistryKey;

        public ALVARIOReaderConfig()
        {
            this.eventLog = new ALVARIOEventLog();
            // If the SOFTWARE subkey is missing, the chained OpenSubKey call throws on null and
            // the failure is logged. If only the last subkey is missing, the result is null and
            // nothing is logged.
            try { this.baseRegistryKey = RegistryKey.OpenBaseKey(Configuration.REGISTRY_HIVE, Configuration.REGISTRY_VIEW).OpenSubKey(Configuration.REGISTRY_ROOT_SUBKEY, false).OpenSubKey(Configuration.REGISTRY_BRARIBEX_SUBKEY, false); }
            catch (Exception _e) { this.baseRegistryKey = null; this.eventLog?.LogEntry("Failed to open registry.\n" + _e, EventLogEntryType.Error);  }
        }

        public bool Save(AppTypes appType, IList<IDeviceConfig> deviceConfigurations)
        {
            RegistryKey _registryKey = GetRegistryKey(writable: true);
            if (_registryKey != null)
            {
                try
                {
                    #region Save the configuration in the registry
                    string _valueName = GetRegistryValueName(Configuration.REGISTRY_APP_DEVICES_PREFIX, appType);
                    // A null list removes the stored value, so the next TryToGet falls back to the
                    // defaults again. The value is deleted only when it exists because DeleteValue
                    // throws on a missing name.
                    if (deviceConfigurations == null) { if (_registryKey.GetValue(_valueName) != null) _registryKey.DeleteValue(_valueName); }
                    else
                    {
                        // The list is stored as a JSON string; see DeviceConfigExtensions.
                        string _valueData = deviceConfigurations.SerializeConfig();
                        _registryKey.SetValue(_valueName, _valueData);
                    }
                    #endregion
                    return true;
                }
                catch (Exception _e) { this.eventLog?.LogEntry("Failed to save configuration (" + appType.ToString() + ").\n" + _e, EventLogEntryType.Error); }
                return false;
            }
            else return false;
        }

        public bool SaveFingerprintTemplateFormat(AppTypes appType, FingerprintTemplateFormats fingerprintTemplateFormat)
        {
            RegistryKey _registryKey = GetRegistryKey(writable: true);
            if (_registryKey != null)
            {
                try
                {
                    #region Save the configuration in the registry
                    string _valueName = GetRegistryValueName(Configuration.REGISTRY_APP_FINGERPRINT_TEMPLATE_PREFIX, appType);
                    // The format is stored as a lowercase hex string with a 0x prefix, so a format
                    // value of 26 becomes "0x1a". TryToGetFingerprintTemplateFormat reverses this.
                    string _valueData = "0x" + Convert.ToString((int)fingerprintTemplateFormat, 16);
                    _registryKey.SetValue(_valueName, _valueData);
                    #endregion
                    return true;
                }
                catch (Exception _e) { this.eventLog?.LogEntry("Failed to save fingerprint template format (" + appType.ToString() + ").\n" + _e, EventLogEntryType.Error); }
                return false;
            }
            else return false;
        }

        public bool TryToGet(AppTypes appType, out IList<DeviceConfig> deviceConfigurations)
        {
            // The out value is cleared first, so callers see null on every false return.
            deviceConfigurations = null;
            RegistryKey _key = GetRegistryKey();
            if (_key != null)
            {
                try
                {
                    string _name = GetRegistryValueName(Configuration.REGISTRY_APP_DEVICES_PREFIX, appType);
                    object _data = _key.GetValue(_name);
                    if (_data != null)
                    {
                        // The cast assumes the value was written as a string, as Save does.
                        deviceConfigurations = ((string)_data).DeserializeConfig();
                        return true;
                    }
                    else if (TryGetDefaultAppTypeDevices(appType, out IList<IDeviceConfig> _defaultDeviceConfigurations))
                    {
                        deviceConfigurations = new List<DeviceConfig>();
                        foreach (var _config in _defaultDeviceConfigurations) { deviceConfigurations.Add(new DeviceConfig(_config)); }
                        Save(appType, _defaultDeviceConfigurations);
                        return true;
                    }
                }
                catch (Exception _e) { this.eventLog?.LogEntry("Failed to get configuration (" + appType.ToString() + ").\n" + _e, EventLogEntryType.Error); return false; }
            }
            return false;
        }

        public bool TryToGetFingerprintTemplateFormat(AppTypes appType, out FingerprintTemplateFormats fingerprintTemplateFormat)
        {
            // 0 is the value callers receive on every false return.
            fingerprintTemplateFormat = (FingerprintTemplateFormats)0;
            RegistryKey _key = GetRegistryKey();
            if (_key != null)
            {
                try
                {
                    string _name = GetRegistryValueName(Configuration.REGISTRY_APP_FINGERPRINT_TEMPLATE_PREFIX, appType);
                    object _data = _key.GetValue(_name);
                    if (_data != null)
                    {
                        // Case is folded and the prefix is removed before parsing, so "0x1A" and
                        // "1a" both give 26. A value that fails to parse leaves the format at 0
                        // while the method still returns true.
                        try { fingerprintTemplateFormat = (FingerprintTemplateFormats)int.Parse(((string)_data).ToLower().Replace("0x", ""), System.Globalization.NumberStyles.HexNumber); }
                        catch { }
                        return true;
                    }
                    else if (TryGetDefaultAppTypeFingerprints(appType, out FingerprintTemplateFormats _fingerprintTemplateFormat))
                    {
                        fingerprintTemplateFormat = _fingerprintTemplateFormat;
                        SaveFingerprintTemplateFormat(appType, _fingerprintTemplateFormat);
                        return true;
                    }
                }
                catch (Exception _e) { this.eventLog?.LogEntry("Failed to get fingerpint template (" + appType.ToString() + ").\n" + _e, EventLogEntryType.Error); return false; }
            }
            return false;
        }

        /// <summary>
        /// Inverts the per-type lists into a map from device to app types. DeviceConfig equality is
        /// by DeviceID, so a device listed under two types becomes one key holding both types. None
        /// is skipped, and types with no stored list and no defaults are absent. Each TryToGet call
        /// may write defaults to the registry.
        /// </summary>
        public IDictionary<IDeviceConfig, IList<AppTypes>> GetConfigurations()
        {
            Dictionary<IDeviceConfig, IList<AppTypes>> _configurations = new Dictionary<IDeviceConfig, IList<AppTypes>>();
            foreach (AppTypes _appType in (AppTypes[])Enum.GetValues(typeof(AppTypes)))
            {
                if (_appType != AppTypes.None && TryToGet(_appType, out IList<DeviceConfig> _deviceConfigurations))
                {
                    foreach (var _deviceConfiguration in _deviceConfigurations)
                    {
                        if (_configurations.TryGetValue(_deviceConfiguration, out IList<AppTypes> _appTypes)) _appTypes.Add(_appType);
                        else _configurations.Add(_deviceConfiguration, new List<AppTypes>() { _appType });
                    }
                }
            }
            return _configurations;
        }

        /// <summary>
        /// Groups app types by their format value, in the same way GetConfigurations groups them by
        /// device. Types that report no format are left out.
        /// </summary>
        public IDictionary<FingerprintTemplateFormats, IList<AppTypes>> GetFingerprintTemplateFormats()
        {
            Dictionary<FingerprintTemplateFormats, IList<AppTypes>> _fingerprintTemplateFormats = new Dictionary<FingerprintTemplateFormats, IList<AppTypes>>();
            foreach (AppTypes _appType in (AppTypes[])Enum.GetValues(typeof(AppTypes)))
            {
                if (_appType != AppTypes.None && TryToGetFingerprintTemplateFormat(_appType, out FingerprintTemplateFormats _fingerprintTemplateFormat))
                {
                    if (_fingerprintTemplateFormats.TryGetValue(_fingerprintTemplateFormat, out IList<AppTypes> _appTypes)) _appTypes.Add(_appType);
                    else _fingerprintTemplateFormats.Add(_fingerprintTemplateFormat, new List<AppTypes>() { _appType });
                }
            }
            return _fingerprintTemplateFormats;
        }

        public string AddExternalDevice(string productId, string host, int port)
        {
            // Only product ID "0001" is handled. Any other ID returns null without a log entry.
            if (productId == "0001")
            {
                return ExternalDeviceUtils.AddTcpDevice(host, port);
            }
            else return null;
        }

        public bool RemoveExternalDevice(string deviceID)
        {
            return ExternalDeviceUtils.RemoveDevice(deviceID);
        }

        /// <summary>
        /// Opens the ALVARIO subkey again on every call. It returns null and logs when the key is
        /// missing or cannot be opened. Opening it writable needs write access to the local machine
        /// hive.
        /// </summary>
        private RegistryKey GetRegistryKey(bool writable = false)
        {
            RegistryKey _registryKey = null;
            if (baseRegistryKey != null) { try { _registryKey = baseRegistryKey.OpenSubKey(Configuration.REGISTRY_ALVARIO_SUBKEY, writable); if (_registryKey == null) eventLog?.LogEntry("Failed to open ALVARIO registry key.", EventLogEntryType.Error); } catch (Exception _e) { this.eventLog?.LogEntry("Failed to open ALVARIO registry key.\n" + _e, EventLogEntryType.Error); } }
            return _registryKey;
        }

        /// <summary>
        /// For example, the AppDevices prefix with a type whose underlying value is 2 gives the
        /// name "AppDevices2".
        /// </summary>
        private string GetRegistryValueName(string prefix, AppTypes appType) { return $"{prefix}{(byte)appType}"; }

        private bool TryGetDefaultAppTypeFingerprints(AppTypes appType, out FingerprintTemplateFormats fingerprintTemplateFormat)
        {
            return Configuration.DEFAULT_APP_TYPE_FINGERPRINT_TEMPLATES.TryGetValue(appType, out fingerprintTemplateFormat);
        }

        private bool TryGetDefaultAppTypeDevices(AppTypes appType, out IList<IDeviceConfig> deviceConfigurations)
        {
            deviceConfigurations = null;
            if (Configuration.DEFAULT_APP_TYPE_DEVICES.TryGetValue(appType, out IList<Devices.Enums.DeviceTypes> _deviceTypes))
            {
                // Defaults keep only the ID of each device that DeviceUtils finds for the listed
                // types. If no devices are found, the method still returns true with an empty
                // list, which TryToGet then saves.
                IList<IDeviceBase> _devices = DeviceUtils.GetDevices(_deviceTypes.ToArray());
                deviceConfigurations = new List<IDeviceConfig>();
                foreach (var _device in _devices)
                {
                    DeviceConfig _config = new DeviceConfig(_device.DeviceID.ToString());
                    deviceConfigurations.Add(_config);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Treats the stored AppTypes.None list as a snapshot of the PHI devices seen last time.
        /// Devices present now but missing from the snapshot are added to each default app type
        /// whose device-type list includes their type, and every changed list is saved. The
        /// snapshot is then replaced with all present devices. Returns true only when the list for
        /// the given appType gained a device.
        /// </summary>
        public bool TryToUpdateDefaultAppTypeDevices(AppTypes appType)
        {
            bool updatedAppType = false;
            // Nothing happens unless a None list is already stored: the defaults table, as
            // initialised, has no None entry, so TryToGet cannot supply one.
            if (TryToGet(AppTypes.None, out IList<DeviceConfig> devicesConfigurations))
            {
                IList<IDeviceBase> presentDevices = DeviceUtils.GetDevices(Devices.Enums.DeviceTypes.PHI);
                // New devices are the present devices whose ID, compared as a string, is not in
                // the snapshot.
                IList<IDeviceBase> newDevices = presentDevices.Where(x => !devicesConfigurations.Where(z => z.DeviceID == x.DeviceID.ToString()).Any()).ToList();
                // For example, with snapshot {A} and present {A, B}, where B is of type VIDEO, B
                // joins the Passport, Main, CredentialWeb and PassportWeb lists where it is
                // missing, and the snapshot becomes {A, B}. Removed devices leave the snapshot
                // only when a new device also appears, because the rewrite happens inside this
                // branch.
                if (newDevices.Count > 0)
                {
                    foreach (var appTypeDeviceConfigsKVP in Configuration.DEFAULT_APP_TYPE_DEVICES)
                    {
                        if (Configuration.DEFAULT_APP_TYPE_DEVICES.TryGetValue(appTypeDeviceConfigsKVP.Key, out IList<Devices.Enums.DeviceTypes> _deviceTypes))
                        {
                            bool currentAppTypeUpdated = false;
                            // For a type with no stored list, this read first seeds and saves
                            // defaults from the devices present now. Those defaults may already
                            // contain the new device, so the duplicate check below skips it.
                            if (TryToGet(appTypeDeviceConfigsKVP.Key, out IList<DeviceConfig> _currentDeviceConfigs))
                            {
                                foreach (IDeviceBase newDevice in newDevices)
                                    if (_deviceTypes.Contains(newDevice.DeviceType) && !_currentDeviceConfigs.Where(x => x.DeviceID == newDevice.DeviceID.ToString()).Any())
                                    {
                                        _currentDeviceConfigs.Add(new DeviceConfig(newDevice.DeviceID.ToString()));
                                        currentAppTypeUpdated = true;
                                    }
                                if (currentAppTypeUpdated)
                                {
                                    Save(appTypeDeviceConfigsKVP.Key, _currentDeviceConfigs.Select(x => (IDeviceConfig)x).ToList());
                                    currentAppTypeUpdated = true;
                                }
                            }
                            if (appType == appTypeDeviceConfigsKVP.Key && currentAppTypeUpdated) updatedAppType = true;
                        }
                    }
                    List<IDeviceConfig> noneConfigs = new List<IDeviceConfig>();
                    foreach (IDeviceBase device in presentDevices)
                    {
                        DeviceConfig _config = new DeviceConfig(device.DeviceID.ToString());
                        noneConfigs.Add(_config);
                    }
                    // The rewritten snapshot holds every device that the PHI query returned this
                    // time.
                    Save(AppTypes.None, noneConfigs);
                }
            }
            return updatedAppType;
        }
    }
}
