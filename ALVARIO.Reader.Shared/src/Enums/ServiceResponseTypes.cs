/*
 * Three byte-valued response kinds; Data is zero and so the default.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum ServiceResponseTypes : byte
    {
        Data = 0,
        Response = 1,
        Status = 2
    }
}
