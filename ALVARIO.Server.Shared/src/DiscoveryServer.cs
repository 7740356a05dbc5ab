/*
 * Answers client discovery broadcasts with this server's port, listening on the server discovery
 * port through a chain of asynchronous receives. Start binds the socket and posts the first
 * receive. Each completed receive posts the next one before handling its datagram, so the chain
 * runs until Stop cancels the token and disposes the socket. Replies go back to the endpoint the
 * request came from.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ALVARIO.Log;

namespace ALVARIO.Server.Shared
{
    class DiscoveryServer : IDisposable
    {
        private CancellationTokenSource LoopTokenSource { get; set; } = new CancellationTokenSource();

        private readonly ALVARIOEventLog eventLog;

        private readonly ServerSetting setting;

        private UdpClient server;


        public DiscoveryServer()
        {
            eventLog = new ALVARIOEventLog();
            setting = new ServerSetting();
        }

        public void Start()
        {
            try
            {
                server = new UdpClient(Configuration.DISCOVERY_SERVICE_PORT_SERVER);
                this.WaitForClient();
            }
            catch(Exception exception)
            {
                eventLog?.LogEntry("ALVARIO Discovery Service (Server) exception: " + exception.Message, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void WaitForClient()
        {
            var token = LoopTokenSource.Token;
            var RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            if (!token.IsCancellationRequested)
            {
                try
                {
                    server.BeginReceive(this.AcceptClient, RemoteIpEndPoint);
                }
                catch(Exception) {}
            }
        }

        private void AcceptClient(IAsyncResult result)
        {
            // Checked so that a receive completing after Stop does not post another one.
            if (!this.LoopTokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    var ip = (IPEndPoint)result.AsyncState;
                    byte[] clientDatagram;
                    try
                    {
                        clientDatagram = server.EndReceive(result, ref ip);
                    }
                    catch(SocketException)
                    {
                        this.WaitForClient(); // keep listening after a failed receive
                        return;
                    }

                    this.WaitForClient(); // wait for new comer responses

                    var clientString = Encoding.UTF8.GetString(clientDatagram);
                    if (clientString.IndexOf(Configuration.DISCOVERY_SERVICE_DATAGRAM_CLIENT, StringComparison.Ordinal) == 0) // it must starts with this datagram
                    {
                        var port = GetAlvarioServerPort();

                        var serverString = $"{Configuration.DISCOVERY_SERVICE_DATAGRAM_SERVER}|{IPAddress.Any.MapToIPv4()}:{port}";
                        var response = Encoding.UTF8.GetBytes(serverString);
                        server.BeginSend(response, response.Length, ip, null, null);
                    }
                }
                catch(Exception) {}
            }
        }

        private int GetAlvarioServerPort()
        {
            int port;
            // Falls back to DEFAULT_SERVER_PORT when the stored value is missing or not an
            // integer.
            return int.TryParse(setting.GetServerPort(), out port) ? port : Configuration.DEFAULT_SERVER_PORT;
        }


        public void Stop()
        {
            // Cancelled before the socket is disposed, so a receive that completes during disposal
            // sees the request and ends the chain.
            this.LoopTokenSource.Cancel();
            try
            {
                server.Dispose();
            }
            catch(Exception) {}
        }

        public void Dispose()
        {
            this.Stop();
            eventLog.Dispose();
        }
    }
}
