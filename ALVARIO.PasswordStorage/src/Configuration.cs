/*
 * Holds fixed settings: where in the local-machine registry the storage keeps its data, and the
 * file extension for exported backups.
 */
using System;

namespace ALVARIO.PasswordStorage
{
    using Microsoft.Win32;

    class Configuration
    {
        public const RegistryHive REGISTRY_HIVE = RegistryHive.LocalMachine;

        public static RegistryView REGISTRY_VIEW
        {
            get
            {
                // Picks the registry view matching the OS, so a 32-bit process on a 64-bit system
                // still reaches the native 64-bit keys instead of the redirected ones.
                return Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            }
        }

        public const String REGISTRY_ROOT_SUBKEY = @"SOFTWARE";

        public const String REGISTRY_BRARIBEX_SUBKEY = @"Braribex";

        public const String REGISTRY_ALVARIO_SUBKEY = @"ALVARIO";

        public const String REGISTRY_PASSWORDS_LOCAL_SUBKEY = @"PasswordsLocal";

        public const String REGISTRY_PASSWORDS_REMOTE_SUBKEY = @"PasswordsNetwork";

        public const String REGISTRY_PASSWORDS_SERVER_SUBKEY = @"PasswordsServer";

        /// <summary>
        /// Written without a leading dot.
        /// </summary>
        public const string EXPORT_EXTENSION = "rpb";
    }
}
