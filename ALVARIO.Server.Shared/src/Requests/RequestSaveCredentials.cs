/*
 * Request payload carrying a list of credentials. It can be built empty, or built from a
 * serialized string or byte array through the base constructors.
 */
using System;
using System.Collections.Generic;
using ALVARIO.CredentialStorage.Entities;

namespace ALVARIO.Server.Shared.Requests
{
    internal class RequestSaveCredentials : Base64Serializable<RequestSaveCredentials>
    {
        public List<ALVARIOCredentialsCompat> AlvarioCredentials { get; set; }

        public RequestSaveCredentials()
        {
        }

        public RequestSaveCredentials(String serialized)
            : base(serialized)
        {
        }

        public RequestSaveCredentials(Byte[] serializedByteArray)
            : base(serializedByteArray)
        {
        }

        /// <summary>
        /// Takes the list from t by reference, so both instances share one list object rather than
        /// separate copies.
        /// </summary>
        public override void PopulateDeserializedData(RequestSaveCredentials t)
        {
            AlvarioCredentials = t.AlvarioCredentials;
        }
    }
}
