using System;
using System.Drawing;

using Microsoft.Win32;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// RFID reader that appears as a serial port; its port name is found from the COM name
    /// registry.
    /// </summary>
    internal class DeviceOMNIKEY_5x21
    : DeviceBase
    {
        public static readonly string DEVICE_NAME = @"OMNIKEY 5x21";

        /// <summary>
        /// Compared against lower-cased registry data, so a hex ID holding letters would never
        /// match; these IDs use digits only.
        /// </summary>
        public static readonly string DEVICE_VENDOR_ID = "0403";

        public static readonly string DEVICE_PRODUCT_ID = "6001";

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.OMNIKEY_5x21;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.RfidReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_PnPEntity;

        public override string Name => Resources.Devices.NameOMNIKEY;

        public override string DeviceName => DEVICE_NAME;

        public override Image DeviceImage => Assets.OMNIKEY_5x21;

        public override int Config => 0;

        public DeviceOMNIKEY_5x21(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceOMNIKEY_5x21(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        /// <summary>
        /// Returns the COM name whose device data holds this vendor and product, or null when none
        /// matches or the lookup fails.
        /// </summary>
        public override string GetPortName()
        {
            //
            // For instance:
            //
            // COM5 --> \Device\USBSER000	(OMNIKEY 5x21)
            // COM6 --> \Device\USBSER001	(OMNIKEY)
            //
            RegistryKey localMachineKey = DeviceUtils.GetControlSet001COMNameArbiterRegistryKey();
            if (localMachineKey != null)
            {
                try
                {
                    // Throws if the subkey is missing; the catch below then returns null.
                    RegistryKey walkKey = localMachineKey.OpenSubKey("Devices", false);
                    foreach (string valueName in walkKey.GetValueNames())
                    {
                        object valueData = walkKey.GetValue(valueName);
                        if (valueData != null)
                        {
                            // A value that is not a string throws here and ends the search with
                            // null.
                            string uniqueID = ((string)valueData).ToLower();
                            if (uniqueID.Contains("vid_" + DEVICE_VENDOR_ID) && uniqueID.Contains("pid_" + DEVICE_PRODUCT_ID))
                            {
                                return valueName;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                }
            }

            // Null means no matching port was found.
            return null;
        }

        public override IDeviceBase Clone()
        {
            // Rebuilds from the identity string, so the copy shares no identity object with the
            // original.
            return new DeviceOMNIKEY_5x21(DeviceID.ToString());
        }
    }
}
