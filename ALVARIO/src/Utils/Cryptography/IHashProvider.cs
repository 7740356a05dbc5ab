/*
 * Computes a string hash from input and compares two hashes.
 */
namespace ALVARIO.Utils.Cryptography
{
    internal interface IHashProvider
    {
        string ComputeHash(string key);
        bool CompareHash(string hash1, string hash2);
    }
}
