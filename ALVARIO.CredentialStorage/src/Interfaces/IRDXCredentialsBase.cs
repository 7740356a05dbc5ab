/*
 * Identity plus id and password; Type is read-only, fixed by each concrete credential class.
 */
using ALVARIO.CredentialStorage.Enums;

namespace ALVARIO.CredentialStorage.Interfaces
{
    internal interface IRDXCredentialsBase : IRDXCredentialIdentity
    {
        CredentialTypes Type { get; }
        string Id { get; set; }
        string Password { get; set; }
    }
}
