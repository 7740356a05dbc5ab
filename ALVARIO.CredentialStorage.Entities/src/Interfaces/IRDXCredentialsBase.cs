/*
 * Full credential contract: identity plus kind, origin, id, password, name, sub key and three long
 * timestamps, with conversion to a NetworkCredential.
 */
namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	using ALVARIO.CredentialStorage.Entities.Enums;

	using System.Net;

	internal interface IRDXCredentialsBase : IRDXCredentialIdentity
	{
		EntityTypes EntityType { get; set; }

		/// <summary>
		/// Get-only here, so each typed class can return a constant.
		/// </summary>
		CredentialTypes CredentialType { get; }

		OriginTypes OriginType { get; set; }

		string Id { get; set; }

		string Password { get; set; }

		string Name { get; set; }

		string SubKey { get; set; }

		long Created { get; set; }

		long Updated { get; set; }
		
		long Deleted { get; set; }

		NetworkCredential ToNetworkCredential();
	}
}
