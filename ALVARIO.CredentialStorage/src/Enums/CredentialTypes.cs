namespace ALVARIO.CredentialStorage.Enums
{
    /// <summary>
    /// Simple enumeration to represent type of credential set.
    /// </summary>
    internal enum CredentialTypes
    {
        /// <summary>
        /// Starts at 1, so a zero or default value matches no credential type.
        /// </summary>
        Card = 1,
        Finger
    }
}
