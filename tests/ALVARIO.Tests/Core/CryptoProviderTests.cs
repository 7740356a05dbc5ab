using ALVARIO.Utils.Cryptography;
using Xunit;

namespace ALVARIO.Tests.Core
{
    /// <summary>The symmetric text encryption the credential and password stores and their backups use.</summary>
    public class CryptoProviderTests
    {
        [Fact]
        public void EncryptsToBase64AndDecryptsOnlyWithTheSameKey()
        {
            ICryptoProvider crypto = new CryptoProvider();
            const string secret = "{\"Password\":\"Příliš žluťoučký kůň\"}";

            var cipher = crypto.Encrypt("backup password", secret);
            Assert.NotEqual(secret, cipher);
            System.Convert.FromBase64String(cipher);
            // Same key, same text, same cipher: stored values stay readable by a new instance.
            Assert.Equal(cipher, new CryptoProvider().Encrypt("backup password", secret));
            Assert.Equal(secret, new CryptoProvider().Decrypt("backup password", cipher));

            // A wrong password reads as null or empty, which BackupV1 and BackupClientV1 report as a wrong password.
            Assert.True(string.IsNullOrEmpty(crypto.Decrypt("wrong password", cipher)));
            Assert.True(string.IsNullOrEmpty(crypto.Decrypt("backup password", "not a cipher text")));
            Assert.Null(crypto.Encrypt("backup password", null));
            Assert.Null(crypto.Decrypt("backup password", null));
        }
    }
}
