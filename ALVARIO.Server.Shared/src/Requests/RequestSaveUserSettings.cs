/*
 * Request payload pairing a credential identity with the user settings model to store, including
 * that model's PIN hash and Updated stamp.
 */
using System;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.Server.Shared.Models;

namespace ALVARIO.Server.Shared.Requests
{
    internal class RequestSaveUserSettings : Base64Serializable<RequestSaveUserSettings>
    {
        public ALVARIOCredentialIdentity CredentialIdentity { get; set; }
        public SettingsUserModel Model { get; set; }

        public RequestSaveUserSettings()
        {
        }

        public RequestSaveUserSettings(String serialized)
            : base(serialized)
        {
        }

        public RequestSaveUserSettings(Byte[] serializedByteArray)
            : base(serializedByteArray)
        {
        }

        /// <summary>
        /// Copies both references from t. The settings model keeps its own Updated stamp, which
        /// SettingsUserModel.Merge compares when deciding whether to take its values.
        /// </summary>
        public override void PopulateDeserializedData(RequestSaveUserSettings t)
        {
            CredentialIdentity = t.CredentialIdentity;
            Model = t.Model;
        }
    }
}
