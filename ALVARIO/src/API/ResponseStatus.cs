namespace ALVARIO.API
{
    /// <summary>
    /// Cast by number to and from the service enum; keep values stable.
    /// </summary>
    public enum ResponseStatus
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
