using System.Collections.Generic;

using Microsoft.Win32;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Holds the registry location of the settings, the readers allowed to sign out, and the
    /// firmware name lookup.
    /// </summary>
    internal class Configuration
    {
        //
        // Registry.
        //
        /// <summary>
        /// RegistryHive under where the RDDriver configuration/registry settings exist.
        /// </summary>
        public const RegistryHive REGISTRY_HIVE = RegistryHive.LocalMachine;

        /// <summary>
        /// RegistryView under the RDrive configuration/registry settings exist.
        /// </summary>
        public static RegistryView REGISTRY_VIEW => System.Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;

        /// <summary>
        /// RegistryHive subkey under where Braribex keys can be found.
        /// </summary>
        public const string REGISTRY_ROOT_SUBKEY = @"SOFTWARE";

        /// <summary>
        /// Registry subkey where Braribex registry keys can be found.
        /// <see cref="REGISTRY_ROOT_SUBKEY"/>
        /// </summary>
        public const string REGISTRY_BRARIBEX_SUBKEY = @"Braribex";

        /// <summary>
        /// Registry subkey where ALVARIO registry keys can be found.
        /// <see cref="REGISTRY_BRARIBEX_SUBKEY"/>
        /// </summary>
        public const string REGISTRY_ALVARIO_SUBKEY = @"ALVARIO";

        /// <summary>
        /// Subkey and value names read for network-attached readers; each one needs host, port and
        /// connected values.
        /// </summary>
        public const string REGISTRY_EXTERNAL_DEVICES = @"ExternalDevices";

        public const string REGISTRY_EXTERNAL_DEVICE_TCP_HOST = @"Host";

        public const string REGISTRY_EXTERNAL_DEVICE_TCP_PORT = @"Port";

        public const string REGISTRY_EXTERNAL_DEVICE_TCP_CONNECTED = @"Connected";

        /// <summary>
        /// Readers that support the SignOut functionality.
        /// </summary>
        public static readonly IList<DeviceTypes> SIGNOUT_SUPPORT_READERS = new List<DeviceTypes>()
        {
            DeviceTypes.AXAGON,
            DeviceTypes.DELL_KB813,
            DeviceTypes.OMNIKEY_5422,
            DeviceTypes.OMNIKEY_3121,
            DeviceTypes.GEMALTO_CT30,
            DeviceTypes.AKASA,
            DeviceTypes.GENERIC,
            DeviceTypes.RD3,
            DeviceTypes.RD5
        };

        /// <summary>
        /// Firmware links.
        /// </summary>
        public static readonly IDictionary<string, string> FIRMWARE_LINKS = new Dictionary<string, string>() {
            { "RH5MC", "RD5Mv2 (RD5MC/RH5MC)" },
            { "RD5MC", "RD5Mv2 (RD5MC/RH5MC)" },
            { "CTA05", "CTA05" },
            { "ERD5FM", "ERD5FM" },
            { "ERD5FB", "ERD5FB" },
            { "RRD5", "RRD5v2 (GT800)" },
            { "RD5M", "RD5Mv2 (RD5MC/RH5MC)" }
        };
    }
}
