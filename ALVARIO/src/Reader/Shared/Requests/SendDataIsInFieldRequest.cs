using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader.Shared.Requests
{
    /// <summary>
    /// Card-in-field query; besides its fixed Command it carries the card kinds asked about.
    /// </summary>
    internal class SendDataIsInFieldRequest : Base64Serializable<SendDataIsInFieldRequest>, IBaseSendData
    {
        public ALVARIO.Reader.Shared.Enums.SendDataCommands Command { get { return ALVARIO.Reader.Shared.Enums.SendDataCommands.IsInField; } set { } }

        /// <summary>
        /// The card kinds the caller asks about (the logon plug-in's in-field check).
        /// </summary>
        public bool IsSmartcard { get; set; }
        public bool IsFingerprint { get; set; }

        public SendDataIsInFieldRequest() { }

        public SendDataIsInFieldRequest(bool IsSmartcard, bool IsFingerprint)
        {
            this.IsSmartcard = IsSmartcard;
            this.IsFingerprint = IsFingerprint;
        }

        public SendDataIsInFieldRequest(string serialized) : base(serialized) { }

        public SendDataIsInFieldRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        public override void PopulateDeserializedData(SendDataIsInFieldRequest t)
        {
            this.IsSmartcard = t.IsSmartcard;
            this.IsFingerprint = t.IsFingerprint;
        }
    }
}
