/*
 * Stores and reads per-client license records in the local machine registry, with one subkey per
 * HardwareInfo string under the Licenses subkey of the key named by REGISTRY_ALVARIO_SUBKEY. The
 * constructor opens the parent key once, and GetRegistryKey opens the application subkey from it
 * on every call. Each record holds a string stamp, a 1/0 DWORD flag, a string hash and a QWORD of
 * UTC ticks. The readers map these back onto ClientLicenseModel and leave a property at its
 * default when its value is missing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using ALVARIO.Log;
using ALVARIO.Server.Shared.Models;

namespace ALVARIO.Server.Shared
{
    internal class ClientLicenses
    {
        private readonly ALVARIOEventLog eventLog;
        private readonly RegistryKey baseRegistryKey;

        public ClientLicenses()
        {
            eventLog = new ALVARIOEventLog();

            try
            {
                var lm = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW);
                // If the second-level subkey is absent, OpenSubKey returns null without throwing,
                // so baseRegistryKey is null and nothing is logged; only an exception reaches the
                // catch.
                baseRegistryKey = lm.OpenSubKey("SOFTWARE", false).OpenSubKey("Braribex", false);
            }
            catch (Exception exception)
            {
                baseRegistryKey = null;
                eventLog?.LogEntry($"Failed to open registry.\n{exception}", System.Diagnostics.EventLogEntryType.Error);
            }
        }


        /// <summary>
        /// Returns false instead of throwing on any failure. This includes a null key from
        /// GetRegistryKey and a null HardwareStamp or LicenseCodeHash, which SetValue rejects.
        /// </summary>
        public bool UpdateLicense(ClientLicenseModel model)
        {
            try
            {
                // CreateSubKey opens the Licenses key and the per-client key when they exist and
                // creates them otherwise, so the first report for a new HardwareInfo and later
                // updates take the same path.
                var licensesKey = GetRegistryKey(true).CreateSubKey(Configuration.REGISTRY_CLIENT_LICENSES, true);
                var hardwareInfotKey = licensesKey.CreateSubKey(model.HardwareInfo, true);

                // stating 'last alive'

                if (model.LastAliveReport != null)
                {
                    // Stored as UTC ticks in a QWORD so the readers can rebuild it with
                    // DateTimeKind.Utc; for example, a local 12:00 at UTC+2 is saved as the ticks
                    // of 10:00 UTC. A null LastAliveReport leaves any earlier stored value in
                    // place.
                    hardwareInfotKey.SetValue(Configuration.REGISTRY_CLIENT_LICENSES_LAST_ALIVE_REPORT_KEY, ((DateTime)model.LastAliveReport).ToUniversalTime().Ticks, RegistryValueKind.QWord);
                }

                hardwareInfotKey.SetValue(Configuration.REGISTRY_CLIENT_LICENSES_HW_STAMP_KEY, model.HardwareStamp);
                // Saved as a DWORD 1 or 0; the readers cast it back to int and treat only 1 as
                // active.
                hardwareInfotKey.SetValue(Configuration.REGISTRY_CLIENT_LICENSES_ACTIVE_LICENSE_KEY, model.ActiveLicense ? 1 : 0);
                hardwareInfotKey.SetValue(Configuration.REGISTRY_CLIENT_LICENSES_LICENSE_CODE_HASH_KEY, model.LicenseCodeHash);
                return true;
            }
            catch{}

            return false;
        }

        public IList<ClientLicenseModel> GetLicenses()
        {
            var licenses = new List<ClientLicenseModel>();

            var alvarioRegistryKey = this.GetRegistryKey();
            if (alvarioRegistryKey != null)
            {
                var licensesKey = alvarioRegistryKey.OpenSubKey(Configuration.REGISTRY_CLIENT_LICENSES, false);
                if (licensesKey != null)
                {
                    // Each subkey name is the HardwareInfo the record was written under, so it is
                    // copied into the model rather than read from a value.
                    var hardwareInfos = licensesKey.GetSubKeyNames();
                    foreach (var hardwareInfo in hardwareInfos)
                    {
                        var license = new ClientLicenseModel();
                        license.HardwareInfo = hardwareInfo;

                        var hardwareInfoKey = licensesKey.OpenSubKey(hardwareInfo, false);
                        var hardwareStampVal = hardwareInfoKey.GetValue(Configuration.REGISTRY_CLIENT_LICENSES_HW_STAMP_KEY);
                        var activeLicenseVal = hardwareInfoKey.GetValue(Configuration.REGISTRY_CLIENT_LICENSES_ACTIVE_LICENSE_KEY);
                        var licenseCodeHashVal = hardwareInfoKey.GetValue(Configuration.REGISTRY_CLIENT_LICENSES_LICENSE_CODE_HASH_KEY);
                        var lastAliveReportVal = hardwareInfoKey.GetValue(Configuration.REGISTRY_CLIENT_LICENSES_LAST_ALIVE_REPORT_KEY);

                        if (hardwareStampVal != null)
                            license.HardwareStamp = (string) hardwareStampVal;

                        if (activeLicenseVal != null)
                            license.ActiveLicense = (int) activeLicenseVal == 1;

                        if (licenseCodeHashVal != null)
                            license.LicenseCodeHash = (string)licenseCodeHashVal;

                        if (lastAliveReportVal != null)
                            license.LastAliveReport = new DateTime((long)lastAliveReportVal, DateTimeKind.Utc);

                        licenses.Add(license);
                    }
                }
            }
            // Empty when the application key or the Licenses subkey does not exist.
            return licenses;
        }

        /// <summary>
        /// Returns null when any key on the path down to the hardwareInfo subkey is absent, so null
        /// means there is no record rather than an empty one.
        /// </summary>
        public ClientLicenseModel GetLicense(string hardwareInfo)
        {
            ClientLicenseModel license = null;
            var alvarioRegistryKey = GetRegistryKey();
            if (alvarioRegistryKey != null)
            {
                var licensesKey = alvarioRegistryKey.OpenSubKey(Configuration.REGISTRY_CLIENT_LICENSES, false);
                if (licensesKey != null)
                {
                    var hardwareInfoKey = licensesKey.OpenSubKey(hardwareInfo, false);
                    if (hardwareInfoKey != null)
                    {
                        license = new ClientLicenseModel();
                        license.HardwareInfo = hardwareInfo;
                        var hardwareStampVal = hardwareInfoKey.GetValue(Configuration.REGISTRY_CLIENT_LICENSES_HW_STAMP_KEY);
                        var activeLicenseVal = hardwareInfoKey.GetValue(Configuration.REGISTRY_CLIENT_LICENSES_ACTIVE_LICENSE_KEY);
                        var licenseCodeHashVal = hardwareInfoKey.GetValue(Configuration.REGISTRY_CLIENT_LICENSES_LICENSE_CODE_HASH_KEY);
                        var lastAliveReportVal = hardwareInfoKey.GetValue(Configuration.REGISTRY_CLIENT_LICENSES_LAST_ALIVE_REPORT_KEY);
                        
                        if (hardwareStampVal != null)
                            license.HardwareStamp = (string) hardwareStampVal;

                        if (activeLicenseVal != null)
                            license.ActiveLicense = (int) activeLicenseVal == 1;

                        if (licenseCodeHashVal != null)
                            license.LicenseCodeHash = (string)licenseCodeHashVal;

                        if (lastAliveReportVal != null)
                            license.LastAliveReport = new DateTime((long) lastAliveReportVal, DateTimeKind.Utc);
                    }
                }
            }
            return license;
        }

        private RegistryKey GetRegistryKey(bool writable = false)
        {
            RegistryKey alvarioRegistryKey = null;
            if (baseRegistryKey != null)
            {
                try
                {
                    // Opened on every call so the caller can choose read-only or writable access;
                    // a missing subkey yields null and an error log entry.
                    alvarioRegistryKey = baseRegistryKey.OpenSubKey(Configuration.REGISTRY_ALVARIO_SUBKEY, writable);
                    if (alvarioRegistryKey == null)
                        eventLog?.LogEntry("Failed to open ALVARIO registry key.\n", System.Diagnostics.EventLogEntryType.Error);
                }
                catch (Exception exception)
                {
                    eventLog?.LogEntry($"Failed to open {Configuration.REGISTRY_ALVARIO_SUBKEY} registry key.\n{exception}", System.Diagnostics.EventLogEntryType.Error);
                }
            }

            return alvarioRegistryKey;
        }
    }
}
