using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using ALVARIO.Log;
using ALVARIO.PasswordStorage.Interfaces;
using ALVARIO.PasswordStorage.Resources;
using ALVARIO.PasswordStorage.Results;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Extensions;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.PasswordStorage.Extensions;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Utils.Cryptography;
using ALVARIO.License;

namespace ALVARIO.PasswordStorage
{
    /// <summary>
    /// Registry-backed password storage under the local machine hive. Each group is a GUID-named
    /// subkey holding encrypted values. Each entry is a GUID-named subkey of its group. Reads
    /// filter by password hash, stored group type and, for server storage, per-user sharing
    /// patterns.
    /// </summary>
    internal class StorageLocal : IStorage, IDisposable
    {
        //Logging
        private readonly ALVARIOEventLog eventLog;

        //Encryption
        private readonly IMapper mapper;
        private readonly IHashProvider hashProvider;

        //Storage
        private readonly RegistryKey baseRegistryKey;
        private readonly ALVARIO.Server.Shared.ClientSetting clientSetting;

        //General
        private readonly ICryptoProvider cryptoProvider;
        /// <summary>
        /// Always Local, whichever group type a call uses. Local, Network and Server differ only
        /// in the subkey they use.
        /// </summary>
        public StorageTypes StorageType
        {
            get { return StorageTypes.Local; }
        }

        // License Info
        private readonly ILicenseInfo licenseInfo;

        #region Constructors

        /// <summary>
        /// Every helper is created here before the registry is touched, so logging is available
        /// when opening the key fails.
        /// </summary>
        public StorageLocal()
        {
            this.eventLog = new ALVARIOEventLog();
            this.mapper = new Entities.Mapper();
            this.hashProvider = new HashProvider();
            this.clientSetting = new ClientSetting();
            this.cryptoProvider = new CryptoProvider();
            this.licenseInfo = new LicenseInfo(false, null);

            // The base key stays open for the object's lifetime and is released in Dispose. If it
            // cannot be opened, it stays null, and every later call returns its operation's
            // generic error instead of throwing.
            try
            {
                //Keep opened the registry key
                this.baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW)
                    .OpenSubKey("SOFTWARE", false)
                    .OpenSubKey("Braribex", false);
            }
            catch (Exception e)
            {
                this.baseRegistryKey = null;
                this.eventLog?.LogEntry("Failed to open registry.\n" + e, EventLogEntryType.Error);
            }
        }

        #endregion Constructors

        #region Methods

        #region Public

        #region Get Methods

        /// <summary>
        /// Get the first password entry that matches the window parameter
        /// The result will be null if don't find a match
        /// </summary>
        /// <param name="user">The user (not used if groupType is 'Server').</param>
        /// <param name="window">The target window</param>
        /// <param name="password">
        ///     The password to decrypt (the password used to secure
        ///     password groups and entries) (not used if groupType is 'Server').
        /// </param>
        /// <param name="groupType">The password group type.</param>
        /// <returns>The password entry or null.</returns>
        public async Task<ResultGetEntry> GetEntryAsync(string user, TargetWindowModel window,
            GroupTypes groupType, string password)
        {
            // The registry work runs on a pool thread so the caller's thread is not blocked.
            return await Task.Run<ResultGetEntry>(async () =>
            {
                ResultGetEntry result = new ResultGetEntry();
                ResultGetGroups resultGroups = await this.GetGroupsAsync(user, groupType, password);
                if (resultGroups.Success)
                {
                    foreach (IPasswordGroupModel group in resultGroups.PasswordGroups)
                    {
                        ResultGetEntries resultEntriesByGroup = await this.GetEntriesAsync(user, group.Uid, groupType, password);
                        if (resultEntriesByGroup.Success)
                        {
                            foreach (IPasswordEntryModel entry in resultEntriesByGroup.PasswordEntries)
                            {
                                //Find window match
                                if (entry.AutoTypeEnable)
                                {
                                    // When the window carries no additional info, matching is by
                                    // window title. Otherwise only RDP entries are matched against
                                    // the remote host in AdditionalInfo. An entry of the other
                                    // kind is never tried for that window.
                                    if (string.IsNullOrEmpty(window.AdditionalInfo))
                                    {
                                        // Title matching also needs a non-empty auto-type
                                        // sequence, because there would be nothing to type. The
                                        // entry's AutoTypeWindow is the pattern, so "*Remote*"
                                        // matches any title containing "Remote".
                                        if (entry.AutoTypeType == AutoTypeTypes.Window
                                            && !string.IsNullOrEmpty(entry.AutoTypeSequence)
                                            && StorageLocal.CompareWildcardString(window.Title, entry.AutoTypeWindow))
                                        {
                                            // Groups and entries are scanned in the order the
                                            // registry returns them, and the first match wins.
                                            result.PasswordEntry = entry;
                                            result.Success = true;
                                            return result;
                                        }
                                    }
                                    else if (entry.AutoTypeType == AutoTypeTypes.RDP
                                        && !string.IsNullOrEmpty(entry.AutoTypeRdpHost)
                                        && entry.AutoTypeRdpHost.Trim().ToLower() == window.AdditionalInfo.ToLower())
                                    {
                                        result.PasswordEntry = entry;
                                        result.Success = true;
                                        return result;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A failed entry read in any group stops the whole search with that
                            // error, even if a later group would have matched.
                            result.Error = resultEntriesByGroup.Error;
                            result.ErrorCode = resultEntriesByGroup.ErrorCode;
                            result.Success = false;
                            return result;
                        }
                    }
                    //No matches found (not a error)
                    result.PasswordEntry = null;
                    result.Success = true;
                    return result;
                }
                else
                {
                    result.Error = resultGroups.Error;
                    result.ErrorCode = resultGroups.ErrorCode;
                    result.Success = false;
                    return result;
                }
            });
        }

        /// <summary>
        /// Read all password groups on a specific storage.
        /// </summary>
        /// <param name="user">The user (not used if groupType is 'Server').</param>
        /// <param name="password">
        ///     The password to decrypt (the password used to secure
        ///     password groups and entries) (not used if groupType is 'Server').
        /// </param>
        /// <param name="groupType">The password group type.</param>
        /// <param name="deleteInvalidated">
        ///     Defines to delete the inconsistent password
        ///     groups (passwordGroups and invalidPasswordExists).
        /// </param>
        /// <returns>The passwordGroups and invalidPasswordExists to be read.</returns>
        public async Task<ResultGetGroups> GetGroupsAsync(string user, GroupTypes groupType,
            string password, bool deleteInvalidated = false)
        {
            return await Task.Run<ResultGetGroups>(async () =>
            {
                ResultGetGroups result = new ResultGetGroups();
                string originUser = user;

                //Unified group read
                if (groupType == GroupTypes.Server)
                {
                    // Server storage is always read as the fixed server account with its own key,
                    // so the caller's user and password are ignored. originUser keeps the real
                    // caller for the sharing checks below.
                    user = "$ALVARIO\\$server";
                    password = "<server-encryption-key>";
                }

                // The key is opened writable only when invalid groups are to be deleted, because
                // DeleteSubKeyTree below needs write access.
                RegistryKey rkGroups = this.GetPasswordsRegistryKey(groupType, user, deleteInvalidated);
                if (rkGroups != null)
                {
                    string passwordHash = this.hashProvider.ComputeHash(password);

                    foreach (string subKeyName in rkGroups.GetSubKeyNames())
                    {
                        Guid groupUid;
                        // Only subkeys written in the 36-character hyphenated GUID form are
                        // treated as groups. Other names are skipped, including names
                        // Guid.TryParse would accept, such as 32 plain digits or the braced form.
                        if (subKeyName.Length == 36 && Guid.TryParse(subKeyName, out groupUid))
                        {
                            RegistryKey rkGroup = rkGroups.OpenSubKey(subKeyName, false);
                            // Groups whose stored GT value differs from the requested type are
                            // ignored, even when they sit under this storage.
                            if (Entities.Mapper.ParseGroupType(rkGroup.GetValue("GT")) == groupType)
                            {
                                object groupSecureObject = rkGroup.GetValue("GSH");
                                // A group with no GSH value counts as protected by a different
                                // password, just like a hash mismatch.
                                if (groupSecureObject == null
                                    || !this.hashProvider.CompareHash((string)groupSecureObject, passwordHash))
                                {
                                    // The flag tells the caller that some groups could not be
                                    // opened with this password. Those groups are not returned.
                                    if (!result.InvalidPasswordExists)
                                    {
                                        result.InvalidPasswordExists = true;
                                    }

                                    if (deleteInvalidated)
                                    {
                                        try
                                        {
                                            //Delete the key tree if not match secure hash
                                            rkGroups.DeleteSubKeyTree(subKeyName);
                                        }
                                        catch { continue; }
                                    }
                                }
                                else
                                {
                                    Dictionary<string, string> encGroupProperties = new Dictionary<string, string>();
                                    foreach (string valueName in rkGroup.GetValueNames())
                                    {
                                        object value = rkGroup.GetValue(valueName);
                                        if (value != null)
                                        {
                                            //Add the encrypted key value pairs
                                            encGroupProperties.Add(valueName, value.ToString());
                                        }
                                    }

                                    PasswordGroupEntity encGroupEntity = new PasswordGroupEntity();
                                    //Parse all values to a password group entity
                                    encGroupEntity.EntityFromKeyValuePairs(encGroupProperties);

                                    // A group that fails to map or decrypt is skipped without an
                                    // error, so one bad group never fails the whole read.
                                    try
                                    {
                                        //Map and decrypt the password group entity to a password group model
                                        IPasswordGroupModel groupModel = this.mapper.Map(encGroupEntity, password);
                                        groupModel.Uid = groupUid;

                                        // The share check uses the caller, not the substituted
                                        // server account.
                                        if (ValidItemToAdd(originUser, groupType, groupModel.Shared))
                                        {
                                            result.PasswordGroups.Add(groupModel);
                                        }
                                        else if (groupType == GroupTypes.Server)
                                        {
                                            // A server group that is not shared with the user is
                                            // still listed when at least one of its entries is
                                            // visible to them. That way the group shows up
                                            // wherever they can reach an entry. This costs a full
                                            // entry read for each such group.
                                            ResultGetEntries resultEntriesByGroup =
                                                await this.GetEntriesAsync(originUser, groupUid, groupType, password);
                                            if (resultEntriesByGroup.Success && resultEntriesByGroup.PasswordEntries.Count > 0)
                                            {
                                                result.PasswordGroups.Add(groupModel);
                                            }
                                        }
                                    }
                                    catch { continue; }
                                }
                            }
                        }
                    }

                    // Reaching here is success even when no group matched or every group was
                    // rejected.
                    result.Success = true;
                    return result;
                }
                else
                {
                    // A null key means the registry could not be opened at all, which is different
                    // from "no groups".
                    result.Error = Errors.UnknownExceptionReadGroups;
                    result.Success = false;
                    return result;
                }
            });
        }

        /// <summary>
        /// Read all password entries on a password group.
        /// </summary>
        /// <param name="user">The user (not used if groupType is 'Server').</param>
        /// <param name="groupUid">The password entries group.</param>
        /// <param name="password">
        ///     The password to decrypt (the password used to secure
        ///     password groups and entries) (not used if groupType is 'Server').
        /// </param>
        /// <param name="groupType">The password group type.</param>
        /// <returns>The passwordEntries to be read.</returns>
        public async Task<ResultGetEntries> GetEntriesAsync(string user, Guid groupUid, GroupTypes groupType,
            string password)
        {
            return await Task.Run<ResultGetEntries>(() =>
            {
                ResultGetEntries result = new ResultGetEntries();
                string originUser = user;

                //Unified entry read
                if (groupType == GroupTypes.Server)
                {
                    // Same substitution as in the group read. Only the sharing checks use
                    // originUser.
                    user = "$ALVARIO\\$server";
                    password = "<server-encryption-key>";
                }

                // Opened writable although this method only reads. Every storage call creates
                // missing user subkeys, so the first read for a new user also creates its key.
                RegistryKey rkGroups = this.GetPasswordsRegistryKey(groupType, user, true);
                if (rkGroups != null)
                {
                    RegistryKey rkGroup = rkGroups.OpenSubKey(groupUid.ToRegistryKey(), false);
                    if (rkGroup != null)
                    {
                        string passwordHash = this.hashProvider.ComputeHash(password);

                        object groupSecureObject = rkGroup.GetValue("GSH");
                        // Entries are read only when the password hash matches the group's GSH. A
                        // missing group or a mismatch falls through to the generic read error
                        // below.
                        if (groupSecureObject != null && this.hashProvider.CompareHash((string)groupSecureObject, passwordHash))
                        {
                            foreach (string subKeyName in rkGroup.GetSubKeyNames())
                            {
                                Guid entryUid;
                                if (subKeyName.Length == 36 && Guid.TryParse(subKeyName, out entryUid))
                                {
                                    RegistryKey rkEntry = rkGroup.OpenSubKey(subKeyName, false);
                                    if (Entities.Mapper.ParseGroupType(rkGroup.GetValue("GT")) == groupType)
                                    {
                                        // Each entry carries its own password hash (EPH). Entries
                                        // that don't match are skipped silently rather than
                                        // failing the read.
                                        object entrySecureObject = rkEntry.GetValue("EPH");
                                        if (entrySecureObject != null
                                            && this.hashProvider.CompareHash((string)entrySecureObject, passwordHash))
                                        {
                                            Dictionary<string, string> encEntryProperties = new Dictionary<string, string>();
                                            foreach (string valueName in rkEntry.GetValueNames())
                                            {
                                                object value = rkEntry.GetValue(valueName);
                                                if (value != null)
                                                {
                                                    //Add the encrypted key value pairs
                                                    encEntryProperties.Add(valueName, value.ToString());
                                                }
                                            }

                                            PasswordEntryEntity encEntryEntity = new PasswordEntryEntity();
                                            //Parse all values to a password entry entity
                                            encEntryEntity.EntityFromKeyValuePairs(encEntryProperties);

                                            // An entry that fails to map or decrypt is skipped, so
                                            // the rest of the group is still returned.
                                            try
                                            {
                                                //Map and decrypt the password entry entity to a password group model
                                                IPasswordEntryModel entryModel = this.mapper.Map(encEntryEntity, password);
                                                entryModel.Uid = entryUid;

                                                if (ValidItemToAdd(originUser, groupType, entryModel.Shared))
                                                {
                                                    result.PasswordEntries.Add(entryModel);
                                                }
                                                else if (groupType == GroupTypes.Server && !IsServerUser(originUser))
                                                {
                                                    // This fallback applies when the entry's own share
                                                    // list rejects a non-server user. The group's GPH
                                                    // value is decrypted into a '|'-separated list of
                                                    // user patterns. Example: "alice|ops*" becomes
                                                    // ["alice", "ops*"], so "opsjoe" still sees the
                                                    // entry. A missing or empty GPH leaves the entry
                                                    // hidden.
                                                    object groupSharedObject = rkGroup.GetValue("GPH");
                                                    if (groupSharedObject != null)
                                                    {
                                                        string encryptedGroupShared = (string)groupSharedObject;
                                                        if (!string.IsNullOrEmpty(encryptedGroupShared))
                                                        {
                                                            string groupShared = this.cryptoProvider.Decrypt(password, encryptedGroupShared);
                                                            List<string> passwordGroupShared = string.IsNullOrEmpty(groupShared) ?
                                                                new List<string>() : groupShared.Split(Entities.Configuration.SHARED_SEPARATOR).ToList();
                                                            if (ValidItemToAdd(originUser, groupType, passwordGroupShared))
                                                            {
                                                                result.PasswordEntries.Add(entryModel);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch { continue; }
                                        }
                                    }
                                }
                            }

                            // Success is returned even when the group has no visible entries.
                            result.Success = true;
                            return result;
                        }
                    }
                }

                result.Error = Errors.UnknownExceptionReadEntries;
                result.Success = false;
                return result;
            });
        }

        /// <summary>
        /// Read all password entries by password groups.
        /// </summary>
        /// <param name="user">The user (not used if groupType is 'Server').</param>
        /// <param name="groupUids">The password entries groups.</param>
        /// <param name="password">
        ///     The password to decrypt (the password used to secure
        ///     password groups and entries) (not used if groupType is 'Server').
        /// </param>
        /// <param name="groupType">The password group type.</param>
        /// <returns>The passwordEntriesByGroups to be read.</returns>
        public async Task<ResultGetEntriesByGroups> GetEntriesByGroupsAsync(string user, List<Guid> groupUids,
            GroupTypes groupType, string password)
        {
            // Groups are read one at a time. The dictionary key is groupUid.ToString(), the
            // lower-case hyphenated form.
            ResultGetEntriesByGroups result = new ResultGetEntriesByGroups();
            foreach (Guid groupUid in groupUids)
            {
                ResultGetEntries resultEntriesByGroup = await this.GetEntriesAsync(user, groupUid, groupType, password);
                if (resultEntriesByGroup.Success)
                {
                    result.PasswordEntriesByGroups.Add(groupUid.ToString(), resultEntriesByGroup.PasswordEntries);
                }
                else
                {
                    // On the first failing group the partial results are discarded, so callers get
                    // either all groups or none.
                    result.PasswordEntriesByGroups = new Dictionary<string, List<IPasswordEntryModel>>();
                    result.Error = resultEntriesByGroup.Error;
                    result.ErrorCode = resultEntriesByGroup.ErrorCode;
                    result.Success = false;
                    return result;
                }
            }

            result.Success = true;
            return result;
        }

        /// <summary>
        /// 2 in 1 method, read all password groups and password entries by password groups.
        /// </summary>
        /// <param name="user">The user (not used if groupType is 'Server').</param>
        /// <param name="password">
        ///     The password to decrypt (the password used to secure
        ///     password groups and entries) (not used if groupType is 'Server').
        /// </param>
        /// <param name="groupType">The password group type.</param>
        /// <returns>The passwordGroups and passwordEntriesByGroups to be read.</returns>
        public async Task<ResultGetGroupsAndEntries> GetGroupsAndEntriesAsync(string user, GroupTypes groupType,
            string password)
        {
            ResultGetGroupsAndEntries result = new ResultGetGroupsAndEntries();
            // The same user and password are passed to both steps, so the entries are filtered by
            // the same sharing rules as the groups.
            ResultGetGroups resultGroups = await this.GetGroupsAsync(user, groupType, password);
            if (resultGroups.Success)
            {
                result.PasswordGroups = resultGroups.PasswordGroups;
            }
            else
            {
                result.PasswordGroups = new List<IPasswordGroupModel>();
                result.PasswordEntriesByGroups = new Dictionary<string, List<IPasswordEntryModel>>();
                result.Error = resultGroups.Error;
                result.ErrorCode = resultGroups.ErrorCode;
                result.Success = false;
                return result;
            }

            // Only groups that passed the password and share checks are asked for entries.
            List <Guid> groupUids = result.PasswordGroups.Select(x => x.Uid).ToList();
            ResultGetEntriesByGroups resultEntriesByGroups = await this.GetEntriesByGroupsAsync(user, groupUids, groupType, password);
            if (resultEntriesByGroups.Success)
            {
                result.PasswordEntriesByGroups = resultEntriesByGroups.PasswordEntriesByGroups;
            }
            else
            {
                // Both collections are reset on failure, so a failed call never returns groups
                // without their entries.
                result.PasswordGroups = new List<IPasswordGroupModel>();
                result.PasswordEntriesByGroups = new Dictionary<string, List<IPasswordEntryModel>>();
                result.Error = resultEntriesByGroups.Error;
                result.ErrorCode = resultEntriesByGroups.ErrorCode;
                result.Success = false;
                return result;
            }

            result.Success = true;
            return result;
        }

        #endregion Get Methods

        #region Save Methods

        /// <summary>
        /// Encrypt and save a password group on a specific storage.
        /// </summary>
        /// <param name="user">The user (not used if groupType is 'Server').</param>
        /// <param name="password">
        ///     The password to encrypt (the password used to secure
        ///     password groups and entries) (not used if groupType is 'Server').
        /// </param>
        /// <param name="groupModel">The password group model to save.</param>
        /// <param name="groupType">The password group type.</param>
        /// <returns>The success of save operation.</returns>
        public async Task<ResultSaveGroup> SaveGroupAsync(string user, IPasswordGroupModel groupModel,
            GroupTypes groupType, string password)
        {
            return await Task.Run<ResultSaveGroup>(() =>
            {
                ResultSaveGroup result = new ResultSaveGroup();

                // Server groups live under the fixed server account and key, the same ones the
                // reads use, whoever writes them.
                if (groupType == GroupTypes.Server)
                {
                    user = "$ALVARIO\\$server";
                    password = "<server-encryption-key>";
                }

                //Update the group type to save with
                groupModel.GroupType = groupType;

                //Generates a new GUID if needed
                if (groupModel.Uid == Guid.Empty)
                {
                    groupModel.Uid = this.CreateGroupUid(groupType, user);
                }

                RegistryKey rkGroups = this.GetPasswordsRegistryKey(groupType, user, true);
                if (rkGroups != null)
                {
                    RegistryKey rkGroup;
                    // CreateSubKey opens the key if it already exists, so saving an existing Uid
                    // updates that group in place.
                    try
                    {
                        //Creates a new registry key using the Uid of the password group
                        rkGroup = rkGroups.CreateSubKey(groupModel.Uid.ToRegistryKey(), true);
                    }
                    catch (Exception e)
                    {
                        this.eventLog?.LogEntry($"Failed to create registry group key ({groupModel.Uid.ToRegistryKey()}).\n" + e, EventLogEntryType.Error);

                        result.Error = Errors.UnknownExceptionSaveGroup;
                        result.Success = false;
                        return result;
                    }

                    // The model is encrypted with the given password before it is flattened into
                    // registry name/value pairs.
                    Dictionary<string, string> encGroupProperties = 
                        this.mapper.Map(groupModel, password).EntityToKeyValuePairs();
                    try
                    {
                        foreach (KeyValuePair<string, string> encGroupProperty in encGroupProperties)
                        {
                            // Empty values remove any stored value of that name, so a cleared
                            // field does not keep its old encrypted content.
                            if (!string.IsNullOrEmpty(encGroupProperty.Value))
                            {
                                //Update or create the value pair
                                rkGroup.SetValue(encGroupProperty.Key, encGroupProperty.Value);
                            }
                            else if (rkGroup.GetValue(encGroupProperty.Key) != null)
                            {
                                rkGroup.DeleteValue(encGroupProperty.Key);
                            }
                        }
                    }
                    catch
                    {
                        result.Error = Errors.UnknownExceptionSaveGroup;
                        result.Success = false;
                        return result;
                    }
                    
                    // The Uid is returned because it may have been generated above.
                    result.Uid = groupModel.Uid;
                    result.Success = true;
                    return result;
                }
                else
                {
                    result.Error = Errors.UnknownExceptionSaveGroup;
                    result.Success = false;
                    return result;
                }
            });
        }

        /// <summary>
        /// Encrypt and save a password group on local storage.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password to encrypt (the password used to secure password groups and entries).</param>
        /// <param name="groupModel">The password group model to save.</param>
        /// <returns>The success of save operation.</returns>
        public async Task<ResultSaveGroup> SaveGroupAsync(string user, IPasswordGroupModel groupModel, string password)
        {
            return await this.SaveGroupAsync(user, groupModel, GroupTypes.Local, password);
        }

        /// <summary>
        /// Encrypt and save a password entry on a password group of a specific storage.
        /// </summary>
        /// <param name="user">The user to write the password entries (not used if groupType is 'Server').</param>
        /// <param name="password">The master password (not used if groupType is 'Server').</param>
        /// <param name="entryModel">The password entry model to save.</param>
        /// <param name="groupUid">The password group that the entry is located.</param>
        /// <param name="groupType">The password group type.</param>
        /// <returns>The success of save operation.</returns>
        public async Task<ResultSaveEntry> SaveEntryAsync(string user, IPasswordEntryModel entryModel,
            Guid groupUid, GroupTypes groupType, string password)
        {
            return await Task.Run<ResultSaveEntry>(() =>
            {
                ResultSaveEntry result = new ResultSaveEntry();

                // Server groups live under the fixed server account and key, the same ones the
                // reads use, whoever writes them.
                if (groupType == GroupTypes.Server)
                {
                    user = "$ALVARIO\\$server";
                    password = "<server-encryption-key>";
                }

                //Generates a new GUID if needed
                if (entryModel.Uid == Guid.Empty)
                {
                    // The Uid is generated before the group is verified. A new entry for a missing
                    // or locked group still fails below.
                    entryModel.Uid = this.CreateEntryUid(groupType, user, groupUid);
                }

                // The groups key itself is opened read-only. The group key is opened writable in
                // the next step, because the entry subkey is created under it.
                RegistryKey rkGroups = this.GetPasswordsRegistryKey(groupType, user);
                if (rkGroups != null)
                {
                    RegistryKey rkGroup = rkGroups.OpenSubKey(groupUid.ToRegistryKey(), true);
                    if (rkGroup != null)
                    {
                        string passwordHash = this.hashProvider.ComputeHash(password);

                        object groupHashObject = rkGroup.GetValue("GSH");
                        // An entry is written only when the password matches the group's GSH hash
                        // and the group's stored type matches the requested one. Otherwise the
                        // generic save error is returned.
                        if (groupHashObject != null && this.hashProvider.CompareHash((string)groupHashObject, passwordHash)
                            && Entities.Mapper.ParseGroupType(rkGroup.GetValue("GT")) == groupType)
                        {                            
                            RegistryKey rkEntry;
                            try
                            {
                                //Creates a new registry key using the Uid of the password entry
                                rkEntry = rkGroup.CreateSubKey(entryModel.Uid.ToRegistryKey(), true);
                            }
                            catch (Exception e)
                            {
                                this.eventLog?.LogEntry($"Failed to create registry group key ({groupUid.ToRegistryKey()} > {entryModel.Uid.ToRegistryKey()}).\n" + e, EventLogEntryType.Error);

                                result.Error = Errors.UnknownExceptionSaveEntry;
                                result.Success = false;
                                return result;
                            }

                            Dictionary<string, string> encEntryProperties =
                            this.mapper.Map(entryModel, password).EntityToKeyValuePairs();
                            try
                            {
                                foreach (KeyValuePair<string, string> encEntryProperty in encEntryProperties)
                                {
                                    // As with groups, empty values delete the stored value instead
                                    // of writing an empty string.
                                    if (!string.IsNullOrEmpty(encEntryProperty.Value))
                                    {
                                        //Update or create the value pair
                                        rkEntry.SetValue(encEntryProperty.Key, encEntryProperty.Value);
                                    }
                                    else if (rkEntry.GetValue(encEntryProperty.Key) != null)
                                    {
                                        rkEntry.DeleteValue(encEntryProperty.Key);
                                    }
                                }
                            }
                            catch
                            {
                                result.Error = Errors.UnknownExceptionSaveEntry;
                                result.Success = false;
                                return result;
                            }                            
                            
                            // The Uid is returned because it may have been generated above.
                            result.Uid = entryModel.Uid;
                            result.Success = true;
                            return result;
                        }
                    }
                }

                result.Error = Errors.UnknownExceptionSaveEntry;
                result.Success = false;
                return result;
            });
        }

        /// <summary>
        /// Encrypt and save a password entry on a password group of a local storage.
        /// </summary>
        /// <param name="user">The user to write the password entries.</param>
        /// <param name="password">The master password.</param>
        /// <param name="entryModel">The password entry model to save.</param>
        /// <param name="groupUid">The password group that the entry is located.</param>
        /// <returns>The success of save operation.</returns>
        public async Task<ResultSaveEntry> SaveEntryAsync(string user, IPasswordEntryModel entryModel,
            Guid groupUid, string password)
        {
            return await this.SaveEntryAsync(user, entryModel, groupUid, GroupTypes.Local, password);
        }

        #endregion Save Methods

        #region Delete Methods

        /// <summary>
        /// Delete the password group on a specific storage.
        /// </summary>
        /// <param name="user">The user that the password group is located (not used if groupType is 'Server').</param>
        /// <param name="groupUid">The password group to delete.</param>
        /// <param name="groupType">The password group type.</param>
        /// <returns>The success of delete operation.</returns>
        public async Task<ResultDeleteGroup> DeleteGroupAsync(string user, Guid groupUid, GroupTypes groupType)
        {
            return await Task.Run<ResultDeleteGroup>(() =>
            {
                ResultDeleteGroup result = new ResultDeleteGroup();

                // Server groups live under the fixed server account, as in the reads.
                if (groupType == GroupTypes.Server)
                {
                    user = "$ALVARIO\\$server";
                }

                // Deletion checks no password. Any caller that can reach the key can remove a
                // group with all its entries.
                RegistryKey rkGroups = this.GetPasswordsRegistryKey(groupType, user, true);
                if (rkGroups != null)
                {
                    try
                    {
                        //Delete the all tree from the password group
                        rkGroups.DeleteSubKeyTree(groupUid.ToRegistryKey());
                    }
                    catch (Exception e)
                    {
                        this.eventLog?.LogEntry($"Failed to delete registry group key ({groupUid.ToRegistryKey()}).\n" + e, EventLogEntryType.Error);

                        result.Error = Errors.UnknownExceptionDeleteGroup;
                        result.Success = false;
                        return result;
                    }
                    result.Success = true;
                    return result;
                }
                else
                {
                    result.Error = Errors.UnknownExceptionDeleteGroup;
                    result.Success = false;
                    return result;
                }
            });
        }

        /// <summary>
        /// Delete the password group on a local storage.
        /// </summary>
        /// <param name="user">The user that the password group is located.</param>
        /// <param name="groupUid">The password group to delete.</param>
        /// <returns>The success of delete operation.</returns>
        public async Task<ResultDeleteGroup> DeleteGroupAsync(string user, Guid groupUid)
        {
            return await this.DeleteGroupAsync(user, groupUid, GroupTypes.Local);
        }

        /// <summary>
        /// Delete a password entry on the password group of a specific storage.
        /// </summary>
        /// <param name="user">The user that the password entry and password group are located (not used if groupType is 'Server').</param>
        /// <param name="entryUid">The password entry uid to delete.</param>
        /// <param name="groupUid">The password group uid that the password entry is located.</param>
        /// <param name="groupType">The password group type.</param>
        /// <returns>The success of delete operation.</returns>
        public async Task<ResultDeleteEntry> DeleteEntryAsync(string user, Guid entryUid, Guid groupUid, GroupTypes groupType)
        {
            return await Task.Run<ResultDeleteEntry>(() =>
            {
                ResultDeleteEntry result = new ResultDeleteEntry();

                // Server groups live under the fixed server account, as in the reads.
                if (groupType == GroupTypes.Server)
                {
                    user = "$ALVARIO\\$server";
                }

                RegistryKey rkGroups = this.GetPasswordsRegistryKey(groupType, user, true);
                if (rkGroups != null)
                {
                    // The group key is opened writable because the entry subtree below it is
                    // deleted.
                    RegistryKey rkGroup = rkGroups.OpenSubKey(groupUid.ToRegistryKey(), true);
                    if (rkGroup != null)
                    {
                        try
                        {
                            //Delete the all tree from the password entry
                            rkGroup.DeleteSubKeyTree(entryUid.ToRegistryKey());
                        }
                        catch (Exception e)
                        {
                            this.eventLog?.LogEntry($"Failed to delete registry entry key ({groupUid.ToRegistryKey()} > {entryUid.ToRegistryKey()}).\n" + e, EventLogEntryType.Error);

                            result.Error = Errors.UnknownExceptionDeleteEntry;
                            result.Success = false;
                            return result;
                        }
                        result.Success = true;
                        return result;
                    }
                }

                result.Error = Errors.UnknownExceptionDeleteEntry;
                result.Success = false;
                return result;
            });
        }

        /// <summary>
        /// Delete a password entry on the password group of a local storage.
        /// </summary>
        /// <param name="user">The user that the password entry and password group are located.</param>
        /// <param name="entryUid">The password entry uid to delete.</param>
        /// <param name="groupUid">The password group uid that the password entry is located.</param>
        /// <returns>The success of delete operation.</returns>
        public async Task<ResultDeleteEntry> DeleteEntryAsync(string user, Guid entryUid, Guid groupUid)
        {
            return await this.DeleteEntryAsync(user, entryUid, groupUid, GroupTypes.Local);
        }

        #endregion Delete Methods

        #region Save Methods Used by Administrator

        /// <summary>
        /// Save groups and entries on a password group of a specific storage.
        /// </summary>
        /// <param name="user">The user to write the password entries (not used if groupType is 'Server').</param>
        /// <param name="password">The master password (not used if groupType is 'Server').</param>
        /// <param name="passwordGroups">The password groups to save.</param>
        /// <param name="passwordEntriesByGroups">The password entries to save.</param>
        /// <param name="groupType">The password group type.</param>
        /// <returns>The success of save operation.</returns>
        public async Task<ResultSaveGroupsAndEntries> SaveGroupsAndEntriesAsync(string user,
            List<IPasswordGroupModel> passwordGroups, Dictionary<string, List<IPasswordEntryModel>> passwordEntriesByGroups,
            GroupTypes groupType, string password)
        {
            // Groups are saved before entries because an entry save needs its group key to exist
            // and to pass the hash check.
            ResultSaveGroupsAndEntries result = new ResultSaveGroupsAndEntries();

            //Save groups
            if (passwordGroups != null)
            {
                foreach (IPasswordGroupModel passwordGroup in passwordGroups)
                {
                    // The first failure stops the batch. Groups and entries already written stay
                    // in the registry.
                    ResultSaveGroup resultSaveGroup = await this.SaveGroupAsync(user, passwordGroup, groupType, password);
                    if (!resultSaveGroup.Success)
                    {
                        result.Success = false;
                        result.Error = resultSaveGroup.Error;
                        result.ErrorCode = resultSaveGroup.ErrorCode;
                        return result;
                    }
                }
            }

            //Save entries
            if (passwordEntriesByGroups != null)
            {
                foreach (KeyValuePair<string, List<IPasswordEntryModel>> group in passwordEntriesByGroups)
                {
                    // Null entry lists are skipped. A key with an empty list is never parsed, so a
                    // malformed key fails only when it has entries.
                    if (group.Value != null)
                    {
                        foreach (IPasswordEntryModel passwordEntry in group.Value)
                        {
                            Guid PasswordGroupUid;
                            // The dictionary keys must parse as GUIDs. They are the group Uids in
                            // string form, as produced by GetEntriesByGroupsAsync.
                            if (Guid.TryParse(group.Key, out PasswordGroupUid))
                            {
                                ResultSaveEntry resultSaveEntry = await this.SaveEntryAsync(user, passwordEntry, PasswordGroupUid, groupType, password);
                                if (!resultSaveEntry.Success)
                                {
                                    result.Success = false;
                                    result.Error = resultSaveEntry.Error;
                                    result.ErrorCode = resultSaveEntry.ErrorCode;
                                    return result;
                                }
                            }
                            else
                            {
                                result.Success = false;
                                result.Error = Errors.ParseGroupGuidException;
                                return result;
                            }
                        }
                    }
                }
            }

            result.Success = true;
            return result;
        }

        #endregion Save Methods Used by Administrator

        #endregion Public

        #region Private

        /// <summary>
        /// Resolves the per-user key for a storage type under ALVARIO. Example: Network for "bob"
        /// resolves to ALVARIO\PasswordsNetwork\bob. The ALVARIO key is always opened writable so that
        /// missing storage and user subkeys can be created. The writable flag only affects the
        /// returned user key. Returns null, and logs, when the base key is missing or any step
        /// throws. An unknown group type throws and so also ends in null.
        /// </summary>
        private RegistryKey GetPasswordsRegistryKey(GroupTypes groupType, string user, bool writable = false)
        {
            RegistryKey rkGroups = null;
            if (this.baseRegistryKey != null)
            {
                try
                {
                    //Set the RegistryKey as the ALVARIO subkey of SOFTWARE folder, opened afresh: on Mono,
                    //disposing another handle of the Braribex key drops the kept one
                    rkGroups = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW)
                        .OpenSubKey("SOFTWARE", false).OpenSubKey("Braribex", false).OpenSubKey("ALVARIO", true);
                    if (rkGroups != null)
                    {
                        switch (groupType)
                        {
                            case GroupTypes.Remote:
                                //Set the RegistryKey as the PasswordsNetwork subkey of ALVARIO folder
                                rkGroups = rkGroups.CreateSubKey("PasswordsNetwork", true)
                                    .CreateSubKey(user, writable);
                                break;
                            case GroupTypes.Server:
                                //Set the RegistryKey as the PasswordsServer subkey of ALVARIO folder
                                rkGroups = rkGroups.CreateSubKey("PasswordsServer", true)
                                    .CreateSubKey(user, writable);
                                break;
                            case GroupTypes.Local:
                                //Set the RegistryKey as the PasswordsLocal subkey of ALVARIO folder
                                rkGroups = rkGroups.CreateSubKey("PasswordsLocal", true)
                                    .CreateSubKey(user, writable);
                                break;
                            default:
                                // This throw is caught below, so an unsupported type surfaces as a
                                // null key and a logged error.
                                throw new Exception();
                        }
                    }
                    else
                    {
                        rkGroups = null;
                        this.eventLog?.LogEntry("Failed to open ALVARIO registry key.\n", EventLogEntryType.Error);
                    }
                }
                catch (Exception e)
                {
                    rkGroups = null;
                    this.eventLog?.LogEntry("Failed to open ALVARIO registry key.\n" + e, EventLogEntryType.Error);
                }
            }

            return rkGroups;
        }
        
        /// <summary>
        /// Returns a GUID that has no key yet under this user's storage. When the storage key
        /// cannot be opened, the first new GUID is used without a collision check.
        /// </summary>
        private Guid CreateGroupUid(GroupTypes groupType, string user)
        {
            Guid groupUid = Guid.Empty;
            RegistryKey rkGroups = this.GetPasswordsRegistryKey(groupType, user);

            //Generates a new group uid until don't find a match
            while (groupUid == Guid.Empty)
            {
                groupUid = Guid.NewGuid();
                if (rkGroups != null && rkGroups.OpenSubKey(groupUid.ToRegistryKey(), false) != null)
                {
                    groupUid = Guid.Empty;
                }
            }

            return groupUid;
        }

        /// <summary>
        /// Same approach as CreateGroupUid, but the collision check covers only the target group's
        /// subkeys. If the group key is missing, no check is made.
        /// </summary>
        private Guid CreateEntryUid(GroupTypes groupType, string user, Guid groupUid)
        {
            Guid entryUid = Guid.Empty;
            RegistryKey rkGroups = this.GetPasswordsRegistryKey(groupType, user);

            //Generates a new entry uid until don't find a match
            while (entryUid == Guid.Empty)
            {
                entryUid = Guid.NewGuid();
                if (rkGroups != null)
                {
                    RegistryKey rkGroup = rkGroups.OpenSubKey(groupUid.ToRegistryKey(), false);
                    if (rkGroup != null && rkGroup.OpenSubKey(entryUid.ToRegistryKey(), false) != null)
                    {
                        entryUid = Guid.Empty;
                    }
                }
            }

            return entryUid;
        }

        /// <summary>
        /// True only when the group key exists for this user and storage type. Neither the password
        /// nor the type is checked.
        /// </summary>
        private bool IsGroupExists(GroupTypes groupType, string user, Guid groupUid)
        {
            RegistryKey rkGroups = this.GetPasswordsRegistryKey(groupType, user);
            if (rkGroups != null
                && rkGroups.OpenSubKey(groupUid.ToRegistryKey(), false) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when both the group key and the entry key under it exist.
        /// </summary>
        private bool IsEntryExists(GroupTypes groupType, string user, Guid groupUid, Guid entryUid)
        {
            RegistryKey rkGroups = this.GetPasswordsRegistryKey(groupType, user);
            if (rkGroups != null)
            {
                RegistryKey rkGroup = rkGroups.OpenSubKey(groupUid.ToRegistryKey(), false);
                if (rkGroup != null
                    && rkGroup.OpenSubKey(entryUid.ToRegistryKey(), false) != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The server account name must equal the one substituted in the read methods, or the
        /// server would lose its see-everything rule.
        /// </summary>
        private static bool IsServerUser(string user)
        {
            return user == "$ALVARIO\\$server";
        }

        /// <summary>
        /// Decides whether an item is visible to a user. Non-server group types are always visible.
        /// Under Server, the server account sees everything. Any other user sees the item only if
        /// their lower-cased name matches one of the shared patterns, e.g. "bob" matches "b*" or
        /// "*o*". An empty shared list hides the item.
        /// </summary>
        private static bool ValidItemToAdd(string user, GroupTypes groupType, List<string> shared)
        {
            if (groupType == GroupTypes.Server)
            {
                if (IsServerUser(user))
                {
                    return true;
                }
                else
                {
                    foreach (string sharedUser in shared)
                    {
                        if (CompareWildcardString(user.ToLower(), sharedUser.ToLower()))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches a string against a pattern with at most a leading and/or trailing '*'. The
        /// second argument is the pattern. "*abc*" means contains "abc", "*abc" means ends with,
        /// "abc*" means starts with, and anything else must be equal. Trim('*') removes every
        /// leading and trailing star, so "**abc**" behaves like "*abc*". A lone "*" matches
        /// everything, including an empty string. Two nulls count as a match, but one null never
        /// does. The comparison is case sensitive, so callers that want case-insensitive matching
        /// lower-case both sides first.
        /// </summary>
        public static bool CompareWildcardString(string text, string pattern)
        {
            if (text == null || pattern == null)
                return text == pattern;
            else if (pattern.StartsWith("*") && pattern.EndsWith("*"))
                return text.Contains(pattern.Trim('*'));
            else if (pattern.StartsWith("*"))
                return text.EndsWith(pattern.Substring(1));
            else if (pattern.EndsWith("*"))
                return text.StartsWith(pattern.Substring(0,
                    pattern.Length - 1));
            else
                return text.Equals(pattern);
        }

        #endregion Private

        #region Dispose

        /// <summary>
        /// Releases the license helper, the event log and the long-lived base key. The storage must
        /// not be used afterwards, because every operation needs the base key.
        /// </summary>
        public void Dispose()
        {
            (this.licenseInfo as IDisposable)?.Dispose();
            this.eventLog?.Dispose();
            this.baseRegistryKey?.Dispose();
        }

        #endregion Dispose

        #endregion Methods
    }
}
