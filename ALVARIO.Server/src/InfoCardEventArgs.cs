using ALVARIO.CredentialStorage.Entities.Interfaces;

namespace ALVARIO.Server
{
    internal class InfoCardEventArgs
    {
        public IRDXCredentialsSimpleCard ALVARIOCredentials { get; set; }

        /// <summary>
        /// Leaves ALVARIOCredentials null until assigned, so readers must allow for no card.
        /// </summary>
        public InfoCardEventArgs() {}

        public InfoCardEventArgs(IRDXCredentialsSimpleCard alvarioCredentials)
        {
            ALVARIOCredentials = alvarioCredentials;
        }
    }
}
