/*
 * Enumerations shared across the manager: the app edition, the action codes that list controls
 * hand to their MenuClick handler, and the kind of entry list being shown.
 */
namespace ALVARIO.PasswordManager.Shared.Enums
{
    internal enum PasswordAppTypes
    {
        Client,
        Server,
        /// <summary>
        /// The client edition, named for its private (unshared) groups.
        /// </summary>
        Private = Client
    }

    internal enum MenuTypes
    {
        GroupType,
        GroupAdd,
        GroupEdit,
        GroupDelete,
        EntryAdd,
        EntryEdit,
        EntryDelete,
        EntryCopyUsername,
        EntryCopyPassword,
        ToolsExport,
        ToolsImport,
        Search
    }

    /// <summary>
    /// Stored as short, so each value fits in 16 bits.
    /// </summary>
    internal enum EntryListTypes : short
    {
        Group,
        Search
    }
}
