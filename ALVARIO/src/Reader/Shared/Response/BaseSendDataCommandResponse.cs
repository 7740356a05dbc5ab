/*
 * A send-data response holding only a Command that can be set. It serializes through
 * Base64Serializable, and PopulateDeserializedData copies Command from t. The typed responses
 * instead fix Command in a getter with an empty setter.
 */
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader.Shared.Response
{
    internal class BaseSendDataCommandResponse : Base64Serializable<BaseSendDataCommandResponse>, IBaseSendData
    {
        public ALVARIO.Reader.Shared.Enums.SendDataCommands Command { get; set; }

        public BaseSendDataCommandResponse() { }

        public BaseSendDataCommandResponse(string serialized) : base(serialized) { }

        public BaseSendDataCommandResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public override void PopulateDeserializedData(BaseSendDataCommandResponse t)
        {
            this.Command = t.Command;
        }
    }
}
