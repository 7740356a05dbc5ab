/*
 * Outcome recorded for a login history entry: success, error or invalid credentials.
 */
namespace ALVARIO.Services.Shared
{
    internal enum LoginHistoryStatus
    {
        Success = 0,
        Error = 1,
        InvalidCredentials = 2
    }
}
