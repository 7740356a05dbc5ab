/*
 * Lists command codes that fit in one byte; Unknown is zero, so a default-initialized value names
 * no command.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum Commands : byte
    {
        Unknown = 0,
        RefreshConfig = 1,
        SendDataToReader = 2,
        SetDevicesConfiguration = 3,
        GetDevicesConfiguration = 4,
        GetDevices = 5,
        AddListener = 6,
        RemoveListener = 7,
        SetFingerprintTemplateFormat = 8,
        GetFingerprintTemplateFormat = 9,
        RefreshFingerprintTemplateFormats = 10,
        AddExternalDevice = 11,
        RemoveExternalDevice = 12,
    }
}
