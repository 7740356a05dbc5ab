using ALVARIO.Devices.Enums;
using System;
using System.Windows.Forms;

namespace ALVARIO.API
{
    /// <summary>
    /// Public contract of <see cref="ALVARIODeviceForm"/>: the device windows.
    /// </summary>
    public interface IRDXDeviceForm
    {
        void SetApiKey(String apiKey);
        Form CreateDeviceForm(DeviceTypes[] deviceTypes, ALVARIODeviceForm.OnSaveDelegate onSave, string serverName);
        Form CreateDeviceConfigForm(String deviceID, string serverName);
        Form CreateDeviceFormatForm(String deviceID, string serverName);
        Form CreateReaderForm(ALVARIO.Reader.Shared.ReaderTypes readerType, ALVARIODeviceForm.OnReaderFormDataReceivedDelegate onDataReceived);
    }
}
