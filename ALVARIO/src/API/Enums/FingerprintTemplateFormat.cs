namespace ALVARIO.API.Enums
{
    /// <summary>
    /// Public fingerprint template format; cast by number to and from the shared
    /// FingerprintTemplateFormats (ISO_19794_2_FMR = 0, PKCOMPV2 = 1), so keep the values.
    /// </summary>
    public enum FingerprintTemplateFormat
    {
        ISO_19794_2_FMR = 0,
        Morpho = 1,
        Minex = 2
    }
}
