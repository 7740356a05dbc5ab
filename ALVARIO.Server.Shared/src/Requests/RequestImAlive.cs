/*
 * Request message carrying HardwareInfo, HardwareStamp and a LicenseCode. The first two match
 * RequestGetLicense, and LicenseCode has the same name and type as the field in
 * ResponseGetLicense.
 */
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestImAlive : Base64Serializable<RequestImAlive>
	{
		public String HardwareInfo { get; set; }
		public String HardwareStamp { get; set; }
		public String LicenseCode { get; set; }

		public RequestImAlive()
		{ }

		public RequestImAlive(String serialized)
			: base(serialized)
		{ }

		public RequestImAlive(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestImAlive t)
		{
			this.HardwareInfo = t.HardwareInfo;
			this.HardwareStamp = t.HardwareStamp;
			this.LicenseCode = t.LicenseCode;
		}
	}
}
