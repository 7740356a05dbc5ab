/*
 * Simple credential for certificates. It carries the same seven certificate fields as
 * ALVARIOCredentialsCertificate, but on the lighter ALVARIOCredentialsSimple base, which holds an
 * id hash and sub key instead of an id and password. The two constructors differ only in how the
 * identity is supplied: as domain and user strings, or as an IRDXCredentialIdentity. Both assign
 * all seven certificate fields after the base call.
 */
namespace ALVARIO.CredentialStorage.Entities
{
	using Enums;
	using Interfaces;

	using System;
	using System.Security.Cryptography;

	internal class ALVARIOCredentialsSimpleCertificate : ALVARIOCredentialsSimple, IRDXCredentialsSimpleCertificate
	{
		public override CredentialTypes CredentialType
		{
			get
			{
				return CredentialTypes.Certificate;
			}
		}

		public string CertificateSubject { get; set; }

		public string CertificateIssuer { get; set; }

		public DateTime CertificateValidFrom { get; set; }

		public DateTime CertificateValidTo { get; set; }

		public KeyNumber CertificateKeyNumber { get; set; }

		public string CertificatePublicKey { get; set; }

		public string CertificateSignedThumbprint { get; set; }

		public ALVARIOCredentialsSimpleCertificate()
		{

		}

		/// <summary>
		/// Unlike the full certificate class, the id hash and sub key lead here, and domain and
		/// user come last.
		/// </summary>
		public ALVARIOCredentialsSimpleCertificate(string idHash, string subKey, string name, string certificateSubject, string certificateIssuer, DateTime certificateValidFrom, DateTime certificateValidTo, KeyNumber certificateKeyNumber, string certificatePublicKey, string certificateSignedThumbprint, string domain, string user) : base(idHash, subKey, name, domain, user)
		{
			CertificateSubject = certificateSubject;
			CertificateIssuer = certificateIssuer;
			CertificateValidFrom = certificateValidFrom;
			CertificateValidTo = certificateValidTo;
			CertificateKeyNumber = certificateKeyNumber;
			CertificatePublicKey = certificatePublicKey;
			CertificateSignedThumbprint = certificateSignedThumbprint;
		}

		/// <summary>
		/// Same argument order as the other constructor up to the thumbprint, after which a single
		/// identity object replaces domain and user.
		/// </summary>
		public ALVARIOCredentialsSimpleCertificate(string idHash, string subKey, string name, string certificateSubject, string certificateIssuer, DateTime certificateValidFrom, DateTime certificateValidTo, KeyNumber certificateKeyNumber, string certificatePublicKey, string encryptedThumbnail, IRDXCredentialIdentity credentialIdentity) : base(idHash, subKey, name, credentialIdentity)
		{
			CertificateSubject = certificateSubject;
			CertificateIssuer = certificateIssuer;
			CertificateValidFrom = certificateValidFrom;
			CertificateValidTo = certificateValidTo;
			CertificateKeyNumber = certificateKeyNumber;
			CertificatePublicKey = certificatePublicKey;
			CertificateSignedThumbprint = encryptedThumbnail;
		}
	}
}
