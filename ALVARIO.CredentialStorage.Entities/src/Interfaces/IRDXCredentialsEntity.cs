/*
 * String-only counterpart of the credential fields, the shape IMapper maps to and from.
 * Timestamps, enum values and certificate dates appear here as text, whereas the typed forms use
 * long, enum and DateTime.
 */
namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	internal interface IRDXCredentialsEntity
	{
		string EntityType { get; set; }

		string CredentialType { get; set; }

		string SourceType { get; set; }

		string IdHash { get; set; }

		string IdentityHash { get; set; }

		string IdentityWithPasswordHash { get; set; }

		string Id { get; set; }

		string Identity { get; set; }

		string Password { get; set; }

		string Name { get; set; }

		string Created { get; set; }

		string Updated { get; set; }

		string Deleted { get; set; }

		string FingerType { get; set; }

		string FingerprintTemplate { get; set; }

		string CertificateSubject { get; set; }

		string CertificateIssuer { get; set; }

		string CertificateValidFrom { get; set; }

		string CertificateValidTo { get; set; }

		string CertificateKeyNumber { get; set; }

		string CertificatePublicKey { get; set; }

		string CertificateSignedThumbprint { get; set; }
	}
}
