/*
 * Converts the result objects returned by the credential storage and password storage layers into
 * the matching response objects of the shared server contract, as C# extension methods named Map.
 * Each method starts from a new response, copies Success, Error and ErrorCode, and then copies or
 * wraps the payload. Entity payloads are wrapped in Compat types, and collections are rebuilt with
 * ToList or ToDictionary, so the response never holds the result's own list or dictionary
 * instance. A null collection stays null. How null elements inside a collection are handled
 * differs from method to method.
 */
using System.Linq;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Results;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Results;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Results;
using ALVARIO.Server.Shared.Responses;

namespace ALVARIO.Server.Service
{
    /// <summary>
    /// The class is internal, so these overloads can be called only inside this assembly. The
    /// compiler chooses the overload from the static type of the result, so every result type needs
    /// its own Map method here.
    /// </summary>
    internal static class Mapper
    {
        /// <summary>
        /// A single credential is wrapped in ALVARIOCredentialsCompat only when it is present. A
        /// null AlvarioCredentials stays null, so a failed lookup still carries its error fields.
        /// SubKey is passed through unchanged.
        /// </summary>
        public static ResponseGetById Map(this ResultGetById result)
        {
            return new ResponseGetById
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                AlvarioCredentials = result.AlvarioCredentials != null? new ALVARIOCredentialsCompat(result.AlvarioCredentials): null,
                SubKey = result.SubKey
            };
        }

        /// <summary>
        /// A null element in the list maps to a null element in the output instead of being
        /// wrapped. The output keeps the same count and order as the input, so a caller can match
        /// entries to positions. For example, an input of [a, null, b] gives [Compat(a), null,
        /// Compat(b)].
        /// </summary>
        public static ResponseGetByIds Map(this ResultGetByIds result)
        {
            return new ResponseGetByIds
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                AlvarioCredentials = result.AlvarioCredentials?.Select(x => x != null? new ALVARIOCredentialsCompat(x): null).ToList()
            };
        }
        
        /// <summary>
        /// Unlike the ById and ByIds mappings, every element of Credentials is passed to the
        /// ALVARIOCredentialsCompat constructor with no null test. Only a null list as a whole is
        /// kept as null. InvalidPassword is copied separately from Success, so a caller can see
        /// both values.
        /// </summary>
        public static   ResponseGetByIdentity Map(this ResultGetByIdentity result)
        {
            return new ResponseGetByIdentity
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                Credentials = result.Credentials?.Select(x => new ALVARIOCredentialsCompat(x)).ToList(),
                InvalidPassword = result.InvalidPassword
            };
        }

        /// <summary>
        /// Timestamp is copied from the result unchanged. Credentials are wrapped element by
        /// element with no null test, the same way as in the ByIdentity mapping.
        /// </summary>
        public static ResponseGetByStamp Map(this ResultGetByStamp result)
        {
            return new ResponseGetByStamp
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                Credentials = result.Credentials?.Select(x => new ALVARIOCredentialsCompat(x)).ToList(),
                Timestamp = result.Timestamp
            };
        }

        /// <summary>
        /// Only the Id is carried over as payload. No entity is wrapped here.
        /// </summary>
        public static ResponseGetIdByTemplate Map(this ResultGetIdByTemplate result)
        {
            return new ResponseGetIdByTemplate
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                Id = result.Id,
            };
        }

        /// <summary>
        /// Both the Id and the SubKey produced by the save are returned to the caller.
        /// </summary>
        public static ResponseSave Map(this ResultSave result)
        {
            return new ResponseSave
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                Id = result.Id,
                SubKey = result.SubKey,
            };
        }

        public static ResponseSaveCredentials Map(this ResultSaveCredentials result)
        {
            return new ResponseSaveCredentials
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
            };
        }

        public static ResponseDelete Map(this ResultDelete result)
        {
            return new ResponseDelete()
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
            };
        }

        public static ResponseHello Map(this ResultHello result)
        {
            return new ResponseHello
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
            };
        }

        /// <summary>
        /// Each setting appears twice, once with a G_ prefix and once without, and both sets are
        /// copied one to one. PinHash is passed through as stored and is not computed or checked
        /// here.
        /// </summary>
        public static ResponseGetUserSettings Map(this ResultGetUserSettings result)
        {
            return new ResponseGetUserSettings
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                G_AutoSignout = result.G_AutoSignout,
                G_FullSignout = result.G_FullSignout,
                G_PinUse = result.G_PinUse,
                G_OnLoginCmd = result.G_OnLoginCmd,
                G_Updated = result.G_Updated,
                AutoSignout = result.AutoSignout,
                FullSignout = result.FullSignout,
                PinUse = result.PinUse,
                PinHash = result.PinHash,
                OnLoginCmd = result.OnLoginCmd,
                Updated = result.Updated,
            };
        }

        public static ResponseSaveUserSettings Map(this ResultSaveUserSettings result)
        {
            return new ResponseSaveUserSettings
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
            };
        }

        /// <summary>
        /// Only G_Updated, FutureProperty and Updated are carried as payload. The order of the
        /// assignments has no effect, because each one sets a different property.
        /// </summary>
        public static ResponseGetMachineSettings Map(this ResultGetMachineSettings result)
        {
            return new ResponseGetMachineSettings
            {
                G_Updated = result.G_Updated,
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                FutureProperty = result.FutureProperty,
                Updated = result.Updated,
            };
        }

        public static ResponseSaveMachineSettings Map(this ResultSaveMachineSettings result)
        {
            return new ResponseSaveMachineSettings
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
            };
        }

        public static ResponseGetLicense Map(this ResultGetLicense result)
        {
            return new ResponseGetLicense
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                LicenseCode = result.LicenseCode,
            };
        }

        public static ResponseImAlive Map(this ResultImAlive result)
        {
            return new ResponseImAlive
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
            };
        }

        public static ResponseAddLoginHistory Map(this ResultAddLoginHistory result)
        {
            return new ResponseAddLoginHistory
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
            };
        }

        /// <summary>
        /// FileData is passed through together with BlockIndex and BlockSize. The caller receives
        /// one block of the file per response, together with the values that place that block.
        /// </summary>
        public static ResponseGetClientUpdate Map(this ResultGetClientUpdate result)
        {
            return new ResponseGetClientUpdate
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                FileName = result.FileName,
                FileData = result.FileData,
                BlockIndex = result.BlockIndex,
                BlockSize = result.BlockSize
            };
        }


        // PassRR
        public static ResponseGetEntry Map(this ResultGetEntry result)
        {
            // The entry is wrapped in PasswordEntryCompat only when it is present. Otherwise
            // PasswordEntry stays null.
            return new ResponseGetEntry()
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                PasswordEntry = result.PasswordEntry != null? new PasswordEntryCompat(result.PasswordEntry): null
            };
        }
        /// <summary>
        /// Null group elements stay null in place, so the output keeps the same count and order as
        /// the input. InvalidPasswordExists is copied as its own value, apart from Success.
        /// </summary>
        public static ResponseGetGroups Map(this ResultGetGroups result)
        {
            return new ResponseGetGroups()
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                PasswordGroups = result.PasswordGroups?.Select(x => x != null? new PasswordGroupCompat(x): null).ToList(),
                InvalidPasswordExists = result.InvalidPasswordExists,
            };
        }
        /// <summary>
        /// The same null-preserving, order-keeping projection is used as for groups. A null
        /// PasswordEntries list stays null.
        /// </summary>
        public static ResponseGetEntries Map(this ResultGetEntries result)
        {
            return new ResponseGetEntries()
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                PasswordEntries = result.PasswordEntries?.Select(x => x != null? new PasswordEntryCompat(x): null).ToList(),
            };
        }
        /// <summary>
        /// A new dictionary is built with the same keys. Each value list is rebuilt with entries
        /// wrapped in PasswordEntryCompat, and a null value list stays null. ToDictionary requires
        /// the keys to be unique and not null. For example, a key g1 mapped to [e1, e2] becomes g1
        /// mapped to [Compat(e1), Compat(e2)]. The entries inside each list get no per-element null
        /// test.
        /// </summary>
        public static ResponseGetEntriesByGroups Map(this ResultGetEntriesByGroups result)
        {
            return new ResponseGetEntriesByGroups()
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                PasswordEntriesByGroups = result.PasswordEntriesByGroups?.ToDictionary(k => k.Key, v => v.Value?.Select(x => new PasswordEntryCompat(x)).ToList()),
            };
        }
        /// <summary>
        /// This combines the group projection of the GetGroups mapping with the dictionary
        /// projection of the GetEntriesByGroups mapping. The two are built independently, so a null
        /// in one collection leaves the other one unaffected.
        /// </summary>
        public static ResponseGetGroupsAndEntries Map(this ResultGetGroupsAndEntries result)
        {
            return new ResponseGetGroupsAndEntries()
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                PasswordGroups = result.PasswordGroups?.Select(x => x != null ? new PasswordGroupCompat(x) : null).ToList(),
                PasswordEntriesByGroups = result.PasswordEntriesByGroups?.ToDictionary(k => k.Key, v => v.Value?.Select(x => new PasswordEntryCompat(x)).ToList()),
            };
        }
        /// <summary>
        /// Uid is returned so the caller can refer to the saved group afterwards.
        /// </summary>
        public static ResponseSaveGroup Map(this ResultSaveGroup result)
        {
            return new ResponseSaveGroup
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                Uid = result.Uid
            };
        }
        /// <summary>
        /// Uid is returned here as well, in the same way as for a saved group.
        /// </summary>
        public static ResponseSaveEntry Map(this ResultSaveEntry result)
        {
            return new ResponseSaveEntry()
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
                Uid = result.Uid,
            };
        }
        /// <summary>
        /// A bulk save returns only the shared status fields and no identifiers.
        /// </summary>
        public static ResponseSaveGroupsAndEntries Map(this ResultSaveGroupsAndEntries result)
        {
            return new ResponseSaveGroupsAndEntries()
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
            };
        }
        public static ResponseDeleteGroup Map(this ResultDeleteGroup result)
        {
            return new ResponseDeleteGroup()
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
            };
        }
        public static ResponseDeleteEntry Map(this ResultDeleteEntry result)
        {
            return new ResponseDeleteEntry()
            {
                Success = result.Success,
                Error = result.Error,
                ErrorCode = result.ErrorCode,
            };
        }
    }
}
