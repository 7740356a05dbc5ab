using System.Security.Cryptography;

namespace ALVARIO.Reader.Shared.Communication
{
    internal static class Keys
    {
        /// <summary>
        /// RSA provider.
        /// </summary>
        public static RSACryptoServiceProvider Provider = new RSACryptoServiceProvider();

        private static string publicKey { get; set; }
        /// <summary>
        /// Public key in XML format.
        /// </summary>
        public static string PublicKey
        {
            get
            {
                if (string.IsNullOrEmpty(publicKey))
                {
                    publicKey = Provider.ToXmlString(false);
                }
                return publicKey;
            }
        }

    }

}
