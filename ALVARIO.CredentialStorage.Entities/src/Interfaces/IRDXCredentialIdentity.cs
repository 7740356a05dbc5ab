/*
 * A domain and user pair, with string forms that can be lowercased or combined with a password.
 */
namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	internal interface IRDXCredentialIdentity
	{
		string Domain { get; set; }

		string User { get; set; }

		string ToStringLowered();

		string ToStringWithPassword(string password);

		string ToStringLoweredWithPassword(string password);
	}
}
