/*
 * The reply to a GetCertificates send-data command: a list of CertificateItem entries plus a
 * verified thumbprint string. It can be restored from a serialized string or bytes, with both
 * properties copied from t in PopulateDeserializedData.
 */
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;
using ALVARIO.Reader.Shared.Models;
using System.Collections.Generic;

namespace ALVARIO.Reader.Shared.Response
{
    internal class SendDataGetCertificatesResponse : Base64Serializable<SendDataGetCertificatesResponse>, IBaseSendData
    {
        public ALVARIO.Reader.Shared.Enums.SendDataCommands Command { get { return ALVARIO.Reader.Shared.Enums.SendDataCommands.GetCertificates; } set { } }
        public List<CertificateItem> Certificates { get; set; }
        public string VerifiedThumbprint { get; set; }

        /// <summary>
        /// Only this constructor creates an empty list. The deserializing constructors leave
        /// Certificates to be set by the base and PopulateDeserializedData.
        /// </summary>
        public SendDataGetCertificatesResponse()
        {
            this.Certificates = new List<CertificateItem>();
        }

        public SendDataGetCertificatesResponse(string serialized) : base(serialized) { }

        public SendDataGetCertificatesResponse(byte[] serializedByteArray) : base(serializedByteArray) { }

        public override void PopulateDeserializedData(SendDataGetCertificatesResponse t)
        {
            // The list reference is taken from t, not cloned, so both objects share one list.
            this.Certificates = t.Certificates;
            this.VerifiedThumbprint = t.VerifiedThumbprint;
        }
    }
}
