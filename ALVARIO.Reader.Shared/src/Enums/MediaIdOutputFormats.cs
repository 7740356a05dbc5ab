/*
 * Public list of output formats for a media ID, with None as zero.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    public enum MediaIdOutputFormats
    {
        None = 0,
        DEC = 1,
        Wiegand26 = 2,
        Wiegand26_site = 3,
        Wiegand26_3_plus_5 = 4
    }
}
