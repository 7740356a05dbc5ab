/*
 * Holds the shared constants for registry locations and value names, the UDP discovery exchange,
 * client-side server settings, scheduler stamps and a few limits, so that readers and writers
 * agree on the same names. Only REGISTRY_VIEW is computed, and it is recomputed on each access.
 */
using Microsoft.Win32;

using System;

namespace ALVARIO.Server.Shared
{
    internal class Configuration
    {
        #region registry

        public const RegistryHive REGISTRY_HIVE = RegistryHive.LocalMachine;
        public static RegistryView REGISTRY_VIEW
        {
            get
            {
                // On a 64-bit OS the 64-bit view makes a 32-bit process read and write the same
                // keys a 64-bit process does, instead of the redirected 32-bit ones.
                return Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            }
        }

        public const string REGISTRY_ROOT_SUBKEY = "SOFTWARE";
        public const string REGISTRY_BRARIBEX_SUBKEY = "Braribex";
        public const string REGISTRY_ALVARIO_SUBKEY = "ALVARIO";
        public const string REGISTRY_ALVARIO_SERVER_PORT_KEY = "ServerPort";
        public const string REGISTRY_ALVARIO_SERVER_DOMAIN_KEY = "ServerDomain";
        public const string REGISTRY_ALVARIO_SERVER_MASTER_PASSWORD_HASH_KEY = "ServerMpHash";
        public const string REGISTRY_ALVARIO_SERVER_WINDOWS_USER_ACCOUNT_HASH_KEY = "ServerWuaHash";

        #endregion

        #region discovery service

        /// <summary>
        /// DiscoveryServer falls back to this port when the stored server port is missing or not an
        /// integer.
        /// </summary>
        public const int DEFAULT_SERVER_PORT = 8090;
        /// <summary>
        /// Servers listen on this port; clients bind DISCOVERY_SERVICE_PORT_CLIENT, broadcast here,
        /// and receive the reply at their sending endpoint.
        /// </summary>
        public const int DISCOVERY_SERVICE_PORT_SERVER = 8888;
        public const int DISCOVERY_SERVICE_PORT_CLIENT = 8889;
        /// <summary>
        /// A received datagram is accepted only if it begins, by ordinal comparison, with the other
        /// side's string.
        /// </summary>
        public const string DISCOVERY_SERVICE_DATAGRAM_SERVER = "ALVARIO.Server";
        public const string DISCOVERY_SERVICE_DATAGRAM_CLIENT = "ALVARIO.Client";
        /// <summary>
        /// Due time in milliseconds of the client's one-shot timer; if it passes without a valid
        /// reply, the callback receives null.
        /// </summary>
        public const int DISCOVERY_SERVICE_TIMEOUT = 10000; // 10 sec

        #endregion

        #region auto-login service - client settings

        public const string REGISTRY_ALVARIO_SERVER_KEY  ="AlvarioServer";

        public const string REGISTRY_SERVER_HOST_KEY ="AlvarioServerHost";

        public const string REGISTRY_SERVER_PORT_KEY ="AlvarioServerPort";

        public const string REGISTRY_DISABLE_SERVER_LICENSING_KEY = "DisabledServerLicensing";

        public const string REGISTRY_SERVER_IGNORE_DOMAIN_KEY = "ServerIgnoreDomain";
        #endregion

        #region Stored licenses

        public const string REGISTRY_CLIENT_LICENSES = "Licenses";
        public const string REGISTRY_CLIENT_LICENSES_HW_STAMP_KEY = "HwStamp";
        public const string REGISTRY_CLIENT_LICENSES_LAST_ALIVE_REPORT_KEY = "LastAliveReport";
        public const string REGISTRY_CLIENT_LICENSES_ACTIVE_LICENSE_KEY = "ActiveLicense";
        public const string REGISTRY_CLIENT_LICENSES_LICENSE_CODE_HASH_KEY = "LicenseCodeHash";

        #endregion

        #region Settings

        public const string REGISTRY_SETTINGS = "Settings";
        /// <summary>
        /// Present on the Settings key and on each user and machine subkey as a QWORD of UTC ticks,
        /// read as 0 when absent.
        /// </summary>
        public const string REGISTRY_SETTINGS_Updated = "Updated";

        /// <summary>
        /// The global and user names are the same strings but live on different keys: Settings
        /// itself for global values, the user subkey for user values.
        /// </summary>
        public const string REGISTRY_SETTINGS_GLOBAL_AutoSignoutUse = "AutoSignoutUse";
        public const string REGISTRY_SETTINGS_GLOBAL_FullSignoutUse = "FullSignoutUse";
        public const string REGISTRY_SETTINGS_GLOBAL_PinUse = "PinUse";
        public const string REGISTRY_SETTINGS_GLOBAL_OnLoginCmd = "OnLoginCmd";

        public const string REGISTRY_SETTINGS_USER_AutoSignoutUse = "AutoSignoutUse";
        public const string REGISTRY_SETTINGS_USER_FullSignoutUse = "FullSignoutUse";
        public const string REGISTRY_SETTINGS_USER_AutoSignoutSet = "AutoSignoutSet";
        public const string REGISTRY_SETTINGS_USER_PinUse = "PinUse";
        public const string REGISTRY_SETTINGS_USER_PinHash = "PinHash";
        public const string REGISTRY_SETTINGS_USER_OnLoginCmd = "OnLoginCmd";

        public const string REGISTRY_SETTINGS_MACHINE_FutureProperty = "FutureProperty";

        #endregion


        #region Scheduler

        public const string REGISTRY_SCHEDULE_CSV_LAST_RUN = "ImportScheduleLastRunCsv";
        public const string REGISTRY_SCHEDULE_AD_LAST_RUN  = "ImportScheduleLastRunAd";
        public const string REGISTRY_SCHEDULE_ADS_LAST_RUN = "ImportScheduleLastRunAds";
        public const string REGISTRY_SCHEDULE_DB_LAST_RUN  = "ImportScheduleLastRunDb";

        #endregion

        #region storage

        public const string REGISTRY_STORAGE_TYPE_KEY = "StorageType";

        /// <summary>
        /// Written per user under Settings as a QWORD; the reader returns -1 when it is absent.
        /// </summary>
        public const string REGISTRY_STORAGE_LAST_SYNC_KEY = "StorageLastSync";

        #endregion

        #region aux constants

        public const int SERVER_PING_TIMEOUT = 2000;
        public const int PIN_MIN_LEN = 4;

        #endregion
    }
}
