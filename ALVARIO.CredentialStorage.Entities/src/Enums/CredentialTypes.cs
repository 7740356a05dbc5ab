/*
 * Kinds of credential; each typed class returns one fixed value.
 */
namespace ALVARIO.CredentialStorage.Entities.Enums
{
	internal enum CredentialTypes
	{
		Card = 1,

		Finger = 2,

		Certificate = 3
	}
}
