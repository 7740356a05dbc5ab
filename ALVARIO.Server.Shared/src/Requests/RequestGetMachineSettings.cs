/*
 * Request message naming a machine by MachineName. It can be built directly or from a string or
 * byte-array serialized form passed to the base class.
 */
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetMachineSettings : Base64Serializable<RequestGetMachineSettings>
	{
		public String MachineName { get; set; }

		public RequestGetMachineSettings()
		{ }

		public RequestGetMachineSettings(String serialized)
			: base(serialized)
		{ }

		public RequestGetMachineSettings(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetMachineSettings t)
		{
			this.MachineName = t.MachineName;
		}
	}
}
