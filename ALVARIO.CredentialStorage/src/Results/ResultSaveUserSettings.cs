using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Результат выполнения SaveUserSettings
	/// </summary>
	internal class ResultSaveUserSettings : BaseResult
	{
	}
}
