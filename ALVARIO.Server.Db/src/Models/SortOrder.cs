/*
 * Sort direction; any value other than Descending sorts ascending.
 */
namespace ALVARIO.Server.Db.Models
{
    internal enum SortOrder
    {
        Ascending,
        Descending
    }
}
