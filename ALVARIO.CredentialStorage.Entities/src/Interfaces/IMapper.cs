/*
 * Converts between the string storage entity and the full or simple credential forms. Each Map*
 * method taking an entity also takes a sub key, and MapUsingId and MapUsingPassword additionally
 * take an id or a password.
 */
namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	internal interface IMapper
	{
		IRDXCredentialsBase MapUsingId(IRDXCredentialsEntity networkCredentialsEntity, string subKey, string id);

		IRDXCredentialsBase MapUsingPassword(IRDXCredentialsEntity networkCredentialsEntity, string subKey, string password);

		IRDXCredentialsSimple MapSimple(IRDXCredentialsEntity alvarioCredentialsEntity, string subKey);

		IRDXCredentialsEntity Map(IRDXCredentialsBase networkCredentialsEntity);

		IRDXCredentialsEntity Map(IRDXCredentialsSimple alvarioCredentials);
	}
}
