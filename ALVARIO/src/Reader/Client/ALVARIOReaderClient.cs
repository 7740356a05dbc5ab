/*
 * Connects to a reader service over the named pipe "ALVARIOPipe" on the given server and delivers
 * what it sends back. A background thread loops: it opens a pipe, writes one Base64 connect
 * request line, reads the whole reply until the stream ends, and then either raises DataReceived
 * or passes a command response to its callback. SendCommand stores a callback under a fresh Guid
 * tag and then starts a thread that opens its own pipe, writes the command and reads the reply
 * through the same ReadPipeResponse path. Send failures become a command-specific error response,
 * delivered to that same callback. A local session lock suppresses delivery unless
 * AllowOnLockedWorkstation is set, and Dispose stops the loop and releases the pending callbacks
 * and open readers.
 */
using Microsoft.Win32;
using ALVARIO.Log;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Resources;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace ALVARIO.Reader.Client
{
    class ALVARIOReaderClient : IRDXReaderClient
    {
        #region Event Log
        readonly ALVARIOEventLog eventLog;
        #endregion

        #region Properties
        /// <summary>
        /// When true, replies are still delivered while the local session is locked.
        /// </summary>
        bool allowOnLockedWorkstation;
        /// <summary>
        /// Only SystemEvents_SessionSwitch sets this flag, and that handler is subscribed only for
        /// the local server ".", so for a remote server it stays false.
        /// </summary>
        bool isWorkstationLocked;
        public bool AllowOnLockedWorkstation
        {
            get { return allowOnLockedWorkstation; }
            set { allowOnLockedWorkstation = value; }
        }
        #endregion

        #region Server Name
        readonly string serverName;
        #endregion

        #region Events
        public event EventHandler<DataEventArgs> DataReceived;
        public event EventHandler<StatusEventArgs> StatusReceived;
        #endregion

        #region Connect Request
        /// <summary>
        /// Sent on every connect cycle of the reading loop; its AppType is also stamped on each
        /// command request. The first constructor overwrites its fields and the second replaces it
        /// outright.
        /// </summary>
        readonly ServiceConnectRequest connectRequest = new ServiceConnectRequest(Shared.AppTypes.None, ClientTypes.None, ReaderTypes.All);
        #endregion

        #region Readers
        /// <summary>
        /// Holds the StreamReaders that are still inside ReadPipeResponse so that Dispose can
        /// dispose them. An entry exists only between AddReader and RemoveReader.
        /// </summary>
        IDictionary<Guid, StreamReader> readers = new Dictionary<Guid, StreamReader>();
        ReaderWriterLockSlim readersLock = new ReaderWriterLockSlim();
        #endregion

        #region Command Response Delegates
        /// <summary>
        /// Pending command callbacks keyed by the tag sent with the request;
        /// CommandResponseReceived removes each entry the first time a response with that tag
        /// arrives.
        /// </summary>
        IDictionary<Guid, Action<byte[]>> callbacks = new Dictionary<Guid, Action<byte[]>>();
        ReaderWriterLockSlim callbacksLock = new ReaderWriterLockSlim();
        #endregion

        #region Reader Thread
        Thread readerThread;
        bool readerThreadRunning = false;
        /// <summary>
        /// Milliseconds passed to every NamedPipeClientStream.Connect call except HelloService's,
        /// which takes its own timeout argument.
        /// </summary>
        const int CONNECTION_TIMEOUT = 5000;
        #endregion

        #region Dispose
        bool disposed = false;
        #endregion

        #region Constructors
        public ALVARIOReaderClient(AppTypes appType = AppTypes.None, ClientTypes clientType = ClientTypes.None, Reader.Shared.ReaderTypes readerType = ReaderTypes.All, string serverName = ".")
        {
            eventLog = new ALVARIOEventLog();

            this.connectRequest.ClientType = clientType;
            this.connectRequest.AppType = appType;
            this.connectRequest.ReaderType = readerType;
            this.serverName = serverName;

            // Session lock events only describe the local machine, so they are tracked only when
            // the pipe server is local.
            if (serverName == ".")
            {
                SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            }

            // Without both an app type and a client type the reading loop never starts, so
            // DataReceived is never raised. SendCommand and HelloService still work.
            if ((appType != AppTypes.None) && (clientType != ClientTypes.None))
            {
                this.StartReadingThread();
            }
        }
        public ALVARIOReaderClient(ServiceConnectRequest serviceConnectRequest, string serverName = ".")
        {
            eventLog = new ALVARIOEventLog();

            this.connectRequest = serviceConnectRequest;
            this.serverName = serverName;

            if (serverName == ".")
            {
                SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            }

            if ((this.connectRequest.AppType != AppTypes.None) && (this.connectRequest.ClientType != ClientTypes.None))
            {
                this.StartReadingThread();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Checks whether the pipe server accepts a connection within the timeout and closes the
        /// pipe at once. It returns true with a null error, or false with the exception message or
        /// the not-connected text, and it never throws.
        /// </summary>
        public bool HelloService(out string error, int timeout = CONNECTION_TIMEOUT)
        {
            try
            {
                var pipeClient = new NamedPipeClientStream(serverName, "ALVARIOPipe", PipeDirection.InOut, PipeOptions.Asynchronous);
                pipeClient.Connect(timeout);
                if (pipeClient.IsConnected)
                {
                    pipeClient.Close();
                    error = null;
                    return true;
                }
                else
                {
                    error = Exceptions.PipeNotConnectedException;
                    return false;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Blocks until the server ends the stream, then parses the whole text as one
        /// ServiceResponse. Disposing the reader at the end of the using block also disposes the
        /// pipe stream it wraps.
        /// </summary>
        void ReadPipeResponse(NamedPipeClientStream pipeClient)
        {
            if (!this.disposed)
            {
                using (StreamReader reader = new StreamReader(pipeClient))
                {
                    // Registered so that Dispose can dispose this reader while ReadToEnd is still
                    // waiting on it.
                    Guid readerUid = this.AddReader(reader);

                    /* Read connection result from server */
                    string data = reader.ReadToEnd();

                    // The reply is read in full even while locked and then dropped. In that case a
                    // command response never reaches its callback, and the callback's entry stays
                    // in the dictionary.
                    if (!this.isWorkstationLocked || this.allowOnLockedWorkstation)
                    {
                        // NUL characters are removed before the empty check, so a reply made only
                        // of NULs is ignored.
                        data = data.Replace("\0", "");
                        if (!string.IsNullOrEmpty(data))
                        {
                            ServiceResponse response = new ServiceResponse(data);

                            /* Raise Event WIth Data */
                            switch (response.ResponseType)
                            {
                                case Shared.Enums.ServiceResponseTypes.Data:
                                    DataEventArgs dataEventArgs = new DataEventArgs(response.Data);
                                    // The event is raised with a null sender on whichever pipe
                                    // thread read the data.
                                    DataReceived?.Invoke(null, dataEventArgs);
                                    break;
                                case Shared.Enums.ServiceResponseTypes.Response:
                                    // The response carries the request's tag, which
                                    // CommandResponseReceived uses to find the callback.
                                    ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(response.Data);
                                    this.CommandResponseReceived(serviceCommandResponse);
                                    break;
                            }
                        }
                    }

                    this.RemoveReader(readerUid);
                }
            }
        }

        void StartReadingThread()
        {
            // Set before the thread starts so that the loop condition is already true on its first
            // check.
            readerThreadRunning = true;
            readerThread = new Thread(ReadingThread)
            {
                Priority = ThreadPriority.Normal
            };
            readerThread.Start();
        }

        void ReadingThread()
        {
            // Each pass is one connect-request-reply cycle, and the loop reconnects right after
            // the server closes the stream. Any exception, such as a Connect timeout while the
            // server is down, is swallowed and the next pass starts at once, so Connect's 5000 ms
            // wait paces the retries.
            while (readerThreadRunning)
            {
                try
                {
                    var pipeClient = new NamedPipeClientStream(serverName, "ALVARIOPipe", PipeDirection.InOut, PipeOptions.Asynchronous);
                    pipeClient.Connect(CONNECTION_TIMEOUT);
                    if (pipeClient.IsConnected)
                    {
                        var writer = new StreamWriter(pipeClient);
                        // The connect request travels as one Base64 line, so the text cannot
                        // contain a line break of its own.
                        var serviceRequest = new ServiceRequest(Shared.Enums.ServiceRequestTypes.Connect, this.connectRequest.SerializeAsByteArray());
                        string data = serviceRequest.SerializeAsBase64();
                        writer.WriteLine(data); // Write the connection request
                        writer.Flush();

                        this.ReadPipeResponse(pipeClient);

                        pipeClient.Close();
                    }
                    pipeClient.Dispose();
                }
                catch (Exception)
                {

                }
            }
        }

        #region Manages Readers
        /// <summary>
        /// The upgradeable read lock keeps the uniqueness check and the insert atomic with respect
        /// to other writers, because only one thread at a time can hold it. The write lock is taken
        /// only for the Add itself.
        /// </summary>
        Guid AddReader(StreamReader reader)
        {
            Guid readerUid = Guid.Empty;
            this.readersLock.EnterUpgradeableReadLock();
            try
            {
                readerUid = this.CreateReaderUid_ReqReadLock();
                this.readersLock.EnterWriteLock();
                try
                {
                    this.readers.Add(readerUid, reader);
                }
                finally
                {
                    readersLock.ExitWriteLock();
                }
            }
            finally
            {
                readersLock.ExitUpgradeableReadLock();
            }

            return readerUid;
        }
        void RemoveReader(Guid uid)
        {
            this.readersLock.EnterWriteLock();
            try
            {
                this.readers.Remove(uid);
            }
            finally
            {
                readersLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// The suffix means that the caller must already hold a read or upgradeable lock on
        /// readersLock. On a Guid collision the method sleeps 1 ms and draws again.
        /// </summary>
        Guid CreateReaderUid_ReqReadLock()
        {
            Guid uid = Guid.NewGuid();
            while (this.readers.ContainsKey(uid))
            {
                Thread.Sleep(1);
                uid = Guid.NewGuid();
            }

            return uid;
        }
        /// <summary>
        /// Disposes every reader that is still registered, which also disposes its pipe stream, and
        /// then empties the map.
        /// </summary>
        void DisposeReaders()
        {
            this.readersLock.EnterWriteLock();
            try
            {
                foreach (KeyValuePair<Guid, StreamReader> item in this.readers)
                {
                    item.Value?.Dispose();
                }

                this.readers.Clear();
            }
            finally
            {
                this.readersLock.ExitWriteLock();
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Returns at once, and the callback later runs on the send thread. Guid.Empty means that
        /// no tag has been chosen yet, so the loop keeps drawing until it gets a non-empty Guid
        /// that is not already pending. A null callback is stored anyway, and its response is
        /// discarded.
        /// </summary>
        public void SendCommand(Shared.Enums.Commands command, byte[] data = null, Action<byte[]> callback = null)
        {
            Guid tag = Guid.Empty;

            this.callbacksLock.EnterUpgradeableReadLock();
            try
            {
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
                finally
                {
                    this.callbacksLock.ExitWriteLock();
                }
            }
            finally
            {
                this.callbacksLock.ExitUpgradeableReadLock();
            }


            var serviceCommandRequest = new ServiceCommandRequest(this.connectRequest.AppType, command, data, tag);
            this.SendCommand(serviceCommandRequest);
        }
        void SendCommand(ServiceCommandRequest serviceCommandRequest)
        {
            // Each command gets its own thread and its own pipe connection, so commands do not
            // wait on each other or on the reading loop.
            var sendCommandThread = new Thread(SendCommandThread);
            sendCommandThread.Priority = ThreadPriority.Normal;

            sendCommandThread.Start(serviceCommandRequest);
        }
        void SendCommandThread(object serviceCommandRequest)
        {
            ServiceCommandRequest serviceCmdRequest = (ServiceCommandRequest)serviceCommandRequest;

            try
            {
                var pipeClient = new NamedPipeClientStream(serverName, "ALVARIOPipe", PipeDirection.InOut, PipeOptions.Asynchronous);
                pipeClient.Connect(CONNECTION_TIMEOUT);
                if (pipeClient.IsConnected)
                {
                    var writer = new StreamWriter(pipeClient);
                    var serviceRequest = new ServiceRequest(Shared.Enums.ServiceRequestTypes.Command, serviceCmdRequest.SerializeAsByteArray());
                    string data = serviceRequest.SerializeAsBase64();
                    writer.WriteLine(data); // Write the command request
                    writer.Flush();

                    this.ReadPipeResponse(pipeClient);

                    pipeClient.Close();
                }
                else
                {
                    // Any failure to connect becomes a normal command response carrying the error,
                    // so the caller's callback still fires once.
                    Exception ex = new Exception(Exceptions.PipeNotConnectedException);
                    var data = this.GetCommandExceptionResponse(serviceCmdRequest, ex);
                    ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCmdRequest.Command, data, serviceCmdRequest.Tag);
                    this.CommandResponseReceived(serviceCommandResponse);
                }

                pipeClient.Dispose();

            }
            catch (Exception ex)
            {
                // Also catches an exception thrown by the callback itself during ReadPipeResponse.
                // By then its entry has been removed, so this error response finds no callback and
                // is dropped.
                var data = this.GetCommandExceptionResponse(serviceCmdRequest, ex);
                ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCmdRequest.Command, data, serviceCmdRequest.Tag);
                this.CommandResponseReceived(serviceCommandResponse);
            }
        }

        /// <summary>
        /// Wraps the exception in the response type that matches the command, rebuilding the
        /// original request from request.Data so that the response can refer to it. Unlisted
        /// commands get a generic CommandExceptionResponse.
        /// </summary>
        byte[] GetCommandExceptionResponse(ServiceCommandRequest request, Exception e)
        {
            byte[] exceptionData;
            switch (request.Command)
            {
                case Commands.GetDevices:
                    exceptionData = new CommandGetDevicesResponse(e, new CommandGetDevicesRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.GetDevicesConfiguration:
                    exceptionData = new CommandGetDevicesConfigResponse(e, new CommandGetDevicesConfigRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.RefreshConfig:
                    exceptionData = new CommandRefreshConfigResponse(e, new CommandRefreshConfigRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.SendDataToReader:
                    exceptionData = new CommandSendDataResponse(e, new CommandSendDataRequest(request.Data)).SerializeAsByteArray();
                    break;
                case Commands.SetDevicesConfiguration:
                    exceptionData = new CommandSetDevicesConfigResponse(e, new CommandSetDevicesConfigRequest(request.Data)).SerializeAsByteArray();
                    break;
                default:
                    exceptionData = new CommandExceptionResponse(e).SerializeAsByteArray();
                    break;
            }

            return exceptionData;
        }
        /// <summary>
        /// Looks up and removes the callback under the lock, then invokes it after the lock is
        /// released. A callback can therefore call SendCommand, which takes the same non-recursive
        /// lock, without a lock recursion error.
        /// </summary>
        void CommandResponseReceived(ServiceCommandResponse serviceCommandResponse)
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
                    finally
                    {
                        this.callbacksLock.ExitWriteLock();
                    }

                }
            }
            finally
            {
                this.callbacksLock.ExitUpgradeableReadLock();
            }

            if (callback != null)
            {
                callback.Invoke(serviceCommandResponse.Data);
            }
        }
        /// <summary>
        /// Pending commands lose their callbacks; their responses, if they arrive later, are
        /// ignored.
        /// </summary>
        void ClearCallbacks()
        {
            this.callbacksLock.EnterWriteLock();
            try
            {
                this.callbacks.Clear();
            }
            finally
            {
                this.callbacksLock.ExitWriteLock();
            }

        }
        #endregion

        #endregion

        #region System Events
        void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Only lock and unlock change the flag; other session switch reasons leave it as it
            // is.
            if (e.Reason == SessionSwitchReason.SessionLock)
            {

                this.isWorkstationLocked = true;

            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                this.isWorkstationLocked = false;
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// disposed is set first so that any later ReadPipeResponse call skips reading. Clearing
        /// readerThreadRunning ends the loop only after its current pass, and disposing the readers
        /// can end a pass that is still waiting on a reply.
        /// </summary>
        public void Dispose()
        {
            this.disposed = true;
            readerThreadRunning = false;
            this.ClearCallbacks();
            this.DisposeReaders();
            this.eventLog?.Dispose();
        }
        #endregion
    }
}
