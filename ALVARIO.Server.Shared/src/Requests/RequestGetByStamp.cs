/*
 * Request message combining a credential identity and Password with an Int64 Timestamp.
 * ResponseGetByStamp also carries an Int64 Timestamp next to its credentials list.
 */
using ALVARIO.CredentialStorage.Entities;
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetByStamp : Base64Serializable<RequestGetByStamp>
	{
		public ALVARIOCredentialIdentity CredentialIdentity { get; set; }
		public String Password { get; set; }
		/// <summary>
		/// Timestamp is a value type and reads as 0 when not set.
		/// </summary>
		public Int64 Timestamp { get; set; }

		public RequestGetByStamp()
		{ }

		public RequestGetByStamp(String serialized)
			: base(serialized)
		{ }

		public RequestGetByStamp(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetByStamp t)
		{
			this.CredentialIdentity = t.CredentialIdentity;
			this.Password = t.Password;
			this.Timestamp = t.Timestamp;
		}
	}
}
