/*
 * Credential origins, also starting at one, so an unset zero matches none.
 */
namespace ALVARIO.CredentialStorage.Entities.Enums
{
	internal enum OriginTypes
	{
		Regular = 1,

		Imported = 2,

		UserEntered = 3
	}
}
