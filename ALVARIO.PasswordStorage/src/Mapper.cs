/*
 * Converts responses returned by the server into the result objects used by the storage layer,
 * with one extension method per operation. Each copies Success, Error and ErrorCode unchanged,
 * plus a Uid for saves. Collections are rebuilt into fresh lists and dictionaries typed by the
 * model interfaces. Each item is added as it is, not reconstructed.
 */
using System.Collections.Generic;

namespace ALVARIO.PasswordStorage
{
    using Entities;
    using Entities.Interfaces;
    using Results;
    using Server.Shared.Responses;

    static class Mapper
    {
        /// <summary>
        /// PasswordEntry is assigned directly, with no conversion.
        /// </summary>
        public static ResultGetEntry Map(this ResponseGetEntry response)
        {
            return new ResultGetEntry()
            {
                PasswordEntry = response.PasswordEntry,
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode
            };
        }

        public static ResultGetGroups Map(this ResponseGetGroups response)
        {
            var result = new ResultGetGroups();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            // A new list is built so the result does not share the response's collection object.
            result.PasswordGroups = new List<IPasswordGroupModel>();

            // Naming PasswordGroupCompat in the foreach casts each element. An element of another
            // type throws InvalidCastException, and a null PasswordGroups throws
            // NullReferenceException; neither is caught here.
            foreach (PasswordGroupCompat passwordGroup in response.PasswordGroups)
            {
                result.PasswordGroups.Add(passwordGroup);
            }

            // InvalidPasswordExists is carried over only in this group-listing result.
            result.InvalidPasswordExists = response.InvalidPasswordExists;

            return result;
        }

        public static ResultGetEntries Map(this ResponseGetEntries response)
        {
            var result = new ResultGetEntries();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            result.PasswordEntries = new List<IPasswordEntryModel>();

            // Same per-element cast as for groups, here to PasswordEntryCompat.
            foreach (PasswordEntryCompat passwordEntry in response.PasswordEntries)
            {
                result.PasswordEntries.Add(passwordEntry);
            }

            return result;
        }

        public static ResultGetEntriesByGroups Map(this ResponseGetEntriesByGroups response)
        {
            var result = new ResultGetEntriesByGroups();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            // Keys are turned into strings, so the result dictionary is keyed by each response
            // key's ToString text, whatever the key's type in the response.
            result.PasswordEntriesByGroups = new Dictionary<string, List<IPasswordEntryModel>>();

            foreach (var passwordEntriesByGroups in response.PasswordEntriesByGroups)
            {
                var passwordEntries = new List<IPasswordEntryModel>();
                foreach (PasswordEntryCompat passwordEntry in passwordEntriesByGroups.Value)
                {
                    passwordEntries.Add(passwordEntry);
                }

                // Dictionary.Add throws ArgumentException if two response keys yield the same
                // string, so duplicate keys after conversion fail the whole mapping.
                result.PasswordEntriesByGroups.Add(passwordEntriesByGroups.Key.ToString(), passwordEntries);
            }

            return result;
        }

        /// <summary>
        /// Combines the group mapping and the entries-by-group mapping above; unlike the group-only
        /// mapping, it does not copy InvalidPasswordExists.
        /// </summary>
        public static ResultGetGroupsAndEntries Map(this ResponseGetGroupsAndEntries response)
        {
            var result = new ResultGetGroupsAndEntries();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            result.PasswordGroups = new List<IPasswordGroupModel>();

            foreach (PasswordGroupCompat passwordGroup in response.PasswordGroups)
            {
                result.PasswordGroups.Add(passwordGroup);
            }

            result.PasswordEntriesByGroups = new Dictionary<string, List<IPasswordEntryModel>>();

            foreach (var passwordEntriesByGroups in response.PasswordEntriesByGroups)
            {
                var passwordEntries = new List<IPasswordEntryModel>();
                foreach (PasswordEntryCompat passwordEntry in passwordEntriesByGroups.Value)
                {
                    passwordEntries.Add(passwordEntry);
                }

                result.PasswordEntriesByGroups.Add(passwordEntriesByGroups.Key.ToString(), passwordEntries);
            }

            return result;
        }

        /// <summary>
        /// Only the two single-item save mappings carry a Uid; the other save and delete mappings
        /// copy just the status fields.
        /// </summary>
        public static ResultSaveGroup Map(this ResponseSaveGroup response)
        {
            return new ResultSaveGroup()
            {
                Uid = response.Uid,
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode
            };
        }

        public static ResultSaveEntry Map(this ResponseSaveEntry response)
        {
            return new ResultSaveEntry()
            {
                Uid = response.Uid,
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode
            };
        }

        /// <summary>
        /// Bulk save returns status only; no Uid or collections are mapped.
        /// </summary>
        public static ResultSaveGroupsAndEntries Map(this ResponseSaveGroupsAndEntries response)
        {
            return new ResultSaveGroupsAndEntries()
            {
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode
            };
        }

        /// <summary>
        /// Delete results carry status only, so a failed delete is signalled through Success and
        /// Error rather than an exception.
        /// </summary>
        public static ResultDeleteGroup Map(this ResponseDeleteGroup response)
        {
            return new ResultDeleteGroup()
            {
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode
            };
        }

        public static ResultDeleteEntry Map(this ResponseDeleteEntry response)
        {
            return new ResultDeleteEntry()
            {
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode
            };
        }
    }
}
