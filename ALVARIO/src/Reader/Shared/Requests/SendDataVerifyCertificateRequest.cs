/*
 * A send-data request for the VerifyCertificate command. It carries a key number, a thumbprint and
 * a signed thumbprint, a PIN, and two strings named Enc and Dec. There are only the parameterless
 * and deserializing constructors, so callers fill the properties after construction.
 */
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class SendDataVerifyCertificateRequest : Base64Serializable<SendDataVerifyCertificateRequest>, IBaseSendData
    {
        public ALVARIO.Reader.Shared.Enums.SendDataCommands Command { get { return ALVARIO.Reader.Shared.Enums.SendDataCommands.VerifyCertificate; } set { } }
        public int KeyNumber { get; set; }
        public string Thumbprint { get; set; }
        public string SignedThumbprint { get; set; }
        public string Pin { get; set; }
        public string Enc { get; set; }
        public string Dec { get; set; }

        public SendDataVerifyCertificateRequest() { }

        public SendDataVerifyCertificateRequest(string serialized) : base(serialized) { }

        public SendDataVerifyCertificateRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        /// <summary>
        /// Copies all six properties from t. Command is left out because its getter returns a
        /// constant and its setter ignores values.
        /// </summary>
        public override void PopulateDeserializedData(SendDataVerifyCertificateRequest t)
        {
            this.KeyNumber = t.KeyNumber;
            this.Thumbprint = t.Thumbprint;
            this.SignedThumbprint = t.SignedThumbprint;
            this.Pin = t.Pin;
            this.Enc = t.Enc;
            this.Dec = t.Dec;
        }
    }
}
