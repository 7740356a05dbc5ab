/*
 * A send-data request for the GetCertificates command whose only payload is the
 * AddVerifiedThumbprint flag. Restoring from a serialized string or bytes copies that flag.
 * Command stays fixed because its setter ignores any value.
 */
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class SendDataGetCertificatesRequest : Base64Serializable<SendDataGetCertificatesRequest>, IBaseSendData
    {
        public ALVARIO.Reader.Shared.Enums.SendDataCommands Command { get { return ALVARIO.Reader.Shared.Enums.SendDataCommands.GetCertificates; } set { } }
        /// <summary>
        /// Starts as false when the parameterless constructor is used, unless a caller sets it.
        /// </summary>
        public bool AddVerifiedThumbprint { get; set; }

        public SendDataGetCertificatesRequest() { }

        public SendDataGetCertificatesRequest(string serialized) : base(serialized) { }

        public SendDataGetCertificatesRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        public override void PopulateDeserializedData(SendDataGetCertificatesRequest t)
        {
            this.AddVerifiedThumbprint = t.AddVerifiedThumbprint;
        }
    }
}
