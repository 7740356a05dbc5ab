using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using CommClient = ALVARIO.Comm.Client;
using CommServer = ALVARIO.Comm.Server;

namespace ALVARIO.Tests.Core
{
    /// <summary>
    /// The encrypted TCP transport (ALVARIO.Comm) on 127.0.0.1, and the remote reader client that the programs build
    /// on it, against a server that answers the way the reader service does.
    /// </summary>
    public class CommTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>More than two message packets (32768 encrypted characters each), with text beyond ASCII.</summary>
        static string LongMessage(string who) =>
            string.Concat(Enumerable.Range(0, 6000).Select(i => $"{who}-{i}-žluťoučký|"));

        [Fact]
        public void ClientAndServerExchangeLongMessagesBothWaysAndSeeTheDisconnect()
        {
            var connected = new BlockingCollection<Guid>();
            var disconnected = new BlockingCollection<Guid>();
            var atServer = new BlockingCollection<string>();
            var atClient = new BlockingCollection<string>();
            var clientConnected = new ManualResetEventSlim();
            var clientDisconnected = new ManualResetEventSlim();

            var port = FreePort();
            using (var server = new CommServer(null, null, null, uid => connected.Add(uid), uid => disconnected.Add(uid), (uid, m) => atServer.Add(m), null))
            using (var client = new CommClient(() => clientConnected.Set(), () => clientDisconnected.Set(), m => atClient.Add(m), null))
            {
                server.Start(IPAddress.Loopback, port);
                client.Connect("127.0.0.1", port);

                // Handshake and key exchange done on both ends.
                Assert.True(connected.TryTake(out var uid, Wait), "server saw no client");
                Assert.True(clientConnected.Wait(Wait), "client did not connect");
                Assert.True(client.IsConnected());

                var up = LongMessage("up");
                client.Broadcast(up);
                Assert.True(atServer.TryTake(out var received, Wait), "server got no message");
                Assert.Equal(up, received);

                var down = LongMessage("down");
                server.Send(uid, down);
                Assert.True(atClient.TryTake(out received, Wait), "client got no message");
                Assert.Equal(down, received);

                client.Disconnect();
                Assert.True(clientDisconnected.IsSet);
                Assert.False(client.IsConnected());
                Assert.True(disconnected.TryTake(out var gone, Wait), "server did not see the disconnect");
                Assert.Equal(uid, gone);
            }
        }

        [Fact]
        public void RemoteReaderClientCommandAndItsResponseSurviveTheWire()
        {
            var requests = new BlockingCollection<ServiceRequest>();
            CommServer server = null;
            server = new CommServer(null, null, null, null, null, (uid, message) =>
            {
                // What the reader service does with a client's message: unwrap the request, answer a command.
                var request = new ServiceRequest(message);
                requests.Add(request);
                if (request.RequestType == ServiceRequestTypes.Command)
                {
                    var command = new ServiceCommandRequest(request.Data);
                    var answer = new CommandGetFingerprintTemplateFormatResponse(FingerprintTemplateFormats.PKCOMPV2);
                    var response = new ServiceResponse(ServiceResponseTypes.Response, new ServiceCommandResponse(command, answer.SerializeAsByteArray()).SerializeAsByteArray());
                    server.Send(uid, response.SerializeAsBase64());
                }
            }, null);

            var port = FreePort();
            server.Start(IPAddress.Loopback, port);
            var client = ALVARIOReaderClientFactory.Instance(AppTypes.DeviceServer, ClientTypes.Authorization, ReaderTypes.FingerprintReaders, "127.0.0.1:" + port);
            try
            {
                Assert.IsType<ALVARIOReaderClientWS>(client);
                var replies = new BlockingCollection<byte[]>();
                client.SendCommand(Commands.GetFingerprintTemplateFormat, new CommandGetFingerprintTemplateFormatRequest().SerializeAsByteArray(), replies.Add);

                Assert.True(replies.TryTake(out var reply, Wait), "no reply reached the callback");
                var format = new CommandGetFingerprintTemplateFormatResponse(reply);
                Assert.Equal(ResponseStatus.Success, format.Status);
                Assert.Equal(FingerprintTemplateFormats.PKCOMPV2, format.TemplateFormat);

                // The client also introduced itself (each message goes out on its own task, so in any order).
                Assert.True(SpinWait.SpinUntil(() => requests.Any(r => r.RequestType == ServiceRequestTypes.Connect), Wait), "no connect request");
                var connect = new ServiceConnectRequest(requests.Single(r => r.RequestType == ServiceRequestTypes.Connect).Data);
                Assert.Equal(AppTypes.DeviceServer, connect.AppType);
                Assert.Equal(ClientTypes.Authorization, connect.ClientType);
                Assert.Equal(ReaderTypes.FingerprintReaders, connect.ReaderType);

                var commands = requests.Where(r => r.RequestType == ServiceRequestTypes.Command).Select(r => new ServiceCommandRequest(r.Data)).ToList();
                Assert.Contains(commands, c => c.Command == Commands.GetFingerprintTemplateFormat && c.AppType == AppTypes.DeviceServer);
            }
            finally
            {
                client.Dispose();
                server.Dispose();
            }
        }
    }
}
