/*
 * Request message asking for a record by string Id. It also carries whether the lookup is a login
 * request, a host name and a numeric credential type.
 */
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetById : Base64Serializable<RequestGetById>
	{
		public String Id { get; set; }
		public Boolean LoginRequest { get; set; }
		public String HostName { get; set; }
		/// <summary>
		/// CredentialType and LoginRequest are value types, so when unset they read as 0 and false.
		/// </summary>
		public Int32 CredentialType { get; set; }

		public RequestGetById()
		{ }

		public RequestGetById(String serialized)
			: base(serialized)
		{ }

		public RequestGetById(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetById t)
		{
			this.Id = t.Id;
			this.LoginRequest = t.LoginRequest;
			this.HostName = t.HostName;
			this.CredentialType = t.CredentialType;
		}
	}
}
