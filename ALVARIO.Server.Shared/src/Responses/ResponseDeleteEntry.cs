/*
 * Reply carrying only the Success, Error and ErrorCode fields. Its string and byte-array
 * constructors hand the serialized form to the base class.
 */
namespace ALVARIO.Server.Shared.Responses
{
    internal class ResponseDeleteEntry : Base64Serializable<ResponseDeleteEntry>
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public int ErrorCode { get; set; }

        public ResponseDeleteEntry() : base()
        { }

        public ResponseDeleteEntry(string serialized) : base(serialized)
        { }

        public ResponseDeleteEntry(byte[] serializedByteArray) : base(serializedByteArray)
        { }

        /// <summary>
        /// Copies Success, Error and ErrorCode from t; any field added later must also be copied
        /// here.
        /// </summary>
        public override void PopulateDeserializedData(ResponseDeleteEntry t)
        {
            this.Success = t.Success;
            this.Error = t.Error;
            this.ErrorCode = t.ErrorCode;
        }
    }
}
