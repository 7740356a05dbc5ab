/*
 * Keyed encryption and decryption of strings into strings.
 */
namespace ALVARIO.Utils.Cryptography
{
    internal interface ICryptoProvider
    {
        string Encrypt(string key, string data);
        string Decrypt(string key, string data);
    }
}
