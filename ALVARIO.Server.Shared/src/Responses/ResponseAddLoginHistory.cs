/*
 * Reply object holding only Success, Error and ErrorCode. It can be built empty, or from a
 * serialized string or byte array that is passed to the base class.
 */
namespace ALVARIO.Server.Shared.Responses
{
    internal class ResponseAddLoginHistory : Base64Serializable<ResponseAddLoginHistory>
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public int ErrorCode { get; set; }

        public ResponseAddLoginHistory() : base()
        { }

        public ResponseAddLoginHistory(string serialized) : base(serialized)
        { }

        public ResponseAddLoginHistory(byte[] serializedByteArray) : base(serializedByteArray)
        { }

        /// <summary>
        /// Copies each status field from t onto this instance, so a property added to the class
        /// needs a matching line here.
        /// </summary>
        public override void PopulateDeserializedData(ResponseAddLoginHistory t)
        {
            this.Success = t.Success;
            this.Error = t.Error;
            this.ErrorCode = t.ErrorCode;
        }
    }
}
