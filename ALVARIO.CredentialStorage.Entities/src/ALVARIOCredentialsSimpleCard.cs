/*
 * Card variant of the simple credential. It adds no fields and only fixes CredentialType to Card,
 * and its constructors forward their arguments unchanged to ALVARIOCredentialsSimple.
 */
namespace ALVARIO.CredentialStorage.Entities
{
	using Enums;
	using Interfaces;

	internal class ALVARIOCredentialsSimpleCard : ALVARIOCredentialsSimple, IRDXCredentialsSimpleCard
	{
		/// <summary>
		/// A constant, so no card-specific data travels in this form.
		/// </summary>
		public override CredentialTypes CredentialType
		{
			get
			{
				return CredentialTypes.Card;
			}
		}

		public ALVARIOCredentialsSimpleCard()
		{

		}

		public ALVARIOCredentialsSimpleCard(string idHash, string subKey, string name, string domain, string user) : base(idHash, subKey, name, domain, user)
		{

		}

		public ALVARIOCredentialsSimpleCard(string idHash, string subKey, string name, IRDXCredentialIdentity credentialIdentity) : base(idHash, subKey, name, credentialIdentity)
		{

		}
	}
}
