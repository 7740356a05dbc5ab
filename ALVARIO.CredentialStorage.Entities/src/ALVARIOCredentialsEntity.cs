/*
 * Storage form of a credential: every field is a string and carries an EntityAttribute naming its
 * key. ALVARIOCredentialsEntityExtensions reads those keys by reflection to convert the object to
 * and from a string dictionary. A stored record therefore depends on the key text, not on the
 * property name.
 */
namespace ALVARIO.CredentialStorage.Entities
{
	using Attributes;
	using Interfaces;

	internal class ALVARIOCredentialsEntity : IRDXCredentialsEntity
	{
		/// <summary>
		/// Renaming a key means records saved under the old key load with this property left unset.
		/// </summary>
		[Entity("ET")]
		public string EntityType { get; set; }

		[Entity("CT")]
		public string CredentialType { get; set; }

		[Entity("OT")]
		public string SourceType { get; set; }

		[Entity("ID_H")]
		public string IdHash { get; set; }

		[Entity("CI_H")]
		public string IdentityHash { get; set; }

		[Entity("CP_H")]
		public string IdentityWithPasswordHash { get; set; }

		[Entity("ID_E")]
		public string Id { get; set; }

		[Entity("C_S_N")]
		public string Name { get; set; }

		[Entity("CI_E")]
		public string Identity { get; set; }

		[Entity("PW_E")]
		public string Password { get; set; }

		[Entity("TS_C")]
		public string Created { get; set; }

		[Entity("TS_U")]
		public string Updated { get; set; }

		[Entity("TS_D")]
		public string Deleted { get; set; }

		[Entity("C_F_FT")]
		public string FingerType { get; set; }

		[Entity("C_F_T")]
		public string FingerprintTemplate { get; set; }

		[Entity("C_C_S")]
		public string CertificateSubject { get; set; }

		[Entity("C_C_I")]
		public string CertificateIssuer { get; set; }

		[Entity("C_C_VF")]
		public string CertificateValidFrom { get; set; }

		[Entity("C_C_VT")]
		public string CertificateValidTo { get; set; }

		[Entity("C_C_KN")]
		public string CertificateKeyNumber { get; set; }

		[Entity("C_C_PK")]
		public string CertificatePublicKey { get; set; }

		[Entity("C_C_ST")]
		public string CertificateSignedThumbprint { get; set; }
	}
}
