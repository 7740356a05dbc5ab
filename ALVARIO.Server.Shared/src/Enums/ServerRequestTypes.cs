/*
 * Gives each request kind a fixed integer: generic lookups, saves and deletes, plus settings,
 * license, alive reports, login history, client update, credentials, and password group and entry
 * operations.
 */
namespace ALVARIO.Server.Shared.Enums
{
    internal enum ServerRequestTypes
    {
        /// <summary>
        /// Numbering starts at 1, so a default zero matches no member and can be told apart from a
        /// real request kind.
        /// </summary>
        GetById                 = 1,
        GetByIdentity           = 2,
        GetIdByTemplate         = 3,
        Save                    = 4,
        Delete                  = 5,
        Hello                   = 6,
        GetUserSettings         = 7,
        GetMachineSettings      = 8,
        GetLicense              = 9,
        ImAlive                 = 10,
        AddLoginHistory         = 11,
        GetClientUpdate         = 12,
        GetByIds                = 13,
        GetEntry                = 14,
        GetGroups               = 15,
        GetEntries              = 16,
        GetEntriesByGroups      = 17,
        GetGroupsAndEntries     = 18,
        SaveGroup               = 19,
        SaveEntry               = 20,
        DeleteGroup             = 21,
        DeleteEntry             = 22,
        SaveGroupsAndEntries    = 23,
        SaveUserSettings        = 24,
        SaveMachineSettings     = 25,
        GetByStamp              = 26,
        /// <summary>
        /// The values are explicit, so a new kind should take the next free number; renumbering or
        /// reusing a value changes how any stored or sent integer is read.
        /// </summary>
        SaveCredentials         = 27
    }
}
