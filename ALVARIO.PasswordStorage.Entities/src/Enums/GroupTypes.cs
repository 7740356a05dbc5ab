/*
 * Group kinds, stored as hex strings; unparsable values become Local.
 */
namespace ALVARIO.PasswordStorage.Entities.Enums
{
    internal enum GroupTypes
    {
        Local = 1,
        Remote = 2,
        Server = 3
    }
}
