/*
 * Status filter choices; All, the default, leaves status unfiltered.
 */
namespace ALVARIO.Server.Db.Models
{
    internal enum LoginHistoryFilterStatus
    {
        All,
        Success,
        Error,
        InvalidCredentials
    }
}
