/*
 * Byte tag marking a service message as data, response or status.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum ServiceResponseTypes : byte
    {
        Data = 0x00,
        Response = 0x01,
        Status = 0x02
    }
}
