/*
 * Flat, all-string record of a stored credential set; the entity extensions turn it into a
 * dictionary keyed by each property's Entity attribute name and fill it back from such a
 * dictionary.
 */
using ALVARIO.CredentialStorage.Attributes;
using ALVARIO.CredentialStorage.Interfaces;

namespace ALVARIO.CredentialStorage
{
    internal class ALVARIOCredentialsEntity : IRDXCredentialsEntity
    {
        [Entity("CT")]
        public string Type { get; set; }

        [Entity("ID_H")]
        public string IdHash { get; set; }

        [Entity("CI_H")]
        public string IdentityHash { get; set; }

        [Entity("CP_H")]
        public string IdentityWithPasswordHash { get; set; }

        [Entity("ID_E")]
        public string Id { get; set; }

        [Entity("CI_E")]
        public string Identity { get; set; }

        [Entity("PW_E")]
        public string Password { get; set; }

        /// <summary>
        /// Name and FingerType are not on IRDXCredentialsEntity, but the extensions reflect over
        /// the runtime type, so they still round-trip.
        /// </summary>
        [Entity("C_S_N")]
        public string Name { get; set; }

        [Entity("C_F_FT")]
        public string FingerType { get; set; }

        [Entity("C_F_T")]
        public string FingerprintTemplate { get; set; }
    }
}
