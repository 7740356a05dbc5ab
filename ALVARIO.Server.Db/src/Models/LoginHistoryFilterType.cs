/*
 * Type filter choices; All adds no filter, and Logout also matches LogoutAuto.
 */
namespace ALVARIO.Server.Db.Models
{
    internal enum LoginHistoryFilterType
    {
        All,
        Card,
        Fingerprint,
        Certificate,
        Other = 16,
        Logout = 0x0100
    }
}
