/*
 * Stored entry. Each property carries an Entity attribute naming its key, which
 * EntityToKeyValuePairs and EntityFromKeyValuePairs use to flatten and reload it. Every property
 * is a string, so EntityFromKeyValuePairs can assign dictionary values directly.
 */
using ALVARIO.PasswordStorage.Entities.Attributes;
using ALVARIO.PasswordStorage.Entities.Interfaces;

namespace ALVARIO.PasswordStorage.Entities
{
    internal class PasswordEntryEntity : IPasswordEntryEntity
    {
        #region <<-- standard -->>

        /// <summary>
        /// Title, Username, Password and Note hold ciphertext produced by Mapper.
        /// </summary>
        [Entity(Configuration.REGISTRY_KEY_ENTRY_TITLE)]
        public string Title { get; set; }
        [Entity(Configuration.REGISTRY_KEY_ENTRY_USERNAME)]
        public string Username { get; set; }
        [Entity(Configuration.REGISTRY_KEY_ENTRY_PASSWORD)]
        public string Password { get; set; }
        [Entity(Configuration.REGISTRY_KEY_ENTRY_NOTE)]
        public string Note { get; set; }

        #endregion

        #region <<-- auto type -->>

        /// <summary>
        /// AutoTypeEnable and AutoTypeKeypress hold 0x1 or 0x0, and AutoTypeType holds a hex enum
        /// value. The window, sequence and RDP host fields hold ciphertext, or may be empty.
        /// </summary>
        [Entity(Configuration.REGISTRY_KEY_ENTRY_AUTOTYPE_ENABLE)]
        public string AutoTypeEnable { get; set; }
        [Entity(Configuration.REGISTRY_KEY_ENTRY_AUTOTYPE_TYPE)]
        public string AutoTypeType { get; set; }
        [Entity(Configuration.REGISTRY_KEY_ENTRY_AUTOTYPE_WINDOW)]
        public string AutoTypeWindow { get; set; }
        [Entity(Configuration.REGISTRY_KEY_ENTRY_AUTOTYPE_SEQUENCE)]
        public string AutoTypeSequence { get; set; }
        [Entity(Configuration.REGISTRY_KEY_ENTRY_AUTOTYPE_KEYPRESS)]
        public string AutoTypeKeypress { get; set; }
        [Entity(Configuration.REGISTRY_KEY_ENTRY_AUTOTYPE_RDP_HOST)]
        public string AutoTypeRdpHost { get; set; }
        /// <summary>
        /// Both RDP flags are 0x1 or 0x0 strings.
        /// </summary>
        [Entity(Configuration.REGISTRY_KEY_ENTRY_AUTOTYPE_RDP_WINDOWS_CREDENTIALS)]
        public string AutoTypeRdpWindowsCredentials { get; set; }
        [Entity(Configuration.REGISTRY_KEY_ENTRY_AUTOTYPE_RDP_PASSWORD_ONLY)]
        public string AutoTypeRdpPasswordOnly { get; set; }

        #endregion

        /// <summary>
        /// Encrypted separator-joined names, or null when the model's list was null or empty.
        /// </summary>
        [Entity(Configuration.REGISTRY_KEY_ENTRY_SHARED)]
        public string Shared { get; set; }
        [Entity(Configuration.REGISTRY_KEY_ENTRY_ALLOW_CLIPBOARD)]
        public string AllowClipboard { get; set; }
        /// <summary>
        /// Hash of the password, compared by Mapper before any field is decrypted.
        /// </summary>
        [Entity(Configuration.REGISTRY_KEY_ENTRY_PASSWORD_HASH)]
        public string PasswordHash { get; set; }
    }
}
