using ALVARIO.Biometrics;
using ALVARIO.CredentialStorage.Enums;
using ALVARIO.CredentialStorage.Interfaces;
using System;
using System.Net;

namespace ALVARIO.CredentialStorage
{
    /// <summary>
    /// Represents a finger credential set. Includes all required and optional members to create a finger credential set.
    /// Includes methods to return encrypted and unencrypted values.
    /// </summary>
    internal class ALVARIOCredentialsFinger : ALVARIOCredentialsBase, IRDXCredentialsFinger
    {
        /// <summary>
        /// Fixed per subclass, so a finger record always reports Finger whatever its fields hold.
        /// </summary>
        public override CredentialTypes Type { get { return CredentialTypes.Finger; } }

        /// <summary>
        /// Gets or sets the name of the credential.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of finger used to create the finger credential set.
        /// </summary>
        public FingerTypes FingerType { get; set; }

        /// <summary>
        /// Gets or sets the fingerprint template stored in the finger credential set.
        /// </summary>
        public string Template { get; set; }

        /// <summary>
        /// Initializes a blank instance of the finger credential set class.
        /// </summary>
        public ALVARIOCredentialsFinger() { }

        /// <summary>
        /// Initializes an instance of the finger credential set class.
        /// </summary>
        /// <param name="name">the name of the finger credential set.</param>
        /// <param name="fingerType">the type of finger that has been used to create the finger credential set.</param>
        /// <param name="template">the fingerprint template used to create the finger credential set.</param>
        /// <param name="id">the credential set id.</param>
        /// <param name="domain">the domain.</param>
        /// <param name="user">the username.</param>
        /// <param name="password">the password.</param>
        public ALVARIOCredentialsFinger(string name,
                                    FingerTypes fingerType,
                                    string template,
                                    string id,
                                    string domain,
                                    string user,
                                    string password)
            : base(id, domain, user, password)
        {
            // The base constructor has already set the id, domain, user and password before these
            // finger fields are assigned.
            Name = name;
            // Stored in the entity as text under the "C_F_FT" key, so the enum value must survive
            // a round trip through a string.
            FingerType = fingerType;
            // The template is kept as a string, matching the "C_F_T" entity field that carries it.
            Template = template;
        }

        /// <summary>
        /// Initializes an instance of the finger credential set class.
        /// </summary>
        /// <param name="name">the name of the finger credential set.</param>
        /// <param name="fingerType">the type of finger that has been used to create the finger credential set.</param>
        /// <param name="template">the fingerprint template used to create the finger credential set.</param>
        /// <param name="id">the credential set id.</param>
        /// <param name="credentialIdentity">the identity of the user of the finger credential set.</param>
        /// <param name="password">the password.</param>
        public ALVARIOCredentialsFinger(string name,
                                    FingerTypes fingerType,
                                    string template,
                                    string id,
                                    ALVARIOCredentialIdentity credentialIdentity,
                                    string password)
            : base(id, credentialIdentity, password)
        {
            // The identity passed in is copied into Domain and User by the base, so later edits to
            // that object do not reach this record.
            Name = name;
            FingerType = fingerType;
            Template = template;
        }

        /// <summary>
        /// Initializes an instance of the finger credential set class.
        /// </summary>
        /// <param name="name">the name of the finger credential set.</param>
        /// <param name="fingerType">the type of finger that has been used to create the finger credential set.</param>
        /// <param name="template">the fingerprint template used to create the finger credential set.</param>
        /// <param name="id">the credential set id.</param>
        /// <param name="networkCredentials">the network credentials used to create the finger credential set.</param>
        public ALVARIOCredentialsFinger(string name,
                                    FingerTypes fingerType,
                                    string template,
                                    string id,
                                    NetworkCredential networkCredentials)
            : base(id, networkCredentials)
        {
            // Password and identity come from the NetworkCredential itself; a null credential
            // fails in the base before reaching here.
            Name = name;
            FingerType = fingerType;
            Template = template;
        }

        /// <summary>
        /// Initializes an instance of the finger credential set class for when an encrypted description is to be created.
        /// </summary>
        /// <param name="alvarioCredentials">the finger credential set to be encrypted.</param>
        public ALVARIOCredentialsFinger(IRDXCredentialsFinger alvarioCredentials)
            : base(alvarioCredentials)
        {
            // Copies every member from another finger set, so the result is a separate instance
            // with the same values.
            Name = alvarioCredentials.Name;
            FingerType = alvarioCredentials.FingerType;
            Template = alvarioCredentials.Template;
        }
    }
}
