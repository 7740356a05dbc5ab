/*
 * Two storage kinds numbered from 1, so the default zero names neither.
 */
namespace ALVARIO.Server.Shared.Enums
{
    internal enum StorageTypes
    {
        Local           = 1,
        Network         = 2
    }
}
