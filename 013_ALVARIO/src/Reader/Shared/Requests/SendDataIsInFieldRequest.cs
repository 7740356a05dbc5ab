using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader.Shared.Requests
{
    /// <summary>
    /// Card-in-field query; it needs no data beyond its fixed Command, so populating copies
    /// nothing.
    /// </summary>
    internal class SendDataIsInFieldRequest : Base64Serializable<SendDataIsInFieldRequest>, IBaseSendData
    {
        public ALVARIO.Reader.Shared.Enums.SendDataCommands Command { get { return ALVARIO.Reader.Shared.Enums.SendDataCommands.IsInField; } set { } }

        public SendDataIsInFieldRequest() { }

        public SendDataIsInFieldRequest(string serialized) : base(serialized) { }

        public SendDataIsInFieldRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        public override void PopulateDeserializedData(SendDataIsInFieldRequest t)
        {
        }
    }
}
