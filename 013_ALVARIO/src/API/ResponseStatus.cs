namespace ALVARIO.API
{
    /// <summary>
    /// Cast by number to and from the service enum; keep values stable.
    /// </summary>
    public enum ResponseStatus
    {
        Success = 0,
        DeviceNotConnected = 1,
        InvalidDevice = 2,
        TimeoutException = 3,
        NoResponse = 4,
        Error = 5
    }
}
