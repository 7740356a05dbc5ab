/*
 * Request payload for saving one password entry. It carries the group kind, the user, the entry,
 * the target group id and a password, and can be built empty or from a serialized string or byte
 * array.
 */
using System;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;

namespace ALVARIO.Server.Shared.Requests
{
    internal class RequestSaveEntry : Base64Serializable<RequestSaveEntry>
    {
        public GroupTypes GroupType { get; set; }
        public String User { get; set; }
        public PasswordEntryCompat PasswordEntry { get; set; }
        public Guid GroupUid { get; set; }
        public String Password { get; set; }

        public RequestSaveEntry()
        {
        }

        public RequestSaveEntry(String serialized)
            : base(serialized)
        {
        }

        public RequestSaveEntry(Byte[] serializedByteArray)
            : base(serializedByteArray)
        {
        }

        /// <summary>
        /// Copies every field from t. The entry object is shared by reference, while the Guid and
        /// the enum are copied as values.
        /// </summary>
        public override void PopulateDeserializedData(RequestSaveEntry t)
        {
            GroupType = t.GroupType;
            User = t.User;
            PasswordEntry = t.PasswordEntry;
            GroupUid = t.GroupUid;
            Password = t.Password;
        }
    }
}
