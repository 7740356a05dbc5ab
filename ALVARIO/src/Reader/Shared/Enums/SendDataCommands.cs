/*
 * Byte sub-commands for reader data: certificate listing, details, verification, field presence
 * and PIN entry.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum SendDataCommands : byte
    {
        Unknown = 0x00,

        // ALVARIO Certificates
        GetCertificates = 0x01,
        GetCertificatesDetails = 0x02,
        VerifyCertificate = 0x03,
        IsInField = 0x04,
        CertificatePinEntered = 0x05
    }
}
