/*
 * Holds constants shared by the entity layer: the key that Mapper uses for values not tied to a
 * credential's own id, and short string names grouped by prefix for base, shared, finger,
 * certificate and remote values.
 */
namespace ALVARIO.CredentialStorage.Entities
{
    internal class Configuration
    {
        /// <summary>
        /// Mapper encrypts and decrypts Identity, Name and the certificate subject and issuer with
        /// this constant for every non-Local credential and in all simple mapping. Stored values
        /// can therefore be read back only while this constant still holds the value they were
        /// written with.
        /// </summary>
        public const string ENCRYPTION_KEY = "<ENCRYPTION_KEY>";

        public const string REGISTRY_IGNORED_DOMAIN_NAME = "*";

        public const string REGISTRY_KEY_BASE_ENTITY_TYPE = "ET";
        public const string REGISTRY_KEY_BASE_CREDENTIAL_TYPE = "CT";
        public const string REGISTRY_KEY_BASE_ORIGIN_TYPE = "OT";
        public const string REGISTRY_KEY_BASE_ID_HASH = "ID_H";
        public const string REGISTRY_KEY_BASE_IDENTITY_HASH = "CI_H";
        public const string REGISTRY_KEY_BASE_IDENTITY_WITH_PASSWORD_HASH = "CP_H";
        public const string REGISTRY_KEY_BASE_ID = "ID_E";
        public const string REGISTRY_KEY_BASE_IDENTITY = "CI_E";
        public const string REGISTRY_KEY_BASE_PASSWORD = "PW_E";
        public const string REGISTRY_KEY_NETWORK_COPY = "NC";
        public const string REGISTRY_KEY_BASE_CREATED = "TS_C";
        public const string REGISTRY_KEY_BASE_UPDATED = "TS_U";
        public const string REGISTRY_KEY_BASE_DELETED = "TS_D";

        public const string REGISTRY_KEY_SHARED_NAME = "C_S_N";

        public const string REGISTRY_KEY_FINGER_FINGER_TYPE = "C_F_FT";
        public const string REGISTRY_KEY_FINGER_TEMPLATE = "C_F_T";

        public const string REGISTRY_KEY_CERTIFICATE_SUBJECT = "C_C_S";
        public const string REGISTRY_KEY_CERTIFICATE_ISSUER = "C_C_I";
        public const string REGISTRY_KEY_CERTIFICATE_VALID_FROM = "C_C_VF";
        public const string REGISTRY_KEY_CERTIFICATE_VALID_TO = "C_C_VT";
        public const string REGISTRY_KEY_CERTIFICATE_KEY_NUMBER = "C_C_KN";
        public const string REGISTRY_KEY_CERTIFICATE_PUBLIC_KEY = "C_C_PK";
        public const string REGISTRY_KEY_CERTIFICATE_SIGNED_THUMBPRINT = "C_C_ST";

        public const string REGISTRY_KEY_REMOTE_NAME = "R_N_K";
        public const string REGISTRY_KEY_REMOTE_IDENTITY = "R_I_K";
    }
}
