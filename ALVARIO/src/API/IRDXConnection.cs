using ALVARIO.Devices.Enums;
using System;

namespace ALVARIO.API
{
    /// <summary>
    /// Public contract of <see cref="ALVARIOConnection"/>: commands to the reader service.
    /// </summary>
    public interface IRDXConnection
    {
        void SetApiKey(String apiKey);
        void SetServerName(String serverName);
        void DataReceived_Add(ALVARIOConnection.DataReceivedCallback callback);
        void DataReceived_Remove(ALVARIOConnection.DataReceivedCallback callback);
        void StatusReceived_Add(ALVARIOConnection.StatusReceivedCallback callback);
        void StatusReceived_Remove(ALVARIOConnection.StatusReceivedCallback callback);
        bool HelloService(out string error, int timeout = 1000);
        void SendData(String deviceID, Byte[] data, ALVARIOConnection.SendDataCallback callback);
        void RefreshConfiguration(ALVARIOConnection.RefreshConfigurationCallback callback);
        void GetDevicesConfiguration(ALVARIOConnection.GetDevicesConfigurationCallback callback);
        void SetDevicesConfiguration(string[] deviceIDs, ALVARIOConnection.SetDevicesConfigurationCallback callback);
        void GetDevices(DeviceTypes[] deviceTypes, ALVARIOConnection.GetDevicesCallback callback);
        void GetFingerprintTemplateFormat(ALVARIOConnection.GetFingerprintTemplateFormatCallback callback);
        void SetFingerprintTemplateFormat(Enums.FingerprintTemplateFormat fingerprintTemplateFormat, ALVARIOConnection.SetFingerprintTemplateFormatCallback callback);
        void RefreshFingerprintTemplateFormats(ALVARIOConnection.RefreshFingerprintTemplateFormatsCallback callback);
        void AddExternalDevice(String productID, String host, Int32 port, ALVARIOConnection.AddExternalDeviceCallback callback);
        void RemoveExternalDevice(String deviceID, ALVARIOConnection.RemoveExternalDeviceCallback callback);
    }
}
