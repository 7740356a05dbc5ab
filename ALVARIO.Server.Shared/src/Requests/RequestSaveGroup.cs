/*
 * Request payload for saving one password group with its group kind, user and password. It can be
 * built empty or from a serialized string or byte array.
 */
using System;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;

namespace ALVARIO.Server.Shared.Requests
{
    internal class RequestSaveGroup : Base64Serializable<RequestSaveGroup>
    {
        public GroupTypes GroupType { get; set; }
        public String User { get; set; }
        public PasswordGroupCompat PasswordGroup { get; set; }
        public String Password { get; set; }

        public RequestSaveGroup()
        {
        }

        public RequestSaveGroup(String serialized)
            : base(serialized)
        {
        }

        public RequestSaveGroup(Byte[] serializedByteArray)
            : base(serializedByteArray)
        {
        }

        /// <summary>
        /// Copies all four fields from t. The group object is shared by reference, so later changes
        /// to it show through both requests.
        /// </summary>
        public override void PopulateDeserializedData(RequestSaveGroup t)
        {
            GroupType = t.GroupType;
            User = t.User;
            PasswordGroup = t.PasswordGroup;
            Password = t.Password;
        }
    }
}
