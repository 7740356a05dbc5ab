using Microsoft.Win32;
using ALVARIO.CredentialStorage.Resources;
using System;
using System.Net.NetworkInformation;

namespace ALVARIO.CredentialStorage
{
    /// <summary>
    /// Represents storage configuration.
    /// </summary>
    internal class Configuration
    {
        /// <summary>Define the root <see cref="RegistryKey"/>.</summary>
        public const RegistryHive REGISTRY_HIVE = RegistryHive.LocalMachine;
        /// <summary>Define the subpath to the software registry directory.</summary>
        public const string REGISTRY_ROOT_SUBKEY = "SOFTWARE";
        /// <summary>Define the subpath to the Braribex registry directory.</summary>
        public const string REGISTRY_BRARIBEX_SUBKEY = "Braribex";
        /// <summary>Define the subpath to the ALVARIO registry directory.</summary>
        public const string REGISTRY_ALVARIO_SUBKEY = "ALVARIO";
        /// <summary>Name of the sub-directory for local server storage databases.</summary>
        public const string REGISTRY_IDENTIFIERS_LOCAL_SUBKEY = "IdentifiersLocal";
        /// <summary>Name of the sub-directory for remote server storage databases.</summary>
        public const string REGISTRY_IDENTIFIERS_REMOTE_SUBKEY = "IdentifiersNetwork";
        /// <summary>Type of storage to use for local server storage.</summary>
        public const string REGISTRY_STORAGE_TYPE_KEY = "StorageType";
        /// <summary>Value indicating auto switch storage to local if remote is unavailable.</summary>
        public const string REGISTRY_STORAGE_AUTO_SWITCH_KEY = "StorageAutoSwitch";
        /// <summary>Value indicating auto save storage after every account change.</summary>
        public const string REGISTRY_STORAGE_AUTO_SAVE_KEY = "StorageAutoSave";
        /// <summary>Extension of the backup file (database file) for server storage.</summary>
        public const string BACKUP_SERVER_EXTENSION = "rsb";
        /// <summary>Extension of the backup file (database file) for client storage.</summary>
        public const string BACKUP_CLIENT_EXTENSION = "rib";
        
        /// <summary>
        /// The view follows the operating system, not the process. A 32-bit process on 64-bit
        /// Windows therefore still reads the 64-bit keys instead of the redirected WOW6432Node
        /// copy.
        /// </summary>
        public static RegistryView REGISTRY_VIEW {
            get => Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
        }
    }
}
