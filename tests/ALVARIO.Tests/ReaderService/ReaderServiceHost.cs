using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ALVARIO.Tests.ReaderService
{
    /// <summary>
    /// The reader service (026) started the way the README starts it, with mono-service, from a copy of bin/ in a
    /// temporary folder, with a registry of its own. It runs in a network namespace of its own (unshare -n): its
    /// discovery broadcast at start never leaves the namespace; the named pipe is a Unix socket in /tmp, which every
    /// namespace shares. Sockets that must meet the service's (TCP readers, the remote client) are made inside its
    /// namespace with <see cref="InNetwork{T}"/>.
    /// </summary>
    internal sealed class ReaderServiceHost : IDisposable
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        public string Folder { get; }
        public string Registry => Path.Combine(Folder, "registry");
        public BlockingCollection<string> Output { get; } = new BlockingCollection<string>();

        private readonly Process process;
        private readonly string network;

        /// <param name="netns">A network namespace of the test's own (ip netns) to start the service in, instead of a new one.</param>
        public ReaderServiceHost(Action<string> prepare = null, string netns = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "alvario-reader-service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            foreach (var file in Directory.GetFiles(ProgramRunner.BinDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            // Mono keeps a key as a folder: the installer's key, nothing under it.
            Directory.CreateDirectory(Path.Combine(Registry, "LocalMachine", "software", "braribex", "alvario"));
            prepare?.Invoke(Folder);

            var service = $"mono-service --debug -l:{Folder}/service.lock -d:{Folder} ALVARIO.Reader.Service.exe";
            var psi = new ProcessStartInfo(netns == null ? "unshare" : "ip", netns == null ? $"-n sh -c \"ip link set lo up && exec {service}\"" : $"netns exec {netns} {service}")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(psi);
            network = netns == null ? $"/proc/{process.Id}/ns/net" : "/var/run/netns/" + netns;
            process.OutputDataReceived += (s, e) => { if (e.Data != null) Output.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) Output.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Started once the pipe takes a client.
            var end = DateTime.UtcNow + Wait;
            using (var client = Client(AppTypes.Keyboard))
            {
                while (!client.HelloService(out _, 500))
                {
                    Assert.False(process.HasExited, "the service ended: " + string.Join("\n", Output));
                    Assert.True(DateTime.UtcNow < end, "the service did not open its pipe");
                    Thread.Sleep(200);
                }
            }
        }

        public static IRDXReaderClient Client(AppTypes appType, string server = ".") =>
            ALVARIOReaderClientFactory.Instance(appType, ClientTypes.Default, ReaderTypes.All, server);

        /// <summary>Sends one command the way the programs do and waits for its answer.</summary>
        public static byte[] Command(IRDXReaderClient client, Commands command, byte[] data)
        {
            var answers = new BlockingCollection<byte[]>();
            client.SendCommand(command, data, answers.Add);
            Assert.True(answers.TryTake(out var answer, Wait), "no answer to " + command);
            return answer;
        }

        /// <summary>
        /// Hands data to a registered client's own receiving code as the service sends it once the application's licence
        /// is active (here no licence is, so the service itself sends none).
        /// </summary>
        public static void Deliver(IRDXReaderClient client, DataEventArgs data) =>
            typeof(ALVARIOReaderClientBase).GetMethod("ReceivedData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(client, new object[] { new ServiceResponse(ServiceResponseTypes.Data, data.SerializeAsByteArray()).SerializeAsBase64() });
        /// <summary>
        /// A TCP reader (RD3B-TCP) on 127.0.0.1, configured for the application: the service connects to it once a client
        /// of that application registers for data.
        /// </summary>
        public Task<TcpClient> TcpReaderFor(AppTypes appType)
        {
            var listener = InNetwork(() => { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); return l; });
            using (var client = Client(appType))
            {
                var added = new CommandAddExternalDeviceResponse(Command(client, Commands.AddExternalDevice, new CommandAddExternalDeviceRequest("0001", "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port).SerializeAsByteArray()));
                Command(client, Commands.SetDevicesConfiguration, new CommandSetDevicesConfigRequest(new[] { added.DeviceID }).SerializeAsByteArray());
            }
            return listener.AcceptTcpClientAsync().ContinueWith(accept => { listener.Stop(); return accept.Result; });
        }

        /// <summary>
        /// Behind the service's licence gate, which the refusing licence stand-in keeps closed (the service sends a
        /// reader's data only to licensed applications): with the service stopped, the next client that registers on
        /// its pipe gets the data as the service sends it. Returns that registration.
        /// </summary>
        public static ServiceConnectRequest SendData(DataEventArgs data)
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream("ALVARIOPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    Assert.True(pipe.WaitForConnectionAsync().Wait(Wait), "no client registered");
                    var request = new ServiceRequest(new StreamReader(pipe).ReadLine());
                    // A command meanwhile is closed unanswered.
                    if (request.RequestType != ServiceRequestTypes.Connect)
                        continue;
                    using (var writer = new StreamWriter(pipe))
                        writer.Write(new ServiceResponse(ServiceResponseTypes.Data, data.SerializeAsByteArray()).SerializeAsBase64());
                    return new ServiceConnectRequest(request.Data);
                }
            }
        }

        /// <summary>Waits for a line of the service's output that contains text.</summary>
        public bool Printed(string text, TimeSpan wait)
        {
            var end = DateTime.UtcNow + wait;
            while (Output.TryTake(out var line, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (line.Contains(text))
                    return true;
            }
            return false;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int setns(int fd, int nstype);

        [DllImport("libc")]
        private static extern int close(int fd);

        private const int CLONE_NEWNET = 0x40000000;

        /// <summary>
        /// Runs create on a thread of its own that has joined the service's network namespace, so that the sockets it
        /// makes live there (a thread's namespace is its own; the thread ends afterwards).
        /// </summary>
        public T InNetwork<T>(Func<T> create) => InNetwork(network, create);

        /// <summary>Runs create on a thread of its own that has joined the network namespace at the path given.</summary>
        public static T InNetwork<T>(string network, Func<T> create)
        {
            T result = default(T);
            Exception error = null;
            var thread = new Thread(() =>
            {
                int fd = open(network, 0);
                try
                {
                    if (fd < 0 || setns(fd, CLONE_NEWNET) != 0)
                        throw new InvalidOperationException("cannot join the service's network namespace: " + Marshal.GetLastWin32Error());
                    result = create();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    close(fd);
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
                throw error;
            return result;
        }

        /// <summary>Stops the service as the service manager does (SIGTERM → OnStop); true when it ended by itself.</summary>
        public bool Stop()
        {
            if (process.HasExited)
                return true;
            using (var kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + process.Id) { UseShellExecute = false }))
                kill.WaitForExit();
            return process.WaitForExit((int)Wait.TotalMilliseconds);
        }

        public void Dispose()
        {
            if (!Stop())
                process.Kill();
            process.WaitForExit();
            process.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
