/*
 * Result of IStorage.GetByIdsAsync, which adds the list of fetched credentials to BaseResult.
 */
using System.Collections.Generic;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	internal class ResultGetByIds : BaseResult
	{
		/// <summary>
		/// Данные
		/// </summary>
		public List<IRDXCredentialsBase> AlvarioCredentials { get; set; }
	}
}
