using ALVARIO.Devices.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace ALVARIO.API.Cmd.Outputs
{
	/// <summary>
	/// A list of devices: ID, names, type, port and whether each is connected now. The devices
	/// are read once, when the output is made.
	/// </summary>
	internal class Devices : Output
	{
		private readonly List<object[]> items;

		public Devices(IEnumerable<IDeviceBase> devices)
		{
			items = devices.Select(x => new object[] { x.DeviceID.ToString(), x.Name, x.DeviceName, x.DeviceType.ToString(), x.UsageType.ToString(), x.GetPortName(), x.IsConnected() }).ToList();
		}

		protected override string ItemName
		{
			get { return "Device"; }
		}

		protected override string ListName
		{
			get { return "Devices"; }
		}

		protected override string[] Fields
		{
			get { return new[] { "DeviceID", "Name", "DeviceName", "DeviceType", "UsageType", "Port", "Connected" }; }
		}

		protected override IEnumerable<object[]> Items
		{
			get { return items; }
		}
	}
}
