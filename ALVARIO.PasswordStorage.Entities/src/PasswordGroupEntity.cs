/*
 * Stored group. Each string property is tagged with its key for EntityToKeyValuePairs. GroupType
 * holds hex; Name, Note and Shared hold ciphertext; PasswordHash is checked before decryption.
 */
using ALVARIO.PasswordStorage.Entities.Attributes;
using ALVARIO.PasswordStorage.Entities.Interfaces;

namespace ALVARIO.PasswordStorage.Entities
{
    internal class PasswordGroupEntity : IPasswordGroupEntity
    {
        [Entity(Configuration.REGISTRY_KEY_GROUP_TYPE)]
        public string GroupType { get; set; }
        [Entity(Configuration.REGISTRY_KEY_GROUP_NAME)]
        public string Name { get; set; }
        [Entity(Configuration.REGISTRY_KEY_GROUP_NOTE)]
        public string Note { get; set; }
        [Entity(Configuration.REGISTRY_KEY_GROUP_SHARED)]
        public string Shared { get; set; }
        [Entity(Configuration.REGISTRY_KEY_GROUP_PASSWORD_HASH)]
        public string PasswordHash { get; set; }
    }
}
