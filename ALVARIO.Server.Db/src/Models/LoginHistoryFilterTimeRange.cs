/*
 * Time ranges; LastMonth and LastYear also include the current period.
 */
namespace ALVARIO.Server.Db.Models
{
    internal enum LoginHistoryFilterTimeRange
    {
        ThisMonth,
        LastMonth,
        ThisYear,
        LastYear,
        AllTime
    }
}
