using ALVARIO.Utils.Cryptography;

namespace ALVARIO.Comm
{
    /// <summary>
    /// Session key derivation and AES encryption of message text for Client and ServerClient.
    /// </summary>
    internal static class Cryptography
    {
        private static readonly CryptoProvider Provider = new CryptoProvider();

        public static byte[][] GetHashKeys(string key) => Provider.GetHashKeys(key);

        public static string Encrypt(byte[] key, byte[] iv, string data) => Provider.Encrypt(key, iv, data);

        public static string Decrypt(byte[] key, byte[] iv, string data) => Provider.Decrypt(key, iv, data);
    }
}
