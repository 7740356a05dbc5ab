using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Script.Serialization;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Shared;

namespace ALVARIO.Devices
{
    /// <summary>
    /// A device as the reader service saw it, sent to clients on another machine: every property
    /// of the device, its port name and connected state at the time of the snapshot, and its
    /// image as PNG.
    /// </summary>
    internal class RemoteDevice
    : Base64Serializable<RemoteDevice>, IDeviceBase
    {
        public DeviceIdentity DeviceID { get; set; }

        public DeviceTypes DeviceType { get; set; }

        public DeviceUsageTypes UsageType { get; set; }

        public ConnectionTypes ConnectionType { get; set; }

        public string VendorId { get; set; }

        public string ProductId { get; set; }

        public string Name { get; set; }

        public string DeviceName { get; set; }

        public int Config { get; set; }

        public string PortName { get; set; }

        public bool Connected { get; set; }

        /// <summary>
        /// The device image as Base64 PNG.
        /// </summary>
        public string DeviceImageData { get; set; }

        private Image deviceImage;

        [ScriptIgnore]
        public Image DeviceImage
        {
            get
            {
                if (deviceImage == null && !string.IsNullOrEmpty(DeviceImageData))
                {
                    deviceImage = new Bitmap(new MemoryStream(Convert.FromBase64String(DeviceImageData)));
                }
                return deviceImage;
            }
        }

        public RemoteDevice()
        {
        }

        public RemoteDevice(string serialized)
        : base(serialized)
        {
        }

        public RemoteDevice(IDeviceBase device)
        {
            DeviceID = device.DeviceID;
            DeviceType = device.DeviceType;
            UsageType = device.UsageType;
            ConnectionType = device.ConnectionType;
            VendorId = device.VendorId;
            ProductId = device.ProductId;
            Name = device.Name;
            DeviceName = device.DeviceName;
            Config = device.Config;
            PortName = device.GetPortName();
            Connected = device.IsConnected();
            if (device.DeviceImage != null)
            {
                using (var stream = new MemoryStream())
                {
                    device.DeviceImage.Save(stream, ImageFormat.Png);
                    DeviceImageData = Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        public string GetPortName()
        {
            return PortName;
        }

        public bool IsConnected()
        {
            return Connected;
        }

        public IDeviceBase Clone()
        {
            return new RemoteDevice(SerializeAsBase64());
        }

        public override void PopulateDeserializedData(RemoteDevice t)
        {
            DeviceID = t.DeviceID;
            DeviceType = t.DeviceType;
            UsageType = t.UsageType;
            ConnectionType = t.ConnectionType;
            VendorId = t.VendorId;
            ProductId = t.ProductId;
            Name = t.Name;
            DeviceName = t.DeviceName;
            Config = t.Config;
            PortName = t.PortName;
            Connected = t.Connected;
            DeviceImageData = t.DeviceImageData;
        }
    }
}
