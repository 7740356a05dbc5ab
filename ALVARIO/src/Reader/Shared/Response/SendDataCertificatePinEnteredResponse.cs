/*
 * The reply to a CertificatePinEntered send-data command, reporting a thumbprint and whether the
 * PIN was valid. Command is fixed by its getter, so only Thumbprint and PinValid are copied in
 * PopulateDeserializedData.
 */
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader.Shared.Response
{
    internal class SendDataCertificatePinEnteredResponse : Base64Serializable<SendDataCertificatePinEnteredResponse>, IBaseSendData
    {
        /// <summary>
        /// The empty setter lets assignment compile and run without error while the value still
        /// reads CertificatePinEntered.
        /// </summary>
        public ALVARIO.Reader.Shared.Enums.SendDataCommands Command { get { return ALVARIO.Reader.Shared.Enums.SendDataCommands.CertificatePinEntered; } set { } }
        public string Thumbprint { get; set; }
        public bool PinValid { get; set; }

        public SendDataCertificatePinEnteredResponse() { }

        public SendDataCertificatePinEnteredResponse(string serialized) : base(serialized) { }

        public SendDataCertificatePinEnteredResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public override void PopulateDeserializedData(SendDataCertificatePinEnteredResponse t)
        {
            this.Thumbprint = t.Thumbprint;
            this.PinValid = t.PinValid;
        }
    }
}
