/*
 * Connects applications to the reader service. An API key selects the app type, and a reader
 * client built from that type and a server name carries every request. Each command method checks
 * that a key has been set, serializes a request object and sends it with a command code. In the
 * reply handler it wraps the raw reply first in the shared Command response type and then in the
 * public response passed to the caller's callback. Data and status events from the reader client
 * are converted to API event args and re-raised with the connection as sender. SetApiKey must
 * succeed before any command, and both SetApiKey and SetServerName replace the reader client.
 */
using ALVARIO.Reader.Shared;
using System;
using System.Collections.Generic;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using ALVARIO.Reader.Client;
using ALVARIO.API.Interfaces;
using ALVARIO.API.Responses;
using ALVARIO.Reader.Shared.Enums;

namespace ALVARIO.API
{
    /// <summary>
    /// Holds one reader client at a time, and appType acts as the readiness flag that each public
    /// command and HelloService check before touching it.
    /// </summary>
    public class ALVARIOConnection : IRDXConnection, IDisposable
    {
        /// <summary>
        /// Both events fire for each matching event of the current reader client, with args already
        /// mapped to the API DataEventArgs or StatusEventArgs.
        /// </summary>
        public event EventHandler<DataEventArgs> DataReceived;
        public event EventHandler<StatusEventArgs> StatusReceived;

        /// <summary>
        /// Null until a key is set, then replaced rather than reused whenever the key or server
        /// name changes; DisposeReader never sets it back to null.
        /// </summary>
        private IRDXReaderClient reader;
        private string serverName = ".";
        /// <summary>
        /// AppTypes.None means no usable key: commands and HelloService throw while it holds, and
        /// Dispose sets it back.
        /// </summary>
        private AppTypes appType = AppTypes.None;

        /// <summary>
        /// Maps each callback given to DataReceived_Add to the wrapper handler actually subscribed,
        /// because unsubscribing needs that same wrapper instance and a new lambda built from the
        /// callback would not match.
        /// </summary>
        private readonly Dictionary<DataReceivedCallback, EventHandler<DataEventArgs>> dataReceivedHandlers = new Dictionary<DataReceivedCallback, EventHandler<DataEventArgs>>();
        private readonly Dictionary<StatusReceivedCallback, EventHandler<StatusEventArgs>> statusReceivedHandlers = new Dictionary<StatusReceivedCallback, EventHandler<StatusEventArgs>>();

        /// <summary>
        /// Leaves appType at None, so SetApiKey must be called before any command; SetServerName
        /// may be called first, and its value is used once the key is set.
        /// </summary>
        public ALVARIOConnection()
        {
        }

        public ALVARIOConnection(String apiKey,
            string serverName = ".")
        {
            // Both checks reduce to string.IsNullOrEmpty: null or "" become ".", and any other
            // value, whitespace included, is kept. The name is stored before SetApiKey runs
            // because the reader client is created there from it.
            this.serverName = serverName == null || string.IsNullOrEmpty(serverName) ? "." : serverName;
            this.SetApiKey(apiKey);
        }

        public void SetApiKey(String apiKey) 
        {
            // GetAppType already throws for a key not in the table, and the dictionary lookup
            // throws ArgumentNullException for a null key, so the None check below only catches a
            // key that maps to AppTypes.None.
            this.appType = ApiKeys.GetAppType(apiKey);
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            // Reached only after validation, so if GetAppType throws, both appType and the
            // previous reader client stay as they were.
            DisposeReader();
            reader = ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Default, ReaderTypes.All, serverName);
            // These two subscriptions link the new client to this connection's events;
            // DisposeReader removes exactly these handlers.
            this.reader.DataReceived += this.Reader_DataReceived;
            this.reader.StatusReceived += this.Reader_StatusReceived;
        }

        public void SetServerName(String serverName)
        {
            this.serverName = serverName == null || string.IsNullOrEmpty(serverName) ? "." : serverName;
            // Without a key there is no app type to build a client with, so the name is only
            // stored for a later SetApiKey; with a key the client is rebuilt at once against the
            // new server.
            if (this.appType != AppTypes.None)
            {
                DisposeReader();
                reader = ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Default, ReaderTypes.All, this.serverName);
                this.reader.DataReceived += this.Reader_DataReceived;
                this.reader.StatusReceived += this.Reader_StatusReceived;
            }
        }

        public delegate void DataReceivedCallback(IDataEventArgs args);

        public void DataReceived_Add(DataReceivedCallback callback)
        {
            // The wrapper drops the sender and passes the args typed as IDataEventArgs, so the
            // callback sees neither the connection nor the reader client.
            EventHandler<DataEventArgs> handler = (sender, args) =>
            {
                callback?.Invoke(args);
            };
            // Recording the wrapper under the callback lets DataReceived_Remove find it; delegates
            // compare equal by method and target, so an equivalent delegate passed to Remove
            // matches the same entry.
            if (callback != null)
                this.dataReceivedHandlers[callback] = handler;
            this.DataReceived += handler;
        }

        public void DataReceived_Remove(DataReceivedCallback callback)
        {
            EventHandler<DataEventArgs> handler;
            // Does nothing for null or for a callback not found in the map.
            if (callback != null && this.dataReceivedHandlers.TryGetValue(callback, out handler))
            {
                this.dataReceivedHandlers.Remove(callback);
                this.DataReceived -= handler;
            }
        }

        public delegate void StatusReceivedCallback(IStatusEventArgs args);

        /// <summary>
        /// Same wrapping and bookkeeping as DataReceived_Add, with status wrappers kept in their
        /// own map.
        /// </summary>
        public void StatusReceived_Add(StatusReceivedCallback callback)
        {
            EventHandler<StatusEventArgs> handler = (sender, args) =>
            {
                callback?.Invoke(args);
            };
            if (callback != null)
                this.statusReceivedHandlers[callback] = handler;
            this.StatusReceived += handler;
        }

        public void StatusReceived_Remove(StatusReceivedCallback callback)
        {
            EventHandler<StatusEventArgs> handler;
            if (callback != null && this.statusReceivedHandlers.TryGetValue(callback, out handler))
            {
                this.statusReceivedHandlers.Remove(callback);
                this.StatusReceived -= handler;
            }
        }

        /// <summary>
        /// Only the key is checked here; the round trip, the timeout and the error text are left
        /// entirely to the reader client.
        /// </summary>
        public bool HelloService(out string error, int timeout = 1000)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            return this.reader.HelloService(out error, timeout);
        }

        public delegate void SendDataCallback(ISendDataResponse response);

        public void SendData(String deviceID, Byte[] data, SendDataCallback callback)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");

            // The third argument is whether a callback was supplied. The reply handler below is
            // registered either way and builds both response objects even when callback is null.
            var command = new CommandSendDataRequest(deviceID, data, callback != null);
            // SendCommand receives a command code plus the serialized request bytes, and the
            // lambda turns the raw reply into CommandSendDataResponse and then into the public
            // SendDataResponse.
            this.reader.SendCommand(Commands.SendDataToReader, command.SerializeAsByteArray(),
                (response) =>
                {
                    var _response = new CommandSendDataResponse(response);
                    callback?.Invoke(new SendDataResponse(_response));
                });
        }

        public delegate void RefreshConfigurationCallback(IRefreshConfigurationResponse response);

        /// <summary>
        /// The attribute only marks the method for callers; calling it still sends the
        /// RefreshConfig command.
        /// </summary>
        [Obsolete("This method is not needed anymore. The configuration does refresh automatically on each configuration change.")]
        public void RefreshConfiguration(RefreshConfigurationCallback callback)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            var command = new CommandRefreshConfigRequest();
            this.reader.SendCommand(Commands.RefreshConfig, command.SerializeAsByteArray(),
                (response) =>
                {
                    var _response = new CommandRefreshConfigResponse(response);
                    callback?.Invoke(new RefreshConfigurationResponse(_response));
                });
        }

        public delegate void GetDevicesConfigurationCallback(IGetDevicesConfigurationResponse response);

        public void GetDevicesConfiguration(GetDevicesConfigurationCallback callback)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            var command = new CommandGetDevicesConfigRequest();
            this.reader.SendCommand(Commands.GetDevicesConfiguration, command.SerializeAsByteArray(),
                (response) =>
                {
                    var _response = new CommandGetDevicesConfigResponse(response);
                    callback?.Invoke(new GetDevicesConfigurationResponse(_response));
                });
        }

        public delegate void SetDevicesConfigurationCallback(ISetDevicesConfigurationResponse response);

        public void SetDevicesConfiguration(string[] deviceIDs, SetDevicesConfigurationCallback callback)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            var command = new CommandSetDevicesConfigRequest(deviceIDs);
            this.reader.SendCommand(Commands.SetDevicesConfiguration, command.SerializeAsByteArray(),
                (response) =>
                {
                    var _response = new CommandSetDevicesConfigResponse(response);
                    callback?.Invoke(new SetDevicesConfigurationResponse(_response));
                });
        }

        public delegate void GetDevicesCallback(IGetDevicesResponse response);

        public void GetDevices(DeviceTypes[] deviceTypes, GetDevicesCallback callback)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            var command = new CommandGetDevicesRequest(deviceTypes);
            this.reader.SendCommand(Commands.GetDevices, command.SerializeAsByteArray(),
                (response) =>
                {
                    var _response = new CommandGetDevicesResponse(response);
                    callback?.Invoke(new GetDevicesResponse(_response));
                });
        }

        public delegate void GetFingerprintTemplateFormatCallback(IGetFingerprintTemplateFormatResponse response);

        public void GetFingerprintTemplateFormat(GetFingerprintTemplateFormatCallback callback)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            var command = new CommandGetFingerprintTemplateFormatRequest();
            this.reader.SendCommand(Commands.GetFingerprintTemplateFormat, command.SerializeAsByteArray(),
                (response) =>
                {
                    var _response = new CommandGetFingerprintTemplateFormatResponse(response);
                    callback?.Invoke(new GetFingerprintTemplateFormatResponse(_response));
                });
        }

        public delegate void SetFingerprintTemplateFormatCallback(ISetFingerprintTemplateFormatResponse response);

        public void SetFingerprintTemplateFormat(Enums.FingerprintTemplateFormat fingerprintTemplateFormat, SetFingerprintTemplateFormatCallback callback)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            // The API enum is cast by number to the reader's FingerprintTemplateFormats, so both
            // enums must keep matching values; GetFingerprintTemplateFormatResponse casts back the
            // same way.
            var command = new CommandSetFingerprintTemplateFormatRequest((FingerprintTemplateFormats)fingerprintTemplateFormat);
            this.reader.SendCommand(Commands.SetFingerprintTemplateFormat, command.SerializeAsByteArray(),
                (response) =>
                {
                    var _response = new CommandSetFingerprintTemplateFormatResponse(response);
                    callback?.Invoke(new SetFingerprintTemplateFormatResponse(_response));
                });
        }

        public delegate void RefreshFingerprintTemplateFormatsCallback(IRefreshFingerprintTemplateFormatsResponse response);

        [Obsolete("This method is not needed anymore. The fingerprint template formats do refresh automatically on each change.")]
        public void RefreshFingerprintTemplateFormats(RefreshFingerprintTemplateFormatsCallback callback)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            var command = new CommandRefreshFingerprintTemplateFormatsRequest();
            this.reader.SendCommand(Commands.RefreshFingerprintTemplateFormats, command.SerializeAsByteArray(),
                (response) =>
                {
                    var _response = new CommandRefreshFingerprintTemplateFormatsResponse(response);
                    callback?.Invoke(new RefreshFingerprintTemplateFormatsResponse(_response));
                });
        }

        public delegate void AddExternalDeviceCallback(IAddExternalDeviceResponse response);

        public void AddExternalDevice(String productID, String host, Int32 port, AddExternalDeviceCallback callback)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            var command = new CommandAddExternalDeviceRequest(productID, host, port);
            this.reader.SendCommand(Commands.AddExternalDevice, command.SerializeAsByteArray(),
                (response) =>
                {
                    var _response = new CommandAddExternalDeviceResponse(response);
                    callback?.Invoke(new AddExternalDeviceResponse(_response));
                });
        }

        public delegate void RemoveExternalDeviceCallback(IRemoveExternalDeviceResponse response);

        public void RemoveExternalDevice(String deviceID, RemoveExternalDeviceCallback callback)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            // Unlike SendData, which sends the plain ID string, this request takes the ID wrapped
            // in a DeviceIdentity.
            var command = new CommandRemoveExternalDeviceRequest(new DeviceIdentity(deviceID));
            this.reader.SendCommand(Commands.RemoveExternalDevice, command.SerializeAsByteArray(),
                (response) =>
                {
                    var _response = new CommandRemoveExternalDeviceResponse(response);
                    callback?.Invoke(new RemoveExternalDeviceResponse(_response));
                });
        }

        /// <summary>
        /// Resetting appType afterwards makes later commands and HelloService throw "Invalid API
        /// key." instead of calling the disposed client.
        /// </summary>
        public void Dispose()
        {
            DisposeReader();
            this.appType = AppTypes.None;
        }

        private void DisposeReader()
        {
            // Handlers are removed before Dispose so the old client can no longer raise events
            // into this connection; the field still refers to the disposed client until it is
            // replaced.
            if (this.reader != null)
            {
                this.reader.DataReceived -= this.Reader_DataReceived;
                this.reader.StatusReceived -= this.Reader_StatusReceived;
                this.reader.Dispose();
            }
        }

        private void Reader_DataReceived(
            Object sender,
            Reader.Shared.DataEventArgs args)
        {
            // The mapped args refer to the same Data array, and the event is raised with this
            // connection as sender instead of the reader client.
            var data = args.MapToClientArgs();
            DataReceived?.Invoke(this, data);
        }

        private void Reader_StatusReceived(Object sender, Reader.Shared.StatusEventArgs args)
        {
            // EventType is cast by number from the reader's byte value to StatusEventTypes.
            var data = args.MapToClientArgs();
            StatusReceived?.Invoke(this, data);
        }
    }
}
