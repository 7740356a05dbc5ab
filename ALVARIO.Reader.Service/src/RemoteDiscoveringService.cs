using ALVARIO.Server.Shared;
using System;

namespace ALVARIO.Reader.Service
{
    /// <summary>
    /// Looks for an ALVARIO Server on the local network once, at start. A server that answers
    /// ("ALVARIO.Server|host:port") becomes the storage server unless one is configured already, and
    /// the callback is told that a server was found; no answer within the discovery timeout ends
    /// the search quietly.
    /// </summary>
    class RemoteDiscoveringService : IDisposable
    {
        private readonly EventHandler serverFound;
        private readonly DiscoveryClient discoveryClient;

        public RemoteDiscoveringService(EventHandler serverFound)
        {
            this.serverFound = serverFound;
            this.discoveryClient = new DiscoveryClient(DiscoveryClient_Response);
        }

        private void DiscoveryClient_Response(string datagram)
        {
            // null: the search timed out
            if (string.IsNullOrEmpty(datagram))
                return;

            string[] address = datagram.Substring(datagram.IndexOf('|') + 1).Split(':');
            if (address.Length != 2)
                return;

            var serverConfig = new ServerConfig();
            if (string.IsNullOrEmpty(serverConfig.GetStorageHost()))
            {
                serverConfig.SetStorageHost(address[0]);
                serverConfig.SetStoragePort(address[1]);
            }

            this.serverFound?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            this.discoveryClient.Dispose();
        }
    }
}
