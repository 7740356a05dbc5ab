/*
 * The reply to a VerifyCertificate send-data command. It returns the thumbprint, three validity
 * flags for the PIN, the chain and the signed thumbprint, the signed thumbprint itself, and the
 * Enc and Dec strings. It has no value constructor, so the properties are filled one by one after
 * the parameterless constructor.
 */
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader.Shared.Response
{
    internal class SendDataVerifyCertificateResponse : Base64Serializable<SendDataVerifyCertificateResponse>, IBaseSendData
    {
        public ALVARIO.Reader.Shared.Enums.SendDataCommands Command { get { return ALVARIO.Reader.Shared.Enums.SendDataCommands.VerifyCertificate; } set { } }
        public string Thumbprint { get; set; }
        public bool PinValid { get; set; }
        public bool ChainValid { get; set; }
        public string SignedThumbprint { get; set; }
        public bool SignedThumbprintValid { get; set; }
        public string Enc { get; set; }
        public string Dec { get; set; }

        public SendDataVerifyCertificateResponse() { }

        public SendDataVerifyCertificateResponse(string serialized) : base(serialized) { }

        public SendDataVerifyCertificateResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        /// <summary>
        /// Copies the seven data properties from t. A property added to the class must also be
        /// added here, or this method will not carry it over.
        /// </summary>
        public override void PopulateDeserializedData(SendDataVerifyCertificateResponse t)
        {
            this.Thumbprint = t.Thumbprint;
            this.PinValid = t.PinValid;
            this.ChainValid = t.ChainValid;
            this.SignedThumbprint = t.SignedThumbprint;
            this.SignedThumbprintValid = t.SignedThumbprintValid;
            this.Enc = t.Enc;
            this.Dec = t.Dec;
        }
    }
}
