/*
 * Records one key found by SmartCardCryptoProvider.GetCertificates: the provider and container
 * that hold it, which key slot answered, and the key's public part.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using ALVARIO.Log;

namespace ALVARIO.Reader
{
    internal class SmartCardCertificateItem
    {
        #region Propiedades

        public String ProviderName
        {
            get;
            set;
        }

        public String Container
        {
            get;
            set;
        }

        public KeyNumber KeyNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Produced by ToXmlString(false), so it holds only the public parameters.
        /// </summary>
        public String PublicKey
        {
            get;
            set;
        }

        #endregion

        public SmartCardCertificateItem()
        {
        }

        public SmartCardCertificateItem(String providerName, String container, KeyNumber keyNumber, String publicKey)
        {
            this.ProviderName = providerName;
            this.Container = container;
            this.KeyNumber = keyNumber;
            this.PublicKey = publicKey;
        }
    }
}
