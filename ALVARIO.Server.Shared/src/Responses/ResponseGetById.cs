/*
 * Reply holding the status fields plus one ALVARIOCredentialsCompat entry and a SubKey string. The
 * string and byte-array constructors pass the serialized form to the base class.
 */
using ALVARIO.CredentialStorage.Entities;

namespace ALVARIO.Server.Shared.Responses
{
    internal class ResponseGetById : Base64Serializable<ResponseGetById>
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public int ErrorCode { get; set; }

        public ALVARIOCredentialsCompat AlvarioCredentials { get; set; }

        public string SubKey { get; set; }

        public ResponseGetById() : base()
        { }

        public ResponseGetById(string serialized) : base(serialized)
        { }

        public ResponseGetById(byte[] serializedByteArray) : base(serializedByteArray)
        { }

        /// <summary>
        /// Copies all five properties from t, including the credentials entry and SubKey; a
        /// property missing from this list is not copied.
        /// </summary>
        public override void PopulateDeserializedData(ResponseGetById t)
        {
            this.Success = t.Success;
            this.Error = t.Error;
            this.ErrorCode = t.ErrorCode;
            this.AlvarioCredentials = t.AlvarioCredentials;
            this.SubKey = t.SubKey;
        }
    }
}
