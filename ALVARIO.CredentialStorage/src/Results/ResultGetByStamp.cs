using System.Collections.Generic;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Credentials changed since a given stamp; Synchronize treats a null list as a failed read.
	/// </summary>
	internal class ResultGetByStamp : BaseResult
	{
		/// <summary>
		/// Данные
		/// </summary>
		public IList<IRDXCredentialsBase> Credentials { get; set; }
		/// <summary>
		/// Дата последнего обновления
		/// </summary>
		public long Timestamp { get; set; }
	}
}
