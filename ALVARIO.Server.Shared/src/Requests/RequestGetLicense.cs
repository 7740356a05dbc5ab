/*
 * Request message carrying two hardware strings, HardwareInfo and HardwareStamp. RequestImAlive
 * sends the same two fields plus a LicenseCode, and both fields here are copied from the
 * deserialized instance.
 */
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetLicense : Base64Serializable<RequestGetLicense>
	{
		public String HardwareInfo { get; set; }
		public String HardwareStamp { get; set; }

		public RequestGetLicense()
		{ }

		public RequestGetLicense(String serialized)
			: base(serialized)
		{ }

		public RequestGetLicense(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetLicense t)
		{
			this.HardwareInfo = t.HardwareInfo;
			this.HardwareStamp = t.HardwareStamp;
		}
	}
}
