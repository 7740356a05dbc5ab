namespace ALVARIO.CredentialStorage.Interfaces
{
    /// <summary>
    /// Domain may be empty; User then holds the whole identity.
    /// </summary>
    internal interface IRDXCredentialIdentity
    {
        string Domain { get; set; }
        string User { get; set; }
    }
}
