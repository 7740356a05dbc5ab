/*
 * Exposes the currently active fingerprint template format, read-only.
 */
namespace ALVARIO.Reader.Shared.Interfaces
{
    internal interface IRDXReaderServiceXferLayer
    {
        FingerprintTemplateFormats ActiveFingerprintTemplateFormat { get; }
    }
}
