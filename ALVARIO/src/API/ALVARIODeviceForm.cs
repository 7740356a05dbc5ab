/*
 * Hands out WinForms windows for managing and reading devices, each built for the app type
 * resolved from the API key. SetApiKey, called directly or through the constructor, must succeed
 * first; otherwise every Create method throws. The forms report through their own event handlers,
 * which are adapted here into the caller's delegates, and the reader form's data args are mapped
 * to the API DataEventArgs.
 */
using ALVARIO.Reader.Shared;
using System;
using System.Windows.Forms;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Forms;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;

namespace ALVARIO.API
{
    public class ALVARIODeviceForm : IRDXDeviceForm
    {
        public delegate void OnSaveDelegate(ALVARIO.Devices.DevicesEventArgs args);
        public delegate void OnReaderFormDataReceivedDelegate(ALVARIO.API.DataEventArgs args);

        private AppTypes appType = AppTypes.None;

        /// <summary>
        /// Leaves appType at None, so every Create method throws until SetApiKey succeeds.
        /// </summary>
        public ALVARIODeviceForm()
        {
        }

        public ALVARIODeviceForm(String apiKey)
        {
            this.SetApiKey(apiKey);
        }

        /// <summary>
        /// The API Key identifies the application (AppType) for corresponding
        /// settings and readers.
        /// </summary>
        public void SetApiKey(String apiKey)
        {
            this.appType = ApiKeys.GetAppType(apiKey);
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
        }

        /// <summary>
        /// Creates the device form for listing and managing devices.
        /// </summary>
        /// <returns>
        /// An instance of the device form.
        /// </returns>
        public Form CreateDeviceForm(DeviceTypes[] deviceTypes, OnSaveDelegate onSave, string serverName)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");

            // Only the DevicesEventArgs reach onSave, not the sender. serverName is passed as
            // given, without the null-or-empty to "." substitution that ALVARIOConnection applies.
            return new DeviceForm(this.appType, deviceTypes, (sender, args) =>
            {
                onSave?.Invoke(args);
            }, serverName);
        }

        public Form CreateDeviceConfigForm(
            String deviceID, string serverName)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");

            return new DeviceConfigForm(this.appType, deviceID, serverName);
        }

        public Form CreateDeviceFormatForm(String deviceID,
            string serverName)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");

            return new DeviceFormatForm(this.appType, deviceID, serverName);
        }

        public Form CreateReaderForm(ReaderTypes readerType,
            OnReaderFormDataReceivedDelegate onDataReceived)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");

            // Always uses ClientTypes.Default, and each data event is converted with
            // MapToClientArgs before onDataReceived sees it.
            return new ReaderDialog(this.appType, ClientTypes.Default, readerType, (sender, args) =>
            {
                onDataReceived?.Invoke(args.MapToClientArgs());
            });
        }
    }
}
