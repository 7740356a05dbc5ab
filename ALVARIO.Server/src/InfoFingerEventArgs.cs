using ALVARIO.CredentialStorage.Entities.Interfaces;

namespace ALVARIO.Server
{
    internal class InfoFingerEventArgs
    {
        public IRDXCredentialsSimpleFinger ALVARIOCredentials { get; set; }

        /// <summary>
        /// Leaves ALVARIOCredentials null until assigned, so readers must allow for no
        /// fingerprint.
        /// </summary>
        public InfoFingerEventArgs() {}

        public InfoFingerEventArgs(IRDXCredentialsSimpleFinger alvarioCredentials)
        {
            ALVARIOCredentials = alvarioCredentials;
        }
    }
}
