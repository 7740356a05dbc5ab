/*
 * Fingerprint template formats; ISO_19794_2_FMR is 0 and the default, and PKCOMPV2 is 1.
 */
namespace ALVARIO.Reader.Shared
{
    internal enum FingerprintTemplateFormats
    {
        ISO_19794_2_FMR = 0,
        PKCOMPV2
    }
}
