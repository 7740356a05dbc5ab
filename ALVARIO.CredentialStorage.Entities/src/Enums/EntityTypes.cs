/*
 * Entity kinds, numbered from one, so the zero default matches no member.
 */
namespace ALVARIO.CredentialStorage.Entities.Enums
{
	internal enum EntityTypes
	{
		Local = 1,

		Remote = 2,

		Pending = 3,
	}
}
