using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;

namespace ALVARIO.Reader.Shared.Communication
{
    /// <summary>
    /// One WebSocket connection accepted by WebSocketServer.
    /// </summary>
    internal class ConnectedClient
    {
        /// <summary>
        /// Unique client identification.
        /// </summary>
        public Guid ClientUid { get; private set; }

        /// <summary>
        /// Socket of this client.
        /// </summary>
        public WebSocket Socket { get; private set; }

        /// <summary>
        /// Thread-safe FIFO of messages waiting to be sent to this client.
        /// </summary>
        public BlockingCollection<string> BroadcastQueue { get; } = new BlockingCollection<string>();

        public ConnectedClient(Guid clientUid, WebSocket socket)
        {
            ClientUid = clientUid;
            Socket = socket;
        }
    }
}
