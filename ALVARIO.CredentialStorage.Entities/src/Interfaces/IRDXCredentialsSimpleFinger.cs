/*
 * Simple credential with a finger type and no template.
 */
namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	using ALVARIO.Biometrics;


	internal interface IRDXCredentialsSimpleFinger : IRDXCredentialsSimple, IRDXCredentialIdentity
	{
		FingerTypes FingerType { get; set; }
	}
}
