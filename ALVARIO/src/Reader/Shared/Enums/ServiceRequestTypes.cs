/*
 * Byte tag marking a service request as a connect or a command.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum ServiceRequestTypes : byte
    {
        Connect = 0x00,
        Command = 0x01
    }
}
