namespace ALVARIO.Server.Shared.Enums
{
    /// <summary>
    /// Error codes of a client call: the server could not be reached, or it gave no answer.
    /// </summary>
    internal enum ResultError
    {
        SERVER_ERROR = 1,
        CLIENT_ERROR = 2
    }
}
