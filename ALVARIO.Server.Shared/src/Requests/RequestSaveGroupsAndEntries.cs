/*
 * Request payload for saving many groups at once, together with their entries, plus the group
 * kind, user and password. Each group's entries are stored under a string key.
 */
using System;
using System.Collections.Generic;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;

namespace ALVARIO.Server.Shared.Requests
{
    internal class RequestSaveGroupsAndEntries : Base64Serializable<RequestSaveGroupsAndEntries>
    {
        public GroupTypes GroupType { get; set; }
        public String User { get; set; }
        public List<PasswordGroupCompat> PasswordGroups { get; set; }
        /// <summary>
        /// Entries are held apart from the group list, under a string key per group. A group's
        /// entries are therefore found by a dictionary lookup, not inside the group object.
        /// </summary>
        public Dictionary<String, List<PasswordEntryCompat>> PasswordEntriesByGroups { get; set; }
        public String Password { get; set; }

        public RequestSaveGroupsAndEntries()
        {
        }

        public RequestSaveGroupsAndEntries(String serialized)
            : base(serialized)
        {
        }

        public RequestSaveGroupsAndEntries(Byte[] serializedByteArray)
            : base(serializedByteArray)
        {
        }

        /// <summary>
        /// Copies all five fields from t. The list and the dictionary are shared by reference, not
        /// cloned, so changing either one affects both requests.
        /// </summary>
        public override void PopulateDeserializedData(RequestSaveGroupsAndEntries t)
        {
            GroupType = t.GroupType;
            User = t.User;
            PasswordGroups = t.PasswordGroups;
            PasswordEntriesByGroups = t.PasswordEntriesByGroups;
            Password = t.Password;
        }
    }
}
