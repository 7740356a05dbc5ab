using ALVARIO.CredentialStorage.Entities.Interfaces;

namespace ALVARIO.CredentialManager
{
    internal class InfoFingerEventArgs
    {
        public IRDXCredentialsFinger ALVARIOCredentials { get; set; }

        public InfoFingerEventArgs() {}

        public InfoFingerEventArgs(IRDXCredentialsFinger alvarioCredentials)
        {
            ALVARIOCredentials = alvarioCredentials;
        }
    }
}
