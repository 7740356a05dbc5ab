/*
 * Finger credential set: base members plus a name, the finger type and a fingerprint template
 * string.
 */
using ALVARIO.Biometrics;

namespace ALVARIO.CredentialStorage.Interfaces
{
    internal interface IRDXCredentialsFinger : IRDXCredentialsBase, IRDXCredentialIdentity
    {
        string Name { get; set; }
        FingerTypes FingerType { get; set; }
        string Template { get; set; }
    }
}
