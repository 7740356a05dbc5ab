/*
 * Describes an RFID reader model to the DeviceBase framework by overriding its identity properties
 * with constants: identifier strings, device type, usage, USB hub connection type, a localized
 * name, an image and a config value of 6. The only per-instance data is the device identifier each
 * constructor gives to DeviceBase.
 */
using System.Drawing;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    internal class DeviceRRD5 : DeviceBase
    {
        /// <summary>
        /// Fixed device name string returned by DeviceName; Name instead returns localized resource
        /// text.
        /// </summary>
        public static readonly string DEVICE_NAME = "RRD5";

        /// <summary>
        /// Identifier strings returned by VendorId and ProductId. The vendor string matches the one
        /// DeviceRD5 uses, so only the product string differs.
        /// </summary>
        public static readonly string DEVICE_VENDOR_ID = "0483";
        public static readonly string DEVICE_PRODUCT_ID = "A412";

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
                return Enums.DeviceTypes.RRD5;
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
                return Resources.Devices.NameRRD5;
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
                return Assets.RRD5;
            }
        }

        public override int Config
        {
            get
            {
                return 6;
            }
        }

        public DeviceRRD5(string deviceID) : base(deviceID) { }

        public DeviceRRD5(DeviceIdentity deviceID) : base(deviceID) { }

        /// <summary>
        /// The copy comes from the string constructor and the text form of DeviceID, so only the
        /// identifier carries over.
        /// </summary>
        public override IDeviceBase Clone()
        {
            return new DeviceRRD5(this.DeviceID.ToString());
        }
    }
}
