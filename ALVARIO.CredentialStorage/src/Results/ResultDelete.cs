/*
 * IStorage.DeleteAsync returns this; it adds no members to BaseResult.
 */
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	internal class ResultDelete : BaseResult
	{
	}
}
