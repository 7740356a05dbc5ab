/*
 * Status-only reply with Success, Error and ErrorCode. It is constructed empty or from a
 * serialized string or byte array that the base class receives.
 */
namespace ALVARIO.Server.Shared.Responses
{
    internal class ResponseDelete : Base64Serializable<ResponseDelete>
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public int ErrorCode { get; set; }

        public ResponseDelete() : base()
        { }

        public ResponseDelete(string serialized) : base(serialized)
        { }

        public ResponseDelete(byte[] serializedByteArray) : base(serializedByteArray)
        { }

        /// <summary>
        /// Copies the three status fields from t onto this instance; a new property must be added
        /// here to be copied.
        /// </summary>
        public override void PopulateDeserializedData(ResponseDelete t)
        {
            this.Success = t.Success;
            this.Error = t.Error;
            this.ErrorCode = t.ErrorCode;
        }
    }
}
