using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ALVARIO.Utils.Cryptography
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) over UTF-8 text with Base64 cipher text. The key and IV come from the
    /// text key: SHA-256 of its UTF-8 bytes for the key, MD5 of them for the IV.
    /// </summary>
    internal class CryptoProvider : ICryptoProvider
    {
        /// <summary>
        /// Returns null for null data or a null key.
        /// </summary>
        public string Encrypt(string key, string data)
        {
            if (key == null || data == null)
            {
                return null;
            }

            var keys = GetHashKeys(key);
            return Encrypt(keys[0], keys[1], data);
        }

        /// <summary>
        /// Returns null for null data or a null key, and when the text does not decrypt with this
        /// key (wrong key or damaged text).
        /// </summary>
        public string Decrypt(string key, string data)
        {
            if (key == null || data == null)
            {
                return null;
            }

            try
            {
                var keys = GetHashKeys(key);
                return Decrypt(keys[0], keys[1], data);
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (DecoderFallbackException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the 32-byte AES key and the 16-byte IV derived from key.
        /// </summary>
        public byte[][] GetHashKeys(string key)
        {
            var bytes = Encoding.UTF8.GetBytes(key);

            using (var sha = SHA256.Create())
            using (var md5 = MD5.Create())
            {
                return new byte[][] { sha.ComputeHash(bytes), md5.ComputeHash(bytes) };
            }
        }

        public string Encrypt(byte[] key, byte[] iv, string data)
        {
            if (data == null)
            {
                return null;
            }

            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(key, iv))
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(data);
                    cs.Write(bytes, 0, bytes.Length);
                }

                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Throws CryptographicException or FormatException when the text does not decrypt, and
        /// DecoderFallbackException when what it decrypts to is no UTF-8 text (a wrong key whose
        /// padding happens to fit).
        /// </summary>
        public string Decrypt(byte[] key, byte[] iv, string data)
        {
            if (data == null)
            {
                return null;
            }

            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(key, iv))
            {
                var bytes = Convert.FromBase64String(data);
                var plain = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                return new UTF8Encoding(false, true).GetString(plain);
            }
        }
    }
}
