using ALVARIO.CredentialStorage.Entities.Interfaces;
using System.Net;

namespace ALVARIO.CredentialStorage.Entities
{
    internal class ALVARIOCredentialIdentity : IRDXCredentialIdentity
    {
        public string Domain { get; set; }
        public string User { get; set; }

        public ALVARIOCredentialIdentity()
        {
        }

        public ALVARIOCredentialIdentity(string domain, string user)
        {
            this.Domain = domain;
            this.User = user;
        }

        public ALVARIOCredentialIdentity(NetworkCredential networkCredentials)
        {
            this.Domain = networkCredentials.Domain;
            this.User = networkCredentials.UserName;
        }

        public ALVARIOCredentialIdentity(string identity)
        {
            if (identity.Contains(@"\"))
            {
                string[] idValues = identity.Split('\\');
                this.Domain = idValues[0];
                this.User = idValues[1];
            }
            else
            {
                this.Domain = string.Empty;
                this.User = identity;
            }
        }

        public ALVARIOCredentialIdentity(IRDXCredentialIdentity credentialIdentity)
        {
            this.Domain = credentialIdentity.Domain;
            this.User = credentialIdentity.User;
        }

        public override string ToString()
        {
            // A null, empty or whitespace Domain yields the bare user, so an identity parsed
            // without a backslash formats back to the same string.
            return (!string.IsNullOrWhiteSpace(this.Domain) ? this.Domain + @"\" + this.User : this.User);
        }

        public string ToStringLowered()
        {
            return this.ToString().ToLowerInvariant();
        }

        public string ToStringWithPassword(string password)
        {
            return this.ToString() + @"\" + password;
        }

        public string ToStringLoweredWithPassword(string password)
        {
            return this.ToStringLowered() + @"\" + password;
        }
    }
}
