/*
 * Service response outcomes; None is -1, so an uninitialized value reads as Success rather than
 * None.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum ResponseStatus
    {
        None = -1,
        Success = 0x00,
        InvalidLicense = 0x01,
        DeviceNotConnected = 0x02,
        InvalidDevice = 0x03,
        TimeoutException = 0x04,
        NoResponse = 0x05,
        Error = 0x06,
        CouldNotConnect = 0x07
    }
}
