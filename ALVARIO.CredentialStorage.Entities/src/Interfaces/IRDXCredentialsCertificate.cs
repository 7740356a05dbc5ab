/*
 * Full credential plus the certificate fields. KeyNumber is the System.Security.Cryptography enum,
 * and the validity bounds are DateTime values.
 */
namespace ALVARIO.CredentialStorage.Entities.Interfaces
{
	using System;
	using System.Security.Cryptography;

	internal interface IRDXCredentialsCertificate : IRDXCredentialsBase, IRDXCredentialIdentity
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
