/*
 * The reply to an IsInField send-data command. Three flags mark Mifare, smartcard and RFID
 * presence, and two strings hold the Mifare and RFID codes. All five properties are copied from t
 * when the object is restored from a serialized string or bytes, while Command stays fixed at
 * IsInField.
 */
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader.Shared.Response
{
    internal class SendDataIsInFieldResponse : Base64Serializable<SendDataIsInFieldResponse>, IBaseSendData
    {
        public ALVARIO.Reader.Shared.Enums.SendDataCommands Command { get { return ALVARIO.Reader.Shared.Enums.SendDataCommands.IsInField; } set { } }
        public bool IsInFieldMifare { get; set; }
        public bool IsInFieldSmartcard { get; set; }
        public bool IsInFieldRfid { get; set; }
        public string MifareCodeInField { get; set; }
        public string RfidCodeInField { get; set; }

        public SendDataIsInFieldResponse() { }

        public SendDataIsInFieldResponse(string serialized) : base(serialized) { }

        public SendDataIsInFieldResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public override void PopulateDeserializedData(SendDataIsInFieldResponse t)
        {
            // The assignments run in a different order from the declarations, which has no effect
            // because each property is set independently from t.
            this.IsInFieldSmartcard = t.IsInFieldSmartcard;
            this.IsInFieldMifare = t.IsInFieldMifare;
            this.IsInFieldRfid = t.IsInFieldRfid;
            this.MifareCodeInField = t.MifareCodeInField;
            this.RfidCodeInField = t.RfidCodeInField;
        }
    }
}
