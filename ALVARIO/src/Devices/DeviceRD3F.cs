/*
 * Describes a fingerprint reader model to the DeviceBase framework by overriding its identity
 * properties with constants: identifier strings, device type, usage, USB hub connection type, a
 * localized name, an image and a config value of 0. The only per-instance data is the device
 * identifier each constructor hands to DeviceBase.
 */
using System.Drawing;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    internal class DeviceRD3F : DeviceBase
    {
        /// <summary>
        /// Fixed device name string returned by DeviceName; the display text in Name comes from
        /// localized resources instead.
        /// </summary>
        public static readonly string DEVICE_NAME = "RD3F";

        /// <summary>
        /// Identifier strings returned by VendorId and ProductId, public and static so they can be
        /// read without an instance.
        /// </summary>
        public static readonly string DEVICE_VENDOR_ID = "225D";
        public static readonly string DEVICE_PRODUCT_ID = "000B";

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
                return Enums.DeviceTypes.RD3F;
            }
        }

        public override Enums.DeviceUsageTypes UsageType
        {
            get
            {
                return Enums.DeviceUsageTypes.FingerprintReader;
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
                return Resources.Devices.NameRD3F;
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
                return Assets.RD3F;
            }
        }

        public override int Config
        {
            get
            {
                return 0;
            }
        }

        public DeviceRD3F(string deviceID) : base(deviceID) { }

        public DeviceRD3F(DeviceIdentity deviceID) : base(deviceID) { }

        /// <summary>
        /// The copy is rebuilt from the string form of DeviceID, so it shares only the identifier
        /// with this instance.
        /// </summary>
        public override IDeviceBase Clone()
        {
            return new DeviceRD3F(this.DeviceID.ToString());
        }
    }
}
