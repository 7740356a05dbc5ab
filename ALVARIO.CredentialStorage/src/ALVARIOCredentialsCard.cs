using ALVARIO.CredentialStorage.Enums;
using ALVARIO.CredentialStorage.Interfaces;
using System.Net;

namespace ALVARIO.CredentialStorage
{
    /// <summary>
    /// Represents a card credential set. Includes all required and optional members to create a card credential set.
    /// Includes methods to return encrypted and unencrypted values.
    /// </summary>
    internal class ALVARIOCredentialsCard : ALVARIOCredentialsBase, IRDXCredentialsCard
    {
        /// <summary>
        /// Gets or sets the name of the credential set.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Fixed per subclass, so a card record always reports Card.
        /// </summary>
        public override CredentialTypes Type { get { return CredentialTypes.Card; } }

        /// <summary>
        /// Initializes a blank instance of the card credential set class.
        /// </summary>
        public ALVARIOCredentialsCard() { }

        /// <summary>
        /// Initializes an instance of the card credential set class.
        /// </summary>
        /// <param name="name">the credential set.</param>
        /// <param name="id">the credential set id.</param>
        /// <param name="domain">the domain.</param>
        /// <param name="user">the username.</param>
        /// <param name="password">the password.</param>
        public ALVARIOCredentialsCard(string name, string id, string domain, string user, string password)
            : base(id, domain, user, password)
        {
            // Only the name is card specific; everything else is set by the base constructor.
            Name = name;
        }

        /// <summary>
        /// Initializes an instance of the card credential set class.
        /// </summary>
        /// <param name="name">the credential set.</param>
        /// <param name="id">the credential set id.</param>
        /// <param name="credentialIdentity">the identity of the user.</param>
        /// <param name="password">the password.</param>
        public ALVARIOCredentialsCard(string name, string id, ALVARIOCredentialIdentity credentialIdentity, string password)
            : base(id, credentialIdentity, password)
        {
            Name = name;
        }

        /// <summary>
        /// Initializes an instance of the card credential set class.
        /// </summary>
        /// <param name="name">the credential set.</param>
        /// <param name="id">the credential set id.</param>
        /// <param name="networkCredentials">the network credentials.</param>
        public ALVARIOCredentialsCard(string name, string id, NetworkCredential networkCredentials)
            : base(id, networkCredentials)
        {
            Name = name;
        }

        /// <summary>
        /// Initializes an instance of the card credential set class for when an encrypted description is to be created.
        /// </summary>
        /// <param name="alvarioCredentials">the card credential set to be encrypted.</param>
        public ALVARIOCredentialsCard(IRDXCredentialsCard alvarioCredentials)
            : base(alvarioCredentials)
        {
            // Copies the card name after the base has copied the id, identity and password.
            Name = alvarioCredentials.Name;
        }
    }
}
