/*
 * Card credential set, which adds only a name to the base members.
 */
namespace ALVARIO.CredentialStorage.Interfaces
{
    internal interface IRDXCredentialsCard : IRDXCredentialsBase, IRDXCredentialIdentity
    {
        string Name { get; set; }
    }
}
