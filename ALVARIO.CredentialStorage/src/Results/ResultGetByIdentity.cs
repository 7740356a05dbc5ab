using System.Collections.Generic;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Результат выполнения GetByIdentity
	/// </summary>
	internal class ResultGetByIdentity : BaseResult
	{
		/// <summary>
		/// Данные
		/// </summary>
		public IList<IRDXCredentialsBase> Credentials { get; set; }
		/// <summary>
		/// Ошибка аутентификации при расшифровке. Требуется выход из системы...
		/// </summary>
		public bool InvalidPassword { get; set; }
	}
}
