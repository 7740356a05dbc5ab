using System;
using System.Security.Cryptography;
using System.Text;

namespace ALVARIO.Utils.Cryptography
{
    internal class HashProvider : IHashProvider
    {
        /// <summary>
        /// Hashes the UTF-8 bytes of key with SHA-256 and returns the 32-byte digest as 44 Base64
        /// characters.
        /// </summary>
        public string ComputeHash(string key)
        {
            Encoding encoding = Encoding.UTF8;
            SHA256CryptoServiceProvider hashProvider = new SHA256CryptoServiceProvider();
            byte[] input = encoding.GetBytes(key);
            byte[] hash = hashProvider.ComputeHash(input);
            hashProvider.Dispose();

            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Ordinal, case-sensitive string comparison. hash1 must not be null.
        /// </summary>
        public bool CompareHash(string hash1, string hash2) => hash1.Equals(hash2);
    }
}
