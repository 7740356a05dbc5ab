/*
 * Carries one certificate credential as event data, set through the constructor or later through
 * the settable property.
 */
using ALVARIO.CredentialStorage.Entities.Interfaces;

namespace ALVARIO.Server
{
    internal class InfoCertificateEventArgs
    {
        public IRDXCredentialsSimpleCertificate ALVARIOCredentials { get; set; }

        /// <summary>
        /// ALVARIOCredentials stays null until assigned.
        /// </summary>
        public InfoCertificateEventArgs() {}

        /// <summary>
        /// Stores the argument without a null check, so passing null matches the parameterless
        /// constructor.
        /// </summary>
        public InfoCertificateEventArgs(IRDXCredentialsSimpleCertificate alvarioCredentials)
        {
            ALVARIOCredentials = alvarioCredentials;
        }
    }
}
