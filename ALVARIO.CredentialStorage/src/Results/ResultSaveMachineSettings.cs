using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Результат выполнения SaveMachineSettings
	/// </summary>
	internal class ResultSaveMachineSettings : BaseResult
	{
	}
}
