using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ALVARIO.Tests.Forms
{
    /// <summary>
    /// Answers the remote reader client (server name "127.0.0.1:port") on loopback the way the reader service does:
    /// each command is recorded and answered with what Answer returns for it; a reader's reply to sent data comes
    /// from Reader.
    /// </summary>
    internal sealed class FakeReaderService : IDisposable
    {
        readonly global::ALVARIO.Comm.Server server;
        public readonly string ServerName;
        public readonly BlockingCollection<ServiceCommandRequest> Commands = new BlockingCollection<ServiceCommandRequest>();

        /// <summary>What the reader answers to the text sent to it; null keeps the command unanswered.</summary>
        public Func<string, string> Reader = sent => null;

        /// <summary>The reply to a command; when it gives none for data sent to a reader, Reader answers.</summary>
        public Func<ServiceCommandRequest, byte[]> Answer = request => null;

        public FakeReaderService()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            global::ALVARIO.Comm.Server s = null;
            s = server = new global::ALVARIO.Comm.Server(null, null, null, null, null, (uid, message) =>
            {
                var request = new ServiceRequest(message);
                if (request.RequestType != ServiceRequestTypes.Command)
                    return;
                var command = new ServiceCommandRequest(request.Data);
                Commands.Add(command);
                var answer = Answer(command);
                if (answer == null && command.Command == ALVARIO.Reader.Shared.Enums.Commands.SendDataToReader)
                {
                    var sent = new CommandSendDataRequest(command.Data);
                    var reply = Reader(Encoding.ASCII.GetString(sent.Data));
                    answer = reply == null ? null : new CommandSendDataResponse(sent.DeviceID, sent.Data, Encoding.ASCII.GetBytes(reply)).SerializeAsByteArray();
                }
                if (answer != null)
                {
                    var response = new ServiceResponse(ServiceResponseTypes.Response, new ServiceCommandResponse(command, answer).SerializeAsByteArray());
                    s.Send(uid, response.SerializeAsBase64());
                }
            }, null);
            server.Start(IPAddress.Loopback, port);
            ServerName = "127.0.0.1:" + port;
        }

        /// <summary>The text of the next data sent to a reader, or null when none comes in time.</summary>
        public string NextSent(int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (Commands.TryTake(out var command, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (command.Command == ALVARIO.Reader.Shared.Enums.Commands.SendDataToReader)
                    return Encoding.ASCII.GetString(new CommandSendDataRequest(command.Data).Data);
            }
            return null;
        }

        public void Dispose() => server.Dispose();
    }
}
