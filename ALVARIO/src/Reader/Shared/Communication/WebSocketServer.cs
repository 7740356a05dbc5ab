using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ALVARIO.Reader.Shared.Communication
{
    /// <summary>
    /// WebSocket server over HttpListener, the counterpart of WebSocketClient: one receive loop
    /// and one broadcast loop per client.
    /// </summary>
    internal static class WebSocketServer
    {
        private static HttpListener Listener;

        private static CancellationTokenSource SocketLoopTokenSource;

        private static ConcurrentDictionary<Guid, ConnectedClient> Clients = new ConcurrentDictionary<Guid, ConnectedClient>();

        public delegate Task ProcessClientRequestCallback(Guid clientUid, byte[] data);

        /// <summary>
        /// Called with each complete message received from a client.
        /// </summary>
        public static ProcessClientRequestCallback ProcessClientRequest;

        public static event EventHandler<ConnectedClientEventArgs> OnClientConnected;

        public static event EventHandler<ConnectedClientEventArgs> OnClientDisconnect;

        public static void Start(string uriPrefix)
        {
            SocketLoopTokenSource = new CancellationTokenSource();
            Listener = new HttpListener();
            Listener.Prefixes.Add(uriPrefix);
            Listener.Start();
            Task.Run(() => ListenerLoopAsync(SocketLoopTokenSource.Token).ConfigureAwait(false));
        }

        public static async Task StopAsync()
        {
            SocketLoopTokenSource?.Cancel();
            foreach (var client in Clients.Values)
            {
                try
                {
                    var close = client.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Server stopping", CancellationToken.None);
                    await Task.WhenAny(close, Task.Delay(Consts.CLOSE_SOCKET_TIMEOUT_MS));
                }
                catch { }
            }
            Listener?.Stop();
            Listener = null;
        }

        /// <summary>
        /// Queues the message for the client; unknown clients are ignored.
        /// </summary>
        public static void Broadcast(string message, Guid clientUid)
        {
            if (message != null && Clients.TryGetValue(clientUid, out ConnectedClient client))
            {
                client.BroadcastQueue.Add(message);
            }
        }

        private static async Task ListenerLoopAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var context = await Listener.GetContextAsync();
                    if (!context.Request.IsWebSocketRequest)
                    {
                        context.Response.StatusCode = 400;
                        context.Response.Close();
                        continue;
                    }

                    var wsContext = await context.AcceptWebSocketAsync(null);
                    var client = new ConnectedClient(Guid.NewGuid(), wsContext.WebSocket);
                    Clients.TryAdd(client.ClientUid, client);
                    OnClientConnected?.Invoke(null, new ConnectedClientEventArgs(client));
                    _ = Task.Run(() => SocketLoopAsync(client, token));
                    _ = Task.Run(() => BroadcastLoopAsync(client, token));
                }
                catch (Exception)
                {
                    if (Listener == null || !Listener.IsListening)
                    {
                        break;
                    }
                }
            }
        }

        private static async Task SocketLoopAsync(ConnectedClient client, CancellationToken token)
        {
            var buffer = WebSocket.CreateServerBuffer(Consts.SOCKET_BUFFER_SIZE);
            var received = new System.IO.MemoryStream();
            try
            {
                while (client.Socket.State == WebSocketState.Open && !token.IsCancellationRequested)
                {
                    var result = await client.Socket.ReceiveAsync(buffer, token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await client.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Acknowledge Close frame", CancellationToken.None);
                        break;
                    }

                    received.Write(buffer.Array, buffer.Offset, result.Count);
                    if (result.EndOfMessage)
                    {
                        var data = received.ToArray();
                        received.SetLength(0);
                        if (ProcessClientRequest != null)
                        {
                            await ProcessClientRequest.Invoke(client.ClientUid, data);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            Clients.TryRemove(client.ClientUid, out _);
            client.Socket.Dispose();
            OnClientDisconnect?.Invoke(null, new ConnectedClientEventArgs(client));
        }

        private static async Task BroadcastLoopAsync(ConnectedClient client, CancellationToken token)
        {
            while (!token.IsCancellationRequested && client.Socket.State == WebSocketState.Open)
            {
                try
                {
                    await Task.Delay(Consts.BROADCAST_TRANSMIT_INTERVAL_MS, token);
                    if (client.BroadcastQueue.TryTake(out string message))
                    {
                        var data = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
                        await client.Socket.SendAsync(data, WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception) { }
            }
        }
    }
}
