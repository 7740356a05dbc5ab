/*
 * A send-data request holding only a Command that can be set. It serializes through
 * Base64Serializable, and PopulateDeserializedData copies Command from t. The fixed-command
 * send-data types instead return a constant and ignore assignment.
 */
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class BaseSendDataCommandRequest : Base64Serializable<BaseSendDataCommandRequest>, IBaseSendData
    {
        public SendDataCommands Command { get; set; }

        public BaseSendDataCommandRequest() { }

        public BaseSendDataCommandRequest(string serialized) : base(serialized) { }

        public BaseSendDataCommandRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        public override void PopulateDeserializedData(BaseSendDataCommandRequest t)
        {
            this.Command = t.Command;
        }
    }
}
