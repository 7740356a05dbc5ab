/*
 * Finds a server on the local network by broadcasting a UDP datagram, then reports the first valid
 * reply, or null after a timeout, through a callback. Construction starts the search at once: it
 * binds the client port, arms a one-shot timeout timer, begins an asynchronous receive and sends
 * the broadcast. The timerTimeout field also serves as the "still waiting" flag. Both the timeout
 * and a valid reply dispose and clear it before invoking the callback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using ALVARIO.Log;

namespace ALVARIO.Server.Shared
{
    class DiscoveryClient : IDisposable
    {
        private readonly ALVARIOEventLog eventLog;

        private UdpClient client;
        private Timer timerTimeout;
        private readonly DiscoveryServiceCallback discoveryServiceCallback;
        
        public delegate void DiscoveryServiceCallback(string datagram);


        public DiscoveryClient(DiscoveryServiceCallback callback)
        {
            eventLog = new ALVARIOEventLog();
            discoveryServiceCallback = callback;
            this.Discover();
        }
        
        private void Discover()
        {
            if (this.client == null)
            {
                try
                {
                    // If the port cannot be bound, the error is logged and client stays null, but
                    // the timer below is still armed, so the callback still gets null after the
                    // timeout.
                    client = new UdpClient(Configuration.DISCOVERY_SERVICE_PORT_CLIENT) { EnableBroadcast = true };
                }
                catch(Exception exception)
                {
                    eventLog?.LogEntry("ALVARIO Discovery Service (Client) exception: " + exception.Message, System.Diagnostics.EventLogEntryType.Error);
                }
            }

            timerTimeout?.Dispose();
            // A period of -1 is Timeout.Infinite, so the timer fires once.
            timerTimeout = new Timer(this.TimerTimeout_Ended, null, Configuration.DISCOVERY_SERVICE_TIMEOUT, -1);

            if (client != null)
            {
                try
                {
                    var anyEndPoint = new IPEndPoint(IPAddress.Any, 0);

                    client.BeginReceive(this.AcceptResponse, anyEndPoint);

                    var datagram = Encoding.UTF8.GetBytes(Configuration.DISCOVERY_SERVICE_DATAGRAM_CLIENT);
                    var broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, Configuration.DISCOVERY_SERVICE_PORT_SERVER);
                    client.BeginSend(datagram, datagram.Length, broadcastEndPoint, null, null);
                }
                catch(Exception) {}
            }
        }

        private void TimerTimeout_Ended(object state)
        {
            timerTimeout?.Dispose();
            timerTimeout = null;
            this.discoveryServiceCallback?.Invoke(null);
        }

        private void AcceptResponse(IAsyncResult result)
        {
            if (timerTimeout != null)
            {
                try
                {
                    var ip = (IPEndPoint)result.AsyncState;
                    var responseDatagram = client.EndReceive(result, ref ip);

                    var responseString = Encoding.UTF8.GetString(responseDatagram);
                    if (responseString.IndexOf(Configuration.DISCOVERY_SERVICE_DATAGRAM_SERVER, StringComparison.Ordinal) == 0) // it must starts with this datagram
                    {
                        // replace 'Any ip address' with one from response
                        responseString = responseString.Replace(IPAddress.Any.MapToIPv4().ToString(), ip.Address.MapToIPv4().ToString());

                        timerTimeout?.Dispose();
                        timerTimeout = null;

                        this.discoveryServiceCallback?.Invoke(responseString);
                    }
                }
                catch (Exception) {}
            }
        }

        public void Dispose()
        {
            // A search still waiting at disposal reports null to the callback before the socket is
            // closed.
            if (timerTimeout != null)
                this.TimerTimeout_Ended(null);
            try
            {
                client.Dispose();
            }
            catch (Exception)
            {
            }
            eventLog.Dispose();
        }
    }
}
