using System;
using System.Collections.Generic;

using Microsoft.Win32;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Network readers added by hand. Each one is a numbered subkey of
    /// SOFTWARE\Braribex\ALVARIO\ExternalDevices holding its host, port and connected (enabled)
    /// values; its device ID is EXTERNAL\\VID_0000&amp;PID_0001\\&lt;number&gt;.
    /// </summary>
    internal static class ExternalDeviceUtils
    {
        private const string DEVICE_ENUMERATOR = "EXTERNAL";

        /// <summary>
        /// IDs of every registered network reader; empty when there are none or the key cannot be
        /// read.
        /// </summary>
        public static IList<string> GetDeviceIDs()
        {
            var result = new List<string>();
            try
            {
                using (var devicesKey = OpenExternalDevicesKey(false))
                {
                    if (devicesKey != null)
                    {
                        foreach (string instance in devicesKey.GetSubKeyNames())
                        {
                            result.Add(GetDeviceID(instance));
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Registers a TCP reader at host:port, enabled, under the next free number (numbers of
        /// removed readers are not given out again). Returns its device ID, or null on failure.
        /// </summary>
        public static string AddTcpDevice(string host, int port)
        {
            try
            {
                using (var devicesKey = OpenExternalDevicesKey(true))
                {
                    if (devicesKey == null)
                    {
                        return null;
                    }

                    int number = 0;
                    foreach (string instance in devicesKey.GetSubKeyNames())
                    {
                        if (int.TryParse(instance, out int existing) && existing > number)
                        {
                            number = existing;
                        }
                    }
                    number++;

                    using (var deviceKey = devicesKey.CreateSubKey(number.ToString()))
                    {
                        deviceKey.SetValue(Configuration.REGISTRY_EXTERNAL_DEVICE_TCP_HOST, host, RegistryValueKind.String);
                        deviceKey.SetValue(Configuration.REGISTRY_EXTERNAL_DEVICE_TCP_PORT, port, RegistryValueKind.DWord);
                        deviceKey.SetValue(Configuration.REGISTRY_EXTERNAL_DEVICE_TCP_CONNECTED, 1, RegistryValueKind.DWord);
                    }
                    return GetDeviceID(number.ToString());
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the reader's entry; false when the ID is not a registered network reader.
        /// </summary>
        public static bool RemoveDevice(string deviceID)
        {
            try
            {
                var identity = new DeviceIdentity(deviceID);
                if (!IsExternalProduct(identity))
                {
                    return false;
                }
                using (var devicesKey = OpenExternalDevicesKey(true))
                {
                    using (var deviceKey = devicesKey?.OpenSubKey(identity.SerialNumber, false))
                    {
                        if (deviceKey == null)
                        {
                            return false;
                        }
                    }
                    devicesKey.DeleteSubKeyTree(identity.SerialNumber);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// "host:port" of a registered reader, or null.
        /// </summary>
        internal static string GetPortName(DeviceIdentity deviceID)
        {
            try
            {
                using (var deviceKey = OpenDeviceKey(deviceID))
                {
                    if (deviceKey != null)
                    {
                        return string.Format("{0}:{1}",
                            deviceKey.GetValue(Configuration.REGISTRY_EXTERNAL_DEVICE_TCP_HOST),
                            deviceKey.GetValue(Configuration.REGISTRY_EXTERNAL_DEVICE_TCP_PORT));
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// True while the reader's entry exists with a nonzero connected value.
        /// </summary>
        internal static bool IsConnected(DeviceIdentity deviceID)
        {
            try
            {
                using (var deviceKey = OpenDeviceKey(deviceID))
                {
                    return deviceKey != null && Convert.ToInt32(deviceKey.GetValue(Configuration.REGISTRY_EXTERNAL_DEVICE_TCP_CONNECTED, 0)) != 0;
                }
            }
            catch
            {
                return false;
            }
        }

        private static string GetDeviceID(string instance)
        {
            return DEVICE_ENUMERATOR + @"\\" + new ProductIdentity("VID_" + DeviceRD3B_TCP.DEVICE_VENDOR_ID, "PID_" + DeviceRD3B_TCP.DEVICE_PRODUCT_ID).ToString() + @"\\" + instance;
        }

        private static bool IsExternalProduct(DeviceIdentity deviceID)
        {
            return deviceID.Product.Equals(new ProductIdentity("VID_" + DeviceRD3B_TCP.DEVICE_VENDOR_ID, "PID_" + DeviceRD3B_TCP.DEVICE_PRODUCT_ID));
        }

        private static RegistryKey OpenDeviceKey(DeviceIdentity deviceID)
        {
            if (!IsExternalProduct(deviceID))
            {
                return null;
            }
            using (var devicesKey = OpenExternalDevicesKey(false))
            {
                return devicesKey?.OpenSubKey(deviceID.SerialNumber, false);
            }
        }

        /// <summary>
        /// The ExternalDevices key under the ALVARIO key; created when opened for writing. Null
        /// when the ALVARIO key is missing.
        /// </summary>
        private static RegistryKey OpenExternalDevicesKey(bool writable)
        {
            using (var alvarioKey = RegistryKey.OpenBaseKey(Configuration.REGISTRY_HIVE, Configuration.REGISTRY_VIEW)
                .OpenSubKey(Configuration.REGISTRY_ROOT_SUBKEY, false)?
                .OpenSubKey(Configuration.REGISTRY_BRARIBEX_SUBKEY, false)?
                .OpenSubKey(Configuration.REGISTRY_ALVARIO_SUBKEY, writable))
            {
                if (alvarioKey == null)
                {
                    return null;
                }
                return writable
                    ? alvarioKey.CreateSubKey(Configuration.REGISTRY_EXTERNAL_DEVICES)
                    : alvarioKey.OpenSubKey(Configuration.REGISTRY_EXTERNAL_DEVICES, false);
            }
        }
    }
}
