/*
 * Runs as a service that keeps device readers alive for connected client apps and relays reader
 * events and command replies over a named pipe and, when configured, a web socket server. Every
 * connection becomes an entry in the shared pipeServers list under pipeServersLock; a named-pipe
 * client sends one request line, while a web socket client may send many messages. Command
 * requests are answered through PerformCommandAction and SendCommandResponse. Three background
 * threads reap dead connections, forward queued reader data and status, and rebuild the reader set
 * from connected apps, device configuration and pending commands. OnStart must load devices and
 * create the services before these threads start.
 */
using Microsoft.Win32;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.License;
using ALVARIO.Log;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Resources;
using ALVARIO.Reader.Shared.Responses;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Responses;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using ALVARIO.Comm;
using ServiceRequest = ALVARIO.Reader.Shared.ServiceRequest;
using ServiceResponse = ALVARIO.Reader.Shared.ServiceResponse;

namespace ALVARIO.Reader.Service
{
#pragma warning disable CA1416
    /// <summary>
    /// Handed to every reader created in ReadersThread as its service layer. Most state is static
    /// and guarded by one ReaderWriterLockSlim per collection; methods whose names end in
    /// _Req...ReadLock take no lock themselves and expect the caller to hold the named lock in read
    /// mode or higher.
    /// </summary>
    class ALVARIOReaderService : ServiceBase, IRDXReaderServiceXferLayer
    {
        /// <summary>
        /// Public view of the static active format chosen in ReadersThread; with no connected app
        /// to choose from, it holds the enum default.
        /// </summary>
        public FingerprintTemplateFormats ActiveFingerprintTemplateFormat => activeFingerprintTemplateFormat;

        private ALVARIOEventLog eventLog;

        /// <summary>
        /// Running readers, normally one per device ID. Only ReadersThread adds to it; that thread
        /// and DisposeReaders remove entries. SendDataToReaderThread searches it under the read
        /// lock to hand a command to the reader of its device.
        /// </summary>
        private static readonly IList<IRDXReader> readers = new List<IRDXReader>();

        private static readonly ReaderWriterLockSlim readersLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Guards pipeServers and the entry fields that writers change, such as Listen, Request and
        /// OpenedAt. PipeServersThread and SetPipeServerListener take it in upgradeable mode and
        /// then upgrade, and only one thread can hold upgradeable mode at a time.
        /// </summary>
        private static readonly ReaderWriterLockSlim pipeServersLock = new ReaderWriterLockSlim();

        private static Thread readersThread;

        private static bool readersThreadRunning = false;

        /// <summary>
        /// Starts at -1 so the first ReadersThread pass always records the list size; it is only
        /// written there.
        /// </summary>
        private int pipeServersCount = -1;

        /// <summary>
        /// One entry per named-pipe instance, including the one still waiting for a client, and one
        /// per web socket client. An entry is live once OpenedAt is set, is stamped with ClosedAt
        /// when its client is gone, and is removed by PipeServersThread 200 ms after that.
        /// DisposePipeServers swaps in a new list, so the field is not readonly.
        /// </summary>
        private static IList<PipeServer> pipeServers = new List<PipeServer>();

        private static Thread pipeServersThread;

        private static bool pipeServersThreadRunning = false;

        /// <summary>
        /// Number of distinct app and reader type pairs among counted connections on the last
        /// ReadersThread pass; -1 until the first pass.
        /// </summary>
        private int openedPipeServerAppsCount = -1;

        private readonly IRDXReaderConfig readerConfig;

        /// <summary>
        /// Pending SendDataToReader requests keyed by the smallest free index, which is handed to
        /// the worker thread. An entry stays until a response with its Tag passes through
        /// ALVARIOReader_ResponseReceived. ReadersThread also reads it, so a device with a pending
        /// command gets a reader even when no client listens for that device.
        /// </summary>
        private static IDictionary<int, SendDataToReaderRequest> commandThreads = new Dictionary<int, SendDataToReaderRequest>();

        private static readonly ReaderWriterLockSlim commandThreadsLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Present devices keyed by DeviceID.ToString(), the same string form ReadersThread
        /// compares with reader IDs. InitializeDevices replaces the whole dictionary under
        /// devicesLock; other code clones a device before using it outside the lock.
        /// </summary>
        private static IDictionary<string, IDeviceBase> devices = new Dictionary<string, IDeviceBase>();

        /// <summary>
        /// Maps each configured device to the apps that chose it; reloaded together with devices. A
        /// device absent from it yields no related apps in
        /// GetAppTypesByDeviceId_ReqDevicesReadLock, so its data and status reach no client.
        /// </summary>
        private static IDictionary<IDeviceConfig, IList<AppTypes>> deviceConfigurations = new Dictionary<IDeviceConfig, IList<AppTypes>>();

        private static readonly ReaderWriterLockSlim devicesLock = new ReaderWriterLockSlim();

        private static readonly ReaderWriterLockSlim fingerprintsLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Maps each fingerprint template format to the apps that selected it. ReadersThread uses
        /// it to pick the active format and IsValidDataForApp uses it to filter fingerprint data
        /// per app.
        /// </summary>
        private static IDictionary<FingerprintTemplateFormats, IList<AppTypes>> fingerprintTemplateFormats = new Dictionary<FingerprintTemplateFormats, IList<AppTypes>>();

        /// <summary>
        /// Reader event handlers queue items here on the reader's thread and SendPipeThread drains
        /// them one item per cycle, so clients get events in arrival order and the handlers do not
        /// wait for client writes.
        /// </summary>
        private Queue<SendQueueItem> sendQueue = new Queue<SendQueueItem>();

        /// <summary>
        /// Taken in write mode on both sides because Queue&lt;T&gt; is changed by Enqueue and
        /// Dequeue alike.
        /// </summary>
        private ReaderWriterLockSlim sendQueueLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Access rules given to every pipe instance on Windows; built once in the constructor and
        /// left null on other platforms, where pipes are created without them.
        /// </summary>
        private static PipeSecurity seedPipeSecurity = null;

        private static Thread sendPipeThread;

        private static bool sendPipeThreadRunning = false;

        private ILicenseInfo licenseInfo;

        /// <summary>
        /// Written only by ReadersThread and read through ActiveFingerprintTemplateFormat.
        /// </summary>
        private static FingerprintTemplateFormats activeFingerprintTemplateFormat = default(FingerprintTemplateFormats);

        /// <summary>
        /// The services below are created in OnStart and stay null until then. ReadersThread and
        /// the reader event handlers call loginService without a null check, so it must exist
        /// before StartReadersThread runs.
        /// </summary>
        private static LoginService loginService = null;

        private static RemoteLicensingService remoteLicensingService = null;

        private static RemoteDiscoveringService remoteDiscoveringService = null;

        private static LoginHistoryQueueService loginHistoryQueueService = null;

        private static LicenseWatcherService licenseWatcherService = null;

        /// <summary>
        /// Created with the class; OnStart starts it and OnStop stops and disposes it.
        /// </summary>
        private static readonly ExternalDevicesWatcher externalDevicesWatcher = new ExternalDevicesWatcher();

        /// <summary>
        /// Created in OnStart even when remote web socket connections are off, because OnStop
        /// disposes it unconditionally; its callbacks are set in WaitForClientWS.
        /// </summary>
        private Comm.Server wsServer;

        /// <summary>
        /// Sets the service capabilities and, on Windows, prepares the pipe access rules before any
        /// listening pipe exists; OnStart creates the first listening instance later.
        /// </summary>
        public ALVARIOReaderService()
        {
            InitializeComponent();

            CanPauseAndContinue = false;
            CanStop = true;
            // Makes the host call OnSessionChange, which forwards the reason to loginService.
            CanHandleSessionChangeEvent = true;
            CanHandlePowerEvent = true;

            readerConfig = new ALVARIOReaderConfig();

            // Mono has neither message mode nor pipe security: elsewhere the pipe is a plain
            // byte-mode pipe (a Unix socket); the protocol is lines and closes anyway.
            if (IsWindows)
            {
                // A throwaway instance of the same pipe, used only to read its default access
                // control; the using block disposes it straight away. The -1 asks for the maximum
                // number of instances, so each connected client can have its own instance.
                using (NamedPipeServerStream namedPipeServerStream = new NamedPipeServerStream("ALVARIOPipe", PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 256, 256))
                {
                    seedPipeSecurity = namedPipeServerStream.GetAccessControl();
                }
                // Everyone (the world SID) gets read and write on top of the default rules, so
                // processes running under accounts other than the service's can open the pipe.
                PipeAccessRule everyoneRule = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);
                seedPipeSecurity.AddAccessRule(everyoneRule);
            }
        }

        /// <summary>
        /// True on the Windows NT platform family; it decides between message mode with access
        /// rules and plain byte mode for pipes.
        /// </summary>
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// For testing the service as console application
        /// </summary>
        public void RunAsConsole(string[] args)
        {
            OnStart(args);

            Console.WriteLine("Press any key to exit...");
            Console.ReadKey();

            OnStop();
        }

        /// <summary>
        /// Linear search by Uid returning the first match; it takes no lock, so callers hold
        /// pipeServersLock. WaitForClientNP and ClientConnectedWS also call it under the write lock
        /// to make sure a freshly generated Uid is not already taken.
        /// </summary>
        private bool TryToGetPipeServer_ReqPipeServersReadLock(Guid uid, out PipeServer pipeServer)
        {
            foreach (PipeServer ps in pipeServers)
            {
                if (ps.Uid == uid)
                {
                    pipeServer = ps;
                    return true;
                }
            }
            pipeServer = null;
            return false;
        }

        /// <summary>
        /// Finds a web socket entry by the web socket client ID kept in CommClient, not by Uid;
        /// named-pipe entries are never matched. Callers hold pipeServersLock.
        /// </summary>
        private bool TryToGetPipeServerWS_ReqPipeServersReadLock(Guid uid, out PipeServer pipeServer)
        {
            foreach (PipeServer ps in pipeServers)
            {
                if (ps.Type == PipeServerType.WEB_SOCKET_SERVER && ps.CommClient == uid)
                {
                    pipeServer = ps;
                    return true;
                }
            }
            pipeServer = null;
            return false;
        }

        /// <summary>
        /// Creates the next listening pipe instance and registers it before the asynchronous wait
        /// starts, so ClientConnectedNP always finds the entry by the Uid it gets as AsyncState. A
        /// Uid that already exists is replaced until it is unique. The entry has no OpenedAt yet,
        /// so PipeServersThread neither probes nor reaps the waiting instance.
        /// </summary>
        private void WaitForClientNP()
        {
            // Message mode with the prepared access rules on Windows, byte mode without them
            // elsewhere; both use asynchronous I/O and 256-byte in and out buffers.
            NamedPipeServerStream serverPipe = IsWindows
                ? new NamedPipeServerStream("ALVARIOPipe", PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 256, 256, seedPipeSecurity)
                : new NamedPipeServerStream("ALVARIOPipe", PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 256, 256);
            PipeServer newPipeServer = new PipeServer(serverPipe);
            Guid newPipeServerUid = Guid.NewGuid();

            pipeServersLock.EnterWriteLock();
            try
            {
                while (TryToGetPipeServer_ReqPipeServersReadLock(newPipeServerUid, out _))
                {
                    newPipeServerUid = Guid.NewGuid();
                }
                newPipeServer.Uid = newPipeServerUid;
                pipeServers.Add(newPipeServer);
            }
            finally
            {
                pipeServersLock.ExitWriteLock();
            }
            
            // The Uid travels as the async state; ClientConnectedNP runs on a pool thread once a
            // client connects or the wait ends.
            serverPipe.BeginWaitForConnection(ClientConnectedNP, newPipeServerUid);
        }

        /// <summary>
        /// Wires the callbacks before the server starts so no connect or message event arrives
        /// without a handler. The listening address comes from configuration: an empty host, or one
        /// that does not parse as an IP address, leaves IPAddress.Any, which listens on every local
        /// interface.
        /// </summary>
        private void WaitForClientWS()
        {
            wsServer.ClientMessage = ClientMessageWS;
            wsServer.ClientConnected = ClientConnectedWS;
            wsServer.ClientDisconnected = ClientDisconnectedWS;
            
            var ip = IPAddress.Any;
            if (!string.IsNullOrEmpty(Reader.Shared.Communication.Config.REMOTE_WEB_SOCKET_CONNECTION_HOST))
            {
                try
                {
                    ip = IPAddress.Parse(Reader.Shared.Communication.Config.REMOTE_WEB_SOCKET_CONNECTION_HOST);
                }
                catch { }
            }

            // Start runs on a pool task, so OnStart does not wait for it.
            Task.Run(() =>
            {
                wsServer.Start(ip, Reader.Shared.Communication.Config.REMOTE_WEB_SOCKET_CONNECTION_PORT);
            });
        }

        /// <summary>
        /// Stop also runs on a pool task; OnStop continues without waiting for it.
        /// </summary>
        private void StopWaitingForClientWS()
        {
            Task.Run(() =>
            {
                wsServer.Stop();
            });
        }

        /// <summary>
        /// Completes a named-pipe connection: reads the client's one request line, stamps OpenedAt
        /// and lets ProcessServiceRequest act on it. A Connect request needs no work here;
        /// ReadersThread and the send paths find it in the list later.
        /// </summary>
        private void ClientConnectedNP(IAsyncResult result)
        {
            // Queued first, so a second client can connect while this one's request is being read;
            // this call keeps the chain of listening instances going.
            WaitForClientNP();
            Guid uid = (Guid)result.AsyncState;
            PipeServer pipeServer = null;

            pipeServersLock.EnterReadLock();
            try
            {
                TryToGetPipeServer_ReqPipeServersReadLock(uid, out pipeServer);
            }
            finally
            {
                pipeServersLock.ExitReadLock();
            }

            if (pipeServer != null)
            {
                try
                {
                    // Throws if the wait failed or the instance was disposed, which leads to the
                    // catch below.
                    pipeServer.Stream.EndWaitForConnection(result);

                    // ReadLine blocks until the client sends a full line. The StreamReader is left
                    // undisposed because disposing it would close the pipe that replies are
                    // written to.
                    ServiceRequest serviceRequest = new ServiceRequest(new StreamReader(pipeServer.Stream).ReadLine());

                    pipeServer.Uid = uid;
                    pipeServer.Request = serviceRequest;

                    // OpenedAt marks the entry as live: PipeServersThread now watches its
                    // connection and the send paths may choose it. In the catch, stamping OpenedAt
                    // and ClosedAt together makes PipeServersThread remove the entry about 200 ms
                    // later.
                    pipeServer.OpenedAt = DateTime.UtcNow;
                }
                catch
                {
                    // A client that left or sent no request: the pipe thread lets its pipe go.
                    pipeServer.OpenedAt = pipeServer.ClosedAt = DateTime.UtcNow;
                }
            }
            // Commands are handled on this callback thread; the instance queued above keeps
            // accepting other clients meanwhile.
            ProcessServiceRequest(uid);
        }

        /// <summary>
        /// Each web socket message replaces the entry's Request, so the entry holds the latest
        /// message; OpenedAt is stamped only by the first one. Messages from an unknown client are
        /// dropped. The write lock covers the field changes, and processing runs on a pool task
        /// after the lock is released so a slow command does not hold it.
        /// </summary>
        private void ClientMessageWS(Guid clientUid, string message)
        {
            Guid? uid = null;

            pipeServersLock.EnterWriteLock();
            try
            {
                if (TryToGetPipeServerWS_ReqPipeServersReadLock(clientUid, out PipeServer pipeServer))
                {
                    ServiceRequest serviceRequest = new ServiceRequest(message);
                    pipeServer.Request = serviceRequest;
                    uid = pipeServer.Uid;
                    if (pipeServer.OpenedAt == null)
                    {
                        pipeServer.OpenedAt = DateTime.UtcNow;
                    }
                }
            }
            finally
            {
                pipeServersLock.ExitWriteLock();
            }

            if (uid != null)
            {
                Task.Run(() =>
                {
                    ProcessServiceRequest(uid.Value);
                });
            }
        }

        /// <summary>
        /// Registers a web socket client under a fresh unique Uid while CommClient keeps the
        /// client's own ID. OpenedAt stays null until its first message arrives in ClientMessageWS.
        /// </summary>
        private void ClientConnectedWS(Guid clientUid)
        {
            PipeServer newPipeServer = new PipeServer(clientUid);
            Guid newPipeServerUid = Guid.NewGuid();

            pipeServersLock.EnterWriteLock();
            try
            {
                while (TryToGetPipeServer_ReqPipeServersReadLock(newPipeServerUid, out _))
                {
                    newPipeServerUid = Guid.NewGuid();
                }
                newPipeServer.Uid = newPipeServerUid;
                pipeServers.Add(newPipeServer);
            }
            finally
            {
                pipeServersLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Only stamps ClosedAt; PipeServersThread removes the entry once 200 ms have passed. An
        /// unknown client ID changes nothing.
        /// </summary>
        private void ClientDisconnectedWS(Guid clientUid)
        {
            pipeServersLock.EnterWriteLock();
            try
            {
                if (TryToGetPipeServerWS_ReqPipeServersReadLock(clientUid, out PipeServer pipeServer))
                {
                    pipeServer.ClosedAt = DateTime.UtcNow;
                }
            }
            finally
            {
                pipeServersLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The running flag is set before the thread starts so its loop does not end on its first
        /// check.
        /// </summary>
        private void StartPipeServersThread()
        {
            pipeServersThread = new Thread(PipeServersThread);
            pipeServersThreadRunning = true;
            pipeServersThread.Start();
        }

        /// <summary>
        /// Clearing the flag ends the loop after its current pass; Join waits for that, which can
        /// include a five-second probe wait for each unresponsive pipe.
        /// </summary>
        private void StopPipeServersThread()
        {
            pipeServersThreadRunning = false;
            pipeServersThread.Join();
        }

        /// <summary>
        /// Watches connections in two phases per pass, roughly every 20 ms. The first, under the
        /// read lock, stamps ClosedAt on live named pipes that lost their client and probes the
        /// rest with a one-byte write. The second removes entries whose ClosedAt is more than 200
        /// ms older than the pass start, taking the write lock for each removal.
        /// </summary>
        private void PipeServersThread()
        {
            while (pipeServersThreadRunning)
            {
                // One timestamp per pass is both the ClosedAt given to entries found dead and the
                // reference for the removal age check.
                DateTime now = DateTime.UtcNow;

                pipeServersLock.EnterReadLock();
                try
                {
                    foreach (PipeServer pipeServer in pipeServers)
                    {
                        // Web socket entries are skipped because they have no stream and are
                        // closed by ClientDisconnectedWS; entries without OpenedAt, such as the
                        // instance still waiting for a client, are skipped too.
                        if (pipeServer.OpenedAt != null && pipeServer.ClosedAt == null && pipeServer.Type != PipeServerType.WEB_SOCKET_SERVER && (pipeServer.Stream == null || !pipeServer.Stream.IsConnected))
                        {
                            pipeServer.ClosedAt = now;
                        }
                        // Evaluated after the check above, so an entry just stamped closed is not
                        // probed. A probe that throws is swallowed and leaves the entry for the
                        // next pass.
                        if (pipeServer.OpenedAt != null && pipeServer.ClosedAt == null && pipeServer.Type == PipeServerType.NAMED_PIPE_SERVER)
                        {
                            try
                            {
                                byte[] seed = new byte[1];
                                // The pool task writes the byte and then blocks in
                                // WaitForPipeDrain until the client has read it; the bounded Wait
                                // below decides whether that happened in time.
                                NamedPipeServerStream stream = pipeServer.Stream;
                                // A client that takes no byte within five seconds is let go, so
                                // the lock is not held for as long as it does not read.
                                if (!Task.Run(() => { stream.Write(seed, 0, 1); stream.WaitForPipeDrain(); }).Wait(5000))
                                {
                                    pipeServer.ClosedAt = now;
                                }
                            }
                            catch { }
                        }
                    }
                }
                finally
                {
                    pipeServersLock.ExitReadLock();
                }

                Thread.Sleep(10);

                // Upgradeable mode lets the scan run alongside readers, while the upgrade to write
                // mode happens only for an actual removal.
                pipeServersLock.EnterUpgradeableReadLock();
                try
                {
                    // Walking backwards keeps indexes valid after RemoveAt. Example: with ClosedAt
                    // at time t, a pass starting at t plus 150 ms keeps the entry and the first
                    // pass starting later than t plus 200 ms removes it.
                    for (int i = pipeServers.Count - 1; i >= 0; i--)
                    {
                        if (pipeServers[i].ClosedAt != null && pipeServers[i].ClosedAt.Value.AddMilliseconds(200) < now)
                        {
                            pipeServersLock.EnterWriteLock();
                            try
                            {
                                switch (pipeServers[i].Type)
                                {
                                    case PipeServerType.NAMED_PIPE_SERVER:
                                        // Only named-pipe entries own a stream; disposing it frees
                                        // the pipe instance. Web socket entries hold nothing to
                                        // release here.
                                        pipeServers[i].Stream.Dispose();
                                        break;
                                    case PipeServerType.WEB_SOCKET_SERVER:
                                        break;
                                }
                                pipeServers.RemoveAt(i);
                            }
                            finally
                            {
                                pipeServersLock.ExitWriteLock();
                            }
                        }
                    }
                }
                finally
                {
                    pipeServersLock.ExitUpgradeableReadLock();
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Called from OnStop after the pipe thread has stopped. Disposes every named-pipe stream,
        /// including the instance still waiting for a client, and leaves an empty list in place.
        /// </summary>
        private void DisposePipeServers()
        {
            pipeServersLock.EnterWriteLock();
            try
            {
                foreach (PipeServer pipeServer in pipeServers)
                {
                    switch (pipeServer.Type)
                    {
                        case PipeServerType.NAMED_PIPE_SERVER:
                            pipeServer.Stream.Dispose();
                            break;
                        case PipeServerType.WEB_SOCKET_SERVER:
                            break;
                    }
                }
                pipeServers = new List<PipeServer>();
            }
            finally
            {
                pipeServersLock.ExitWriteLock();
            }
        }

        private void StartSendPipeThread()
        {
            sendPipeThread = new Thread(SendPipeThread);
            sendPipeThreadRunning = true;
            sendPipeThread.Start();
        }

        private void StopSendPipeThread()
        {
            sendPipeThreadRunning = false;
            sendPipeThread.Join();
        }

        /// <summary>
        /// Sends at most one queued event per cycle. A cycle that sends something also sleeps 40 ms
        /// and then 10 ms more, so the queue drains at no more than 20 events per second; 20 queued
        /// events take at least one second.
        /// </summary>
        private void SendPipeThread()
        {
            while (sendPipeThreadRunning)
            {
                SendQueueItem item = null;

                sendQueueLock.EnterWriteLock();
                try
                {
                    if (sendQueue.Count > 0)
                    {
                        item = sendQueue.Dequeue();
                    }
                }
                finally
                {
                    sendQueueLock.ExitWriteLock();
                }

                if (item != null)
                {
                    switch (item.ItemType)
                    {
                        // Data goes to a ReaderDialog client first and status to an Authorization
                        // client first; both fall back to every matching client.
                        case SendQueueItemTypes.Data:
                            SendDataToClients((ReaderDataEventArgs)item.Args);
                            break;
                        case SendQueueItemTypes.Status:
                            SendStatusToClients((ReaderStatusEventArgs)item.Args);
                            break;
                    }
                    //если выдачи слишком быстрые - могут потеряться в канале
                    Thread.Sleep(40);
                }
                Thread.Sleep(10);
            }
        }

        private void StartReadersThread()
        {
            readersThread = new Thread(ReadersThread);
            readersThreadRunning = true;
            readersThread.Start();
        }

        /// <summary>
        /// Join waits for the current reconciliation pass; DisposeReaders has to come after it so
        /// no reader is added while the list is being emptied.
        /// </summary>
        private void StopReadersThread()
        {
            readersThreadRunning = false;
            readersThread.Join();
        }

        /// <summary>
        /// Reconciles running readers with what is needed, about every 10 ms. A device is needed
        /// when a counted client's app is configured for it and the device suits the client's
        /// reader type, when loginService names it as the sign-out or sign-in device, or when a
        /// SendDataToReader command for it is pending. Needed devices that are absent or
        /// disconnected are dropped, then readers are created for new needed devices and disposed
        /// for running ones no longer needed.
        /// </summary>
        private void ReadersThread()
        {
            while (readersThreadRunning)
            {
                // The running IDs are a snapshot taken under the read lock, so creation and
                // removal below work from the state at the start of the pass.
                List<string> runningDeviceIds = new List<string>();
                List<(AppTypes, ReaderTypes)> apps = new List<(AppTypes, ReaderTypes)>();
                List<string> alvarioReaderDeviceIdsToCreate = new List<string>();

                readersLock.EnterReadLock();
                try
                {
                    foreach (IRDXReader reader in readers)
                    {
                        runningDeviceIds.Add(reader.DeviceID.ToString());
                    }
                }
                finally
                {
                    readersLock.ExitReadLock();
                }

                if (pipeServersCount != pipeServers.Count)
                {
                    pipeServersCount = pipeServers.Count;
                }

                pipeServersLock.EnterReadLock();
                try
                {
                    foreach (PipeServer pipeServer in pipeServers)
                    {
                        // Named pipes count when their request line was Connect; web sockets count
                        // only after AddListener set Listen, and the Data of their latest message
                        // is read as the connect request. Each app and reader type pair is kept
                        // once.
                        if (pipeServer.IsOpened && (pipeServer.Listen || pipeServer.Type == PipeServerType.NAMED_PIPE_SERVER) && (pipeServer.Request.RequestType == ServiceRequestTypes.Connect || pipeServer.Type == PipeServerType.WEB_SOCKET_SERVER))
                        {
                            ServiceConnectRequest serviceConnectRequest = new ServiceConnectRequest(pipeServer.Request.Data);
                            (AppTypes, ReaderTypes) app = new(serviceConnectRequest.AppType, serviceConnectRequest.ReaderType);
                            if (!apps.Contains(app))
                            {
                                apps.Add(app);
                            }
                        }
                    }
                }
                finally
                {
                    pipeServersLock.ExitReadLock();
                }
                if (openedPipeServerAppsCount != apps.Count)
                {
                    openedPipeServerAppsCount = apps.Count;
                }

                fingerprintsLock.EnterReadLock();
                try
                {
                    // Picks the lowest-valued format configured for apps asking for All or
                    // CardReaders readers; apps asking only for fingerprint or certificate readers
                    // take no part. Example: formats {3: [A], 1: [B, C]} with A and C connected
                    // for All give 1; with only A connected they give 3; with no match the default
                    // value is used.
                    FingerprintTemplateFormats? fingerprintTemplateFormatMin = null;
                    foreach ((AppTypes, ReaderTypes) app in apps)
                    {
                        var (appType, readerType) = app;
                        if (readerType == ReaderTypes.All || readerType == ReaderTypes.CardReaders)
                        {
                            foreach (KeyValuePair<FingerprintTemplateFormats, IList<AppTypes>> keyValuePair in fingerprintTemplateFormats)
                            {
                                if (keyValuePair.Value.Contains(appType) && (fingerprintTemplateFormatMin == null || fingerprintTemplateFormatMin > keyValuePair.Key))
                                {
                                    fingerprintTemplateFormatMin = keyValuePair.Key;
                                }
                            }
                        }
                    }
                    activeFingerprintTemplateFormat = fingerprintTemplateFormatMin.GetValueOrDefault();
                }
                finally
                {
                    fingerprintsLock.ExitReadLock();
                }

                devicesLock.EnterReadLock();
                try
                {
                    // определяем подходящие устройства
                    foreach ((AppTypes, ReaderTypes) app in apps)
                    {
                        // For each counted pair, every configuration entry is checked against each
                        // app type it lists. A device is added only when it is present in devices,
                        // its usage fits the requested reader type and the entry lists this app;
                        // Contains keeps the list free of duplicates.
                        var (appType, readerType) = app;

                        // пополняем список устройств
                        foreach (KeyValuePair<IDeviceConfig, IList<AppTypes>> keyValuePair in deviceConfigurations)
                        {
                            foreach (AppTypes type in keyValuePair.Value)
                            {
                                bool isDeviceUsedByApp = false;
                                if (devices.TryGetValue(keyValuePair.Key.DeviceID, out IDeviceBase device))
                                {
                                    // All accepts any device. A combined Mifare and smart card
                                    // reader serves both CardReaders and CertificateReaders, and
                                    // TCP readers count as card readers.
                                    switch (readerType)
                                    {
                                        case ReaderTypes.All:
                                            isDeviceUsedByApp = true;
                                            break;
                                        case ReaderTypes.FingerprintReaders:
                                            isDeviceUsedByApp = device.UsageType == DeviceUsageTypes.FingerprintReader;
                                            break;
                                        case ReaderTypes.CardReaders:
                                            isDeviceUsedByApp = device.UsageType == DeviceUsageTypes.RfidReader || device.UsageType == DeviceUsageTypes.MifareReader || device.UsageType == DeviceUsageTypes.TcpReader || device.UsageType == DeviceUsageTypes.CombinedMifareSmartcardReader;
                                            break;
                                        case ReaderTypes.CertificateReaders:
                                            isDeviceUsedByApp = device.UsageType == DeviceUsageTypes.SmartcardReader || device.UsageType == DeviceUsageTypes.CombinedMifareSmartcardReader;
                                            break;
                                    }
                                }
                                if (appType == type && isDeviceUsedByApp && !alvarioReaderDeviceIdsToCreate.Contains(keyValuePair.Key.DeviceID))
                                {
                                    alvarioReaderDeviceIdsToCreate.Add(keyValuePair.Key.DeviceID);
                                }
                            }
                        }

                        // The sign-out device takes precedence: when one is set, the sign-in
                        // device is not added. This sits inside the app loop, so neither is added
                        // on a pass with no counted connection.
                        string signOutDeviceId = loginService.GetSignOutDeviceID();
                        if (!string.IsNullOrEmpty(signOutDeviceId))
                        {
                            if (!alvarioReaderDeviceIdsToCreate.Contains(signOutDeviceId))
                            {
                                alvarioReaderDeviceIdsToCreate.Add(signOutDeviceId);
                            }
                        }
                        else
                        {
                            string signInDeviceId = loginService.GetSignInDeviceID();
                            if (!string.IsNullOrEmpty(signInDeviceId))
                            {
                                if (!alvarioReaderDeviceIdsToCreate.Contains(signInDeviceId))
                                {
                                    alvarioReaderDeviceIdsToCreate.Add(signInDeviceId);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    devicesLock.ExitReadLock();
                }

                commandThreadsLock.EnterReadLock();
                try
                {
                    // пополняем список устройств
                    foreach (KeyValuePair<int, SendDataToReaderRequest> keyValuePair in commandThreads)
                    {
                        // Devices with pending SendDataToReader commands are added whether or not
                        // any client listens, because SendDataToReaderThread waits for a connected
                        // reader of that device.
                        if (!alvarioReaderDeviceIdsToCreate.Contains(keyValuePair.Value.DeviceID))
                        {
                            alvarioReaderDeviceIdsToCreate.Add(keyValuePair.Value.DeviceID);
                        }
                    }
                }
                finally
                {
                    commandThreadsLock.ExitReadLock();
                }

                List<string> deviceIdsToRemove = new List<string>();

                // отфильтровываем не присутствующие в системе устройства
                foreach (string deviceId in alvarioReaderDeviceIdsToCreate)
                {
                    // The device is cloned under the lock and IsConnected runs on the clone after
                    // the lock is released. Absent or disconnected devices are collected and
                    // removed after the loop, since the list cannot change while it is being
                    // enumerated.
                    IDeviceBase device = null;

                    devicesLock.EnterReadLock();
                    try
                    {
                        if (devices.TryGetValue(deviceId, out IDeviceBase tDevice))
                        {
                            device = tDevice.Clone();
                        }
                    }
                    finally
                    {
                        devicesLock.ExitReadLock();
                    }

                    if (device == null || !device.IsConnected())
                    {
                        deviceIdsToRemove.Add(deviceId);
                    }
                }

                foreach (string deviceId in deviceIdsToRemove)
                {
                    if (alvarioReaderDeviceIdsToCreate.Contains(deviceId))
                    {
                        alvarioReaderDeviceIdsToCreate.Remove(deviceId);
                    }
                }

                // инициализуриуем ридеры для новых устройств
                foreach (string deviceId in alvarioReaderDeviceIdsToCreate)
                {
                    // Only device IDs without a running reader get one. The reader joins the list
                    // and gets its handlers before Start is called, so the handlers are in place
                    // when it starts.
                    if (!runningDeviceIds.Contains(deviceId))
                    {
                        IDeviceBase device = null;

                        devicesLock.EnterReadLock();
                        try
                        {
                            if (devices.TryGetValue(deviceId, out IDeviceBase sDevice))
                            {
                                device = sDevice.Clone();
                            }
                        }
                        finally
                        {
                            devicesLock.ExitReadLock();
                        }

                        if (device != null)
                        {
                            IRDXReader alvarioReader = ALVARIOReader.InitializeReader(device, this);
                            readersLock.EnterWriteLock();
                            try
                            {
                                readers.Add(alvarioReader);
                            }
                            finally
                            {
                                readersLock.ExitWriteLock();
                            }
                            alvarioReader.DataReceived += ALVARIOReader_DataReceived;
                            alvarioReader.ResponseReceived += ALVARIOReader_ResponseReceived;
                            alvarioReader.OnStatus += ALVARIOReader_OnStatus;
                            alvarioReader.Start();
                            Console.WriteLine($"INITIALIZE: {device.DeviceID}");
                        }
                    }
                }

                List<string> deviceIdsToDeinit = new List<string>();

                // деинициализуриуем ридеры для устаревших устройств
                foreach (string runningDeviceId in runningDeviceIds)
                {
                    // Each running device no longer needed has its reader removed; the loop stops
                    // at the first reader with that ID. Dispose runs before OnStatus is detached,
                    // so any status raised during Dispose still reaches ALVARIOReader_OnStatus.
                    if (!alvarioReaderDeviceIdsToCreate.Contains(runningDeviceId))
                    {
                        readersLock.EnterWriteLock();
                        try
                        {
                            for (int i = readers.Count - 1; i >= 0; i--)
                            {
                                string readerDeviceId = readers[i].DeviceID.ToString();
                                if (readerDeviceId == runningDeviceId)
                                {
                                    // Only readers already disconnected are reported to
                                    // loginService below; a reader dropped while still connected
                                    // is not.
                                    if (!readers[i].IsConnected)
                                    {
                                        deviceIdsToDeinit.Add(readerDeviceId);
                                    }
                                    readers[i].DataReceived -= ALVARIOReader_DataReceived;
                                    readers[i].ResponseReceived -= ALVARIOReader_ResponseReceived;
                                    readers[i].Dispose();
                                    readers[i].OnStatus -= ALVARIOReader_OnStatus;
                                    readers.RemoveAt(i);
                                    Console.WriteLine($"DEINITIALIZE: {runningDeviceId}");
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            readersLock.ExitWriteLock();
                        }
                    }
                }

                // Called on every pass, often with an empty list.
                loginService.AlvarioReaderDisconnected(deviceIdsToDeinit);

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Used by OnStop after ReadersThread has ended; detaches and disposes every reader in the
        /// same order as that thread does, then empties the list.
        /// </summary>
        private void DisposeReaders()
        {
            readersLock.EnterWriteLock();
            try
            {
                foreach (IRDXReader alvarioReader in readers)
                {
                    alvarioReader.DataReceived -= ALVARIOReader_DataReceived;
                    alvarioReader.ResponseReceived -= ALVARIOReader_ResponseReceived;
                    alvarioReader.Dispose();
                    alvarioReader.OnStatus -= ALVARIOReader_OnStatus;
                }
                readers.Clear();
            }
            finally
            {
                readersLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Sets Listen on the entry with this Uid; an unknown Uid changes nothing. The return
        /// inside the inner try still runs both finally blocks, so the write and upgradeable locks
        /// are released in order.
        /// </summary>
        private void SetPipeServerListener(Guid pipeUid, bool listen)
        {
            pipeServersLock.EnterUpgradeableReadLock();
            try
            {
                foreach (PipeServer ps in pipeServers)
                {
                    if (ps.Uid == pipeUid)
                    {
                        pipeServersLock.EnterWriteLock();
                        try
                        {
                            ps.Listen = listen;
                            return;
                        }
                        finally
                        {
                            pipeServersLock.ExitWriteLock();
                        }
                    }
                }
            }
            finally
            {
                pipeServersLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// The request is cloned under the read lock so it can be handled after the lock is
        /// released, while ClientMessageWS may replace the entry's Request. Only Command requests
        /// lead to work here.
        /// </summary>
        private void ProcessServiceRequest(Guid pipeUid)
        {
            ServiceRequest serviceRequest = null;

            pipeServersLock.EnterReadLock();
            try
            {
                foreach (PipeServer ps in pipeServers)
                {
                    if (ps.Uid == pipeUid)
                    {
                        serviceRequest = ps.Request.Clone();
                    }
                }
            }
            finally
            {
                pipeServersLock.ExitReadLock();
            }

            if (serviceRequest != null)
            {
                switch (serviceRequest.RequestType)
                {
                    case ServiceRequestTypes.Command:
                        ServiceCommandRequest serviceCommandRequest = new ServiceCommandRequest(serviceRequest.Data);
                        PerformCommandAction(pipeUid, serviceCommandRequest);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the licensed app list afresh on each call, so a license change takes effect on
        /// the next send or command. An inactive license yields an empty list, which stops all
        /// event delivery and every SendDataToReader command. Example: modules Login and Passwords
        /// give CredentialProvider and PasswordManager, the latter once.
        /// </summary>
        private IList<AppTypes> GetLicenseActiveApps()
        {
            List<AppTypes> apps = new List<AppTypes>();
            if (licenseInfo.IsLicenseActive())
            {
                IList<string> modules = licenseInfo.GetModules();
                foreach (string module in modules)
                {
                    switch (module)
                    {
                        case "Login":
                            apps.Add(AppTypes.CredentialProvider);
                            if (!apps.Contains(AppTypes.PasswordManager))
                            {
                                apps.Add(AppTypes.PasswordManager);
                            }
                            break;
                        case "Keyboard":
                            apps.Add(AppTypes.Keyboard);
                            break;
                        case "Tools":
                            apps.Add(AppTypes.Tools);
                            break;
                        case "Server":
                            apps.Add(AppTypes.Server);
                            break;
                        case "Passwords":
                            if (!apps.Contains(AppTypes.PasswordManager))
                            {
                                apps.Add(AppTypes.PasswordManager);
                            }
                            break;
                    }
                }
                // special AppType.TOOLS case
                if (!licenseInfo.IsLicenseTools())
                {
                    // When the license is not a Tools license, every app in APIConsts.API_KEYS and
                    // AppTypes.None are added too, each only once.
                    foreach (KeyValuePair<string, AppTypes> apiKeysKeyValuePair in APIConsts.API_KEYS)
                    {
                        if (!apps.Contains(apiKeysKeyValuePair.Value))
                        {
                            apps.Add(apiKeysKeyValuePair.Value);
                        }
                    }
                    if (!apps.Contains(AppTypes.None))
                    {
                        apps.Add(AppTypes.None);
                    }
                }
            }
            return apps;
        }

        /// <summary>
        /// Runs on the reader's thread. The status is queued for clients before loginService and
        /// the event log see it; delivery to clients happens later on SendPipeThread.
        /// </summary>
        private void ALVARIOReader_OnStatus(object sender, ReaderStatusEventArgs args)
        {
            sendQueueLock.EnterWriteLock();
            try
            {
                SendQueueItem sendQueueItem = new SendQueueItem(args);
                sendQueue.Enqueue(sendQueueItem);
            }
            finally
            {
                sendQueueLock.ExitWriteLock();
            }
            loginService.AlvarioReaderOnStatus(args);
            eventLog.LogEntry($"AlvarioReaderStatus: {args.EventType}", System.Diagnostics.EventLogEntryType.Information);
        }

        /// <summary>
        /// An Authorization client gets the status alone when one qualifies and the write succeeds;
        /// otherwise every matching client gets it.
        /// </summary>
        private void SendStatusToClients(ReaderStatusEventArgs args)
        {
            if (!TryToSendStatusToSpecialClient(args, ClientTypes.Authorization))
            {
                SendStatusToAllClients(args);
            }
        }

        /// <summary>
        /// Scans from the end of the list, so the most recently added entry wins: a connected named
        /// pipe whose Connect request names this client type and whose app is both configured for
        /// the device and licensed. The write happens after the lock is released; a failed write
        /// returns false so the caller broadcasts instead.
        /// </summary>
        private bool TryToSendStatusToSpecialClient(ReaderStatusEventArgs args, ClientTypes specialClientType)
        {
            NamedPipeServerStream pipeStreamToSend = null;
            IList<AppTypes> apps = GetLicenseActiveApps();
            List<AppTypes> relatedAppTypes = new List<AppTypes>();
            devicesLock.EnterReadLock();
            try
            {
                relatedAppTypes = GetAppTypesByDeviceId_ReqDevicesReadLock(args.DeviceID);
            }
            finally
            {
                devicesLock.ExitReadLock();
            }

            pipeServersLock.EnterReadLock();
            try
            {
                for (int i = pipeServers.Count - 1; i >= 0 && pipeStreamToSend == null; i--)
                {
                    PipeServer ps = pipeServers[i];
                    if (ps.Type == PipeServerType.NAMED_PIPE_SERVER && ps.IsOpened && ps.Request.RequestType == ServiceRequestTypes.Connect)
                    {
                        ServiceConnectRequest serviceConnectRequest = new ServiceConnectRequest(ps.Request.Data);
                        if (serviceConnectRequest.ClientType == specialClientType && ps.Stream != null && ps.Stream.IsConnected && relatedAppTypes.Contains(serviceConnectRequest.AppType) && apps.Contains(serviceConnectRequest.AppType))
                        {
                            pipeStreamToSend = ps.Stream;
                        }
                    }
                }
            }
            finally
            {
                pipeServersLock.ExitReadLock();
            }

            if (pipeStreamToSend != null)
            {
                try
                {
                    StatusEventArgs statusEventArgs = args.ToStatusEventArgs();
                    byte[] statusEventArgsByteArray = statusEventArgs.SerializeAsByteArray();
                    ServiceResponse serviceResponse = new ServiceResponse(ServiceResponseTypes.Status, statusEventArgsByteArray);
                    string message = serviceResponse.SerializeAsBase64();

                    // Disposing the StreamWriter also closes the pipe stream, so a named-pipe
                    // client gets this one message and PipeServersThread then finds it
                    // disconnected and removes its entry.
                    using (StreamWriter writer = new StreamWriter(pipeStreamToSend))
                    {
                        writer.Write(message);
                        writer.Flush();
                    }
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Sends in parallel to every live connection whose app is configured for the device and
        /// licensed; a named pipe qualifies only with a Connect request, while a web socket
        /// qualifies whatever its latest message and Listen flag. The read lock is held until all
        /// sends finish, so no entry is added or removed meanwhile.
        /// </summary>
        private void SendStatusToAllClients(ReaderStatusEventArgs args)
        {
            IList<AppTypes> apps = GetLicenseActiveApps();
            List<AppTypes> relatedAppTypes = new List<AppTypes>();
            devicesLock.EnterReadLock();
            try
            {
                relatedAppTypes = GetAppTypesByDeviceId_ReqDevicesReadLock(args.DeviceID);
            }
            finally
            {
                devicesLock.ExitReadLock();
            }

            pipeServersLock.EnterReadLock();
            try
            {
                Parallel.ForEach(pipeServers, (pipeServer) =>
                {
                    if (pipeServer.IsOpened && (pipeServer.Request.RequestType == ServiceRequestTypes.Connect || pipeServer.Type == PipeServerType.WEB_SOCKET_SERVER))
                    {
                        ServiceConnectRequest serviceConnectRequest = new ServiceConnectRequest(pipeServer.Request.Data);
                        if (relatedAppTypes.Contains(serviceConnectRequest.AppType) && apps.Contains(serviceConnectRequest.AppType))
                        {
                            StatusEventArgs statusEventArgs = args.ToStatusEventArgs();
                            byte[] statusEventArgsByteArray = statusEventArgs.SerializeAsByteArray();
                            ServiceResponse serviceResponse = new ServiceResponse(ServiceResponseTypes.Status, statusEventArgsByteArray);
                            string message = serviceResponse.SerializeAsBase64();

                            switch (pipeServer.Type)
                            {
                                case PipeServerType.NAMED_PIPE_SERVER:
                                    try
                                    {
                                        // As in the single-client path, disposing the writer
                                        // closes this pipe; write errors are swallowed so one
                                        // failing client does not stop the other sends.
                                        using (StreamWriter writer = new StreamWriter(pipeServer.Stream))
                                        {
                                            writer.Write(message);
                                            writer.Flush();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                                case PipeServerType.WEB_SOCKET_SERVER:
                                    wsServer.Send(pipeServer.CommClient.Value, message);
                                    break;
                            }
                        }
                    }
                });
            }
            finally
            {
                pipeServersLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Queued like ALVARIOReader_OnStatus; loginService sees the data at once on the reader's
        /// thread, while clients get it later from SendPipeThread.
        /// </summary>
        private void ALVARIOReader_DataReceived(object sender, ReaderDataEventArgs args)
        {
            sendQueueLock.EnterWriteLock();
            try
            {
                SendQueueItem sendQueueItem = new SendQueueItem(args);
                sendQueue.Enqueue(sendQueueItem);
            }
            finally
            {
                sendQueueLock.ExitWriteLock();
            }
            loginService.ALVARIOReaderDataReceived(args);
        }

        /// <summary>
        /// A ReaderDialog client gets the data alone when one qualifies and the write succeeds;
        /// otherwise every matching client gets it.
        /// </summary>
        private void SendDataToClients(ReaderDataEventArgs args)
        {
            if (!TryToSendDataToSpecialClient(args, ClientTypes.ReaderDialog))
            {
                SendDataToAllClients(args);
            }
        }

        /// <summary>
        /// Same selection as TryToSendStatusToSpecialClient plus IsValidDataForApp, so a dialog
        /// whose app did not choose this fingerprint format is passed over and the broadcast
        /// handles the data instead.
        /// </summary>
        private bool TryToSendDataToSpecialClient(ReaderDataEventArgs args, ClientTypes specialClientType)
        {
            NamedPipeServerStream pipeStreamToSend = null;
            IList<AppTypes> apps = GetLicenseActiveApps();
            List<AppTypes> relatedAppTypes = new List<AppTypes>();
            devicesLock.EnterReadLock();
            try
            {
                relatedAppTypes = GetAppTypesByDeviceId_ReqDevicesReadLock(args.DeviceID);
            }
            finally
            {
                devicesLock.ExitReadLock();
            }

            pipeServersLock.EnterReadLock();
            try
            {
                for (int i = pipeServers.Count - 1; i >= 0 && pipeStreamToSend == null; i--)
                {
                    PipeServer ps = pipeServers[i];
                    if (ps.Type == PipeServerType.NAMED_PIPE_SERVER && ps.IsOpened && ps.Request.RequestType == ServiceRequestTypes.Connect)
                    {
                        ServiceConnectRequest serviceConnectRequest = new ServiceConnectRequest(ps.Request.Data);
                        if (serviceConnectRequest.ClientType == specialClientType && ps.Stream != null && ps.Stream.IsConnected && relatedAppTypes.Contains(serviceConnectRequest.AppType) && apps.Contains(serviceConnectRequest.AppType) && IsValidDataForApp(args, serviceConnectRequest.AppType))
                        {
                            pipeStreamToSend = ps.Stream;
                        }
                    }
                }
            }
            finally
            {
                pipeServersLock.ExitReadLock();
            }

            if (pipeStreamToSend != null)
            {
                try
                {
                    DataEventArgs dataEventArgs = args.ToDataEventArgs();
                    byte[] dataEventArgsByteArray = dataEventArgs.SerializeAsByteArray();
                    ServiceResponse serviceResponse = new ServiceResponse(ServiceResponseTypes.Data, dataEventArgsByteArray);
                    string message = serviceResponse.SerializeAsBase64();

                    using (StreamWriter writer = new StreamWriter(pipeStreamToSend))
                    {
                        writer.Write(message);
                        writer.Flush();
                    }
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Like SendStatusToAllClients, but each client must also pass IsValidDataForApp, which is
        /// checked after its message is built.
        /// </summary>
        private void SendDataToAllClients(ReaderDataEventArgs args)
        {
            IList<AppTypes> apps = GetLicenseActiveApps();
            List<AppTypes> relatedAppTypes = new List<AppTypes>();
            devicesLock.EnterReadLock();
            try
            {
                relatedAppTypes = GetAppTypesByDeviceId_ReqDevicesReadLock(args.DeviceID);
            }
            finally
            {
                devicesLock.ExitReadLock();
            }

            pipeServersLock.EnterReadLock();
            try
            {
                Parallel.ForEach(pipeServers, (pipeServer) =>
                {
                    if (pipeServer.IsOpened && (pipeServer.Request.RequestType == ServiceRequestTypes.Connect || pipeServer.Type == PipeServerType.WEB_SOCKET_SERVER))
                    {
                        ServiceConnectRequest serviceConnectRequest = new ServiceConnectRequest(pipeServer.Request.Data);
                        if (relatedAppTypes.Contains(serviceConnectRequest.AppType) && apps.Contains(serviceConnectRequest.AppType))
                        {
                            DataEventArgs dataEventArgs = args.ToDataEventArgs();
                            byte[] dataEventArgsByteArray = dataEventArgs.SerializeAsByteArray();
                            ServiceResponse serviceResponse = new ServiceResponse(ServiceResponseTypes.Data, dataEventArgsByteArray);
                            string message = serviceResponse.SerializeAsBase64();

                            if (IsValidDataForApp(args, serviceConnectRequest.AppType))
                            {
                                switch (pipeServer.Type)
                                {
                                    case PipeServerType.NAMED_PIPE_SERVER:
                                        try
                                        {
                                            using (StreamWriter writer = new StreamWriter(pipeServer.Stream))
                                            {
                                                writer.Write(message);
                                                writer.Flush();
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case PipeServerType.WEB_SOCKET_SERVER:
                                        wsServer.Send(pipeServer.CommClient.Value, message);
                                        break;
                                }
                            }
                        }
                    }
                });
            }
            finally
            {
                pipeServersLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Dispatches a parsed command to its handler; a command without a case gets no reply.
        /// </summary>
        private void PerformCommandAction(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            switch (serviceCommandRequest.Command)
            {
                case Commands.RefreshConfig:
                    Command_RefreshConfig(pipeUid, serviceCommandRequest);
                    break;
                case Commands.RefreshFingerprintTemplateFormats:
                    Command_RefreshFingerprintTemplateFormats(pipeUid, serviceCommandRequest);
                    break;
                case Commands.SendDataToReader:
                    Command_SendDataToReader(pipeUid, serviceCommandRequest);
                    break;
                case Commands.SetDevicesConfiguration:
                    Command_SetDevicesConfiguration(pipeUid, serviceCommandRequest);
                    break;
                case Commands.GetDevicesConfiguration:
                    Command_GetDevicesConfiguration(pipeUid, serviceCommandRequest);
                    break;
                case Commands.GetDevices:
                    Command_GetDevices(pipeUid, serviceCommandRequest);
                    break;
                case Commands.AddListener:
                    Command_AddListener(pipeUid, serviceCommandRequest);
                    break;
                case Commands.RemoveListener:
                    Command_RemoveListener(pipeUid, serviceCommandRequest);
                    break;
                case Commands.SetFingerprintTemplateFormat:
                    Command_SetFingerprintTemplateFormat(pipeUid, serviceCommandRequest);
                    break;
                case Commands.GetFingerprintTemplateFormat:
                    Command_GetFingerprintTemplateFormat(pipeUid, serviceCommandRequest);
                    break;
                case Commands.AddExternalDevice:
                    Command_AddExternalDevice(pipeUid, serviceCommandRequest);
                    break;
                case Commands.RemoveExternalDevice:
                    Command_RemoveExternalDevice(pipeUid, serviceCommandRequest);
                    break;
            }
        }

        /// <summary>
        /// Replies only to the entry with this Uid that is live, whose current request is a Command
        /// and, for a named pipe, whose stream is still connected. For a web socket the current
        /// request is its latest message, so a reply goes out only while that message is a command.
        /// Pipe write errors are swallowed.
        /// </summary>
        private void SendCommandResponse(Guid pipeUid, ServiceCommandResponse serviceCommandResponse)
        {
            pipeServersLock.EnterReadLock();
            try
            {
                foreach (PipeServer ps in pipeServers)
                {
                    if (ps.Uid == pipeUid && ps.IsOpened && ps.Request.RequestType == ServiceRequestTypes.Command && ((ps.Type == PipeServerType.NAMED_PIPE_SERVER && ps.Stream.IsConnected) || ps.Type == PipeServerType.WEB_SOCKET_SERVER))
                    {
                        ServiceResponse serviceResponse = new ServiceResponse(ServiceResponseTypes.Response, serviceCommandResponse.SerializeAsByteArray());
                        string message = serviceResponse.SerializeAsBase64();

                        switch (ps.Type)
                        {
                            case PipeServerType.NAMED_PIPE_SERVER:
                                try
                                {
                                    using (StreamWriter writer = new StreamWriter(ps.Stream))
                                    {
                                        writer.Write(message);
                                        writer.Flush();
                                    }
                                }
                                catch
                                {
                                }
                                break;
                            case PipeServerType.WEB_SOCKET_SERVER:
                                wsServer.Send(ps.CommClient.Value, message);
                                break;
                        }
                    }
                }
            }
            finally
            {
                pipeServersLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reloads the present devices and their configuration before replying; readers follow on
        /// the next ReadersThread pass.
        /// </summary>
        private void Command_RefreshConfig(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            InitializeDevices();

            CommandRefreshConfigResponse commandRefreshConfigResponse = new CommandRefreshConfigResponse();

            ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandRefreshConfigResponse.SerializeAsByteArray());
            SendCommandResponse(pipeUid, serviceCommandResponse);
        }

        /// <summary>
        /// Parses the request and hands it to a dedicated thread. A parse error or an empty device
        /// ID is answered at once through ALVARIOReader_ResponseReceived, the same path a reader's
        /// reply takes, so the client gets a SendDataToReader response in those cases too.
        /// </summary>
        private void Command_SendDataToReader(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            CommandSendDataRequest commandSendDataRequest = null;

            ReaderResponseEventArgs args;

            try
            {
                commandSendDataRequest = new CommandSendDataRequest(serviceCommandRequest.Data);
            }
            catch (Exception exception)
            {
                args = new ReaderResponseEventArgs(pipeUid, ResponseStatus.Error, exception.Message, String.Empty, serviceCommandRequest.Data, null, serviceCommandRequest.Tag);
                ALVARIOReader_ResponseReceived(null, args);
                return;
            }

            if (!string.IsNullOrEmpty(commandSendDataRequest.DeviceID))
            {
                SendDataToReaderRequest sendDataToReaderRequest = new SendDataToReaderRequest(pipeUid, serviceCommandRequest.AppType, commandSendDataRequest, serviceCommandRequest.Tag);
                // Registering the request before the thread starts also makes ReadersThread create
                // a reader for the device on its next pass.
                int threadId = CreateSendDataCommandThread(sendDataToReaderRequest);

                new Thread(SendDataToReaderThread)
                {
                    Priority = ThreadPriority.Normal
                }.Start(threadId);
            }
            else
            {
                args = new ReaderResponseEventArgs(pipeUid, ResponseStatus.InvalidDevice, Exceptions.SendDataInvalidDeviceException, String.Empty, serviceCommandRequest.Data, null, serviceCommandRequest.Tag);
                ALVARIOReader_ResponseReceived(null, args);
            }
        }

        /// <summary>
        /// Copies its request by index, checks the license and the device, then polls every 10 ms
        /// for a connected reader of that device. A busy port gives CouldNotConnect at once;
        /// otherwise it gives up with TimeoutException once more than 5000 ms have passed. Example:
        /// if ReadersThread creates and connects the reader 300 ms in, the data goes out on the
        /// next poll. Failures are answered through ALVARIOReader_ResponseReceived, which also
        /// removes the pending entry; after a send the entry waits for the reader's own response.
        /// </summary>
        private void SendDataToReaderThread(object threadId)
        {
            int commandThreadId = (int)threadId;
            DateTime start = DateTime.UtcNow;

            bool timeout = false;

            SendDataToReaderRequest sendDataToReaderRequest = null;

            commandThreadsLock.EnterReadLock();
            try
            {
                // An index already removed leaves the request null, and the thread ends without a
                // reply.
                if (commandThreads.TryGetValue(commandThreadId, out SendDataToReaderRequest queuedRequest))
                {
                    sendDataToReaderRequest = queuedRequest.Clone();
                }
            }
            finally
            {
                commandThreadsLock.ExitReadLock();
            }

            if (sendDataToReaderRequest != null)
            {
                IList<AppTypes> apps = GetLicenseActiveApps();
                if (!apps.Contains(sendDataToReaderRequest.AppType))
                {
                    ALVARIOReader_ResponseReceived(null, new ReaderResponseEventArgs(sendDataToReaderRequest.PipeUid, ResponseStatus.InvalidLicense, Exceptions.SendDataInvalidLicenseException, sendDataToReaderRequest.DeviceID, sendDataToReaderRequest.Data, null, sendDataToReaderRequest.Tag));
                    return;
                }

                IDeviceBase device = null;

                devicesLock.EnterReadLock();
                try
                {
                    if (devices.TryGetValue(sendDataToReaderRequest.DeviceID, out IDeviceBase tDevice))
                    {
                        device = tDevice.Clone();
                    }
                }
                finally
                {
                    devicesLock.ExitReadLock();
                }
                
                if (device != null)
                {
                    if (device.IsConnected())
                    {
                        bool sent = false;

                        while (!sent && !timeout)
                        {
                            bool deviceOccupied = false;
                            readersLock.EnterReadLock();
                            try
                            {
                                foreach (IRDXReader alvarioReader in readers)
                                {
                                    // Only the first reader for the device is looked at; when it
                                    // is neither connected nor on an occupied port, the outer loop
                                    // waits and tries again.
                                    if (alvarioReader.DeviceID.Equals(device.DeviceID))
                                    {
                                        if (alvarioReader.IsConnected)
                                        {
                                            alvarioReader.SendData(sendDataToReaderRequest.PipeUid, sendDataToReaderRequest.Data, sendDataToReaderRequest.Tag, sendDataToReaderRequest.WaitForResponse);
                                            sent = true;
                                            break;
                                        }
                                        if (alvarioReader.IsPortOccupied)
                                        {
                                            deviceOccupied = true;
                                        }
                                        break;
                                    }
                                }
                            }
                            finally
                            {
                                readersLock.ExitReadLock();
                            }

                            if (!sent)
                            {
                                if (deviceOccupied)
                                {
                                    ALVARIOReader_ResponseReceived(null, new ReaderResponseEventArgs(sendDataToReaderRequest.PipeUid, ResponseStatus.CouldNotConnect, Exceptions.SendDataCouldNotConnectException, sendDataToReaderRequest.DeviceID, sendDataToReaderRequest.Data, null, sendDataToReaderRequest.Tag));
                                    return;
                                }
                                else
                                {
                                    if (start.AddMilliseconds(5000) < DateTime.UtcNow)
                                    {
                                        ALVARIOReader_ResponseReceived(null, new ReaderResponseEventArgs(sendDataToReaderRequest.PipeUid, ResponseStatus.TimeoutException, Exceptions.SendDataTimeoutException, sendDataToReaderRequest.DeviceID, sendDataToReaderRequest.Data, null, sendDataToReaderRequest.Tag));
                                        timeout = true;
                                    }
                                    else
                                    {
                                        Thread.Sleep(10);
                                    }
                                }
                            }
                        }
                        if (!sent)
                        {
                            if (timeout)
                            {
                                return;
                            }
                        }
                    }
                    else
                    {
                        ALVARIOReader_ResponseReceived(null, new ReaderResponseEventArgs(sendDataToReaderRequest.PipeUid, ResponseStatus.DeviceNotConnected, Exceptions.SendDataDeviceNotConnectedException, sendDataToReaderRequest.DeviceID, sendDataToReaderRequest.Data, null, sendDataToReaderRequest.Tag));
                    }
                }
                else
                {
                    ALVARIOReader_ResponseReceived(null, new ReaderResponseEventArgs(sendDataToReaderRequest.PipeUid, ResponseStatus.InvalidDevice, Exceptions.SendDataInvalidDeviceException, sendDataToReaderRequest.DeviceID, sendDataToReaderRequest.Data, null, sendDataToReaderRequest.Tag));
                }
            }
        }

        /// <summary>
        /// Returns the smallest non-negative index not in use; keys {0, 1, 3} give 2. The
        /// upgradeable lock keeps the search and the add together, since only one thread can hold
        /// upgradeable mode at a time.
        /// </summary>
        private int CreateSendDataCommandThread(SendDataToReaderRequest sendDataToReaderRequest)
        {
            int freeThreadIndex = 0;
            commandThreadsLock.EnterUpgradeableReadLock();
            try
            {
                while (commandThreads.ContainsKey(freeThreadIndex))
                {
                    freeThreadIndex++;
                }

                commandThreadsLock.EnterWriteLock();
                try
                {
                    commandThreads.Add(freeThreadIndex, sendDataToReaderRequest);
                }
                finally
                {
                    commandThreadsLock.ExitWriteLock();
                }
            }
            finally
            {
                commandThreadsLock.ExitUpgradeableReadLock();
            }
            return freeThreadIndex;
        }

        /// <summary>
        /// Removes the first pending request with this Tag. Lookup and removal take separate locks,
        /// so the key is checked again before removing; an unknown Tag changes nothing.
        /// </summary>
        private void RemoveSendDataCommandThread(Guid tag)
        {
            int? index = null;

            commandThreadsLock.EnterReadLock();
            try
            {
                foreach (KeyValuePair<int, SendDataToReaderRequest> keyValuePair in commandThreads)
                {
                    if (keyValuePair.Value.Tag == tag)
                    {
                        index = keyValuePair.Key;
                        break;
                    }
                }
            }
            finally
            {
                commandThreadsLock.ExitReadLock();
            }

            if (index != null)
            {
                commandThreadsLock.EnterWriteLock();
                try
                {
                    if (commandThreads.ContainsKey(index.Value))
                    {
                        commandThreads.Remove(index.Value);
                    }
                }
                finally
                {
                    commandThreadsLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Handles both replies raised by readers and errors produced by this service, where sender
        /// is null. The reply goes out as a SendDataToReader command response carrying the
        /// request's Tag to the connection that asked, and the pending entry with that Tag is then
        /// removed.
        /// </summary>
        private void ALVARIOReader_ResponseReceived(object sender, ReaderResponseEventArgs args)
        {
            CommandSendDataResponse commandSendDataResponse = new CommandSendDataResponse(args.Status, args.Error, args.DeviceID, args.OriginData, args.Data);

            ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(Commands.SendDataToReader, commandSendDataResponse.SerializeAsByteArray(), args.Tag);
            SendCommandResponse(args.PipeUid, serviceCommandResponse);

            RemoveSendDataCommandThread(args.Tag);
        }

        /// <summary>
        /// Saves the app's device list through a fresh config object and, on success, reloads
        /// devices and configurations before replying. Empty or null IDs are skipped, and a request
        /// without DeviceIDs passes null to Save. A failed save gets an error response and leaves
        /// the loaded maps as they were.
        /// </summary>
        private void Command_SetDevicesConfiguration(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            CommandSetDevicesConfigRequest commandSetDevicesConfigRequest = new CommandSetDevicesConfigRequest(serviceCommandRequest.Data);

            IList<IDeviceConfig> deviceConfigs = null;
            if (commandSetDevicesConfigRequest.DeviceIDs != null)
            {
                deviceConfigs = new List<IDeviceConfig>();
                foreach (string deviceId in commandSetDevicesConfigRequest.DeviceIDs)
                {
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        DeviceConfig deviceConfig = new DeviceConfig(deviceId);
                        deviceConfigs.Add(deviceConfig);
                    }
                }
            }

            IRDXReaderConfig readerConfig = new ALVARIOReaderConfig();
            bool success = readerConfig.Save(serviceCommandRequest.AppType, deviceConfigs);
            if (success)
            {
                InitializeDevices();

                CommandSetDevicesConfigResponse commandSetDevicesConfigResponse = new CommandSetDevicesConfigResponse();

                ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandSetDevicesConfigResponse.SerializeAsByteArray());
                SendCommandResponse(pipeUid, serviceCommandResponse);
            }
            else
            {
                CommandSetDevicesConfigResponse commandSetDevicesConfigResponse = new CommandSetDevicesConfigResponse(new Exception(Exceptions.SetDevicesConfigurationException), null);

                ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandSetDevicesConfigResponse.SerializeAsByteArray());
                SendCommandResponse(pipeUid, serviceCommandResponse);
            }
        }

        /// <summary>
        /// Returns only the device IDs of the app's saved configuration; a failed read gets an
        /// error response.
        /// </summary>
        private void Command_GetDevicesConfiguration(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            IRDXReaderConfig readerConfig = new ALVARIOReaderConfig();
            if (readerConfig.TryToGet(serviceCommandRequest.AppType, out IList<DeviceConfig> configurations))
            {
                CommandGetDevicesConfigResponse commandGetDevicesConfigResponse = new CommandGetDevicesConfigResponse(new List<DeviceConfig>(configurations).Select(x => x.DeviceID).ToArray());

                ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandGetDevicesConfigResponse.SerializeAsByteArray());
                SendCommandResponse(pipeUid, serviceCommandResponse);
            }
            else
            {
                CommandGetDevicesConfigResponse commandGetDevicesConfigResponse = new CommandGetDevicesConfigResponse(new Exception(Exceptions.GetDevicesConfigurationException), null);

                ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandGetDevicesConfigResponse.SerializeAsByteArray());
                SendCommandResponse(pipeUid, serviceCommandResponse);
            }
        }

        /// <summary>
        /// Enumerates devices of the requested types anew through DeviceUtils instead of the cached
        /// devices map, so the answer reflects present hardware even before RefreshConfig.
        /// </summary>
        private void Command_GetDevices(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            CommandGetDevicesRequest commandGetDevicesRequest = new CommandGetDevicesRequest(serviceCommandRequest.Data);

            CommandGetDevicesResponse commandGetDevicesResponse = new CommandGetDevicesResponse(DeviceUtils.GetDevices(commandGetDevicesRequest.Types).Select(x => new RemoteDevice(x)).ToArray());

            ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandGetDevicesResponse.SerializeAsByteArray());
            SendCommandResponse(pipeUid, serviceCommandResponse);
        }

        /// <summary>
        /// Listen only affects which web socket connections ReadersThread counts; named-pipe
        /// connections count without it.
        /// </summary>
        private void Command_AddListener(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            SetPipeServerListener(pipeUid, true);

            CommandAddListenerResponse commandAddListenerResponse = new CommandAddListenerResponse();

            ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandAddListenerResponse.SerializeAsByteArray());
            SendCommandResponse(pipeUid, serviceCommandResponse);
        }

        /// <summary>
        /// Clearing Listen stops a web socket client counting on the next ReadersThread pass, so
        /// its devices lose their readers unless another reason keeps them.
        /// </summary>
        private void Command_RemoveListener(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            SetPipeServerListener(pipeUid, false);

            CommandRemoveListenerResponse commandRemoveListenerResponse = new CommandRemoveListenerResponse();

            ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandRemoveListenerResponse.SerializeAsByteArray());
            SendCommandResponse(pipeUid, serviceCommandResponse);
        }

        /// <summary>
        /// Saves the app's choice, then reloads the format map; IsValidDataForApp uses the new map
        /// at once, and ReadersThread recomputes the active format on its next pass.
        /// </summary>
        private void Command_SetFingerprintTemplateFormat(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            CommandSetFingerprintTemplateFormatRequest commandSetFingerprintTemplateFormatRequest = new CommandSetFingerprintTemplateFormatRequest(serviceCommandRequest.Data);

            IRDXReaderConfig readerConfig = new ALVARIOReaderConfig();
            bool success = readerConfig.SaveFingerprintTemplateFormat(serviceCommandRequest.AppType, commandSetFingerprintTemplateFormatRequest.Template);
            if (success)
            {
                InitializeFingerprintTemplateFormats();

                CommandSetFingerprintTemplateFormatResponse commandSetFingerprintTemplateFormatResponse = new CommandSetFingerprintTemplateFormatResponse();

                ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandSetFingerprintTemplateFormatResponse.SerializeAsByteArray());
                SendCommandResponse(pipeUid, serviceCommandResponse);
            }
            else
            {
                CommandSetFingerprintTemplateFormatResponse commandSetFingerprintTemplateFormatResponse = new CommandSetFingerprintTemplateFormatResponse(new Exception(Exceptions.SetFingerprintTemplateFormatException), null);

                ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandSetFingerprintTemplateFormatResponse.SerializeAsByteArray());
                SendCommandResponse(pipeUid, serviceCommandResponse);
            }
        }

        /// <summary>
        /// Reads the saved format for the requesting app; a failed read gets an error response.
        /// </summary>
        private void Command_GetFingerprintTemplateFormat(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            IRDXReaderConfig readerConfig = new ALVARIOReaderConfig();
            if (readerConfig.TryToGetFingerprintTemplateFormat(serviceCommandRequest.AppType, out FingerprintTemplateFormats template))
            {
                CommandGetFingerprintTemplateFormatResponse commandGetFingerprintTemplateFormatResponse = new CommandGetFingerprintTemplateFormatResponse(template);

                ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandGetFingerprintTemplateFormatResponse.SerializeAsByteArray());
                SendCommandResponse(pipeUid, serviceCommandResponse);
            }
            else
            {
                CommandGetFingerprintTemplateFormatResponse commandGetFingerprintTemplateFormatResponse = new CommandGetFingerprintTemplateFormatResponse(new Exception(Exceptions.GetFingerprintTemplateFormatException), null);

                ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandGetFingerprintTemplateFormatResponse.SerializeAsByteArray());
                SendCommandResponse(pipeUid, serviceCommandResponse);
            }
        }

        /// <summary>
        /// Reloads the format map from configuration without changing it, then replies.
        /// </summary>
        private void Command_RefreshFingerprintTemplateFormats(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            InitializeFingerprintTemplateFormats();

            var commandRefreshFingerprintTemplateFormatsResponse = new CommandRefreshFingerprintTemplateFormatsResponse();

            ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandRefreshFingerprintTemplateFormatsResponse.SerializeAsByteArray());
            SendCommandResponse(pipeUid, serviceCommandResponse);
        }

        /// <summary>
        /// Only a product ID equal to DeviceRD3B_TCP.DEVICE_PRODUCT_ID adds a TCP device; any other
        /// ID still gets a reply, with DeviceID left unset.
        /// </summary>
        private void Command_AddExternalDevice(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            var commandAddExternalDeviceRequest = new CommandAddExternalDeviceRequest(serviceCommandRequest.Data);
            var productId = commandAddExternalDeviceRequest.ProductId;
            var host = commandAddExternalDeviceRequest.Host;
            var port = commandAddExternalDeviceRequest.Port;

            var commandAddExternalDeviceResponse = new CommandAddExternalDeviceResponse();
            if (productId == DeviceRD3B_TCP.DEVICE_PRODUCT_ID)
            {
                var deviceId = ExternalDeviceUtils.AddTcpDevice(host, port);
                commandAddExternalDeviceResponse.DeviceID = deviceId;
            }

            ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandAddExternalDeviceResponse.SerializeAsByteArray());
            SendCommandResponse(pipeUid, serviceCommandResponse);
        }

        /// <summary>
        /// Replies with whether ExternalDeviceUtils removed the device.
        /// </summary>
        private void Command_RemoveExternalDevice(Guid pipeUid, ServiceCommandRequest serviceCommandRequest)
        {
            var commandRemoveExternalDeviceRequest = new CommandRemoveExternalDeviceRequest(serviceCommandRequest.Data);
            var deviceId = commandRemoveExternalDeviceRequest.DeviceID;

            var success = ExternalDeviceUtils.RemoveDevice(deviceId);

            var commandRemoveExternalDeviceResponse = new CommandRemoveExternalDeviceResponse();
            commandRemoveExternalDeviceResponse.Success = success;

            ServiceCommandResponse serviceCommandResponse = new ServiceCommandResponse(serviceCommandRequest, commandRemoveExternalDeviceResponse.SerializeAsByteArray());
            SendCommandResponse(pipeUid, serviceCommandResponse);
        }

        /// <summary>
        /// Collects the distinct app types of every configuration entry for this device ID; callers
        /// hold devicesLock. An unconfigured device yields an empty list, so its data and status
        /// reach no client.
        /// </summary>
        private List<AppTypes> GetAppTypesByDeviceId_ReqDevicesReadLock(string deviceId)
        {
            List<AppTypes> result = new List<AppTypes>();
            foreach (KeyValuePair<IDeviceConfig, IList<AppTypes>> keyValuePair in deviceConfigurations)
            {
                if (keyValuePair.Key.DeviceID == deviceId)
                {
                    foreach (AppTypes appType in keyValuePair.Value)
                    {
                        if (!result.Contains(appType))
                        {
                            result.Add(appType);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces both maps under one write lock, so nobody sees new devices with old
        /// configuration. ToDictionary throws on duplicate device IDs; the lock is still released
        /// and both old maps stay.
        /// </summary>
        private void InitializeDevices()
        {
            devicesLock.EnterWriteLock();
            try
            {
                devices = DeviceUtils.GetDevices([DeviceTypes.Any]).ToDictionary(k => k.DeviceID.ToString(), v => v);
                deviceConfigurations = readerConfig.GetConfigurations();
            }
            finally
            {
                devicesLock.ExitWriteLock();
            }
        }

        private void InitializeFingerprintTemplateFormats()
        {
            fingerprintsLock.EnterWriteLock();
            try
            {
                fingerprintTemplateFormats = readerConfig.GetFingerprintTemplateFormats();
            }
            finally
            {
                fingerprintsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Card data suits every app. Fingerprint data suits an app that selected the data's
        /// format, and a format value of 0 is accepted for any app; every other data type is
        /// refused. The return inside the try still releases the read lock. Example: data in format
        /// 2 goes to an app that chose 2, not to one that chose only 1.
        /// </summary>
        private static bool IsValidDataForApp(ReaderDataEventArgs args, AppTypes appType)
        {
            switch (args.DataType)
            {
                case ReaderDataEventArgs.DATA_TYPE_CARD:
                    return true;
                case ReaderDataEventArgs.DATA_TYPE_FINGERPRINT:
                    fingerprintsLock.EnterReadLock();
                    try
                    {
                        foreach (KeyValuePair<FingerprintTemplateFormats, IList<AppTypes>> keyValuePair in fingerprintTemplateFormats)
                        {
                            if (keyValuePair.Value.Contains(appType) && keyValuePair.Key == (FingerprintTemplateFormats)args.DataFormat)
                            {
                                return true;
                            }
                        }
                    }
                    finally
                    {
                        fingerprintsLock.ExitReadLock();
                    }
                    return args.DataFormat == 0;
            }
            return false;
        }

        /// <summary>
        /// Order matters: the event log and wsServer exist before anything uses them, the services
        /// exist before ReadersThread calls loginService, and devices and formats are loaded before
        /// the threads make their first pass. One WaitForClientNP call is enough, since each
        /// connection queues the next listener.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            eventLog = new ALVARIOEventLog();
            wsServer = new Comm.Server();
            
            licenseInfo = new LicenseInfo(true, null);

            remoteLicensingService = new RemoteLicensingService();
            // The handler given here starts remote license activation when the discovering service
            // raises it.
            remoteDiscoveringService = new RemoteDiscoveringService(
                (object o, EventArgs e) => { remoteLicensingService.StartActivation(); }
            );
            loginService = new LoginService();
            loginHistoryQueueService = new LoginHistoryQueueService();
            licenseWatcherService = new LicenseWatcherService();

            InitializeDevices();

            InitializeFingerprintTemplateFormats();

            WaitForClientNP();

            if (Reader.Shared.Communication.Config.ALLOW_REMOTE_WEB_SOCKET_CONNECTION)
            {
                WaitForClientWS();
            }

            StartPipeServersThread();

            StartSendPipeThread();

            StartReadersThread();

            externalDevicesWatcher.Start();

            eventLog?.LogEntry($"ALVARIO Reader Service started.", System.Diagnostics.EventLogEntryType.Information);
        }

        /// <summary>
        /// Stops in reverse: the readers thread ends before readers are disposed, so none is
        /// created again, and the pipe thread ends before the streams are disposed, so it does not
        /// probe a disposed stream. The web socket server's Stop is only queued here.
        /// </summary>
        protected override void OnStop()
        {
            StopReadersThread();

            DisposeReaders();

            StopSendPipeThread();

            StopPipeServersThread();

            DisposePipeServers();

            if (Reader.Shared.Communication.Config.ALLOW_REMOTE_WEB_SOCKET_CONNECTION)
            {
                StopWaitingForClientWS();
            }

            externalDevicesWatcher.Stop();

            remoteLicensingService.Dispose();
            remoteDiscoveringService.Dispose();
            loginService?.Dispose();
            loginHistoryQueueService?.Dispose();
            licenseWatcherService?.Dispose();

            licenseInfo.Dispose();

            eventLog?.LogEntry("ALVARIO Reader Service stopped.", System.Diagnostics.EventLogEntryType.Information);
            eventLog?.Dispose();

            wsServer.Dispose();

            externalDevicesWatcher.Dispose();
        }

        /// <summary>
        /// The cast maps SessionSwitchReason to SessionChangeReason by numeric value.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            loginService?.OnSessionChange((SessionChangeReason)e.Reason);
        }

        /// <summary>
        /// Called by the host because CanHandleSessionChangeEvent is set in the constructor; the
        /// base call runs first.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);

            loginService?.OnSessionChange(changeDescription.Reason);
        }

        /// <summary>
        /// Releases the components container created in InitializeComponent when disposing
        /// explicitly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Sets the name that identifies the service to the host.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = "ALVARIO Reader Service";
        }
    }
}
