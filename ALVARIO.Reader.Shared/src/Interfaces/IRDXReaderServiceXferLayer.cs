/*
 * Exposes the active fingerprint template format as a read-only property.
 */
namespace ALVARIO.Reader.Shared.Interfaces
{
    internal interface IRDXReaderServiceXferLayer
    {
        FingerprintTemplateFormats ActiveFingerprintTemplateFormat { get; }
    }
}
