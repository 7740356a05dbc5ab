/*
 * Describes an NFC-capable Mifare reader model to the DeviceBase framework by overriding its
 * identity properties with constants: identifier strings, device type, usage, USB hub connection
 * type, a localized name, an image and a config value of 0. The only per-instance data is the
 * device identifier each constructor passes on to DeviceBase.
 */
using System.Drawing;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    internal class DeviceSCL3711 : DeviceBase
    {
        /// <summary>
        /// Fixed device name string returned by DeviceName, kept apart from the localized display
        /// text returned by Name.
        /// </summary>
        public static readonly string DEVICE_NAME = "SCM Microsystems SCL3711 reader & NFC device 0";

        /// <summary>
        /// Identifier strings returned by VendorId and ProductId, static so that code without an
        /// instance can read them.
        /// </summary>
        public static readonly string DEVICE_VENDOR_ID = "04E6";
        public static readonly string DEVICE_PRODUCT_ID = "5591";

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
                return Enums.DeviceTypes.SCL3711;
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
                return Resources.Devices.NameSCL3711;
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
                return Assets.SCL3711;
            }
        }

        public override int Config
        {
            get
            {
                return 0;
            }
        }

        public DeviceSCL3711(string deviceID) : base(deviceID) { }

        public DeviceSCL3711(DeviceIdentity deviceID) : base(deviceID) { }

        /// <summary>
        /// Builds a new instance through the string constructor from DeviceID's text form, so the
        /// clone holds the same identifier and nothing else.
        /// </summary>
        public override IDeviceBase Clone()
        {
            return new DeviceSCL3711(this.DeviceID.ToString());
        }
    }
}
