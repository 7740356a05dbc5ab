/*
 * Response message carrying a LicenseCode string and the status fields. RequestImAlive has a
 * LicenseCode field of the same type.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetLicense : Base64Serializable<ResponseGetLicense>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		public String LicenseCode { get; set; }

		public ResponseGetLicense()
		{ }

		public ResponseGetLicense(String serialized)
			: base(serialized)
		{ }

		public ResponseGetLicense(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseGetLicense t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			// LicenseCode stays null if the sender never set it.
			this.LicenseCode = t.LicenseCode;
		}
	}
}
