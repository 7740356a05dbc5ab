using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using System;

namespace ALVARIO.API
{
    /// <summary>
    /// Public contract of <see cref="ALVARIOConfig"/>: the local device configuration.
    /// </summary>
    public interface IRDXConfig
    {
        void SetApiKey(String apiKey);
        IDeviceBase[] GetDevices(params DeviceTypes[] deviceTypes);
        void SetDevicesConfiguration(params string[] deviceIDs);
        String[] GetDevicesConfiguration();
        void SetFingerprintTemplateFormat(Enums.FingerprintTemplateFormat fingerprintTemplateFormat);
        Enums.FingerprintTemplateFormat GetFingerprintTemplateFormat();
        String AddExternalDevice(String productId, String host, Int32 port);
        Boolean RemoveExternalDevice(String deviceID);
    }
}
