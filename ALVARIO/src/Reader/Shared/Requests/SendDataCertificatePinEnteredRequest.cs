/*
 * A send-data request that carries nothing but its Command, which always reads
 * CertificatePinEntered. The setter discards any value assigned to it, so PopulateDeserializedData
 * has no field left to copy and stays empty.
 */
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class SendDataCertificatePinEnteredRequest : Base64Serializable<SendDataCertificatePinEnteredRequest>, IBaseSendData
    {
        public ALVARIO.Reader.Shared.Enums.SendDataCommands Command { get { return ALVARIO.Reader.Shared.Enums.SendDataCommands.CertificatePinEntered; } set { } }

        public SendDataCertificatePinEnteredRequest() { }

        public SendDataCertificatePinEnteredRequest(string serialized) : base(serialized) { }

        public SendDataCertificatePinEnteredRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        public override void PopulateDeserializedData(SendDataCertificatePinEnteredRequest t)
        {
        }
    }
}
