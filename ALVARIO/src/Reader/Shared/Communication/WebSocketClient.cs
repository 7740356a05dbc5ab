using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ALVARIO.Reader.Shared.Communication
{
    internal class WebSocketClient
    {
        /// <summary>
        /// Cancellation token for socket loops.
        /// </summary>
        private CancellationTokenSource SocketLoopTokenSource = null;

        /// <summary>
        /// Cancellatation token for client loop
        /// </summary>
        private CancellationTokenSource ClientLoopTokenSource = null;

        /// <summary>
        /// Cancellation token for broadcast loop
        /// </summary>
        private CancellationTokenSource BroadcastLoopTokenSource = null;

        /// <summary>
        /// Thread-safe FIFO for broadcasting requests.
        /// </summary>
        private BlockingCollection<string> BroadcastQueue { get; } = new BlockingCollection<string>();

        /// <summary>
        /// Socket instance.
        /// </summary>
        private ClientWebSocket socket = new ClientWebSocket();

        /// <summary>
        /// On Client connected.
        /// </summary>
        public EventHandler OnClientConnected;

        /// <summary>
        /// On Client disconnected.
        /// </summary>
        public EventHandler OnClientDisconnect;

        /// <summary>
        /// Process server request.
        /// </summary>
        public delegate Task ProcessServerRequestCallback(byte[] data);

        /// <summary>
        /// Process server request method.
        /// </summary>
        public ProcessServerRequestCallback ProcessServerRequest;


        /// <summary>
        /// Create new instance.
        /// </summary>
        public WebSocketClient()
        {
        }

        /// <summary>
        /// Initiate connect attempt
        /// </summary>
        /// <param name="url"></param>
        public void Connect(string url)
        {
            SocketLoopTokenSource = new CancellationTokenSource();
            ClientLoopTokenSource = new CancellationTokenSource();
            BroadcastLoopTokenSource = new CancellationTokenSource();

            Task.Run(() => ClientProcessingLoopAsync(url).ConfigureAwait(false));
        }

        /// <summary>
        /// Disconnect from server.
        /// </summary>
        public void Disconnect()
        {
            Task.Run(() =>
           {
               if (socket.State == WebSocketState.Open)
               {
                   try
                   {
                       socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Normal Closure", CancellationToken.None).ConfigureAwait(false);
                   }
                   catch { }
               }

               SocketLoopTokenSource?.Cancel();
               ClientLoopTokenSource?.Cancel();
               BroadcastLoopTokenSource?.Cancel();
           });
        }

        /// <summary>
        /// Client processing loop.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private async Task ClientProcessingLoopAsync(string url)
        {
            var cancellationToken = ClientLoopTokenSource.Token;

            try
            {
                var uri = new Uri(url);
                while (!cancellationToken.IsCancellationRequested)
                {
                    if ((socket.State == WebSocketState.Closed) && !cancellationToken.IsCancellationRequested)
                    {
                        await Task.Delay(100, cancellationToken);
                    }

                    while ((socket.State != WebSocketState.None
                           && socket.State != WebSocketState.Closed
                           && socket.State != WebSocketState.Aborted)
                          && !cancellationToken.IsCancellationRequested)
                    {
                        await Task.Delay(100, cancellationToken);
                    }

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        if (socket.State != WebSocketState.None)
                        {
                            socket.Dispose();
                            socket = new ClientWebSocket();
                            // The lost connection's broadcast loop ends; the new socket loop starts one.
                            BroadcastLoopTokenSource.Cancel();
                            BroadcastLoopTokenSource = new CancellationTokenSource();
                        }
                        await socket.ConnectAsync(new Uri(url), cancellationToken);
                        if (socket.State == WebSocketState.Open)
                        {
                            Task.Run(() => SocketLoopAsync().ConfigureAwait(false));
                        }
                    }

                    if ((socket.State == WebSocketState.Open) && !cancellationToken.IsCancellationRequested)
                    {
                        OnClientConnected?.Invoke(null, EventArgs.Empty);
                    }

                    while ((socket.State == WebSocketState.Open) && !cancellationToken.IsCancellationRequested)
                    {
                        await Task.Delay(100, cancellationToken);
                    }
                    OnClientDisconnect?.Invoke(null, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Debugger.Log(1, "ALVARIO", $"Client Error:{ex.Message}{Environment.NewLine}");
                OnClientDisconnect?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Merges two arrays and returns the response.
        /// </summary>
        /// <param name="array1"></param>
        /// <param name="array2"></param>
        /// <returns></returns>
        private static byte[] MergeArrays(byte[] array1, byte[] array2)
        {
            byte[] mergedArray = new byte[array1.Length + array2.Length];
            Array.Copy(array1, 0, mergedArray, 0, array1.Length);
            Array.Copy(array2, 0, mergedArray, array1.Length, array2.Length);
            return mergedArray;
        }

        /// <summary>
        /// Main socket loop, async.
        /// </summary>
        /// <returns></returns>
        private async Task SocketLoopAsync()
        {
            Task.Run(() => BroadcastLoopAsync().ConfigureAwait(false)); // start broadcast loop
            var loopToken = SocketLoopTokenSource.Token;
            var buffer = ClientWebSocket.CreateServerBuffer(Consts.SOCKET_BUFFER_SIZE);
            var resultData = new byte[] { }; // received data

            while (socket.State != WebSocketState.Closed &&
                   socket.State != WebSocketState.Aborted &&
                   !loopToken.IsCancellationRequested)
            {
                var result = await socket.ReceiveAsync(buffer, loopToken);
                if (loopToken.IsCancellationRequested)
                {
                    break;
                }
                else if ((socket.State == WebSocketState.CloseReceived)
                      && (result.MessageType == WebSocketMessageType.Close))
                {
                    BroadcastLoopTokenSource.Cancel(); // stop broadcast loop
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Acknowledge Close frame", CancellationToken.None);
                    break;
                }
                else if (socket.State == WebSocketState.Open)
                {
                    byte[] data = new byte[result.Count];
                    Array.Copy(buffer.Array, data, result.Count);
                    resultData = MergeArrays(resultData, data);

                    // end of message, calls back
                    if (result.EndOfMessage)
                    {
                        if (ProcessServerRequest != null)
                        {
                            Debugger.Log(1, "ALVARIO", $"Client Received:{resultData.Length}{Environment.NewLine}");
                            await ProcessServerRequest.Invoke(resultData);
                        }
                        resultData = new byte[] { };
                    }

                }
            }

        }

        /// <summary>
        /// Sends the message to the server.
        /// </summary>
        /// <param name="message"></param>
        public void Broadcast(string message)
        {
            if (message == null)
            {
                Debugger.Log(1, "ALVARIO", $"Client Sent: NULL!{Environment.NewLine}");
                return;
            }

            Debugger.Log(1, "ALVARIO", $"Client Sent:{Encoding.UTF8.GetBytes(message).Length}{Environment.NewLine}");

            BroadcastQueue.Add(message);

        }

        /// <summary>
        /// Main broadcast loop.
        /// </summary>
        /// <returns></returns>
        private async Task BroadcastLoopAsync()
        {
            var cancellationToken = BroadcastLoopTokenSource.Token;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(Consts.BROADCAST_TRANSMIT_INTERVAL_MS, cancellationToken);
                    if (!cancellationToken.IsCancellationRequested &&
                        socket.State == WebSocketState.Open)
                    {
                        if (BroadcastQueue.TryTake(out string message))
                        {
                            var arr = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
                            await socket.SendAsync(arr, WebSocketMessageType.Text, true, CancellationToken.None);
                        }
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception)
                {
                }
            }
        }

    }

}
