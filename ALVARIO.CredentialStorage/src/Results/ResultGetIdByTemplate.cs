using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Результат выполнения GetIdByTemplate
	/// </summary>
	internal class ResultGetIdByTemplate : BaseResult
	{
		/// <summary>
		/// Данные
		/// </summary>
		public string Id { get; set; }
	}
}
