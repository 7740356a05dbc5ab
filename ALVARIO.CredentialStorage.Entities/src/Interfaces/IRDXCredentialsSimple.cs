/*
 * Light credential form with an id hash, sub key, name and fixed kind, but no password.
 */
namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	using ALVARIO.CredentialStorage.Entities.Enums;


	internal interface IRDXCredentialsSimple : IRDXCredentialIdentity
	{
		string IdHash { get; set; }

		string SubKey { get; set; }

		CredentialTypes CredentialType { get; }

		string Name { get; set; }
	}
}
