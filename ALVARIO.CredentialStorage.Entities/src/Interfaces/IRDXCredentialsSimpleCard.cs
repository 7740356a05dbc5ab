namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	/// <summary>
	/// Card summary without a password or plain id.
	/// </summary>
	internal interface IRDXCredentialsSimpleCard : IRDXCredentialsSimple, IRDXCredentialIdentity
	{
	}
}
