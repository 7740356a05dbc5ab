/*
 * Holds the registry location, the value-name prefixes and the default tables that
 * ALVARIOReaderConfig reads. The registry constants form the path LocalMachine\SOFTWARE, followed
 * by the REGISTRY_BRARIBEX_SUBKEY and REGISTRY_ALVARIO_SUBKEY subkeys. Under that path, each value
 * is named by a prefix plus an app type number. The default tables are consulted only when no
 * value is stored for an app type. The device table also decides which new devices
 * TryToUpdateDefaultAppTypeDevices adds to each type.
 */
using Microsoft.Win32;
using ALVARIO.Devices.Enums;
using ALVARIO.Reader.Shared;
using System;
using System.Collections.Generic;

namespace ALVARIO.Reader.Config
{
    class Configuration
    {
        public const RegistryHive REGISTRY_HIVE = RegistryHive.LocalMachine;
        public const string REGISTRY_ROOT_SUBKEY = @"SOFTWARE";
        public const string REGISTRY_BRARIBEX_SUBKEY = @"Braribex";
        public const string REGISTRY_ALVARIO_SUBKEY = @"ALVARIO";
        public const string REGISTRY_APP_DEVICES_PREFIX = @"AppDevices";
        public const string REGISTRY_APP_FINGERPRINT_TEMPLATE_PREFIX = @"AppFingerprintTemplateFormat";

        /// <summary>
        /// Chooses the 64-bit view on a 64-bit OS, so a 32-bit process reads and writes the same
        /// keys as a 64-bit one instead of the redirected 32-bit branch. On a 32-bit OS only the
        /// 32-bit view exists.
        /// </summary>
        public static RegistryView REGISTRY_VIEW { get => Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32; }

        /// <summary>
        /// Maps each app type to the device types it may use. Passport and PassportWeb share one
        /// list, and Main and CredentialWeb share a longer one. Types absent here, None among them,
        /// get no default device list, so their TryToGet fails until a list is saved.
        /// </summary>
        public static readonly IDictionary<AppTypes, IList<DeviceTypes>> DEFAULT_APP_TYPE_DEVICES = new Dictionary<AppTypes, IList<DeviceTypes>>() {
            {
                AppTypes.Passport,
                new List<DeviceTypes>() {
                    DeviceTypes.VIDEO,
                    DeviceTypes.BARCODE,
                    DeviceTypes.PASSPORT,
                    DeviceTypes.TCP_VIDEO,
                    DeviceTypes.TCP_PASSPORT,
                    DeviceTypes.TCP_BARCODE,
                    DeviceTypes.TCP_DOCUMENT_SCANNER,
                    DeviceTypes.TCP_SMART_AUTHENTICATION
                }
            },
            {
                AppTypes.Main,
                new List<DeviceTypes>() {
                    DeviceTypes.VIDEO,
                    DeviceTypes.SCANNER,
                    DeviceTypes.PRINTER,
                    DeviceTypes.RFID,
                    DeviceTypes.BARCODE,
                    DeviceTypes.PASSPORT,
                    DeviceTypes.TCP_VIDEO,
                    DeviceTypes.TCP_PASSPORT,
                    DeviceTypes.TCP_BARCODE,
                    DeviceTypes.TCP_DOCUMENT_SCANNER,
                    DeviceTypes.CHIP,
                    DeviceTypes.TCP_SIGNATURE_TABLET,
                    DeviceTypes.TCP_SMART_AUTHENTICATION,
                    DeviceTypes.TCP_FINGERPRINT,
                    DeviceTypes.TCP_SIGNATURE_TABLET_V2,
                    DeviceTypes.LCD,
                    DeviceTypes.HUB1_SIGNATURE
                }
            },
            {
                AppTypes.CredentialWeb,
                new List<DeviceTypes>() {
                    DeviceTypes.VIDEO,
                    DeviceTypes.SCANNER,
                    DeviceTypes.PRINTER,
                    DeviceTypes.RFID,
                    DeviceTypes.BARCODE,
                    DeviceTypes.PASSPORT,
                    DeviceTypes.TCP_VIDEO,
                    DeviceTypes.TCP_PASSPORT,
                    DeviceTypes.TCP_BARCODE,
                    DeviceTypes.TCP_DOCUMENT_SCANNER,
                    DeviceTypes.CHIP,
                    DeviceTypes.TCP_SIGNATURE_TABLET,
                    DeviceTypes.TCP_SMART_AUTHENTICATION,
                    DeviceTypes.TCP_FINGERPRINT,
                    DeviceTypes.TCP_SIGNATURE_TABLET_V2,
                    DeviceTypes.LCD,
                    DeviceTypes.HUB1_SIGNATURE
                }
            },
            {
                AppTypes.PassportWeb,
                new List<DeviceTypes>() {
                    DeviceTypes.VIDEO,
                    DeviceTypes.BARCODE,
                    DeviceTypes.PASSPORT,
                    DeviceTypes.TCP_VIDEO,
                    DeviceTypes.TCP_PASSPORT,
                    DeviceTypes.TCP_BARCODE,
                    DeviceTypes.TCP_DOCUMENT_SCANNER,
                    DeviceTypes.TCP_SMART_AUTHENTICATION
                }
            }
        };

        /// <summary>
        /// Only MELRODOR has a default format. Every other application type reports no format until
        /// one is saved.
        /// </summary>
        public static readonly IDictionary<AppTypes, FingerprintTemplateFormats> DEFAULT_APP_TYPE_FINGERPRINT_TEMPLATES = new Dictionary<AppTypes, FingerprintTemplateFormats>() {
            {
                AppTypes.MELRODOR,
                FingerprintTemplateFormats.MELRODOR
            }
        };
    }
}
