/*
 * Fingerprint credential built on ALVARIOCredentialsBase that adds a finger type and a template
 * string. Every constructor passes the identity data to the matching base constructor and then
 * sets those two fields. The copy constructor reads them from any IRDXCredentialsFinger.
 */
namespace ALVARIO.CredentialStorage.Entities
{
	using ALVARIO.Biometrics;
	using ALVARIO.CredentialStorage.Entities.Enums;
	using ALVARIO.CredentialStorage.Entities.Interfaces;

	using System.Net;

	internal class ALVARIOCredentialsFinger : ALVARIOCredentialsBase, IRDXCredentialsFinger
	{
		/// <summary>
		/// Always Finger, which is the case ALVARIOCredentialsCompat uses to copy FingerType and
		/// Template.
		/// </summary>
		public override CredentialTypes CredentialType
		{
			get
			{
				return CredentialTypes.Finger;
			}
		}

		public FingerTypes FingerType { get; set; }

		public string Template { get; set; }

		public ALVARIOCredentialsFinger()
		{

		}

		/// <summary>
		/// As in the certificate class, name leads here while the base receives id first.
		/// </summary>
		public ALVARIOCredentialsFinger(string name, FingerTypes fingerType, string template, string id, string domain, string user, string password) : base(id, name, domain, user, password)
		{
			FingerType = fingerType;
			Template = template;
		}

		public ALVARIOCredentialsFinger(string name, FingerTypes fingerType, string template, string id, IRDXCredentialIdentity credentialIdentity, string password) : base(id, name, credentialIdentity, password)
		{
			FingerType = fingerType;
			Template = template;
		}

		public ALVARIOCredentialsFinger(string name, FingerTypes fingerType, string template, string id, System.Net.NetworkCredential networkCredentials) : base(id, name, networkCredentials)
		{
			FingerType = fingerType;
			Template = template;
		}

		public ALVARIOCredentialsFinger(IRDXCredentialsFinger alvarioCredentials) : base(alvarioCredentials)
		{
			FingerType = alvarioCredentials.FingerType;
			Template = alvarioCredentials.Template;
		}

	}
}
