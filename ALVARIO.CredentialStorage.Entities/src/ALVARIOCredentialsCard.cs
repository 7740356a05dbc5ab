/*
 * Card credential: it adds nothing to the base credential except reporting CredentialTypes.Card,
 * which makes Mapper store and restore it without any finger or certificate fields.
 */
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using System.Net;

namespace ALVARIO.CredentialStorage.Entities
{
    internal class ALVARIOCredentialsCard : ALVARIOCredentialsBase, IRDXCredentialsCard
    {
        public override CredentialTypes CredentialType
        {
            get
            {
                return CredentialTypes.Card;
            }
        }

        public ALVARIOCredentialsCard()
        {
        }

        /// <summary>
        /// These constructors take the name before the id, while the base takes the id before the
        /// name, so the arguments are passed on swapped; positional callers must follow this
        /// class's order.
        /// </summary>
        public ALVARIOCredentialsCard(string name, string id, string domain, string user, string password)
            : base(id, name, domain, user, password)
        {
        }

        public ALVARIOCredentialsCard(string name, string id, IRDXCredentialIdentity credentialIdentity, string password)
            : base(id, name, credentialIdentity, password)
        {
        }

        public ALVARIOCredentialsCard(string name, string id, NetworkCredential networkCredentials)
            : base(id, name, networkCredentials)
        {
        }

        public ALVARIOCredentialsCard(IRDXCredentialsCard alvarioCredentials)
            : base(alvarioCredentials)
        {
        }
    }
}
