/*
 * Sends requests to the server over a reconnecting Client and pairs each reply with its caller by
 * a Guid. A caller registers a Guid with CreateResponse, stamps it on a ServerRequest and
 * broadcasts it. It then polls GetResponse every 50 ms until OnClientMessage stores the reply
 * bytes under that Guid or the timeout passes, and RemoveResponse then drops the entry. The
 * responses table is the state shared between callers and the message callback, and it is guarded
 * by a reader-writer lock. Dispose cancels the token that the wait loops check.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ALVARIO.Comm;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Resources;
using ALVARIO.Server.Shared.Responses;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.Server.Shared
{
    internal class ServerComm : IDisposable
    {
        private Client client;
        /// <summary>
        /// Maps each pending request Uid to its reply bytes. The value stays null from
        /// CreateResponse until OnClientMessage fills it, and only keys present here accept
        /// replies.
        /// </summary>
        private Dictionary<Guid, byte[]> responses = new Dictionary<Guid, byte[]>();
        /// <summary>
        /// Guards responses, which both polling callers and the message callback touch.
        /// </summary>
        private ReaderWriterLockSlim responsesLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Cancelled only in Dispose; each wait loop checks it, so pending requests stop early.
        /// </summary>
        private CancellationTokenSource TaskLoopTokenSource;
        /// <summary>
        /// Default wait in milliseconds, counted once from the start of a request and shared by the
        /// connection wait and the reply wait.
        /// </summary>
        private const int TASK_TIMEOUT_DELAY = 5000;
        /// <summary>
        /// Sleep between polls; with the 5000 ms default a request polls roughly 100 times at most.
        /// </summary>
        private const int TASK_WAIT_DELAY = 50;

        /// <summary>
        /// Kept for PingServer, which opens its own TCP connection to the same endpoint.
        /// </summary>
        private string serverHost;
        private int serverPort;

        /// <summary>
        /// Takes the endpoint from the registry through ServerConfig. A port value that is missing
        /// or not an integer, such as null or "abc", falls back to
        /// Configuration.DEFAULT_SERVER_PORT, while "8080" gives 8080.
        /// </summary>
        public ServerComm()
        {
            ServerConfig serverConfig = new ServerConfig();
            string serverHost = serverConfig.GetStorageHost();
            string portStr = serverConfig.GetStoragePort();

            int serverPort = Configuration.DEFAULT_SERVER_PORT;
            int parsedPort;
            if(int.TryParse(portStr, out parsedPort))
            {
                serverPort = parsedPort;
            }

            Init(serverHost, serverPort);
        }

        public ServerComm(string host, int port)
        {
            Init(host, port);
        }

        /// <summary>
        /// Creates the cancellation source before connecting, and attaches the message handler
        /// before Connect so that the handler is in place before any traffic can arrive.
        /// </summary>
        private void Init(string host, int port)
        {
            this.TaskLoopTokenSource = new CancellationTokenSource();
            this.serverHost = host;
            this.serverPort = port;

            this.client = new Client();
            this.client.AutoReconnect = true;
            this.client.Message = OnClientMessage;

            // Connect to server
            this.client.Connect(host, port);
        }

        /// <summary>
        /// Parses each incoming string as a ServerResponse and stores its Data under the matching
        /// Uid. A message that fails to parse is ignored, so the caller that sent the request waits
        /// out its timeout.
        /// </summary>
        private void OnClientMessage(string message)
        {
            try
            {
                ServerResponse response = new ServerResponse(message);
                responsesLock.EnterWriteLock();
                try
                {
                    // Assigning only to existing keys drops replies for unknown Uids and keeps a
                    // late reply from re-adding an entry that RemoveResponse already cleared.
                    if (responses.ContainsKey(response.Uid))
                    {
                        responses[response.Uid] = response.Data;
                    }
                }
                finally
                {
                    responsesLock.ExitWriteLock();
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the raw reply bytes, or null if the client never connects, no reply arrives
        /// within timeout milliseconds, or Dispose cancels the wait. The request's Uid is
        /// overwritten with a newly registered one, and the entry is removed on every path so
        /// abandoned requests do not pile up.
        /// </summary>
        public byte[] BroadcastServerRequest(ServerRequest serverRequest, int timeout = TASK_TIMEOUT_DELAY)
        {
            // long-lived asynchronous request
            Guid requestUniqueId = this.CreateResponse();

            serverRequest.Uid = requestUniqueId;
            // Both loops measure from this one start time: with timeout 5000 and a connection that
            // takes 3000 ms, about 2000 ms remain for the reply.
            DateTime timeoutTime = DateTime.UtcNow;

            // Wait for connection
            while (!this.TaskLoopTokenSource.IsCancellationRequested)
            {
                // if connected
                if(this.client.IsConnected())
                {
                    break;
                }

                // if timeout
                if(timeoutTime.AddMilliseconds(timeout) <= DateTime.UtcNow)
                {
                    break;
                }

                Thread.Sleep(TASK_WAIT_DELAY);
            }

            byte[] serverData = null;
            // Checked again because the loop above also exits on timeout or cancellation without a
            // connection, in which case nothing is sent.
            if (this.client.IsConnected())
            {
                this.client.Broadcast(serverRequest.SerializeAsBase64());

                // Wait for response
                while (!this.TaskLoopTokenSource.IsCancellationRequested)
                {
                    // Read server response
                    serverData = this.GetResponse(requestUniqueId);
                    // GetResponse gives null both for a missing entry and for one not yet filled,
                    // so polling continues until non-null bytes arrive.
                    if (serverData != null)
                    {
                        break;
                    }

                    // if timeout
                    if (timeoutTime.AddMilliseconds(timeout) <= DateTime.UtcNow)
                    {
                        break;
                    }

                    Thread.Sleep(TASK_WAIT_DELAY);
                }
            }

            // clean up our request
            this.RemoveResponse(requestUniqueId);

            return serverData;
        }

        /// <summary>
        /// Opens a separate, short-lived TcpClient to the same host and port and sends nothing. It
        /// returns true only if the connect finishes before Configuration.SERVER_PING_TIMEOUT with
        /// the socket connected; losing the race, or any exception, gives false.
        /// </summary>
        public async Task<bool> PingServer()
        {
            try
            {
                using (var tcpClient = new System.Net.Sockets.TcpClient())
                {
                    var connectTask = tcpClient.ConnectAsync(this.serverHost, this.serverPort);
                    var delayTask = Task.Delay(Configuration.SERVER_PING_TIMEOUT); // Timeout after 2 seconds

                    var firstCompleted = await Task.WhenAny(connectTask, delayTask);
                    // The connect task can also finish first by failing, which is why Connected is
                    // checked as well.
                    if (firstCompleted == connectTask && tcpClient.Connected)
                    {
                        return true;
                    }
                }
            }
            catch {}

            return false;
        }

        /// <summary>
        /// Registers a new Guid with a null value so that OnClientMessage will accept a reply for
        /// it. The upgradeable read lock lets the collision check and the insert happen with no
        /// other writer in between, since only one thread may hold that mode at a time.
        /// </summary>
        public Guid CreateResponse()
        {
            Guid newGuid = Guid.NewGuid();

            responsesLock.EnterUpgradeableReadLock();
            try
            {
                while (responses.ContainsKey(newGuid))
                {
                    newGuid = Guid.NewGuid();
                }

                responsesLock.EnterWriteLock();
                try
                {
                    responses.Add(newGuid, null);
                }
                finally
                {
                    responsesLock.ExitWriteLock();
                }
            }
            finally
            {
                responsesLock.ExitUpgradeableReadLock();
            }

            return newGuid;
        }

        /// <summary>
        /// Returns null both when the Uid is unknown and when its reply has not arrived yet. The
        /// read lock lets several waiting callers poll at once.
        /// </summary>
        private byte[] GetResponse(Guid uid)
        {
            responsesLock.EnterReadLock();
            try
            {
                byte[] result;
                if(responses.TryGetValue(uid, out result))
                {
                    return result;
                }
            }
            finally
            {
                responsesLock.ExitReadLock();
            }

            return null;
        }

        /// <summary>
        /// Dropping the entry makes OnClientMessage discard any later reply for this Uid.
        /// </summary>
        private void RemoveResponse(Guid uid)
        {
            responsesLock.EnterWriteLock();
            try
            {
                if(responses.ContainsKey(uid))
                {
                    responses.Remove(uid);
                }
            }
            finally
            {
                responsesLock.ExitWriteLock();
            }

            return;
        }

        /// <summary>
        /// Checks reachability with PingServer first and, if that fails, returns SERVER_ERROR_PING
        /// without sending anything. Otherwise it runs the same register, connect-wait, broadcast
        /// and poll sequence as BroadcastServerRequest on a pool thread with the fixed 5000 ms
        /// timeout, then deserializes the bytes into a ResponseHello and maps them. Error results
        /// leave Success at its default of false.
        /// </summary>
        public async Task<ResultHello> HelloAsync()
        {
            // Check if server is reachable on the network (WAN)
            if(!await this.PingServer())
            {
                // Server can't be reached
                return new ResultHello
                {
                    Error = Errors.ServerError,
                    ErrorCode = Enums.ServerErrorCodes.SERVER_ERROR_PING,
                };
            }

            return await Task.Run(() =>
            {
                // long-lived asynchronous request
                RequestHello request = new RequestHello();
                
                Guid requestUniqueId = this.CreateResponse();
                
                ServerRequest serverRequest = new ServerRequest();
                serverRequest.Uid = requestUniqueId;
                serverRequest.RequestType = Enums.ServerRequestTypes.Hello;
                // The hello payload travels as the inner Data bytes, while the envelope itself is
                // broadcast in its Base64 form.
                serverRequest.Data = request.SerializeAsByteArray();
                
                DateTime timeoutTime = DateTime.UtcNow;

                // Wait for connection
                while (!this.TaskLoopTokenSource.IsCancellationRequested)
                {
                    // if connected
                    if (this.client.IsConnected())
                    {
                        break;
                    }

                    // if timeout
                    if (timeoutTime.AddMilliseconds(TASK_TIMEOUT_DELAY) <= DateTime.UtcNow)
                    {
                        break;
                    }

                    Thread.Sleep(TASK_WAIT_DELAY);
                }

                byte[] serverData = null;
                if (this.client.IsConnected())
                {
                    this.client.Broadcast(serverRequest.SerializeAsBase64());

                    // Wait for response
                    while (!this.TaskLoopTokenSource.IsCancellationRequested)
                    {
                        // Read server response
                        serverData = this.GetResponse(requestUniqueId);
                        if (serverData != null)
                        {
                            break;
                        }

                        // if timeout
                        if (timeoutTime.AddMilliseconds(TASK_TIMEOUT_DELAY) <= DateTime.UtcNow)
                        {
                            break;
                        }

                        Thread.Sleep(TASK_WAIT_DELAY);
                    }
                }

                // clean up our request
                this.RemoveResponse(requestUniqueId);

                // Null here covers no connection, timeout and cancellation alike, and all three
                // are reported as SERVER_ERROR_TIMEOUT.
                if (serverData == null)
                {
                    return new ResultHello
                    {
                        Error = Errors.ServerError,
                        ErrorCode = Enums.ServerErrorCodes.SERVER_ERROR_TIMEOUT,
                    };
                }

                ResponseHello response = new ResponseHello(serverData);
                return response.Map();
            });
        }

        /// <summary>
        /// Cancels first so that any caller still polling leaves its loop. It then detaches the
        /// handler and disposes the client, and finally empties the table under the write lock.
        /// </summary>
        public void Dispose()
        {
            TaskLoopTokenSource.Cancel();

            client.Message = null;
            client.Dispose();

            responsesLock.EnterWriteLock();
            try
            {
                responses.Clear();
            }
            finally
            {
                responsesLock.ExitWriteLock();
            }
        }
    }
}
