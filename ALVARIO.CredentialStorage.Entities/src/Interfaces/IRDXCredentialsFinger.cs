/*
 * Full credential plus a finger type and a template string.
 */
namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	using ALVARIO.Biometrics;


	internal interface IRDXCredentialsFinger : IRDXCredentialsBase, IRDXCredentialIdentity
	{
		FingerTypes FingerType { get; set; }

		string Template { get; set; }
	}
}
