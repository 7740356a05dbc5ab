using System;
using System.Threading;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Net.WebSockets;

using ALVARIO.Log;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using System.Runtime.InteropServices;

namespace ALVARIO.Reader.Client
{
    /// <summary>
    /// Shared client logic: callback bookkeeping keyed by a request tag, response dispatch, and a
    /// lock-screen gate on incoming data.
    /// </summary>
    abstract class ALVARIOReaderClientBase : IRDXReaderClient
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        #region IRDXReaderClient Members

        public bool AllowOnLockedWorkstation { get; set; }

        public event EventHandler<DataEventArgs> DataReceived
        {
            add
            {
                this.dataReceived += value;
                // Every subscribe and unsubscribe reports the current handler count so the
                // transport can start or stop its reading loop.
                this.OnDataReceivedHandlersChanged(this.dataReceived == null ? 0 : this.dataReceived.GetInvocationList().Length);
            }
            remove
            {
                this.dataReceived -= value;
                this.OnDataReceivedHandlersChanged(this.dataReceived == null ? 0 : this.dataReceived.GetInvocationList().Length);
            }
        }

        public event EventHandler<StatusEventArgs> StatusReceived;

        /// <summary>
        /// Registers the callback under a new tag before sending, so a reply that arrives quickly
        /// always finds it. A null callback is still stored and its reply is ignored.
        /// </summary>
        public void SendCommand(Commands command, byte[] data = null, Action<byte[]> callback = null)
        {
            var tag = Guid.Empty;
            this.callbacksLock.EnterUpgradeableReadLock();
            try
            {
                // Loops until it gets a GUID not already in use; the upgradeable lock keeps the
                // check and the insert from racing with other senders.
                while (tag == Guid.Empty)
                {
                    tag = Guid.NewGuid();

                    if (this.callbacks.ContainsKey(tag))
                    {
                        tag = Guid.Empty;
                    }
                }

                this.callbacksLock.EnterWriteLock();
                try
                {
                    this.callbacks.Add(tag, callback);
                }
                finally { this.callbacksLock.ExitWriteLock(); }
            }
            finally { this.callbacksLock.ExitUpgradeableReadLock(); }

            var serviceCommandRequest = new ServiceCommandRequest(this.connectRequest.AppType, command, data, tag);
            this.SendCommand(serviceCommandRequest);
        }

        public virtual void Dispose()
        {
            this.ClearCallbacks();

            this.logonScreenApi?.Dispose();
        }

        #endregion

        #region Helpers

        protected abstract void OnDataReceivedHandlersChanged(int countOfListeners);

        public ALVARIOReaderClientBase(AppTypes appType = AppTypes.None, ClientTypes clientType = ClientTypes.None, ReaderTypes readerType = ReaderTypes.All, string serverName = ".")
        {
            this.eventLog = new ALVARIOEventLog();

            this.connectRequest.ClientType = clientType;
            this.connectRequest.AppType = appType;
            this.connectRequest.ReaderType = readerType;

            // The serverName assignment is repeated and has no additional effect.
            this.serverName = serverName;
            this.serverName = serverName;

            // Work-around for showing data on lock screen. Will not be visible for websocket.
            if (serverName == ".")
            {
                this.logonScreenApi = new LogonScreenApi();
            }
        }

        public ALVARIOReaderClientBase(ServiceConnectRequest serviceConnectRequest, string serverName = ".")
        {
            this.eventLog = new ALVARIOEventLog();

            this.connectRequest = serviceConnectRequest;

            this.serverName = serverName;

            // Work-around for showing data on lock screen. Will not be visible for websocket.
            if (serverName == ".")
            {
                this.logonScreenApi = new LogonScreenApi();
            }
        }

        public abstract bool HelloService(out string error, int timeout);

        /// <summary>
        /// Drops all incoming traffic while the workstation is locked unless
        /// AllowOnLockedWorkstation is set; with no lock-screen API the data always passes through.
        /// </summary>
        protected void ReceivedData(string receivedData)
        {
            if (this.AllowOnLockedWorkstation || this.logonScreenApi == null || this.logonScreenApi.IsWorkstationLocked() == false)
            {
                // NUL characters are stripped before parsing; input that is empty after stripping
                // is ignored.
                receivedData = receivedData.Replace("\0", "");
                if (!string.IsNullOrEmpty(receivedData))
                {
                    var serviceResponse = new ServiceResponse(receivedData);
                    switch (serviceResponse.ResponseType)
                    {
                        case Shared.Enums.ServiceResponseTypes.Data:
                            var dataEventArgs = new DataEventArgs(serviceResponse.Data);
                            // Handlers receive a null sender.
                            this.dataReceived?.Invoke(null, dataEventArgs);
                            break;
                        case Shared.Enums.ServiceResponseTypes.Response:
                            var serviceCommandResponse = new ServiceCommandResponse(serviceResponse.Data);
                            this.CommandResponseReceived(serviceCommandResponse);
                            break;
                        case Shared.Enums.ServiceResponseTypes.Status:
                            var statusEventArgs = new StatusEventArgs(serviceResponse.Data);
                            this.StatusReceived?.Invoke(null, statusEventArgs);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each callback is removed as it runs, so only the first reply for a tag is delivered;
        /// unknown tags are ignored.
        /// </summary>
        protected void CommandResponseReceived(ServiceCommandResponse serviceCommandResponse)
        {
            Guid tag = serviceCommandResponse.Tag;

            Action<byte[]> callback = null;
            this.callbacksLock.EnterUpgradeableReadLock();
            try
            {
                if (this.callbacks.TryGetValue(tag, out callback))
                {
                    this.callbacksLock.EnterWriteLock();
                    try
                    {
                        this.callbacks.Remove(tag);
                    }
                    finally { this.callbacksLock.ExitWriteLock(); }
                }
            }
            finally { this.callbacksLock.ExitUpgradeableReadLock(); }

            // The callback is invoked outside the lock, so it may send further commands without
            // deadlocking.
            if (callback != null)
            {
                callback(serviceCommandResponse.Data);
            }
        }
        
        private void ClearCallbacks()
        {
            this.callbacksLock.EnterWriteLock();
            try
            {
                this.callbacks.Clear();
            }
            finally { this.callbacksLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Builds a command-specific failure reply so the caller's callback receives the shape it
        /// expects; commands not listed fall back to a generic exception reply.
        /// </summary>
        protected byte[] GetCommandExceptionResponse(ServiceCommandRequest request, Exception e)
        {
            byte[] data;

            switch (request.Command)
            {
                case Commands.GetDevices:
                    data = new CommandGetDevicesResponse(e, new CommandGetDevicesRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.GetDevicesConfiguration:
                    data = new CommandGetDevicesConfigResponse(e, new CommandGetDevicesConfigRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.RefreshConfig:
                    data = new CommandRefreshConfigResponse(e, new CommandRefreshConfigRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.SendDataToReader:
                    data = new CommandSendDataResponse(e, new CommandSendDataRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.SetDevicesConfiguration:
                    data = new CommandSetDevicesConfigResponse(e, new CommandSetDevicesConfigRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.SetFingerprintTemplateFormat:
                    data = new CommandSetFingerprintTemplateFormatResponse(e, new CommandSetFingerprintTemplateFormatRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.GetFingerprintTemplateFormat:
                    data = new CommandGetFingerprintTemplateFormatResponse(e, new CommandGetFingerprintTemplateFormatRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.RefreshFingerprintTemplateFormats:
                    data = new CommandRefreshFingerprintTemplateFormatsResponse(e, new CommandRefreshFingerprintTemplateFormatsRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.AddListener:
                    data = new CommandAddListenerResponse(e, new CommandAddListenerRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.RemoveListener:
                    data = new CommandRemoveListenerResponse(e, new CommandRemoveListenerRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.AddExternalDevice:
                    data = new CommandAddExternalDeviceResponse(e, new CommandAddExternalDeviceRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.RemoveExternalDevice:
                    data = new CommandRemoveExternalDeviceResponse(e, new CommandRemoveExternalDeviceRequest(request.Data)).SerializeAsByteArray();
                    break;
                default:
                    data = new CommandExceptionResponse(e).SerializeAsByteArray();
                    break;
            }

            return data;
        }
        #endregion

        #region Protected properties

        protected readonly ALVARIOEventLog eventLog;
        protected string serverName;

        #endregion

        #region Protected methods

        protected abstract void SendCommand(ServiceCommandRequest serviceCommandRequest);

        #endregion

        #region Private fields

        private LogonScreenApi logonScreenApi;
        /// <summary>
        /// Holds None values until a constructor replaces them; the ServiceConnectRequest
        /// constructor swaps in the caller's instance, and the other constructor changes fields on
        /// this one.
        /// </summary>
        protected readonly ServiceConnectRequest connectRequest = new ServiceConnectRequest(AppTypes.None, ClientTypes.None, ReaderTypes.All);
        protected EventHandler<DataEventArgs> dataReceived;
        protected IDictionary<Guid, Action<byte[]>> callbacks = new Dictionary<Guid, Action<byte[]>>();
        protected ReaderWriterLockSlim callbacksLock = new ReaderWriterLockSlim();

        #endregion
    }
}
