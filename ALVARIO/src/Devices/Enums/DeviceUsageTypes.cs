namespace ALVARIO.Devices.Enums
{
    /// <summary>
    /// What a reader delivers; the reader service picks the reader class from it.
    /// </summary>
    public enum DeviceUsageTypes
    {
        RfidReader = 0,
        FingerprintReader = 1,
        MifareReader = 2,
        SmartcardReader = 3,
        TcpReader = 4,
        CombinedMifareSmartcardReader = 5,
        /// <summary>
        /// Not a reader the caller knows (ALVARIO.PasswordManager MainReader's start value).
        /// </summary>
        Undefined = -1
    }
}
