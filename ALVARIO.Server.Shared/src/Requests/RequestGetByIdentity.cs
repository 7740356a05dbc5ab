/*
 * Request message that looks up credentials by an ALVARIOCredentialIdentity, together with a
 * Password and a DeleteInvalidated flag. It is built directly or rebuilt from a string or
 * byte-array serialized form.
 */
using ALVARIO.CredentialStorage.Entities;
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetByIdentity : Base64Serializable<RequestGetByIdentity>
	{
		public ALVARIOCredentialIdentity CredentialIdentity { get; set; }
		public String Password { get; set; }
		public Boolean DeleteInvalidated { get; set; }

		public RequestGetByIdentity()
		{ }

		public RequestGetByIdentity(String serialized)
			: base(serialized)
		{ }

		public RequestGetByIdentity(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		/// <summary>
		/// Copies the three properties from t onto this instance. Any property left out here is not
		/// carried over.
		/// </summary>
		public override void PopulateDeserializedData(
			RequestGetByIdentity t)
		{
			this.CredentialIdentity = t.CredentialIdentity;
			this.Password = t.Password;
			this.DeleteInvalidated = t.DeleteInvalidated;
		}
	}
}
