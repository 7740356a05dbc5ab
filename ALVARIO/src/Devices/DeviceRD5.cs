/*
 * Describes a family of RFID readers that share one vendor and product identifier pair and differ
 * by revision markers in their hardware IDs. Name, DeviceName, DeviceImage and Config all go
 * through GetDeviceName, which picks a variant once and caches it. GetName, GetImage and GetConfig
 * then map that variant to a localized name, an image and a config number. Null hardware IDs, or
 * IDs with no known marker, give the plain RD5.
 */
using System;
using System.Linq;
using System.Drawing;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    internal class DeviceRD5 : DeviceBase
    {
        public static readonly string DEVICE_NAME_RD5 = "RD5";
        public static readonly string DEVICE_NAME_RD5MC = "RD5MC";
        public static readonly string DEVICE_NAME_RH5MC = "RH5MC";
        public static readonly string DEVICE_NAME_ERD5FX = "ERD5FM/ERD5FB";

        public static readonly string DEVICE_VENDOR_ID = "0483";
        public static readonly string DEVICE_PRODUCT_ID = "A33C";

        public override string VendorId
        {
            get
            {
                return DEVICE_VENDOR_ID;
            }
        }

        public override string ProductId
        {
            get
            {
                return DEVICE_PRODUCT_ID;
            }
        }

        public override Enums.DeviceTypes DeviceType
        {
            get
            {
                return Enums.DeviceTypes.RD5;
            }
        }

        public override Enums.DeviceUsageTypes UsageType
        {
            get
            {
                return Enums.DeviceUsageTypes.RfidReader;
            }
        }

        public override Enums.ConnectionTypes ConnectionType
        {
            get
            {
                return Enums.ConnectionTypes.Win32_USBHub;
            }
        }

        public override string Name
        {
            get
            {
                return GetName();
            }
        }

        public override string DeviceName
        {
            get
            {
                return GetDeviceName();
            }
        }

        public override Image DeviceImage
        {
            get
            {
                return GetImage();
            }
        }

        public override int Config
        {
            get
            {
                return GetConfig();
            }
        }

        public DeviceRD5(string deviceID) : base(deviceID) { }

        public DeviceRD5(DeviceIdentity deviceID) : base(deviceID) { }

        /// <summary>
        /// The copy is built from the identifier string alone, so its cached variant name starts
        /// empty and is worked out again on first use.
        /// </summary>
        public override IDeviceBase Clone()
        {
            return new DeviceRD5(this.DeviceID.ToString());
        }

        /// <summary>
        /// Holds the variant name chosen by GetDeviceName. It is null until the first call and then
        /// one of the four name constants.
        /// </summary>
        private string deviceName { get; set; }

        /// <summary>
        /// Markers are tested in order and the first match wins. An ID ending in REV_0301 contains
        /// no REV_0300, so it reaches the second test and yields RH5MC. Each constant is non-empty,
        /// so after the first call the cache check passes and GetHardwareID is not called again.
        /// </summary>
        private string GetDeviceName()
        {
            if (string.IsNullOrEmpty(this.deviceName))
            { 
                string[] hardwareID = GetHardwareID();
                // A null result from GetHardwareID fails all three marker tests and leaves the
                // plain RD5 name.
                if (hardwareID != null && hardwareID.Where(x => x.Contains("REV_0300")).Any())
                {
                    this.deviceName = DEVICE_NAME_RD5MC;
                }
                else if (hardwareID != null && hardwareID.Where(x => x.Contains("REV_0301")).Any())
                {
                    this.deviceName = DEVICE_NAME_RH5MC;
                }
                else if (hardwareID != null && hardwareID.Where(x => x.Contains("REV_0400")).Any())
                {
                    this.deviceName = DEVICE_NAME_ERD5FX;
                }
                else
                {
                    this.deviceName = DEVICE_NAME_RD5;
                }
            }
            return this.deviceName;
        }

        /// <summary>
        /// Compares the cached name with the constants GetDeviceName assigns; any other name falls
        /// through to the plain RD5 resource.
        /// </summary>
        private string GetName()
        {
            string deviceName = GetDeviceName();
            if (deviceName == DEVICE_NAME_RD5MC)
            {
                return Resources.Devices.NameRD5MC;
            }
            else if (deviceName == DEVICE_NAME_RH5MC)
            {
                return Resources.Devices.NameRH5MC;
            }
            else if (deviceName == DEVICE_NAME_ERD5FX)
            {
                return Resources.Devices.NameERD5FX;
            }
            else
            {
                return Resources.Devices.NameRD5;
            }
        }

        /// <summary>
        /// Uses the same mapping as GetName to pick the variant's image, with the plain RD5 image
        /// as fallback.
        /// </summary>
        private Image GetImage()
        {
            string deviceName = GetDeviceName();
            if (deviceName == DEVICE_NAME_RD5MC)
            {
                return Assets.RD5MC;
            }
            else if (deviceName == DEVICE_NAME_RH5MC)
            {
                return Assets.RH5MC;
            }
            else if (deviceName == DEVICE_NAME_ERD5FX)
            {
                return Assets.ERD5FX;
            }
            else
            {
                return Assets.RD5;
            }
        }

        /// <summary>
        /// Both MC variants give 7, the ERD5 variant gives 6 and the plain RD5 gives 3. For
        /// example, a REV_0400 device reports a Config of 6.
        /// </summary>
        private int GetConfig()
        {
            string deviceName = GetDeviceName();
            if (deviceName == DEVICE_NAME_RD5MC)
            {
                return 7;
            }
            else if (deviceName == DEVICE_NAME_RH5MC)
            {
                return 7;
            }
            else if (deviceName == DEVICE_NAME_ERD5FX)
            {
                return 6;
            }
            else
            {
                return 3;
            }
        }
    }
}
