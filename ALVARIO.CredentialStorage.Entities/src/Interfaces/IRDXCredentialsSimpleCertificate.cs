/*
 * Simple credential with the same seven certificate fields as IRDXCredentialsCertificate, built on
 * the id-hash form rather than the full one.
 */
namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	using System;
	using System.Security.Cryptography;

	internal interface IRDXCredentialsSimpleCertificate : IRDXCredentialsSimple, IRDXCredentialIdentity
	{
		string CertificateSubject { get; set; }

		string CertificateIssuer { get; set; }

		DateTime CertificateValidFrom { get; set; }

		DateTime CertificateValidTo { get; set; }

		KeyNumber CertificateKeyNumber { get; set; }

		string CertificatePublicKey { get; set; }

		string CertificateSignedThumbprint { get; set; }
	}
}
