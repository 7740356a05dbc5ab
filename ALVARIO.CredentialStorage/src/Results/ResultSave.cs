using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Результат выполнения Save
	/// </summary>
	internal class ResultSave : BaseResult
	{
		/// <summary>
		/// Идентификатор сохраненных данных
		/// </summary>
		public string Id { get; set; }
		/// <summary>
		/// SubKey (для совместимости со старой реализацией)
		/// </summary>
		public string SubKey { get; set; }
	}
}
