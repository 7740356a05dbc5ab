namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	/// <summary>
	/// A card set is an identity plus a display name (Name comes from the base).
	/// </summary>
	internal interface IRDXCredentialsCard : IRDXCredentialsBase, IRDXCredentialIdentity
	{
	}
}
