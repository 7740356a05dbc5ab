using ALVARIO.Biometrics;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Utils.Cryptography;
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace ALVARIO.CredentialStorage.Entities
{
    /// <summary>
    /// Converts credentials to and from a storage entity whose fields are all strings. Enum values,
    /// timestamps and certificate dates are written as "0x"-prefixed hexadecimal, secrets are
    /// encrypted through cryptoProvider, and lookup values are hashed through hashProvider.
    /// Map(IRDXCredentialsBase) writes a full credential, and MapUsingId and MapUsingPassword read
    /// it back when the caller holds either the plain id or the password, since Id is encrypted
    /// with the password and Password with the id. Identity, Name and the certificate subject and
    /// issuer use the id as key for Local entities and Configuration.ENCRYPTION_KEY otherwise.
    /// MapSimple and Map(IRDXCredentialsSimple) handle a form without id or password that uses only
    /// that shared key.
    /// </summary>
    internal class Mapper : IMapper
    {
        /// <summary>
        /// Both providers are created by the constructor and shared by every mapping call on this
        /// instance.
        /// </summary>
        private readonly IHashProvider hashProvider;
        private readonly ICryptoProvider cryptoProvider;

        public Mapper()
        {
            this.hashProvider = new HashProvider();
            this.cryptoProvider = new CryptoProvider();
        }

        /// <summary>
        /// Rebuilds a full credential when the caller already knows the plain id, which serves both
        /// as the key for Password and, for Local entities, as the key for Identity and Name. The
        /// result carries the given subKey and the parsed types and timestamps. Null is returned
        /// when the credential type matches no case.
        /// </summary>
        public IRDXCredentialsBase MapUsingId(IRDXCredentialsEntity alvarioCredentialsEntity, string subKey, string id)
        {
            EntityTypes entityType = ParseEntityType(alvarioCredentialsEntity.EntityType);
            CredentialTypes credentialType = ParseCredentialType(alvarioCredentialsEntity.CredentialType);
            OriginTypes originType = ParseOriginType(alvarioCredentialsEntity.SourceType);

            // A Local entity's identity and name can only be decrypted with its own id; every
            // other entity type uses the shared key from Configuration.
            string encKey = (entityType == EntityTypes.Local) ? id : Configuration.ENCRYPTION_KEY;

            ALVARIOCredentialIdentity identity = new ALVARIOCredentialIdentity(this.cryptoProvider.Decrypt(encKey, alvarioCredentialsEntity.Identity));

            // Password is always decrypted with the id, whatever the entity type, mirroring Map,
            // which encrypts it with the Id. For a certificate with an Exchange key, Map stored
            // the Base64 RSA ciphertext, so that is what comes back here.
            string password = this.cryptoProvider.Decrypt(id, alvarioCredentialsEntity.Password);

            // An empty stored Name falls back to the id itself.
            string name = !string.IsNullOrEmpty(alvarioCredentialsEntity.Name) ? this.cryptoProvider.Decrypt(encKey, alvarioCredentialsEntity.Name) : id;

            // Timestamps are hexadecimal strings such as "0x3e8", which parses to 1000; a missing
            // or unparsable value gives 0.
            long created = ParseTimestamp(alvarioCredentialsEntity.Created);
            long updated = ParseTimestamp(alvarioCredentialsEntity.Updated);
            long deleted = ParseTimestamp(alvarioCredentialsEntity.Deleted);

            IRDXCredentialsBase alvarioCredential = null;

            // Each case sets the same six properties after construction, because the type-specific
            // constructors only take the name, the id, the identity and the password.
            switch (credentialType)
            {
                case CredentialTypes.Card:
                    {
                        alvarioCredential = new ALVARIOCredentialsCard(name, id, identity, password);
                        alvarioCredential.SubKey = subKey;
                        alvarioCredential.Created = created;
                        alvarioCredential.Updated = updated;
                        alvarioCredential.Deleted = deleted;
                        alvarioCredential.EntityType = entityType;
                        alvarioCredential.OriginType = originType;
                        break;
                    }

                case CredentialTypes.Finger:
                    {
                        FingerTypes fingerType = ParseFingerType(alvarioCredentialsEntity.FingerType);

                        string fingerTemplate = alvarioCredentialsEntity.FingerprintTemplate;

                        alvarioCredential = new ALVARIOCredentialsFinger(name, fingerType, fingerTemplate, id, identity, password);
                        alvarioCredential.SubKey = subKey;
                        alvarioCredential.Created = created;
                        alvarioCredential.Updated = updated;
                        alvarioCredential.Deleted = deleted;
                        alvarioCredential.EntityType = entityType;
                        alvarioCredential.OriginType = originType;
                        break;
                    }

                case CredentialTypes.Certificate:
                    {
                        // An empty subject or issuer falls back to the id, as Name does.
                        string certSubject = !string.IsNullOrEmpty(alvarioCredentialsEntity.CertificateSubject) ? this.cryptoProvider.Decrypt(encKey, alvarioCredentialsEntity.CertificateSubject) : id;
                        string certIssuer = !string.IsNullOrEmpty(alvarioCredentialsEntity.CertificateIssuer) ? this.cryptoProvider.Decrypt(encKey, alvarioCredentialsEntity.CertificateIssuer) : id;
                        DateTime validFrom = ParseCertificateDateTime(alvarioCredentialsEntity.CertificateValidFrom);
                        DateTime validTo = ParseCertificateDateTime(alvarioCredentialsEntity.CertificateValidTo);
                        KeyNumber keyNumber = ParseCertificateKeyNumber(alvarioCredentialsEntity.CertificateKeyNumber);
                        // The public key was stored as Base64 of its UTF-8 text, so decoding
                        // restores the XML key string. A null or malformed value throws here,
                        // since nothing catches it.
                        string publicKey = Encoding.UTF8.GetString(Convert.FromBase64String(alvarioCredentialsEntity.CertificatePublicKey));
                        string signedThumbprint = alvarioCredentialsEntity.CertificateSignedThumbprint;

                        alvarioCredential = new ALVARIOCredentialsCertificate(name, certSubject, certIssuer, validFrom, validTo, keyNumber, publicKey, signedThumbprint, id, identity, password);
                        alvarioCredential.SubKey = subKey;
                        alvarioCredential.Created = created;
                        alvarioCredential.Updated = updated;
                        alvarioCredential.Deleted = deleted;
                        alvarioCredential.EntityType = entityType;
                        alvarioCredential.OriginType = originType;
                        break;
                    }
            }


            return alvarioCredential;
        }

        /// <summary>
        /// Same reconstruction as MapUsingId, but the secret held by the caller is the password.
        /// The id is recovered first, since Local entities need it as the key for Identity and
        /// Name. The stored Password field is not read; the supplied password becomes the
        /// credential's password unchanged.
        /// </summary>
        public IRDXCredentialsBase MapUsingPassword(IRDXCredentialsEntity alvarioCredentialsEntity, string subKey, string password)
        {
            EntityTypes entityType = ParseEntityType(alvarioCredentialsEntity.EntityType);
            CredentialTypes credentialType = ParseCredentialType(alvarioCredentialsEntity.CredentialType);
            OriginTypes originType = ParseOriginType(alvarioCredentialsEntity.SourceType);

            // This must come before encKey, because Map encrypted Id with the password as key.
            string id = this.cryptoProvider.Decrypt(password, alvarioCredentialsEntity.Id);
            string encKey = (entityType == EntityTypes.Local) ? id : Configuration.ENCRYPTION_KEY;

            ALVARIOCredentialIdentity identity = new ALVARIOCredentialIdentity(this.cryptoProvider.Decrypt(encKey, alvarioCredentialsEntity.Identity));

            // As in MapUsingId, an empty Name falls back to the recovered id.
            string name = !string.IsNullOrEmpty(alvarioCredentialsEntity.Name) ? this.cryptoProvider.Decrypt(encKey, alvarioCredentialsEntity.Name) : id;

            long created = ParseTimestamp(alvarioCredentialsEntity.Created);
            long updated = ParseTimestamp(alvarioCredentialsEntity.Updated);
            long deleted = ParseTimestamp(alvarioCredentialsEntity.Deleted);

            IRDXCredentialsBase alvarioCredential = null;

            switch (credentialType)
            {
                case CredentialTypes.Card:
                    {
                        alvarioCredential = new ALVARIOCredentialsCard(name, id, identity, password);
                        alvarioCredential.SubKey = subKey;
                        alvarioCredential.Created = created;
                        alvarioCredential.Updated = updated;
                        alvarioCredential.Deleted = deleted;
                        alvarioCredential.EntityType = entityType;
                        alvarioCredential.OriginType = originType;
                        break;
                    }

                case CredentialTypes.Finger:
                    {
                        FingerTypes fingerType = ParseFingerType(alvarioCredentialsEntity.FingerType);

                        string fingerTemplate = alvarioCredentialsEntity.FingerprintTemplate;

                        alvarioCredential = new ALVARIOCredentialsFinger(name, fingerType, fingerTemplate, id, identity, password);
                        alvarioCredential.SubKey = subKey;
                        alvarioCredential.Created = created;
                        alvarioCredential.Updated = updated;
                        alvarioCredential.Deleted = deleted;
                        alvarioCredential.EntityType = entityType;
                        alvarioCredential.OriginType = originType;
                        break;
                    }

                case CredentialTypes.Certificate:
                    {
                        string certSubject = !string.IsNullOrEmpty(alvarioCredentialsEntity.CertificateSubject) ? this.cryptoProvider.Decrypt(encKey, alvarioCredentialsEntity.CertificateSubject) : id;
                        string certIssuer = !string.IsNullOrEmpty(alvarioCredentialsEntity.CertificateIssuer) ? this.cryptoProvider.Decrypt(encKey, alvarioCredentialsEntity.CertificateIssuer) : id;
                        DateTime validFrom = ParseCertificateDateTime(alvarioCredentialsEntity.CertificateValidFrom);
                        DateTime validTo = ParseCertificateDateTime(alvarioCredentialsEntity.CertificateValidTo);
                        KeyNumber keyNumber = ParseCertificateKeyNumber(alvarioCredentialsEntity.CertificateKeyNumber);
                        string publicKey = Encoding.UTF8.GetString(Convert.FromBase64String(alvarioCredentialsEntity.CertificatePublicKey));
                        string signedThumbprint = alvarioCredentialsEntity.CertificateSignedThumbprint;

                        alvarioCredential = new ALVARIOCredentialsCertificate(name, certSubject, certIssuer, validFrom, validTo, keyNumber, publicKey, signedThumbprint, id, identity, password);
                        alvarioCredential.SubKey = subKey;
                        alvarioCredential.Created = created;
                        alvarioCredential.Updated = updated;
                        alvarioCredential.Deleted = deleted;
                        alvarioCredential.EntityType = entityType;
                        alvarioCredential.OriginType = originType;
                        break;
                    }
            }


            return alvarioCredential;
        }

        /// <summary>
        /// Builds a credential view without id or password, for Remote and Pending entities only;
        /// any other entity type, including the default Local, returns null. Only the shared key is
        /// used, and the id is represented by the stored IdHash, copied as is.
        /// </summary>
        public IRDXCredentialsSimple MapSimple(IRDXCredentialsEntity alvarioCredentialsEntity, string subKey)
        {
            EntityTypes entityType = ParseEntityType(alvarioCredentialsEntity.EntityType);

            if (entityType == EntityTypes.Remote || entityType == EntityTypes.Pending)
            {
                CredentialTypes credentialType = ParseCredentialType(alvarioCredentialsEntity.CredentialType);

                ALVARIOCredentialIdentity identity = new ALVARIOCredentialIdentity(this.cryptoProvider.Decrypt(Configuration.ENCRYPTION_KEY, alvarioCredentialsEntity.Identity));

                string idHash = alvarioCredentialsEntity.IdHash;

                // Here an empty Name, subject or issuer falls back to subKey, since no id is
                // available.
                string name = !string.IsNullOrEmpty(alvarioCredentialsEntity.Name) ? this.cryptoProvider.Decrypt(Configuration.ENCRYPTION_KEY, alvarioCredentialsEntity.Name) : subKey;

                IRDXCredentialsSimple alvarioCredential = null;

                switch (credentialType)
                {
                    case CredentialTypes.Card:
                        {
                            alvarioCredential = new ALVARIOCredentialsSimpleCard(idHash, subKey, name, identity);

                            break;
                        }

                    case CredentialTypes.Finger:
                        {
                            FingerTypes fingerType = ParseFingerType(alvarioCredentialsEntity.FingerType);

                            alvarioCredential = new ALVARIOCredentialsSimpleFinger(idHash, subKey, name, fingerType, identity);

                            break;
                        }

                    case CredentialTypes.Certificate:
                        {
                            // The certificate fields are decoded the same way as in the full
                            // mappings, but the missing-value fallback is subKey.
                            string certSubject = !string.IsNullOrEmpty(alvarioCredentialsEntity.CertificateSubject) ? this.cryptoProvider.Decrypt(Configuration.ENCRYPTION_KEY, alvarioCredentialsEntity.CertificateSubject) : subKey;
                            string certIssuer = !string.IsNullOrEmpty(alvarioCredentialsEntity.CertificateIssuer) ? this.cryptoProvider.Decrypt(Configuration.ENCRYPTION_KEY, alvarioCredentialsEntity.CertificateIssuer) : subKey;
                            DateTime validFrom = ParseCertificateDateTime(alvarioCredentialsEntity.CertificateValidFrom);
                            DateTime validTo = ParseCertificateDateTime(alvarioCredentialsEntity.CertificateValidTo);
                            KeyNumber keyNumber = ParseCertificateKeyNumber(alvarioCredentialsEntity.CertificateKeyNumber);
                            string publicKey = Encoding.UTF8.GetString(Convert.FromBase64String(alvarioCredentialsEntity.CertificatePublicKey));
                            string signedThumbprint = alvarioCredentialsEntity.CertificateSignedThumbprint;

                            alvarioCredential = new ALVARIOCredentialsSimpleCertificate(idHash, subKey, name, certSubject, certIssuer, validFrom, validTo, keyNumber, publicKey, signedThumbprint, identity);

                            break;
                        }
                }


                return alvarioCredential;
            }

            return null;
        }

        /// <summary>
        /// Writes a full credential. The types and timestamps become hex strings, Id is encrypted
        /// with the password, and Identity, Name and the certificate subject and issuer are
        /// encrypted with encKey. Three hashes allow lookups without decryption. The cast to
        /// ALVARIOCredentialIdentity requires the concrete object to derive from that class;
        /// otherwise an InvalidCastException is thrown.
        /// </summary>
        public IRDXCredentialsEntity Map(IRDXCredentialsBase alvarioCredentials)
        {
            ALVARIOCredentialsEntity alvarioCredentialsEntity = new ALVARIOCredentialsEntity();

            string encKey = (alvarioCredentials.EntityType == EntityTypes.Local) ? alvarioCredentials.Id : Configuration.ENCRYPTION_KEY;

            // Each enum is written as its int in hexadecimal, for example 26 becomes "0x1a"; the
            // Parse methods below read this form back.
            alvarioCredentialsEntity.EntityType = "0x" + Convert.ToString((int)alvarioCredentials.EntityType, 16);
            alvarioCredentialsEntity.CredentialType = "0x" + Convert.ToString((int)alvarioCredentials.CredentialType, 16);
            alvarioCredentialsEntity.SourceType = "0x" + Convert.ToString((int)alvarioCredentials.OriginType, 16);
            // This runs before the Exchange branch below, so Id is always encrypted with the
            // caller's plain password, which MapUsingPassword then uses to decrypt it.
            alvarioCredentialsEntity.Id = this.cryptoProvider.Encrypt(alvarioCredentials.Password, alvarioCredentials.Id);
            // IdHash is a hash of the plain id; MapSimple hands it out in place of the id.
            alvarioCredentialsEntity.IdHash = this.hashProvider.ComputeHash(alvarioCredentials.Id);
            alvarioCredentialsEntity.Identity = this.cryptoProvider.Encrypt(encKey, ((ALVARIOCredentialIdentity)alvarioCredentials).ToString());
            // The identity is lowered before hashing, so lookups by identity ignore case. The
            // with-password hash appends the password unlowered and is taken from the plain
            // password, before any RSA wrapping.
            alvarioCredentialsEntity.IdentityHash = this.hashProvider.ComputeHash(((ALVARIOCredentialIdentity)alvarioCredentials).ToStringLowered());
            alvarioCredentialsEntity.IdentityWithPasswordHash = this.hashProvider.ComputeHash(((ALVARIOCredentialIdentity)alvarioCredentials).ToStringLoweredWithPassword(alvarioCredentials.Password));
            alvarioCredentialsEntity.Name = this.cryptoProvider.Encrypt(encKey, alvarioCredentials.Name);
            alvarioCredentialsEntity.Created = "0x" + Convert.ToString(alvarioCredentials.Created, 16);
            alvarioCredentialsEntity.Updated = "0x" + Convert.ToString(alvarioCredentials.Updated, 16);
            alvarioCredentialsEntity.Deleted = "0x" + Convert.ToString(alvarioCredentials.Deleted, 16);

            switch (alvarioCredentials.CredentialType)
            {
                case CredentialTypes.Card:

                    // The cast only checks that the object implements the card interface; a card
                    // adds no fields of its own.
                    IRDXCredentialsCard alvarioCredentialsCard = (IRDXCredentialsCard)alvarioCredentials;

                    break;

                case CredentialTypes.Finger:

                    IRDXCredentialsFinger alvarioCredentialsFinger = (IRDXCredentialsFinger)alvarioCredentials;

                    alvarioCredentialsEntity.FingerType = "0x" + Convert.ToString((int)alvarioCredentialsFinger.FingerType, 16);
                    // The fingerprint template is stored as given, without encryption.
                    alvarioCredentialsEntity.FingerprintTemplate = alvarioCredentialsFinger.Template;

                    break;

                case CredentialTypes.Certificate:

                    IRDXCredentialsCertificate alvarioCredentialsCertificate = (IRDXCredentialsCertificate)alvarioCredentials;

                    alvarioCredentialsEntity.CertificateSubject = this.cryptoProvider.Encrypt(encKey, alvarioCredentialsCertificate.CertificateSubject);
                    alvarioCredentialsEntity.CertificateIssuer = this.cryptoProvider.Encrypt(encKey, alvarioCredentialsCertificate.CertificateIssuer);
                    // Dates are converted to UTC before their ticks are written;
                    // ParseCertificateDateTime reads them back with DateTimeKind.Utc.
                    alvarioCredentialsEntity.CertificateValidFrom = "0x" + Convert.ToString(alvarioCredentialsCertificate.CertificateValidFrom.ToUniversalTime().Ticks, 16);
                    alvarioCredentialsEntity.CertificateValidTo = "0x" + Convert.ToString(alvarioCredentialsCertificate.CertificateValidTo.ToUniversalTime().Ticks, 16);
                    alvarioCredentialsEntity.CertificateKeyNumber = "0x" + Convert.ToString((int)alvarioCredentialsCertificate.CertificateKeyNumber, 16);
                    alvarioCredentialsEntity.CertificatePublicKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(alvarioCredentialsCertificate.CertificatePublicKey));
                    alvarioCredentialsEntity.CertificateSignedThumbprint = alvarioCredentialsCertificate.CertificateSignedThumbprint;

                    // For an Exchange key, the password is encrypted with RSA OAEP padding under
                    // the certificate's XML public key and replaced by its Base64 form. The
                    // replacement is written into the caller's own credential object, so it still
                    // holds the wrapped value after Map returns. Any exception leaves the password
                    // unchanged.
                    if (alvarioCredentialsCertificate.CertificateKeyNumber == KeyNumber.Exchange)
                    {
                        try
                        {
                            using (RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider())
                            {
                                rsaCSP.FromXmlString(alvarioCredentialsCertificate.CertificatePublicKey);

                                string passwordEncrypted = Convert.ToBase64String(rsaCSP.Encrypt(Encoding.UTF8.GetBytes(alvarioCredentials.Password), true));

                                alvarioCredentials.Password = passwordEncrypted;
                            }
                        }
                        catch { }
                    }

                    break;
            }

            // This runs last, after the Exchange branch, so Password is encrypted with the Id
            // after any RSA wrapping has been applied.
            alvarioCredentialsEntity.Password = this.cryptoProvider.Encrypt(alvarioCredentials.Id, alvarioCredentials.Password);

            return alvarioCredentialsEntity;
        }

        /// <summary>
        /// Writes the simple form: only the credential type, the identity, the name, the finger
        /// type and the certificate fields, all encrypted with the shared key. EntityType, Id, the
        /// hashes and the timestamps are not assigned.
        /// </summary>
        public IRDXCredentialsEntity Map(IRDXCredentialsSimple alvarioCredentials)
        {
            ALVARIOCredentialsEntity alvarioCredentialsEntity = new ALVARIOCredentialsEntity();

            alvarioCredentialsEntity.CredentialType = "0x" + Convert.ToString((int)alvarioCredentials.CredentialType, 16);
            alvarioCredentialsEntity.Identity = this.cryptoProvider.Encrypt(Configuration.ENCRYPTION_KEY, ((ALVARIOCredentialIdentity)alvarioCredentials).ToString());
            alvarioCredentialsEntity.Name = this.cryptoProvider.Encrypt(Configuration.ENCRYPTION_KEY, alvarioCredentials.Name);

            switch (alvarioCredentials.CredentialType)
            {
                case CredentialTypes.Card:

                    IRDXCredentialsSimpleCard alvarioCredentialsCard = (IRDXCredentialsSimpleCard)alvarioCredentials;

                    break;

                case CredentialTypes.Finger:

                    IRDXCredentialsSimpleFinger alvarioCredentialsFinger = (IRDXCredentialsSimpleFinger)alvarioCredentials;

                    alvarioCredentialsEntity.FingerType = "0x" + Convert.ToString((int)alvarioCredentialsFinger.FingerType, 16);

                    break;

                case CredentialTypes.Certificate:

                    IRDXCredentialsSimpleCertificate alvarioCredentialsCertificate = (IRDXCredentialsSimpleCertificate)alvarioCredentials;

                    alvarioCredentialsEntity.CertificateSubject = this.cryptoProvider.Encrypt(Configuration.ENCRYPTION_KEY, alvarioCredentialsCertificate.CertificateSubject);
                    alvarioCredentialsEntity.CertificateIssuer = this.cryptoProvider.Encrypt(Configuration.ENCRYPTION_KEY, alvarioCredentialsCertificate.CertificateIssuer);
                    // Unlike the full mapping, the date ticks are written as they are, without
                    // conversion to UTC.
                    alvarioCredentialsEntity.CertificateValidFrom = "0x" + Convert.ToString(alvarioCredentialsCertificate.CertificateValidFrom.Ticks, 16);
                    alvarioCredentialsEntity.CertificateValidTo = "0x" + Convert.ToString(alvarioCredentialsCertificate.CertificateValidTo.Ticks, 16);
                    alvarioCredentialsEntity.CertificateKeyNumber = "0x" + Convert.ToString((int)alvarioCredentialsCertificate.CertificateKeyNumber, 16);
                    alvarioCredentialsEntity.CertificatePublicKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(alvarioCredentialsCertificate.CertificatePublicKey));
                    alvarioCredentialsEntity.CertificateSignedThumbprint = alvarioCredentialsCertificate.CertificateSignedThumbprint;

                    break;
            }

            return alvarioCredentialsEntity;
        }

        /// <summary>
        /// Lowercases the text, removes every "0x" and parses the rest as hex, so "0x1A" becomes
        /// "1a", which is 26. Null, empty or unparsable text yields Local. Any parsed int is cast
        /// to the enum, even one that matches no named member.
        /// </summary>
        public static EntityTypes ParseEntityType(string type)
        {
            EntityTypes et = EntityTypes.Local;

            if (!string.IsNullOrEmpty(type))
            {
                try
                {
                    et = (EntityTypes)int.Parse(type.ToLower().Replace("0x", ""), NumberStyles.HexNumber);
                }
                catch { }
            }

            return et;
        }

        /// <summary>
        /// A null object yields the default. A non-string value throws InvalidCastException at the
        /// cast, outside the try.
        /// </summary>
        public static EntityTypes ParseEntityType(object type)
        {
            EntityTypes et = EntityTypes.Local;

            if (type != null)
            {
                et = ParseEntityType((string)type);
            }

            return et;
        }

        /// <summary>
        /// Same hex parsing as ParseEntityType; the fallback is Card.
        /// </summary>
        public static CredentialTypes ParseCredentialType(string type)
        {
            CredentialTypes ct = CredentialTypes.Card;

            if (!string.IsNullOrEmpty(type))
            {
                try
                {
                    ct = (CredentialTypes)int.Parse(type.ToLower().Replace("0x", ""), NumberStyles.HexNumber);
                }
                catch { }
            }

            return ct;
        }

        public static CredentialTypes ParseCredentialType(object type)
        {
            CredentialTypes ct = CredentialTypes.Card;

            if (type != null)
            {
                ct = ParseCredentialType((string)type);
            }

            return ct;
        }

        /// <summary>
        /// Same hex parsing; the fallback is Regular.
        /// </summary>
        public static OriginTypes ParseOriginType(string type)
        {
            OriginTypes ot = OriginTypes.Regular;

            if (!string.IsNullOrEmpty(type))
            {
                try
                {
                    ot = (OriginTypes)int.Parse(type.ToLower().Replace("0x", ""), NumberStyles.HexNumber);
                }
                catch { }
            }

            return ot;
        }

        public static OriginTypes ParseOriginType(object type)
        {
            OriginTypes ot = OriginTypes.Regular;

            if (type != null)
            {
                ot = ParseOriginType((string)type);
            }

            return ot;
        }

        /// <summary>
        /// Same hex parsing; the fallback is the enum value 0.
        /// </summary>
        public static FingerTypes ParseFingerType(string type)
        {
            FingerTypes ft = 0;

            if (!string.IsNullOrEmpty(type))
            {
                try
                {
                    ft = (FingerTypes)int.Parse(type.ToLower().Replace("0x", ""), NumberStyles.HexNumber);
                }
                catch { }
            }

            return ft;
        }

        public static FingerTypes ParseFingerType(object type)
        {
            FingerTypes ft = 0;

            if (type != null)
            {
                ft = ParseFingerType((string)type);
            }

            return ft;
        }

        /// <summary>
        /// Parses a hex long the same way. Negative values round-trip: Map writes -1 as
        /// "0xffffffffffffffff", and 16 hex digits parse back to -1. Null, empty or unparsable text
        /// yields 0.
        /// </summary>
        public static long ParseTimestamp(string ticks)
        {
            long time = 0;

            if (!string.IsNullOrEmpty(ticks))
            {
                try
                {
                    time = long.Parse(ticks.ToLower().Replace("0x", ""), NumberStyles.HexNumber);
                }
                catch { }
            }

            return time;
        }

        public static long ParseTimestamp(object ticks)
        {
            if (ticks != null)
            {
                return ParseTimestamp((string)ticks);
            }

            return 0;
        }

        /// <summary>
        /// There is no empty check here: null text throws inside the try, and so do ticks outside
        /// the DateTime range, so both yield DateTime.MinValue. The result is always marked as UTC.
        /// </summary>
        public static DateTime ParseCertificateDateTime(string ticks)
        {
            DateTime cdt = DateTime.MinValue;

            try
            {
                cdt = new DateTime(long.Parse(ticks.ToLower().Replace("0x", ""), NumberStyles.HexNumber), DateTimeKind.Utc);
            }
            catch { }

            return cdt;
        }

        public static DateTime ParseCertificateDateTime(object ticks)
        {
            DateTime cdt = DateTime.MinValue;

            if (ticks != null)
            {
                cdt = ParseCertificateDateTime((string)ticks);
            }

            return cdt;
        }

        /// <summary>
        /// Same hex parsing; the fallback is KeyNumber.Signature. Map compares against
        /// KeyNumber.Exchange to decide whether to wrap the password with RSA.
        /// </summary>
        public static KeyNumber ParseCertificateKeyNumber(string keyNumber)
        {
            KeyNumber kn = KeyNumber.Signature;

            if (!string.IsNullOrEmpty(keyNumber))
            {
                try
                {
                    kn = (KeyNumber)int.Parse(keyNumber.ToLower().Replace("0x", ""), NumberStyles.HexNumber);
                }
                catch { }
            }

            return kn;
        }

        public static KeyNumber ParseCertificateKeyNumber(object keyNumber)
        {
            KeyNumber kn = KeyNumber.Signature;

            if (keyNumber != null)
            {
                kn = ParseCertificateKeyNumber((string)keyNumber);
            }

            return kn;
        }
    }
}
