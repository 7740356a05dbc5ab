/*
 * Response status codes; because None is minus one, an unassigned value defaults to Success, not
 * None.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum ResponseStatus
    {
        None = -1,
        Success = 0,
        InvalidLicense = 1,
        DeviceNotConnected = 2,
        InvalidDevice = 3,
        TimeoutException = 4,
        NoResponse = 5,
        Error = 6,
        CouldNotConnect = 7
    }
}
