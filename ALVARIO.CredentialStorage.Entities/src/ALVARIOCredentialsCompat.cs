/*
 * Flattens any credential into one object that carries the fields of every credential kind, so one
 * instance can be passed where IRDXCredentialsBase, IRDXCredentialsCard, IRDXCredentialsFinger or
 * IRDXCredentialsCertificate is expected. The copy constructor first takes the identity and the
 * shared fields. It then switches on the source's CredentialType to copy the kind-specific ones,
 * and fields of the other kinds stay at their defaults. ToNetworkCredential turns the result into
 * a System.Net credential built from the user, password and domain.
 */
namespace ALVARIO.CredentialStorage.Entities
{
	using ALVARIO.Biometrics;
	using ALVARIO.CredentialStorage.Entities.Enums;
	using ALVARIO.CredentialStorage.Entities.Interfaces;

	using System;
	using System.Net;
	using System.Security.Cryptography;

	internal class ALVARIOCredentialsCompat : ALVARIOCredentialIdentity, IRDXCredentialsBase, IRDXCredentialsCard, IRDXCredentialsFinger, IRDXCredentialsCertificate
	{
		public EntityTypes EntityType { get; set; }

		/// <summary>
		/// Unlike the typed classes, which return a constant, this property is settable and holds
		/// whatever the source reported.
		/// </summary>
		public CredentialTypes CredentialType { get; set; }

		public OriginTypes OriginType { get; set; }

		public string Id { get; set; }

		public string Password { get; set; }

		public string SubKey { get; set; }

		public long Created { get; set; }

		public long Updated { get; set; }

		public long Deleted { get; set; }

		public string Name { get; set; }

		public FingerTypes FingerType { get; set; }

		public string Template { get; set; }

		public string CertificateSubject { get; set; }

		public string CertificateIssuer { get; set; }

		public DateTime CertificateValidFrom { get; set; }

		public DateTime CertificateValidTo { get; set; }

		public KeyNumber CertificateKeyNumber { get; set; }

		public string CertificatePublicKey { get; set; }

		public string CertificateSignedThumbprint { get; set; }

		public ALVARIOCredentialsCompat()
		{

		}

		/// <summary>
		/// Each cast below relies on the source's CredentialType matching its runtime type. A
		/// source that reports Finger but does not implement IRDXCredentialsFinger throws
		/// InvalidCastException.
		/// </summary>
		public ALVARIOCredentialsCompat(IRDXCredentialsBase alvarioCredentialsBase)
		{
			// Domain and User are inherited from ALVARIOCredentialIdentity and are set before the
			// shared credential fields.
			this.Domain = alvarioCredentialsBase.Domain;
			this.User = alvarioCredentialsBase.User;

			EntityType = alvarioCredentialsBase.EntityType;
			CredentialType = alvarioCredentialsBase.CredentialType;
			OriginType = alvarioCredentialsBase.OriginType;
			Id = alvarioCredentialsBase.Id;
			Password = alvarioCredentialsBase.Password;
			SubKey = alvarioCredentialsBase.SubKey;
			Created = alvarioCredentialsBase.Created;
			Updated = alvarioCredentialsBase.Updated;
			Deleted = alvarioCredentialsBase.Deleted;

			// Name is assigned only inside this switch, so a source whose CredentialType is none
			// of the three listed values leaves Name null.
			switch (alvarioCredentialsBase.CredentialType)
			{
				case CredentialTypes.Card:
					IRDXCredentialsCard alvarioCredentialsCard = (IRDXCredentialsCard)alvarioCredentialsBase;
					Name = alvarioCredentialsCard.Name;
					break;

				case CredentialTypes.Finger:
					IRDXCredentialsFinger alvarioCredentialsFinger = (IRDXCredentialsFinger)alvarioCredentialsBase;
					Name = alvarioCredentialsFinger.Name;
					FingerType = alvarioCredentialsFinger.FingerType;
					Template = alvarioCredentialsFinger.Template;
					break;

				case CredentialTypes.Certificate:
					IRDXCredentialsCertificate alvarioCredentialsCertificate = (IRDXCredentialsCertificate)alvarioCredentialsBase;
					Name = alvarioCredentialsCertificate.Name;
					CertificateSubject = alvarioCredentialsCertificate.CertificateSubject;
					CertificateIssuer = alvarioCredentialsCertificate.CertificateIssuer;
					CertificateValidFrom = alvarioCredentialsCertificate.CertificateValidFrom;
					CertificateValidTo = alvarioCredentialsCertificate.CertificateValidTo;
					CertificateKeyNumber = alvarioCredentialsCertificate.CertificateKeyNumber;
					CertificatePublicKey = alvarioCredentialsCertificate.CertificatePublicKey;
					CertificateSignedThumbprint = alvarioCredentialsCertificate.CertificateSignedThumbprint;
					break;

				default:
					break;
			}
		}

		public NetworkCredential ToNetworkCredential()
		{
			// The arguments go in the order user, password, domain, matching the NetworkCredential
			// constructor.
			return new System.Net.NetworkCredential(this.User, this.Password, this.Domain);
		}
	}
}
