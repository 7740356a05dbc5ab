using ALVARIO.CredentialStorage.Entities.Interfaces;

namespace ALVARIO.CredentialManager
{
    internal class InfoCardEventArgs
    {
        public IRDXCredentialsCard ALVARIOCredentials { get; set; }

        public InfoCardEventArgs() {}

        public InfoCardEventArgs(IRDXCredentialsCard alvarioCredentials)
        {
            ALVARIOCredentials = alvarioCredentials;
        }
    }
}
