/*
 * Adds the stored fields of a credential to an identity: id, password, name, subkey, entity and
 * origin types, and three timestamps. The constructors fill it from separate parts, from an
 * identity plus a password, or from a NetworkCredential, whose password is taken too. Another
 * constructor copies every field of an existing credential. Subclasses only fix CredentialType,
 * and ToNetworkCredential turns the user, password and domain back into a NetworkCredential.
 */
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using System.Net;

namespace ALVARIO.CredentialStorage.Entities
{
    /// <summary>
    /// The credential is itself its identity, which is why Mapper can cast a credential to
    /// ALVARIOCredentialIdentity to format the domain and user.
    /// </summary>
    internal abstract class ALVARIOCredentialsBase : ALVARIOCredentialIdentity, IRDXCredentialsBase
    {
        /// <summary>
        /// Mapper switches on this value both when writing and when reading, so each subclass must
        /// return the type it is stored as.
        /// </summary>
        public abstract CredentialTypes CredentialType { get; }

        public EntityTypes EntityType { get; set; }
        public OriginTypes OriginType { get; set; }
        public string Id { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string SubKey { get; set; }
        public long Created { get; set; }
        public long Updated { get; set; }
        public long Deleted { get; set; }

        public ALVARIOCredentialsBase()
        {
        }

        /// <summary>
        /// The constructors that take parts leave EntityType, OriginType, SubKey and the timestamps
        /// at their defaults; Mapper assigns these after construction.
        /// </summary>
        public ALVARIOCredentialsBase(string id, string name, string domain, string user, string password)
            : base(domain, user)
        {
            this.Id = id;
            this.Name = name;
            this.Password = password;
        }

        public ALVARIOCredentialsBase(string id, string name, IRDXCredentialIdentity credentialIdentity, string password)
            : base(credentialIdentity)
        {
            this.Id = id;
            this.Name = name;
            this.Password = password;
        }

        public ALVARIOCredentialsBase(string id, string name, NetworkCredential networkCredentials)
            : base(networkCredentials)
        {
            this.Id = id;
            this.Name = name;
            this.Password = networkCredentials.Password;
        }

        public ALVARIOCredentialsBase(IRDXCredentialsBase alvarioCredentials)
            : base(alvarioCredentials)
        {
            this.EntityType = alvarioCredentials.EntityType;
            this.OriginType = alvarioCredentials.OriginType;
            this.Id = alvarioCredentials.Id;
            this.Name = alvarioCredentials.Name;
            this.Password = alvarioCredentials.Password;
            this.SubKey = alvarioCredentials.SubKey;
            this.Created = alvarioCredentials.Created;
            this.Updated = alvarioCredentials.Updated;
            this.Deleted = alvarioCredentials.Deleted;
        }

        /// <summary>
        /// NetworkCredential takes the user first, then the password, then the domain.
        /// </summary>
        public NetworkCredential ToNetworkCredential()
        {
            return new NetworkCredential(this.User, this.Password, this.Domain);
        }
    }
}
