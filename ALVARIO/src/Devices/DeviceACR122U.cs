/*
 * Describes one reader model to the DeviceBase framework by overriding its identity properties
 * with constants: identifier strings, device type, Mifare reader usage, USB hub connection type, a
 * localized name, an image and a config value of 0. The only per-instance data is the device
 * identifier each constructor passes to DeviceBase.
 */
using System.Drawing;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    internal class DeviceACR122U : DeviceBase
    {
        /// <summary>
        /// Fixed device name string returned by DeviceName, separate from Name, which comes from
        /// localized resources.
        /// </summary>
        public static readonly string DEVICE_NAME = "ACS ACR122 0";

        /// <summary>
        /// Identifier strings returned by VendorId and ProductId, static so they can be read
        /// without an instance.
        /// </summary>
        public static readonly string DEVICE_VENDOR_ID = "072F";
        public static readonly string DEVICE_PRODUCT_ID = "2200";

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
                return Enums.DeviceTypes.ACR122U;
            }
        }

        public override Enums.DeviceUsageTypes UsageType
        {
            get
            {
                return Enums.DeviceUsageTypes.MifareReader;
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
                return Resources.Devices.NameACR122U;
            }
        }

        public override string DeviceName
        {
            get
            {
                return DEVICE_NAME;
            }
        }

        public override Image DeviceImage
        {
            get
            {
                return Assets.ACR122U;
            }
        }

        public override int Config
        {
            get
            {
                return 0;
            }
        }

        public DeviceACR122U(string deviceID) : base(deviceID) { }

        public DeviceACR122U(DeviceIdentity deviceID) : base(deviceID) { }

        /// <summary>
        /// Builds a new instance through the string constructor from the text form of DeviceID, so
        /// the copy carries only the identifier.
        /// </summary>
        public override IDeviceBase Clone()
        {
            return new DeviceACR122U(this.DeviceID.ToString());
        }
    }
}
