/*
 * Constants shared by the entity classes: the short key names that PasswordGroupEntity and
 * PasswordEntryEntity attach to their properties through EntityAttribute, and the separator Mapper
 * uses to join and split lists of shared names.
 */
namespace ALVARIO.PasswordStorage.Entities
{
    internal class Configuration
    {
        public const string ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

        public const string SERVER_USER = "$server";
        public const string SERVER_DOMAIN = "$ALVARIO";

        /// <summary>
        /// Group keys. Each must be unique among the group entity's tagged properties, because
        /// EntityToKeyValuePairs keeps only the first value it sees for a repeated key.
        /// </summary>
        public const string REGISTRY_KEY_GROUP_TYPE = "GT";
        public const string REGISTRY_KEY_GROUP_NAME = "GN";
        public const string REGISTRY_KEY_GROUP_NOTE = "GO";
        public const string REGISTRY_KEY_GROUP_PASSWORD_HASH = "GSH";
        public const string REGISTRY_KEY_GROUP_SHARED = "GPH";

        /// <summary>
        /// Entry keys, used the same way by PasswordEntryEntity, with the same uniqueness rule.
        /// </summary>
        public const string REGISTRY_KEY_ENTRY_TITLE = "ET";
        public const string REGISTRY_KEY_ENTRY_USERNAME = "EU";
        public const string REGISTRY_KEY_ENTRY_PASSWORD = "EP";
        public const string REGISTRY_KEY_ENTRY_NOTE = "EN";
        public const string REGISTRY_KEY_ENTRY_AUTOTYPE_ENABLE = "EATE";
        public const string REGISTRY_KEY_ENTRY_AUTOTYPE_TYPE = "EATT";
        public const string REGISTRY_KEY_ENTRY_AUTOTYPE_WINDOW = "EATW";
        public const string REGISTRY_KEY_ENTRY_AUTOTYPE_SEQUENCE = "EATS";
        public const string REGISTRY_KEY_ENTRY_AUTOTYPE_KEYPRESS = "EATK";
        public const string REGISTRY_KEY_ENTRY_AUTOTYPE_RDP_HOST = "EATR";
        public const string REGISTRY_KEY_ENTRY_AUTOTYPE_RDP_PASSWORD_ONLY = "EATP";
        public const string REGISTRY_KEY_ENTRY_AUTOTYPE_RDP_WINDOWS_CREDENTIALS = "EATC";
        public const string REGISTRY_KEY_ENTRY_SHARED = "ESH";
        public const string REGISTRY_KEY_ENTRY_ALLOW_CLIPBOARD = "EAC";
        public const string REGISTRY_KEY_ENTRY_PASSWORD_HASH = "EPH";

        /// <summary>
        /// Joins the items of a Shared list into one string before encryption. An item that itself
        /// contains this character comes back as two items.
        /// </summary>
        public const char SHARED_SEPARATOR = '|';
    }
}
