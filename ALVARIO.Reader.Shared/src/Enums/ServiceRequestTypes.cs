/*
 * Two byte-valued request kinds; Connect is zero and so the default.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum ServiceRequestTypes : byte
    {
        Connect = 0,
        Command = 1
    }
}
