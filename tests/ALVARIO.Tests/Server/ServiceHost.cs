using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ALVARIO.Tests.Server
{
    /// <summary>
    /// Runs the server service from a temporary copy of bin/ under mono-service, as the README starts it, and stops it with
    /// SIGTERM (which runs OnStop). The test registry (MONO_REGISTRY_PATH) is inherited.
    /// </summary>
    internal sealed class ServiceHost : IDisposable
    {
        public const string Exe = "ALVARIO.Server.Service.exe";

        public string Directory { get; }
        public Process Process { get; private set; }
        readonly System.Text.StringBuilder output = new System.Text.StringBuilder();

        public ServiceHost()
        {
            var bin = ProgramRunner.BinDirectory;
            var files = System.IO.Directory.GetFiles(bin, "*.dll").Select(Path.GetFileName)
                .Where(f => !f.StartsWith("ALVARIO.Tests") && !f.StartsWith("xunit") && !f.StartsWith("Microsoft.TestPlatform") && !f.StartsWith("Microsoft.VisualStudio"))
                .Concat(new[] { Exe, Exe + ".config" }.Where(f => File.Exists(Path.Combine(bin, f)))).ToArray();
            Directory = ProgramRunner.CopyToTempFolder(files);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static void SetServerPort(int port)
        {
            using (var key = TestRegistry.Open())
            {
                key.SetValue("ServerPort", port.ToString());
                key.Flush();
            }
        }

        public static bool Accepts(int port)
        {
            try
            {
                using (var c = new TcpClient())
                {
                    return c.ConnectAsync(IPAddress.Loopback, port).Wait(1000) && c.Connected;
                }
            }
            catch { return false; }
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                if (condition()) return true;
                Thread.Sleep(200);
            }
            return condition();
        }

        public static void Ip(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                var err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception("ip " + args + ": " + err);
            }
        }

        /// <summary>
        /// Discovery broadcasts leave loopback: a network namespace (ip netns, as root) with a veth pair on 10.77.0.1/24
        /// and a default route for the broadcast. The caller deletes it with <c>Ip("netns delete " + name)</c>.
        /// </summary>
        public static string AddBroadcastNetwork()
        {
            var ns = "alvario-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Ip("netns add " + ns);
            try
            {
                foreach (var step in new[] { "link set lo up", "link add v0 type veth peer name v1", "addr add 10.77.0.1/24 dev v0", "link set v0 up", "link set v1 up", "route add default dev v0" })
                    Ip($"-n {ns} {step}");
                return ns;
            }
            catch
            {
                Ip("netns delete " + ns);
                throw;
            }
        }

        /// <summary>Starts the service; with a network namespace, inside it (the port is then not checked from here).</summary>
        public void Start(int port, string netns = null)
        {
            var psi = new ProcessStartInfo(netns == null ? "mono-service" : "ip", (netns == null ? "" : $"netns exec {netns} mono-service ") + $"--no-daemon -l:\"{Path.Combine(Directory, "service.lock")}\" -d:\"{Directory}\" \"{Path.Combine(Directory, Exe)}\"")
            {
                WorkingDirectory = Directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process = Process.Start(psi);
            Process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            Process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
            if (netns == null && !WaitFor(() => Accepts(port), 30000))
                throw new Exception("The service did not listen on " + port + ": " + Output);
        }

        public string Output { get { lock (output) return output.ToString(); } }

        /// <summary>SIGTERM: mono-service calls OnStop and exits.</summary>
        public bool Stop()
        {
            if (Process == null || Process.HasExited) return true;
            using (var kill = Process.Start("kill", "-TERM " + Process.Id)) kill.WaitForExit();
            return Process.WaitForExit(15000);
        }

        public void Dispose()
        {
            try
            {
                if (!Stop()) Process.Kill();
            }
            catch { }
            try { System.IO.Directory.Delete(Directory, true); } catch { }
        }
    }
}
