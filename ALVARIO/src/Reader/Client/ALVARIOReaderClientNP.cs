using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.IO.Pipes;

using ALVARIO.Log;
using ALVARIO.Reader.Shared;

namespace ALVARIO.Reader.Client
{
    /// <summary>
    /// Named pipe transport: one long-lived register connection that streams data, plus one
    /// short-lived connection per command.
    /// </summary>
    class ALVARIOReaderClientNP : ALVARIOReaderClientBase
    {
        public ALVARIOReaderClientNP(AppTypes appType = AppTypes.None, ClientTypes clientType = ClientTypes.None, ReaderTypes readerType = ReaderTypes.All, string serverName = ".")
            : base(appType, clientType, readerType, serverName) { }

        public ALVARIOReaderClientNP(ServiceConnectRequest serviceConnectRequest, string serverName = ".")
            : base(serviceConnectRequest, serverName) { }

        #region IDisposable Members

        public override void Dispose()
        {
            // The flags are set first so the reading loop and pending reads stop instead of
            // registering again after disposal.
            this.disposed = true;
            this.readerThreadRunning = false;
            base.Dispose();

            this.DisposeReaders();
            if (this.eventLog != null) this.eventLog.Dispose();
        }

        #endregion

        #region Helpers

        protected override void OnDataReceivedHandlersChanged(int countOfListeners)
        {
            if (countOfListeners > 0)
            {
                // Reading starts only once the app and client types are known, because the
                // register request is sent with them.
                if (this.readerThreadRunning == false &&
                    this.connectRequest.AppType != AppTypes.None &&
                    this.connectRequest.ClientType != ClientTypes.None)
                {
                    this.StartReadingThread();
                }
            }
            else
            {
                // Closing the open readers makes the blocking ReadToEnd return, so the loop sees
                // the cleared flag and exits.
                this.readerThreadRunning = false;
                this.DisposeReaders();
            }
        }

        /// <summary>
        /// Only probes whether the pipe accepts a connection; nothing is sent.
        /// </summary>
        public override bool HelloService(out string error, int timeout = CONNECTION_TIMEOUT)
        {
            try
            {
                NamedPipeClientStream pipeClient = new NamedPipeClientStream(this.serverName, PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                pipeClient.Connect(timeout);
                if (pipeClient.IsConnected)
                {
                    pipeClient.Close();
                    error = null;
                    return true;
                }
                else
                {
                    error = Shared.Resources.Exceptions.PipeNotConnectedException;
                    return false;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        private void ReadPipeResponse(NamedPipeClientStream pipeClient)
        {
            if (!this.disposed)
            {
                using (StreamReader sr = new StreamReader(pipeClient))
                {
                    Guid uid = this.AddReader(sr);

                    // Blocks until the server closes the pipe, then processes everything received
                    // as a single batch.
                    string receivedData = sr.ReadToEnd();

                    this.ReceivedData(receivedData);

                    this.RemoveReader(uid);
                }
            }
        }

        #endregion

        #region Reading

        private void StartReadingThread()
        {
            this.readerThread = new Thread(ReadingThread);
            this.readerThread.Priority = ThreadPriority.Normal;
            this.readerThreadRunning = true;
            this.readerThread.Start();
        }

        /// <summary>
        /// Reconnects after every response or failure while the flag is set; a server that is down
        /// means a connect timeout of five seconds per attempt.
        /// </summary>
        private void ReadingThread()
        {
            while (this.readerThreadRunning && this.readerThread == Thread.CurrentThread)
            {
                try
                {
                    NamedPipeClientStream pipeClient = new NamedPipeClientStream(this.serverName, PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    pipeClient.Connect(CONNECTION_TIMEOUT);
                    if (pipeClient.IsConnected)
                    {
                        StreamWriter sw = new StreamWriter(pipeClient);
                        var registerRequest = new ServiceRequest(Shared.Enums.ServiceRequestTypes.Connect, this.connectRequest.SerializeAsByteArray());
                        string data = registerRequest.SerializeAsBase64();
                        sw.WriteLine(data);
                        sw.Flush();

                        this.ReadPipeResponse(pipeClient);
                        pipeClient.Close();
                    }

                    pipeClient.Dispose();
                }
                catch (Exception ex)
                {
                }
            }
        }

        #endregion

        #region Readers locking 

        private Guid AddReader(StreamReader reader)
        {
            var uid = Guid.Empty;
            this.readersLock.EnterUpgradeableReadLock();
            try
            {
                uid = this.CreateReaderUid_ReqReadLock();
                this.readersLock.EnterWriteLock();
                try
                {
                    this.readers.Add(uid, reader);
                }
                finally { this.readersLock.ExitWriteLock(); }
            }
            finally { this.readersLock.ExitUpgradeableReadLock(); }

            return uid;
        }

        private void RemoveReader(Guid uid)
        {
            this.readersLock.EnterWriteLock();
            try
            {
                this.readers.Remove(uid);
            }
            finally { this.readersLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Name says the caller must already hold at least the read lock on readersLock.
        /// </summary>
        private Guid CreateReaderUid_ReqReadLock()
        {
            Guid uid = Guid.NewGuid();
            while (this.readers.ContainsKey(uid))
            {
                Thread.Sleep(1);
                uid = Guid.NewGuid();
            }
            return uid;
        }

        private void DisposeReaders()
        {
            this.readersLock.EnterWriteLock();
            try
            {
                foreach (var kv in this.readers)
                {
                    kv.Value?.Dispose();
                }
                this.readers.Clear();
            }
            finally { this.readersLock.ExitWriteLock(); }
        }

        #endregion

        #region SendCommand

        /// <summary>
        /// Each command gets its own thread so the caller never blocks on the pipe.
        /// </summary>
        protected override void SendCommand(ServiceCommandRequest serviceCommandRequest)
        {
            Thread commandThread = new Thread(SendCommandThread);
            commandThread.Priority = ThreadPriority.Normal;
            commandThread.Start(serviceCommandRequest);
        }

        private void SendCommandThread(object serviceCommandRequest)
        {
            var request = (ServiceCommandRequest)serviceCommandRequest;
            try
            {
                NamedPipeClientStream pipeClient = new NamedPipeClientStream(this.serverName, PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                pipeClient.Connect(CONNECTION_TIMEOUT);
                if (pipeClient.IsConnected)
                {
                    StreamWriter sw = new StreamWriter(pipeClient);
                    var registerRequest = new ServiceRequest(Shared.Enums.ServiceRequestTypes.Command, request.SerializeAsByteArray());
                    string data = registerRequest.SerializeAsBase64();
                    sw.WriteLine(data);
                    sw.Flush();

                    this.ReadPipeResponse(pipeClient);
                    pipeClient.Close();
                }
                else
                {
                    var exception = new Exception(Shared.Resources.Exceptions.PipeNotConnectedException);
                    var exceptionResponse = GetCommandExceptionResponse(request, exception);
                    var serviceCommandResponse = new ServiceCommandResponse(request.Command, exceptionResponse, request.Tag);
                    this.CommandResponseReceived(serviceCommandResponse);
                }
                pipeClient.Dispose();
            }
            catch (Exception ex)
            {
                var exceptionResponse = GetCommandExceptionResponse(request, ex);
                var serviceCommandResponse = new ServiceCommandResponse(request.Command, exceptionResponse, request.Tag);
                this.CommandResponseReceived(serviceCommandResponse);
            }
        }


        #endregion

        #region Properties

        private bool disposed = false;

        private Thread readerThread;
        private volatile bool readerThreadRunning = false;
        private const int CONNECTION_TIMEOUT = 5000;
        private const string PipeName = "ALVARIOPipe";

        internal enum PipeServerType
        {
            NAMED_PIPE_SERVER,
            WEB_SOCKET_SERVER
        }
        public PipeServerType ServerType
        {
            get
            {
                if (!string.IsNullOrEmpty(this.serverName) && this.serverName != ".")
                {
                    return PipeServerType.WEB_SOCKET_SERVER;
                }

                return PipeServerType.NAMED_PIPE_SERVER;
            }
        }

        private IDictionary<Guid, StreamReader> readers = new Dictionary<Guid, StreamReader>();
        private ReaderWriterLockSlim readersLock = new ReaderWriterLockSlim();

        #endregion
    }
}
