using System.Runtime.InteropServices;
using CredentialProvider.Interop;

namespace ALVARIO.CredentialProvider
{
    /// <summary>
    /// The tile LogonUI renders: a credential that also tells the user's SID.
    /// </summary>
    [ComVisible(true)]
    public interface IRDXWindowsCredentialProviderTile : ICredentialProviderCredential2
    {
    }
}
