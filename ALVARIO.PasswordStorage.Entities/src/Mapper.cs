/*
 * Converts models to entities by encrypting the text fields with the given password, writing enums
 * and flags as hex strings, and storing a hash of the password. The reverse direction first
 * compares that hash and returns null on a mismatch, before decrypting anything. Shared name lists
 * are joined with the configured separator and encrypted as one string, and an empty list is
 * stored as null. Both directions use the providers created in the constructor. The static Parse
 * helpers turn hex strings back into enums, with a default on failure.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.Utils.Cryptography;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVARIO.PasswordStorage.Entities
{
    internal class Mapper : IMapper
    {
        /// <summary>
        /// Both providers are created once in the constructor and reused by every Map overload.
        /// </summary>
        private readonly IHashProvider hashProvider = null;
        private readonly ICryptoProvider cryptoProvider = null;

        public Mapper()
        {
            this.hashProvider = new HashProvider();
            this.cryptoProvider = new CryptoProvider();
        }

        #region <<-- to entity -->>

        public IPasswordGroupEntity Map(IPasswordGroupModel groupModel, string password)
        {
            // GroupType is written as lowercase hex with a 0x prefix, so Server (3) becomes 0x3.
            // Name and Notes are encrypted with the password.
            var entity = new PasswordGroupEntity
            {
                GroupType = "0x" + Convert.ToString((int)groupModel.GroupType, 16),
                Name = this.cryptoProvider.Encrypt(password, groupModel.Name),
                Note = this.cryptoProvider.Encrypt(password, groupModel.Notes),
            };

            // A null or empty list is stored as null, which the reverse Map turns back into an
            // empty list.
            if (groupModel.Shared == null || groupModel.Shared.Count == 0)
            {
                entity.Shared = null;
            }
            else
            {
                // For example, the list [alice, bob] becomes alice|bob before encryption.
                var sharedString = String.Join(Configuration.SHARED_SEPARATOR.ToString(), groupModel.Shared);
                entity.Shared = this.cryptoProvider.Encrypt(password, sharedString);
            }

            // The stored hash lets the reverse Map reject a wrong password before decrypting any
            // field.
            entity.PasswordHash = this.hashProvider.ComputeHash(password);

            return entity;
        }
        public IPasswordEntryEntity Map(IPasswordEntryModel entryModel, string password)
        {
            // Text fields are encrypted. Booleans become 0x1 or 0x0, and AutoTypeType is written
            // like GroupType, so RDP becomes 0x1.
            var entity = new PasswordEntryEntity
            {
                Title = this.cryptoProvider.Encrypt(password, entryModel.Title),
                Username = this.cryptoProvider.Encrypt(password, entryModel.Username),
                Password = this.cryptoProvider.Encrypt(password, entryModel.Password),
                Note = this.cryptoProvider.Encrypt(password, entryModel.Notes),
                AutoTypeEnable = entryModel.AutoTypeEnable ? "0x1" : "0x0",
                AutoTypeType = "0x" + Convert.ToString((int)entryModel.AutoTypeType, 16),
                AutoTypeWindow = this.cryptoProvider.Encrypt(password, entryModel.AutoTypeWindow),
                AutoTypeSequence = this.cryptoProvider.Encrypt(password, entryModel.AutoTypeSequence),
                AutoTypeKeypress = entryModel.AutoTypeKeypress ? "0x1" : "0x0",
                AutoTypeRdpHost = this.cryptoProvider.Encrypt(password, entryModel.AutoTypeRdpHost),
                AutoTypeRdpWindowsCredentials = entryModel.AutoTypeRdpWindowsCredentials ? "0x1" : "0x0",
                AutoTypeRdpPasswordOnly = entryModel.AutoTypeRdpPasswordOnly ? "0x1" : "0x0"
            };

            // Shared is handled the same way as in the group overload.
            if (entryModel.Shared == null || entryModel.Shared.Count == 0)
            {
                entity.Shared = null;
            }
            else
            {
                var sharedString = String.Join(Configuration.SHARED_SEPARATOR.ToString(), entryModel.Shared);
                entity.Shared = this.cryptoProvider.Encrypt(password, sharedString);
            }

            entity.AllowClipboard = entryModel.AllowClipboard ? "0x1" : "0x0";
            entity.PasswordHash = this.hashProvider.ComputeHash(password);

            return entity;
        }

        #endregion

        #region <<-- to model -->>

        public IPasswordGroupModel Map(IPasswordGroupEntity groupEntity, string password)
        {
            // Hashes the supplied password and compares it with the stored hash. On a mismatch the
            // caller gets null instead of a model.
            var passwordHash = this.hashProvider.ComputeHash(password);
            var resultHashCompare = this.hashProvider.CompareHash(passwordHash, groupEntity.PasswordHash);
            if (!resultHashCompare) return null;
            // Name and Notes are always decrypted. Uid is not set and keeps its default.
            var model = new PasswordGroupModel
            {
                GroupType = ParseGroupType(groupEntity.GroupType),
                Name = this.cryptoProvider.Decrypt(password, groupEntity.Name),
                Notes = this.cryptoProvider.Decrypt(password, groupEntity.Note)
            };

            // A null Shared means an empty list was stored, so it comes back as a new empty list.
            if (groupEntity.Shared == null)
            {
                model.Shared = new List<String>();
            }
            else
            {
                var sharedString = this.cryptoProvider.Decrypt(password, groupEntity.Shared);
                // Without the empty check, Split on an empty string would return a list with one
                // empty item instead of no items.
                var list = String.IsNullOrEmpty(sharedString) ? new string[] { } : sharedString.Split(Configuration.SHARED_SEPARATOR);
                model.Shared = list.ToList();
            }

            groupEntity.PasswordHash = this.hashProvider.ComputeHash(password);

            return model;
        }
        public IPasswordEntryModel Map(IPasswordEntryEntity entryEntity, string password)
        {
            // Same password check as the group overload: null means the hashes did not match.
            var passwordHash = this.hashProvider.ComputeHash(password);
            var resultHashCompare = this.hashProvider.CompareHash(passwordHash, entryEntity.PasswordHash);
            if (!resultHashCompare) return null;
            // Flags are true only for the exact string 0x1, so 0X1, 1 or null all read as false.
            // The window, sequence and RDP host fields are decrypted only when non-empty and
            // otherwise become String.Empty. Title, Username, Password and Notes are always
            // decrypted.
            var model = new PasswordEntryModel
            {
                Title = this.cryptoProvider.Decrypt(password, entryEntity.Title),
                Username = this.cryptoProvider.Decrypt(password, entryEntity.Username),
                Password = this.cryptoProvider.Decrypt(password, entryEntity.Password),
                Notes = this.cryptoProvider.Decrypt(password, entryEntity.Note),
                AutoTypeEnable = entryEntity.AutoTypeEnable == "0x1",
                AutoTypeType = ParseAutoTypeType(entryEntity.AutoTypeType),
                AutoTypeWindow = !String.IsNullOrEmpty(entryEntity.AutoTypeWindow) ? this.cryptoProvider.Decrypt(password, entryEntity.AutoTypeWindow) : String.Empty,
                AutoTypeSequence = !String.IsNullOrEmpty(entryEntity.AutoTypeSequence) ? this.cryptoProvider.Decrypt(password, entryEntity.AutoTypeSequence) : String.Empty,
                AutoTypeKeypress = entryEntity.AutoTypeKeypress == "0x1",
                AutoTypeRdpHost = !String.IsNullOrEmpty(entryEntity.AutoTypeRdpHost) ? this.cryptoProvider.Decrypt(password, entryEntity.AutoTypeRdpHost) : String.Empty,
                AutoTypeRdpWindowsCredentials = entryEntity.AutoTypeRdpWindowsCredentials == "0x1",
                AutoTypeRdpPasswordOnly = entryEntity.AutoTypeRdpPasswordOnly == "0x1"
            };

            // Shared is restored the same way as in the group overload.
            if (entryEntity.Shared == null)
            {
                model.Shared = new List<String>();
            }
            else
            {
                var sharedString = this.cryptoProvider.Decrypt(password, entryEntity.Shared);
                var list = String.IsNullOrEmpty(sharedString) ? new string[] { } : sharedString.Split(Configuration.SHARED_SEPARATOR);
                model.Shared = list.ToList();
            }

            model.AllowClipboard = entryEntity.AllowClipboard == "0x1";

            return model;
        }

        #endregion


        /// <summary>
        /// Parses a hex string such as 0x3 into GroupTypes: it lowercases the text, removes every
        /// 0x, then parses it as hex. Null, empty or unparsable input returns Local. A number with
        /// no named member, such as 0x7, is still cast and returned.
        /// </summary>
        public static GroupTypes ParseGroupType(string type)
        {
            GroupTypes groupType = GroupTypes.Local;
            if (!String.IsNullOrEmpty(type))
            {
                try
                {
                    groupType = (GroupTypes)Int32.Parse(type.ToLower().Replace("0x", ""), System.Globalization.NumberStyles.HexNumber);
                }
                catch
                {
                }
            }
            return groupType;
        }
        /// <summary>
        /// Overload for untyped values. Null gives Local; otherwise the argument must be a string,
        /// because this cast sits outside any try.
        /// </summary>
        public static GroupTypes ParseGroupType(object type)
        {
            GroupTypes groupType = GroupTypes.Local;
            if (type != null)
            {
                groupType = ParseGroupType((string)type);
            }
            return groupType;
        }

        /// <summary>
        /// Same parsing as ParseGroupType, so 0x1 gives RDP. Null, empty or unparsable input
        /// returns Window.
        /// </summary>
        public static AutoTypeTypes ParseAutoTypeType(string type)
        {
            AutoTypeTypes autoTypeType = AutoTypeTypes.Window;
            if (!String.IsNullOrEmpty(type))
            {
                try
                {
                    autoTypeType = (AutoTypeTypes)Int32.Parse(type.ToLower().Replace("0x", ""), System.Globalization.NumberStyles.HexNumber);
                }
                catch
                {
                }
            }
            return autoTypeType;
        }
        /// <summary>
        /// Null gives Window. A non-string argument makes the cast throw here.
        /// </summary>
        public static AutoTypeTypes ParseAutoTypeType(object type)
        {
            AutoTypeTypes autoTypeType = AutoTypeTypes.Window;
            if (type != null)
            {
                autoTypeType = ParseAutoTypeType((string)type);
            }
            return autoTypeType;
        }
    }
}
