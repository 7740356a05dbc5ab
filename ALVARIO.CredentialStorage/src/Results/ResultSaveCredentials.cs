using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Результат выполнения SaveCredentials
	/// </summary>
	internal class ResultSaveCredentials : BaseResult
	{
	}
}
