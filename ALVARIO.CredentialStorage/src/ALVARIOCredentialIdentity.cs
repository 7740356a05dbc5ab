using ALVARIO.CredentialStorage.Interfaces;
using System;
using System.Net;

namespace ALVARIO.CredentialStorage
{
    /// <summary>
    /// Represents a credential identity. The identity is a class to allow as an object to be passed to other objects.
    /// The class includes methods to return a user with a domain (optional), in several formats.
    /// </summary>
    internal class ALVARIOCredentialIdentity : IRDXCredentialIdentity
    {
        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the user (sAMAccountName or UPN).
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Initializes a blank instance of the network credential identity class.
        /// </summary>
        public ALVARIOCredentialIdentity() { }

        /// <summary>
        /// Initializes an instance of the network credential identity class.
        /// </summary>
        /// <param name="domain">the domain.</param>
        /// <param name="user">the user.</param>
        public ALVARIOCredentialIdentity(string domain, string user)
        {
            Domain = domain;
            User = user;
        }

        /// <summary>
        /// Initializes an instance of the network credential identity class.
        /// </summary>
        /// <param name="networkCredentials">the network credentials.</param>
        public ALVARIOCredentialIdentity(NetworkCredential networkCredentials)
        {
            // Takes domain and user only; the password stays with the caller or the credential
            // set.
            Domain = networkCredentials.Domain;
            User = networkCredentials.UserName;
        }

        /// <summary>
        /// Initializes an instance of the network credential identity class.
        /// </summary>
        /// <param name="identity">the identity (domain\user, user@domain).</param>
        public ALVARIOCredentialIdentity(string identity)
        {
            // Only the first two backslash separated parts are used; "a\b\c" gives domain "a" and
            // user "b". A user@domain form has no backslash, so it is kept whole as the user with
            // an empty domain.
            if (identity.Contains("\\"))
            {
                string[] split = identity.Split('\\');
                Domain = split[0];
                User = split[1];
            }
            else
            {
                Domain = String.Empty;
                User = identity;
            }
        }

        /// <summary>
        /// Initializes an instance of the network credential identity class.
        /// </summary>
        /// <param name="credentialIdentity">the network credential identity.</param>
        public ALVARIOCredentialIdentity(IRDXCredentialIdentity credentialIdentity)
        {
            Domain = credentialIdentity.Domain;
            User = credentialIdentity.User;
        }

        /// <summary>
        /// Returns the credential identity as a single string.
        /// </summary>
        /// <returns>the identity as a domain\user string.</returns>
        public override string ToString()
        {
            // A null, empty or whitespace domain drops the separator, so ("", "bob") gives "bob"
            // and ("corp", "bob") gives "corp\bob".
            return (!String.IsNullOrWhiteSpace(Domain) ? Domain + "\\" + User : User);
        }

        /// <summary>
        /// Returns the credential identity as a single string, in lower case.
        /// </summary>
        /// <returns>the identity as a domain\user string in lowercase.</returns>
        public string ToStringLowered()
        {
            // Invariant casing keeps the result the same on every culture setting, so values built
            // from it compare reliably.
            return ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Returns the credential identity and a password as a single string.
        /// </summary>
        /// <param name="password">the password.</param>
        /// <returns>the identity as a domain\user\password string.</returns>
        public string ToStringWithPassword(string password)
        {
            // The password is appended after another backslash, e.g. "corp\bob\secret".
            return ToString() + "\\" + password;
        }

        /// <summary>
        /// Returns the credential identity and a password as a single string, in lower case.
        /// </summary>
        /// <param name="password">the password.</param>
        /// <returns>the identity as a domain\user\password string in lowercase.</returns>
        public string ToStringLoweredWithPassword(string password)
        {
            // Only the identity part is lowered; the password keeps its case, e.g. "CORP\Bob" with
            // "Pw" gives "corp\bob\Pw".
            return ToStringLowered() + "\\" + password;
        }
    }
}
