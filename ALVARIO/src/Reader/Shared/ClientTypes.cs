/*
 * Byte-sized client kinds, with None as the zero default.
 */
namespace ALVARIO.Reader.Shared
{
    internal enum ClientTypes : byte
    {
        None = 0x00,
        Default = 0x01,
        Authorization = 0x02,
        ReaderDialog = 0x03
    }
}
