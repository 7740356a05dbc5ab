using ALVARIO.CredentialStorage.Entities.Interfaces;

namespace ALVARIO.CredentialManager
{
    internal class InfoCertificateEventArgs
    {
        public IRDXCredentialsCertificate ALVARIOCredentials { get; set; }

        public InfoCertificateEventArgs() {}

        public InfoCertificateEventArgs(IRDXCredentialsCertificate alvarioCredentials)
        {
            ALVARIOCredentials = alvarioCredentials;
        }
    }
}
