/*
 * Holds a certificate credential. The fields all credentials share come from
 * ALVARIOCredentialsBase through whichever base constructor matches the caller's identity input:
 * domain and user strings, an IRDXCredentialIdentity, or a System.Net.NetworkCredential. Seven
 * certificate values sit on top as plain settable properties: subject, issuer, validity window,
 * key number, public key and signed thumbprint. Each of the four constructors ends by assigning
 * those same seven values, so a new certificate field has to be assigned in all of them. The copy
 * constructor accepts any IRDXCredentialsCertificate, so another implementation can be turned into
 * this one.
 */
namespace ALVARIO.CredentialStorage.Entities
{
	using Enums;
	using Interfaces;

	using System;
	using System.Security.Cryptography;

	internal class ALVARIOCredentialsCertificate : ALVARIOCredentialsBase, IRDXCredentialsCertificate
	{
		/// <summary>
		/// This is a constant, whatever data the object holds, so code that switches on
		/// CredentialType (as ALVARIOCredentialsCompat does) always takes the certificate path for
		/// this class.
		/// </summary>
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

		/// <summary>
		/// KeyNumber is the System.Security.Cryptography enum whose members are Exchange and
		/// Signature.
		/// </summary>
		public KeyNumber CertificateKeyNumber { get; set; }

		public string CertificatePublicKey { get; set; }

		public string CertificateSignedThumbprint { get; set; }

		/// <summary>
		/// Leaves every field at its default, for callers that fill the properties one by one.
		/// </summary>
		public ALVARIOCredentialsCertificate()
		{

		}

		/// <summary>
		/// The argument order differs from the base call: name comes first here, but the base
		/// receives id before name. Callers passing arguments by position must keep the seven
		/// certificate values between name and id.
		/// </summary>
		public ALVARIOCredentialsCertificate(string name, string certificateSubject, string certificateIssuer, DateTime certificateValidFrom, DateTime certificateValidTo, KeyNumber certificateKeyNumber, string certificatePublicKey, string certificateSignedThumbprint, string id, string domain, string user, string password) : base(id, name, domain, user, password)
		{
			CertificateSubject = certificateSubject;
			CertificateIssuer = certificateIssuer;
			CertificateValidFrom = certificateValidFrom;
			CertificateValidTo = certificateValidTo;
			CertificateKeyNumber = certificateKeyNumber;
			CertificatePublicKey = certificatePublicKey;
			CertificateSignedThumbprint = certificateSignedThumbprint;
		}

		public ALVARIOCredentialsCertificate(string name, string certificateSubject, string certificateIssuer, DateTime certificateValidFrom, DateTime certificateValidTo, KeyNumber certificateKeyNumber, string certificatePublicKey, string certificateSignedThumbprint, string id, IRDXCredentialIdentity credentialIdentity, string password) : base(id, name, credentialIdentity, password)
		{
			CertificateSubject = certificateSubject;
			CertificateIssuer = certificateIssuer;
			CertificateValidFrom = certificateValidFrom;
			CertificateValidTo = certificateValidTo;
			CertificateKeyNumber = certificateKeyNumber;
			CertificatePublicKey = certificatePublicKey;
			CertificateSignedThumbprint = certificateSignedThumbprint;
		}

		public ALVARIOCredentialsCertificate(string name, string certificateSubject, string certificateIssuer, DateTime certificateValidFrom, DateTime certificateValidTo, KeyNumber certificateKeyNumber, string certificatePublicKey, string certificateSignedThumbprint, string id, System.Net.NetworkCredential networkCredentials) : base(id, name, networkCredentials)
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
		/// Only the seven certificate values are copied here; everything else is handed to the base
		/// copy constructor.
		/// </summary>
		public ALVARIOCredentialsCertificate(IRDXCredentialsCertificate alvarioCredentials) : base(alvarioCredentials)
		{
			CertificateSubject = alvarioCredentials.CertificateSubject;
			CertificateIssuer = alvarioCredentials.CertificateIssuer;
			CertificateValidFrom = alvarioCredentials.CertificateValidFrom;
			CertificateValidTo = alvarioCredentials.CertificateValidTo;
			CertificateKeyNumber = alvarioCredentials.CertificateKeyNumber;
			CertificatePublicKey = alvarioCredentials.CertificatePublicKey;
			CertificateSignedThumbprint = alvarioCredentials.CertificateSignedThumbprint;
		}
	}
}
