/*
 * Request message wrapping one ALVARIOCredentialsCompat under the AlvarioCredentials property. It
 * can be built directly or rebuilt from a string or byte-array serialized form through the base
 * class.
 */
using ALVARIO.CredentialStorage.Entities;
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestSave : Base64Serializable<RequestSave>
	{
		public ALVARIOCredentialsCompat AlvarioCredentials { get; set; }

		public RequestSave()
		{ }

		public RequestSave(String serialized)
			: base(serialized)
		{ }

		public RequestSave(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		/// <summary>
		/// Copies AlvarioCredentials from the deserialized instance.
		/// </summary>
		public override void PopulateDeserializedData(
			RequestSave t)
		{
			this.AlvarioCredentials = t.AlvarioCredentials;
		}
	}
}
