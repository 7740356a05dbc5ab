using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Результат выполнения SaveEntity
	/// </summary>
	internal class ResultSaveEntity : BaseResult
	{
		/// <summary>
		/// SubKey (для совместимости со старой реализацией)
		/// </summary>
		public string SubKey { get; set; }
	}
}
