/*
 * Byte-sized command codes carried by IBaseSendData, with Unknown as the zero default.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum SendDataCommands : byte
    {
        Unknown = 0,
        GetCertificates = 1,
        GetCertificatesDetails = 2,
        VerifyCertificate = 3,
        IsInField = 4,
        CertificatePinEntered = 5
    }
}
