/*
 * Reply carrying only the Success, Error and ErrorCode fields. Constructors accept nothing, a
 * serialized string or a byte array, which go to the base class.
 */
namespace ALVARIO.Server.Shared.Responses
{
    internal class ResponseDeleteGroup : Base64Serializable<ResponseDeleteGroup>
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public int ErrorCode { get; set; }

        public ResponseDeleteGroup() : base()
        { }

        public ResponseDeleteGroup(string serialized) : base(serialized)
        { }

        public ResponseDeleteGroup(byte[] serializedByteArray) : base(serializedByteArray)
        { }

        /// <summary>
        /// Copies the three status fields from t onto this instance; new properties need their own
        /// assignment here.
        /// </summary>
        public override void PopulateDeserializedData(ResponseDeleteGroup t)
        {
            this.Success = t.Success;
            this.Error = t.Error;
            this.ErrorCode = t.ErrorCode;
        }
    }
}
