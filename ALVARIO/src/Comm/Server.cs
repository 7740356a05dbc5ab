using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ALVARIO.Comm.Enums;
using ALVARIO.Comm.Helpers;
using ALVARIO.Comm.Packets;



namespace ALVARIO.Comm
{
    class Server : IDisposable
    {
        public delegate void StartedCallback();

        public delegate void StopedCallback();

        public delegate void ErrorCallback(string error);

        public delegate void ClientConnectedCallback(Guid clientUid);

        public delegate void ClientDisconnectedCallback(Guid clientUid);

        public delegate void ClientMessageCallback(Guid clientUid, string message);

        public delegate void ClientErrorCallback(Guid clientUid, string error);

        public StartedCallback Started = null;
        public StopedCallback Stopped = null;
        public ErrorCallback Error = null;
        public ClientConnectedCallback ClientConnected = null;
        public ClientDisconnectedCallback ClientDisconnected = null;
        public ClientMessageCallback ClientMessage = null;
        public ClientErrorCallback ClientError = null;

        private TcpListener listener;

        private readonly System.Security.Cryptography.RSACryptoServiceProvider RsaProvider;

        private readonly string RsaKey;

        private Dictionary<Guid, ServerClient> Clients = new Dictionary<Guid, ServerClient>();

        private ReaderWriterLockSlim ClientsLock = new ReaderWriterLockSlim();

        public Server()
        {
            RsaProvider = new System.Security.Cryptography.RSACryptoServiceProvider();
            RsaKey = RsaProvider.ToXmlString(false);
        }

        public Server(
            StartedCallback onStarted,
            StopedCallback onStopped,
            ErrorCallback onError,
            ClientConnectedCallback onClientConnected,
            ClientDisconnectedCallback onClientDisconnected,
            ClientMessageCallback onClientMessage,
            ClientErrorCallback onClientError)
        {
            RsaProvider = new System.Security.Cryptography.RSACryptoServiceProvider();
            RsaKey = RsaProvider.ToXmlString(false);
            Started = onStarted;
            Stopped = onStopped;
            Error = onError;
            ClientConnected = onClientConnected;
            ClientDisconnected = onClientDisconnected;
            ClientMessage = onClientMessage;
            ClientError = onClientError;
        }

        public void Start(IPAddress ip, int port)
        {
            // Log
            Log.Info($"SERVER STARTING");

            try
            {
                // Create new listener
                listener = new TcpListener(ip, port);

                // Start listener
                listener.Start();

                // Log
                Log.Info($"SERVER STARTED");

                // Callback
                Started?.Invoke();

                // Start client queue
                WaitForClient();
            }
            catch (Exception e)
            {
                // Log
                Log.Info($"SERVER ERROR");

                // Callback
                Error?.Invoke(e.Message);
            }
        }

        private void WaitForClient()
        {
            Task.Run(() =>
            {
                var client = Task.Run(async () => await listener.AcceptTcpClientAsync()).Result;
                AcceptClient(client);
            });
        }

        private void AcceptClient(TcpClient client)
        {
            try
            {
                if (listener != null && listener.Server != null && listener.Server.IsBound)
                {
                    // Wait for new client
                    WaitForClient();

                    ClientsLock.EnterUpgradeableReadLock();

                    try
                    {
                        // Generate new uid
                        var uid = Guid.NewGuid();
                        while (Clients.ContainsKey(uid))
                        {
                            uid = Guid.NewGuid();
                        }

                        // Create new client
                        var serverClient = new ServerClient(uid, client, RsaProvider, RsaKey, OnClientConnected, OnClientDisconnected, OnClientMessage, OnClientError);

                        ClientsLock.EnterWriteLock();
                        try
                        {
                            Clients.Add(uid, serverClient);
                        }
                        finally
                        {
                            ClientsLock.ExitWriteLock();
                        }
                    }
                    finally
                    {
                        ClientsLock.ExitUpgradeableReadLock();
                    }
                }
            }
            catch (Exception e)
            {
                // Log
                Log.Exception(e);
            }
        }

        private void OnClientConnected(Guid clientUid)
        {
            ClientConnected?.Invoke(clientUid);
        }

        private void OnClientDisconnected(Guid clientUid)
        {
            // Remove client
            ClientsLock.EnterWriteLock();
            try
            {
                if (Clients.ContainsKey(clientUid))
                {
                    Clients[clientUid] = null;
                    Clients.Remove(clientUid);
                }
            }
            finally
            {
                ClientsLock.ExitWriteLock();
            }

            // Callback
            ClientDisconnected?.Invoke(clientUid);
        }

        private void OnClientMessage(Guid clientUid, string message)
        {
            ClientMessage?.Invoke(clientUid, message);
        }

        private void OnClientError(Guid clientUid, string error)
        {
            ClientError?.Invoke(clientUid, error);
        }

        public void Stop()
        {
            // Dispose everything
            Dispose();
        }

        public void Send(Guid clientUid, string message)
        {
            ClientsLock.EnterReadLock();
            try
            {
                // Broadcast
                ServerClient serverClient;
                if (Clients.TryGetValue(clientUid, out serverClient))
                {
                    serverClient.Broadcast(message);
                }
            }
            finally
            {
                ClientsLock.ExitReadLock();
            }
        }

        public void Send(string message)
        {
            ClientsLock.EnterReadLock();
            try
            {
                // Broadcast all
                foreach (var client in Clients)
                {
                    client.Value.Broadcast(message);
                }
            }
            finally
            {
                ClientsLock.ExitReadLock();
            }
        }

        public void Disconnect(Guid clientUid)
        {
            ServerClient serverClient = null;

            ClientsLock.EnterReadLock();
            try
            {
                Clients.TryGetValue(clientUid, out serverClient);
            }
            finally
            {
                ClientsLock.ExitReadLock();
            }

            try
            {
                // Dispose client
                serverClient?.Disconnect();
            }
            catch { }
        }

        public void Disconnect()
        {
            var clients = new List<ServerClient>();

            ClientsLock.EnterReadLock();
            try
            {
                foreach (var client in Clients)
                {
                    clients.Add(client.Value);
                }
            }
            finally
            {
                ClientsLock.ExitReadLock();
            }

            try
            {
                foreach (var client in clients)
                {
                    // Dispose client
                    client.Disconnect();
                }
            }
            catch { }
        }

        public void Dispose()
        {
            Disconnect();

            // Stop listener
            if (listener != null)
            {
                // Log
                Log.Info($"SERVER STOPPING");

                // Stop listener
                listener.Stop();

                // Dispose listener
                listener = null;

                // Log
                Log.Info($"SERVER STOPPED");

                // Callback
                Stopped?.Invoke();
            }
        }
    }
}
