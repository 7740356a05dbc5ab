using System;
using System.Drawing;

using Microsoft.Win32;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Base of every reader model: the identity parsed from the device ID, and what the registry
    /// tells about the device. A USB device is the instance key
    /// Enum\USB\VID_xxxx&amp;PID_yyyy\&lt;instance&gt; (hardware IDs, serial port, driver service); it is
    /// connected while its driver service lists it under Services\&lt;service&gt;\Enum. A network
    /// reader (vendor 0000) is an entry of ExternalDeviceUtils.
    /// </summary>
    internal abstract class DeviceBase
    : IDeviceBase
    {
        public DeviceIdentity DeviceID { get; private set; }

        public abstract DeviceTypes DeviceType { get; }

        public abstract DeviceUsageTypes UsageType { get; }

        public abstract ConnectionTypes ConnectionType { get; }

        public abstract string VendorId { get; }

        public abstract string ProductId { get; }

        public abstract string Name { get; }

        public abstract string DeviceName { get; }

        public abstract Image DeviceImage { get; }

        public abstract int Config { get; }

        protected DeviceBase(string deviceID)
        : this(new DeviceIdentity(deviceID))
        {
        }

        protected DeviceBase(DeviceIdentity deviceID)
        {
            DeviceID = deviceID;
        }

        public abstract IDeviceBase Clone();

        /// <summary>
        /// "host:port" for a network reader, the serial port (for instance COM5) for a serial USB
        /// reader, else the bus the device sits on (USB). Null when the device is not registered.
        /// </summary>
        public virtual string GetPortName()
        {
            if (IsExternal())
            {
                return ExternalDeviceUtils.GetPortName(DeviceID);
            }

            try
            {
                using (var instanceKey = OpenInstanceKey())
                {
                    if (instanceKey == null)
                    {
                        return null;
                    }
                    using (var parametersKey = instanceKey.OpenSubKey("Device Parameters", false))
                    {
                        var portName = parametersKey?.GetValue("PortName") as string;
                        return !string.IsNullOrEmpty(portName) ? portName : DeviceID.Device;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A network reader is connected while its entry is enabled; a USB device while the driver
        /// service named in its instance key lists the device among the ones it runs.
        /// </summary>
        public virtual bool IsConnected()
        {
            if (IsExternal())
            {
                return ExternalDeviceUtils.IsConnected(DeviceID);
            }

            try
            {
                string service;
                using (var instanceKey = OpenInstanceKey())
                {
                    service = instanceKey?.GetValue("Service") as string;
                }
                if (string.IsNullOrEmpty(service))
                {
                    return false;
                }

                var servicesKey = DeviceUtils.GetCurrentControlSetServicesRegistryKey();
                using (var enumKey = servicesKey?.OpenSubKey(service, false)?.OpenSubKey("Enum", false))
                {
                    if (enumKey == null)
                    {
                        return false;
                    }
                    string instancePath = DeviceID.Device + @"\" + DeviceID.Product.ToString() + @"\" + DeviceID.SerialNumber;
                    foreach (string valueName in enumKey.GetValueNames())
                    {
                        if (string.Equals(enumKey.GetValue(valueName) as string, instancePath, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// The "HardwareID" list of the instance key, for instance
        /// "USB\VID_0483&amp;PID_A33C&amp;REV_0300"; null when there is none.
        /// </summary>
        protected string[] GetHardwareID()
        {
            try
            {
                using (var instanceKey = OpenInstanceKey())
                {
                    return instanceKey?.GetValue("HardwareID") as string[];
                }
            }
            catch
            {
                return null;
            }
        }

        private bool IsExternal()
        {
            return DeviceID.Product.VendorID == "VID_0000";
        }

        private RegistryKey OpenInstanceKey()
        {
            return DeviceUtils.GetCurrentControlSetEnumUSBRegistryKey()?
                .OpenSubKey(DeviceID.Product.ToString(), false)?
                .OpenSubKey(DeviceID.SerialNumber, false);
        }
    }
}
