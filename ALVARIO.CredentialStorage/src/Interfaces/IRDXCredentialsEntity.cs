/*
 * All-string view of a stored credential; every member is text, so the key/value extensions can
 * set values without conversion.
 */
namespace ALVARIO.CredentialStorage.Interfaces
{
    internal interface IRDXCredentialsEntity
    {
        string Type { get; set; }
        string IdHash { get; set; }
        string IdentityHash { get; set; }
        string IdentityWithPasswordHash { get; set; }
        string Id { get; set; }
        string Identity { get; set; }
        string Password { get; set; }
        string FingerprintTemplate { get; set; }
    }
}
