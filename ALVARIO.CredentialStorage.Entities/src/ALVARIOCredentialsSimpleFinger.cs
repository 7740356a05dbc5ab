/*
 * Simple fingerprint credential that records only the finger type, not the template that
 * ALVARIOCredentialsFinger holds. It sits on top of the id hash, sub key and name from
 * ALVARIOCredentialsSimple.
 */
namespace ALVARIO.CredentialStorage.Entities
{
	using ALVARIO.Biometrics;
	using ALVARIO.CredentialStorage.Entities.Enums;
	using ALVARIO.CredentialStorage.Entities.Interfaces;

	internal class ALVARIOCredentialsSimpleFinger : ALVARIOCredentialsSimple, IRDXCredentialsSimpleFinger
	{
		/// <summary>
		/// Fixed to Finger, so the kind is known without inspecting any fields.
		/// </summary>
		public override CredentialTypes CredentialType
		{
			get
			{
				return CredentialTypes.Finger;
			}
		}

		public FingerTypes FingerType { get; set; }

		public ALVARIOCredentialsSimpleFinger()
		{

		}

		public ALVARIOCredentialsSimpleFinger(string idHash, string subKey, string name, FingerTypes fingerType, string domain, string user) : base(idHash, subKey, name, domain, user)
		{
			FingerType = fingerType;
		}

		public ALVARIOCredentialsSimpleFinger(string idHash, string subKey, string name, FingerTypes fingerType, IRDXCredentialIdentity credentialIdentity) : base(idHash, subKey, name, credentialIdentity)
		{
			FingerType = fingerType;
		}
	}
}
