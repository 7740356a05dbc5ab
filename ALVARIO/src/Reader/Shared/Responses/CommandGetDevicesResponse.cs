/*
 * Reply listing remote devices, each kept as the Base64 string produced by
 * RemoteDevice.SerializeAsBase64, so the array holds only strings. GetRemoteDevices turns the
 * strings back into RemoteDevice objects. The hash and equality work on the strings in their
 * order.
 */
using ALVARIO.Devices;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Helpers;
using ALVARIO.Reader.Shared.Requests;
using System;
using System.Linq;
using System.Text;

namespace ALVARIO.Reader.Shared.Responses
{
	internal class CommandGetDevicesResponse : BaseCommandResponse<CommandGetDevicesResponse>
	{
		public string[] RemoteDevices { get; set; }

		public CommandGetDevicesResponse()
		{ }

		public CommandGetDevicesResponse(string serialized) : base(serialized)
		{ }

		public CommandGetDevicesResponse(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		public CommandGetDevicesResponse(Exception e, CommandGetDevicesRequest request = null) : base(e)
		{ }

		public CommandGetDevicesResponse(CommandGetDevicesResponse response) : base(response)
		{
			RemoteDevices = response.RemoteDevices;
		}

		public CommandGetDevicesResponse(string[] remoteDevices)
		{
			RemoteDevices = remoteDevices;
		}

		public CommandGetDevicesResponse (RemoteDevice[] remoteDevices)
		{
			// Each device becomes one string, in the same order; a null array makes Select throw
			// ArgumentNullException.
			RemoteDevices = remoteDevices.Select((x) => { return x.SerializeAsBase64(); }).ToArray();
		}

		public RemoteDevice[] GetRemoteDevices()
		{
			if (RemoteDevices != null)
			{
				return RemoteDevices.Select((x) => { return new RemoteDevice(x); }).ToArray();
			}

			// When no list is stored this yields an empty array rather than null, so callers can
			// iterate without a check.
			return new RemoteDevice[0];
		}

		public override void PopulateDeserializedData(CommandGetDevicesResponse t)
		{
			base.PopulateDeserializedData(t);

			RemoteDevices = t.RemoteDevices;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(base.GetHashCode().ToString());
			if (RemoteDevices != null)
			{
				foreach (string remoteDevice in RemoteDevices)
				{
					// Each string takes its own line, so the same devices in a different order
					// give a different hash text.
					b.AppendLine(remoteDevice.ToString());
				}
			}

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			CommandGetDevicesResponse c = (CommandGetDevicesResponse)obj;

			if (base.Equals(c))
			{
				if (CompareHelper.CompareArrays(RemoteDevices, c.RemoteDevices))
				{
					return true;
				}
			}

			return false;
		}
	}
}
