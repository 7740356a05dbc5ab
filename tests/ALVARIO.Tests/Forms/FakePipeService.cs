using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace ALVARIO.Tests.Forms
{
    /// <summary>
    /// The reader service's named pipe on this machine (server "."), the way the local clients use it: a client that
    /// registers gets the next queued data and the pipe closes; commands are recorded and closed unanswered.
    /// </summary>
    internal sealed class FakePipeService : IDisposable
    {
        const string PipeName = "ALVARIOPipe";
        readonly Thread thread;
        volatile bool stopped;
        readonly BlockingCollection<DataEventArgs> data = new BlockingCollection<DataEventArgs>();
        public readonly BlockingCollection<ServiceRequest> Requests = new BlockingCollection<ServiceRequest>();

        public FakePipeService()
        {
            thread = new Thread(Listen) { IsBackground = true };
            thread.Start();
        }

        /// <summary>Data that a reader reads, handed to the next registered client.</summary>
        public void Send(DataEventArgs args) => data.Add(args);

        /// <summary>Whether a client registers for data in time (commands sent meanwhile are passed over).</summary>
        public bool WaitForConnect(int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (Requests.TryTake(out var request, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (request.RequestType == ServiceRequestTypes.Connect)
                    return true;
            }
            return false;
        }

        void Listen()
        {
            while (!stopped)
            {
                var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                pipe.WaitForConnection();
                if (stopped)
                {
                    pipe.Dispose();
                    break;
                }
                new Thread(() => Serve(pipe)) { IsBackground = true }.Start();
            }
        }

        void Serve(NamedPipeServerStream pipe)
        {
            try
            {
                using (pipe)
                {
                    var line = new StreamReader(pipe).ReadLine();
                    var request = new ServiceRequest(line);
                    Requests.Add(request);
                    if (request.RequestType == ServiceRequestTypes.Connect)
                    {
                        while (!stopped)
                        {
                            if (data.TryTake(out var args, 100))
                            {
                                var writer = new StreamWriter(pipe);
                                writer.Write(new ServiceResponse(ServiceResponseTypes.Data, args.SerializeAsByteArray()).SerializeAsBase64());
                                writer.Flush();
                                break;
                            }
                        }
                    }
                }
            }
            catch (IOException) { }
        }

        public void Dispose()
        {
            stopped = true;
            // Wakes the listener that waits for a connection.
            try
            {
                using (var client = new NamedPipeClientStream(".", PipeName))
                    client.Connect(1000);
            }
            catch (Exception) { }
            thread.Join(5000);
        }
    }
}
