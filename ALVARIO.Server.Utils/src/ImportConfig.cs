/*
 * Stores and reads the last-run time of each import source (CSV, AD, ADS, DB) as UTC tick counts
 * in QWORD registry values under an ALVARIO subkey below SOFTWARE in the local-machine hive. The
 * constructor opens the base key once, read-only. Each get or set reopens the ALVARIO subkey,
 * read-only for gets and writable for sets. Every failure is swallowed, so getters return null and
 * setters do nothing.
 */
using Microsoft.Win32;
using ALVARIO.Server.Shared;
using System;

namespace ALVARIO.Server.Utils {
    internal class ImportConfig {
        public const string IMPORT_OPTIONS_FILENAME = "ImportOptions.xml";
        public const string IMPORT_CONFIG_FILENAME = "ImportConfig.xml";

        private readonly RegistryKey baseRegistryKey;

        public ImportConfig() {
            try {
                // If either OpenSubKey returns null, the chained call throws, and the catch leaves
                // the base key null.
                this.baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW).OpenSubKey("SOFTWARE", false).OpenSubKey("Braribex", false);
            }
            catch (Exception) {
                this.baseRegistryKey = null;
            }
        }

        private DateTime? GetLastRun(string regKey) {
            var key = this.GetRegistryKey();
            if (key != null) {
                try {
                    Object val = key.GetValue(regKey);
                    if (val != null) {
                        // A value that is not a long, such as a DWORD, fails the cast and yields
                        // null through the catch.
                        return new DateTime((long)val, DateTimeKind.Utc);
                    }
                }
                catch {
                }
            }
            return null;
        }

        private void SetLastRun(string regKey, DateTime lastRun) {
            var key = this.GetRegistryKey(true);
            if (key != null) {
                try {
                    // Converting to UTC first keeps the stored ticks consistent with the Utc kind
                    // GetLastRun assigns; an Unspecified time is treated as local.
                    key.SetValue(regKey, lastRun.ToUniversalTime().Ticks, RegistryValueKind.QWord);
                }
                catch {

                }
            }
        }

        public DateTime? GetLastRunCsv() {
            return this.GetLastRun("ImportScheduleLastRunCsv");
        }

        public DateTime? GetLastRunAd() {
            return this.GetLastRun("ImportScheduleLastRunAd");
        }

        public DateTime? GetLastRunAds() {
            return this.GetLastRun("ImportScheduleLastRunAds");
        }

        public DateTime? GetLastRunDb() {
            return this.GetLastRun("ImportScheduleLastRunDb");
        }

        public void SetLastRunCsv(DateTime lastRun) {
            this.SetLastRun("ImportScheduleLastRunCsv", lastRun);
        }

        public void SetLastRunAd(DateTime lastRun) {
            this.SetLastRun("ImportScheduleLastRunAd", lastRun);
        }

        public void SetLastRunAds(DateTime lastRun) {
            this.SetLastRun("ImportScheduleLastRunAds", lastRun);
        }

        public void SetLastRunDb(DateTime lastRun) {
            this.SetLastRun("ImportScheduleLastRunDb", lastRun);
        }

        private RegistryKey GetRegistryKey(bool writable = false) {
            RegistryKey key = null;
            if (this.baseRegistryKey != null) {
                try {
                    // Returns null when the subkey is absent, which callers treat as unavailable.
                    key = this.baseRegistryKey.OpenSubKey("ALVARIO", writable);
                }
                catch (Exception) {
                }
            }
            return key;
        }
    }
}
