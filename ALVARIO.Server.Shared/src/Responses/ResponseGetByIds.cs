/*
 * Reply holding the status fields, a list of ALVARIOCredentialsCompat entries and a SubKey string.
 * The string and byte-array constructors pass the serialized form to the base class.
 */
using System.Collections.Generic;
using ALVARIO.CredentialStorage.Entities;

namespace ALVARIO.Server.Shared.Responses
{
    internal class ResponseGetByIds : Base64Serializable<ResponseGetByIds>
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public int ErrorCode { get; set; }

        public List<ALVARIOCredentialsCompat> AlvarioCredentials { get; set; }

        public string SubKey { get; set; }

        public ResponseGetByIds() : base()
        { }

        public ResponseGetByIds(string serialized) : base(serialized)
        { }

        public ResponseGetByIds(byte[] serializedByteArray) : base(serializedByteArray)
        { }
    
        /// <summary>
        /// Copies all five properties from t. The list is assigned by reference, so afterwards this
        /// instance and t share the same List object.
        /// </summary>
        public override void PopulateDeserializedData(ResponseGetByIds t)
        {
            this.Success = t.Success;
            this.Error = t.Error;
            this.ErrorCode = t.ErrorCode;
            this.AlvarioCredentials = t.AlvarioCredentials;
            this.SubKey = t.SubKey;
        }
    }
}
