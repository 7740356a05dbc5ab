/*
 * Adds to BaseResult a dictionary of ALVARIOCredentialsEntity values, each under a string key.
 */
using System.Collections.Generic;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	internal class ResultGetEntities : BaseResult
	{
		//Данные
		public Dictionary<string, ALVARIOCredentialsEntity> Entities { get; set; }
	}
}
