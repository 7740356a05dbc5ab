/*
 * Request message whose only content is an ALVARIOCredentialIdentity. It has constructors for a
 * fresh instance or for a string or byte-array serialized form handed to the base class.
 */
using ALVARIO.CredentialStorage.Entities;
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetUserSettings : Base64Serializable<RequestGetUserSettings>
	{
		public ALVARIOCredentialIdentity CredentialIdentity { get; set; }

		public RequestGetUserSettings()
		{ }

		public RequestGetUserSettings(String serialized)
			: base(serialized)
		{ }

		public RequestGetUserSettings(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetUserSettings t)
		{
			this.CredentialIdentity = t.CredentialIdentity;
		}
	}
}
