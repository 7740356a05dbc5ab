/*
 * Reply to an add-external-device command that adds the resulting device ID to the base status and
 * error. The ID is stored as the text of a DeviceIdentity, and the hash and equality fold it in
 * after the base fields.
 */
using ALVARIO.Devices;
using ALVARIO.Reader.Shared.Enums;
using System;
using System.Text;
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.Reader.Shared.Responses
{
	internal class CommandAddExternalDeviceResponse : BaseCommandResponse<CommandAddExternalDeviceResponse>
	{
		public string DeviceID { get; set; }

		public CommandAddExternalDeviceResponse()
		{ }

		public CommandAddExternalDeviceResponse(string serialized) : base(serialized)
		{ }

		public CommandAddExternalDeviceResponse(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		public CommandAddExternalDeviceResponse(Exception e, CommandAddExternalDeviceRequest request = null) : base(e)
		{ }

		public CommandAddExternalDeviceResponse(CommandAddExternalDeviceResponse response) : base(response)
		{
			DeviceID = response.DeviceID;
		}

		/// <summary>
		/// Status and Error keep their default values here; only DeviceID is set, from the
		/// identity's ToString.
		/// </summary>
		public CommandAddExternalDeviceResponse(DeviceIdentity deviceIdentity)
		{
			DeviceID = deviceIdentity.ToString();
		}

		public override void PopulateDeserializedData(CommandAddExternalDeviceResponse t)
		{
			base.PopulateDeserializedData(t);

			DeviceID = t.DeviceID;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			// The base hash enters as its decimal text on the first line, followed by the device
			// ID.
			b.AppendLine(base.GetHashCode().ToString());
			b.AppendLine(DeviceID);

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			CommandAddExternalDeviceResponse c = (CommandAddExternalDeviceResponse)obj;

			return base.Equals(c) && DeviceID == c.DeviceID;
		}
	}
}
