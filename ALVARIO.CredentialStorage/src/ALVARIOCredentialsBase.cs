using ALVARIO.CredentialStorage.Enums;
using ALVARIO.CredentialStorage.Interfaces;
using System;
using System.Net;

namespace ALVARIO.CredentialStorage
{
    /// <summary>
    /// Represents a network credential set. Includes all required and optional members to create a network credential set.
    /// Includes methods to return encrypted and unencrypted values.
    /// </summary>
    internal abstract class ALVARIOCredentialsBase : ALVARIOCredentialIdentity, IRDXCredentialsBase
    {
        /// <summary>
        /// Gets the type of credential set.
        /// </summary>
        abstract public CredentialTypes Type { get; }

        /// <summary>
        /// Gets or sets the id of the credential set.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Initializes a blank instance of the network credential set class.
        /// </summary>
        public ALVARIOCredentialsBase() { }

        /// <summary>
        /// Initializes an instance of the network credential set class.
        /// </summary>
        /// <param name="id">the id.</param>
        /// <param name="domain">the domain.</param>
        /// <param name="user">the username.</param>
        /// <param name="password">the password.</param>
        public ALVARIOCredentialsBase(string id, string domain, string user, string password)
            : base(domain, user)
        {
            // Domain and user are set by the identity constructor before this body runs.
            Id = id;
            Password = password;
        }

        /// <summary>
        /// Initializes an instance of the network credential set class.
        /// </summary>
        /// <param name="id">the id.</param>
        /// <param name="credentialIdentity">the identity of the user.</param>
        /// <param name="password">the password.</param>
        public ALVARIOCredentialsBase(string id, ALVARIOCredentialIdentity credentialIdentity, string password)
            : base((IRDXCredentialIdentity)credentialIdentity)
        {
            // Cast selects the copying constructor of the identity base rather than an overload
            // taking a string.
            Id = id;
            Password = password;
        }

        /// <summary>
        /// Initializes an instance of the network credential set class.
        /// </summary>
        /// <param name="id">the id.</param>
        /// <param name="networkCredentials">the network credentials.</param>
        public ALVARIOCredentialsBase(string id, NetworkCredential networkCredentials)
            : base(networkCredentials)
        {
            Id = id;
            // Id is not part of a NetworkCredential, so it is passed in separately.
            Password = networkCredentials.Password;
        }

        /// <summary>
        /// Initializes an instance of the network credential set class for when an encrypted description is to be created.
        /// </summary>
        /// <param name="alvarioCredentials">the network credential set to be encrypted.</param>
        public ALVARIOCredentialsBase(IRDXCredentialsBase alvarioCredentials)
            : base(alvarioCredentials)
        {
            // Copies id and password after the base copies domain and user.
            Id = alvarioCredentials.Id;
            Password = alvarioCredentials.Password;
        }
    }
}
