/*
 * Abstract lighter credential that holds an id hash, a sub key and a name on top of domain and
 * user, without the password or timestamps of the full credential. Each subclass fixes
 * CredentialType.
 */
namespace ALVARIO.CredentialStorage.Entities
{
	using ALVARIO.CredentialStorage.Entities.Enums;
	using ALVARIO.CredentialStorage.Entities.Interfaces;

	using System.Security.Cryptography;

	internal abstract class ALVARIOCredentialsSimple : ALVARIOCredentialIdentity, IRDXCredentialsSimple
	{
		public string IdHash { get; set; }

		public string SubKey { get; set; }

		public abstract CredentialTypes CredentialType { get; }

		public string Name { get; set; }

		public ALVARIOCredentialsSimple()
		{

		}

		/// <summary>
		/// Domain and user go to the ALVARIOCredentialIdentity base before the three local fields
		/// are set.
		/// </summary>
		public ALVARIOCredentialsSimple(string idHash, string subKey, string name, string domain, string user) : base(domain, user)
		{
			IdHash = idHash;
			SubKey = subKey;
			Name = name;
		}

		public ALVARIOCredentialsSimple(string idHash, string subKey, string name, IRDXCredentialIdentity credentialIdentity) : base(credentialIdentity)
		{
			IdHash = idHash;
			SubKey = subKey;
			Name = name;
		}
	}
}
