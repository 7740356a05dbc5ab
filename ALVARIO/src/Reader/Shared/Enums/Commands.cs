namespace ALVARIO.Reader.Shared.Enums
{
    /// <summary>
    /// Byte codes sent to the reader service; existing values must not be renumbered or reused,
    /// because both ends have to agree on them.
    /// </summary>
    internal enum Commands : byte
    {
        Unknown = 0x00,

        // Config Manager
        RefreshConfig = 0x01,
        /// <summary>
        /// Its payload carries one of the SendDataCommands values.
        /// </summary>
        SendDataToReader = 0x02,
        SetDevicesConfiguration = 0x03,
        GetDevicesConfiguration = 0x04,
        GetDevices = 0x05,
        AddListener = 0x06,
        RemoveListener = 0x07,

        // Fingerprint template format
        SetFingerprintTemplateFormat = 0x08,
        GetFingerprintTemplateFormat = 0x09,

        // Method to refresh FingerprintTemplateFormats assignments of devices
        RefreshFingerprintTemplateFormats = 0x0A,
        
        // Methods for managing external devices
        AddExternalDevice = 0x0B,
        RemoveExternalDevice = 0x0C
    }
}
