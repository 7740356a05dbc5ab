using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Результат выполнения GetById
	/// </summary>
	internal class ResultGetById : BaseResult
	{
		/// <summary>
		/// Данные
		/// </summary>
		public IRDXCredentialsBase AlvarioCredentials { get; set; }
		/// <summary>
		/// SubKey (для совместимости со старой реализацией)
		/// </summary>
		public string SubKey { get; set; }
	}
}
