/*
 * Data holder for one reader key certificate: key container, key slot, public key, thumbprint and
 * a signed thumbprint. It can be built from its values or from the serialized string or byte form
 * handled by Base64Serializable. PopulateDeserializedData copies all five properties from a given
 * instance.
 */
using System.Security.Cryptography;

namespace ALVARIO.Reader.Shared.Models
{
    internal class CertificateItem : Base64Serializable<CertificateItem>
    {
        public string Container { get; set; }

        /// <summary>
        /// Uses the KeyNumber enum from System.Security.Cryptography.
        /// </summary>
        public KeyNumber KeyNumber { get; set; }

        public string PublicKey { get; set; }

        public string Thumbprint { get; set; }

        public string SignedThumbprint { get; set; }

        public CertificateItem()
        {
        }

        /// <summary>
        /// Container and PublicKey stay null here. SignedThumbprint starts empty rather than null.
        /// </summary>
        public CertificateItem(KeyNumber keyNumber, string thumbprint)
        {
            this.KeyNumber = keyNumber;
            this.Thumbprint = thumbprint;
            this.SignedThumbprint = string.Empty;
        }

        public CertificateItem(string container, KeyNumber keyNumber, string publicKey, string thumbprint)
        {
            this.Container = container;
            this.KeyNumber = keyNumber;
            this.PublicKey = publicKey;
            this.Thumbprint = thumbprint;
            this.SignedThumbprint = string.Empty;
        }

        public CertificateItem(string container, KeyNumber keyNumber, string publicKey, string thumbprint, string signedThumbprint)
        {
            this.Container = container;
            this.KeyNumber = keyNumber;
            this.PublicKey = publicKey;
            this.Thumbprint = thumbprint;
            this.SignedThumbprint = signedThumbprint;
        }

        /// <summary>
        /// Both serialized constructors leave all parsing to the base class.
        /// </summary>
        public CertificateItem(string serialized) : base(serialized)
        {
        }

        public CertificateItem(byte[] serializedByteArray) : base(serializedByteArray)
        {
        }

        /// <summary>
        /// Copies every property. Any property added to the class has to be added here as well, or
        /// it will not be set from t.
        /// </summary>
        public override void PopulateDeserializedData(CertificateItem t)
        {
            this.Container = t.Container;
            this.KeyNumber = t.KeyNumber;
            this.PublicKey = t.PublicKey;
            this.Thumbprint = t.Thumbprint;
            this.SignedThumbprint = t.SignedThumbprint;
        }
    }
}
