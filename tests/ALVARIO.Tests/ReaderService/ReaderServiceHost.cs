using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ALVARIO.Tests.ReaderService
{
    /// <summary>
    /// The reader service (ALVARIO.Reader.Service) started the way the README starts it, with mono-service, from a copy of bin/ in a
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
        private readonly List<TcpListener> listeners = new List<TcpListener>();

        /// <param name="netns">A network namespace of the test's own (ip netns) to start the service in, instead of a new one.</param>
        /// <param name="licensed">
        /// Behind the service's licence gate: instead of mono-service, a launcher runs the service in its process with a
        /// licence that answers active for every module (<see cref="Licensed"/>, played in that process only) until its
        /// standard input closes.
        /// </param>
        public ReaderServiceHost(Action<string> prepare = null, string netns = null, bool licensed = false)
        {
            Folder = Path.Combine(Path.GetTempPath(), "alvario-reader-service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            foreach (var file in Directory.GetFiles(ProgramRunner.BinDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            // Mono keeps a key as a folder: the installer's key, nothing under it.
            Directory.CreateDirectory(Path.Combine(Registry, "LocalMachine", "software", "braribex", "alvario"));
            prepare?.Invoke(Folder);

            var service = $"mono-service --debug -l:{Folder}/service.lock -d:{Folder} ALVARIO.Reader.Service.exe";
            if (licensed)
            {
                // The service's registry is opened first: the tests' library, once loaded, points its own process at another.
                ProgramRunner.Compile(Path.Combine(Folder, "licensed.exe"),
                    "static class Program { static void Main() { Microsoft.Win32.Registry.LocalMachine.OpenSubKey(\"SOFTWARE\"); System.Reflection.Assembly.LoadFrom(\"ALVARIO.Tests.dll\")"
                    + ".GetType(\"ALVARIO.Tests.ReaderService.ReaderServiceHost\").GetMethod(\"RunLicensed\", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null); } }");
                File.Copy(Path.Combine(Folder, "ALVARIO.Reader.Service.exe.config"), Path.Combine(Folder, "licensed.exe.config"));
                service = "mono --debug licensed.exe";
            }
            var psi = new ProcessStartInfo(netns == null ? "unshare" : "ip", netns == null ? $"-n sh -c \"ip link set lo up && exec {service}\"" : $"netns exec {netns} {service}")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = licensed,
            };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(psi);
            network = netns == null ? $"/proc/{process.Id}/ns/net" : "/var/run/netns/" + netns;
            process.OutputDataReceived += (s, e) => { if (e.Data != null) Output.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) Output.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Started once the pipe takes a client (and the licensed one once its licence is in place: the pipe opens before).
            var end = DateTime.UtcNow + Wait;
            using (var client = Client(AppTypes.Keyboard))
            {
                while (!client.HelloService(out _, 500) || licensed && !Output.Contains(LicenceInPlace))
                {
                    Assert.False(process.HasExited, "the service ended: " + string.Join("\n", Output));
                    Assert.True(DateTime.UtcNow < end, "the service did not start");
                    Thread.Sleep(200);
                }
            }
        }

        const string LicenceInPlace = "The test's licence is in place.";

        /// <summary>The launcher's call (see the constructor): the service with an active licence until standard input closes.</summary>
        internal static void RunLicensed()
        {
            // The empty registry folder the tests' library made as it loaded here (the service keeps its own).
            Directory.Delete(TestRegistry.Folder);
            Licensed.Serve(new ALVARIO.Reader.Service.ALVARIOReaderService(), () => { Console.WriteLine(LicenceInPlace); Console.In.ReadToEnd(); }, "Login", "Keyboard", "Tools", "Passwords", "Server");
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
        /// A TCP reader (RD3B-TCP) on 127.0.0.1, configured for the application: the service connects to it once a client
        /// of that application registers for data, and anew each time the client registers again (after each read the
        /// service hands on). Its connections, in turn; it listens until the host ends.
        /// </summary>
        public BlockingCollection<TcpClient> TcpReaderFor(AppTypes appType)
        {
            var listener = InNetwork(() => { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); return l; });
            listeners.Add(listener);
            using (var client = Client(appType))
            {
                var added = new CommandAddExternalDeviceResponse(Command(client, Commands.AddExternalDevice, new CommandAddExternalDeviceRequest("0001", "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port).SerializeAsByteArray()));
                Command(client, Commands.SetDevicesConfiguration, new CommandSetDevicesConfigRequest(new[] { added.DeviceID }).SerializeAsByteArray());
            }
            var connections = new BlockingCollection<TcpClient>();
            // Ends (faulted) when the listener stops.
            Task.Run(async () => { while (true) connections.Add(await listener.AcceptTcpClientAsync()); });
            return connections;
        }

        /// <summary>
        /// The reader connection the service runs: the first within <see cref="Wait"/>, or one that follows it within a second
        /// (a client's configuration refresh makes the service start the reader anew). Null when none came.
        /// </summary>
        public static TcpClient Running(BlockingCollection<TcpClient> reader)
        {
            if (!reader.TryTake(out var connection, Wait))
                return null;
            while (reader.TryTake(out var newer, TimeSpan.FromSeconds(1)))
                connection = newer;
            return connection;
        }

        /// <summary>
        /// Presents a card on a TCP reader: on the connection the service runs (a newer one that comes within a second goes
        /// first), and again on a new one should the service start the reader anew and the card not arrive within seconds (as
        /// a user presents a card again). False when it did not arrive in time.
        /// </summary>
        public static bool Present(BlockingCollection<TcpClient> reader, ref TcpClient connection, string card, Func<bool> arrived)
        {
            var data = Encoding.ASCII.GetBytes(card);
            var writtenAt = DateTime.MinValue;
            var fresh = true;
            var end = DateTime.UtcNow + Wait;
            while (!arrived())
            {
                if (DateTime.UtcNow > end)
                    return false;
                if (reader.TryTake(out var newer, writtenAt == DateTime.MinValue ? 1000 : 200))
                {
                    connection = newer;
                    fresh = true;
                }
                if (connection != null && fresh && DateTime.UtcNow - writtenAt > TimeSpan.FromSeconds(5))
                {
                    try
                    {
                        connection.GetStream().Write(data, 0, data.Length);
                    }
                    catch (IOException) { }
                    catch (InvalidOperationException) { }
                    writtenAt = DateTime.UtcNow;
                    fresh = false;
                }
            }
            return true;
        }

        /// <summary>The files (pipes, sockets) the service's process holds open.</summary>
        public int OpenFiles => Directory.GetFileSystemEntries($"/proc/{process.Id}/fd").Length;

        /// <summary>The processor time the service's process has used, in clock ticks (user and system time of /proc/PID/stat).</summary>
        public long ProcessorTicks
        {
            get
            {
                var fields = File.ReadAllText($"/proc/{process.Id}/stat").Split(')').Last().Split(' ');
                return long.Parse(fields[12]) + long.Parse(fields[13]);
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

        /// <summary>Stops the service as the service manager does (SIGTERM → OnStop; the licensed one: its input closes); true when it ended by itself.</summary>
        public bool Stop()
        {
            if (process.HasExited)
                return true;
            if (process.StartInfo.RedirectStandardInput)
                process.StandardInput.Close();
            else
                using (var kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + process.Id) { UseShellExecute = false }))
                    kill.WaitForExit();
            return process.WaitForExit((int)Wait.TotalMilliseconds);
        }

        public void Dispose()
        {
            listeners.ForEach(x => x.Stop());
            if (!Stop())
                process.Kill();
            process.WaitForExit();
            process.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
