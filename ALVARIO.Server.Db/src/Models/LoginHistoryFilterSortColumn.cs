/*
 * Columns GetRecordsAsync can sort by; Stamp is the enum's default value.
 */
namespace ALVARIO.Server.Db.Models
{
    internal enum LoginHistoryFilterSortColumn
    {
        Stamp,
        Domain,
        User,
        Host,
        Identifier,
        Type,
        Status
    }
}
