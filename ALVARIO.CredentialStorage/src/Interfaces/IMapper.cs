/*
 * Converts a credential set into its stored entity and back; reading back has one overload given
 * an id and one given a password.
 */
namespace ALVARIO.CredentialStorage.Interfaces
{
    internal interface IMapper
    {
        IRDXCredentialsBase MapUsingId(ALVARIOCredentialsEntity networkCredentialsEntity, string id);
        IRDXCredentialsBase MapUsingPassword(ALVARIOCredentialsEntity networkCredentialsEntity, string password);
        ALVARIOCredentialsEntity Map(IRDXCredentialsBase networkCredentialsEntity);
    }
}
