using ALVARIO.Server.Shared;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace ALVARIO.Tests.Server
{
    /// <summary>
    /// Discovery broadcasts leave loopback, so the service and the client meet inside a network namespace that the test makes
    /// (`ip netns`, as root): the service is started in it, and the client's socket is made on a thread that has joined it.
    /// </summary>
    [Collection("server-service")]
    public class DiscoveryTests
    {
        [DllImport("libc", SetLastError = true)]
        static extern int setns(int fd, int nstype);

        const int CLONE_NEWNET = 0x40000000;

        static void Ip(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                var err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, "ip " + args + ": " + err);
            }
        }

        [Fact]
        public void ClientBroadcastGetsTheServersAddressAndPort()
        {
            var ns = "alvario-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var port = ServiceHost.FreePort();
            ServiceHost.SetServerPort(port);
            Ip("netns add " + ns);
            try
            {
                Ip($"-n {ns} link set lo up");
                Ip($"-n {ns} link add v0 type veth peer name v1");
                Ip($"-n {ns} addr add 10.77.0.1/24 dev v0");
                Ip($"-n {ns} link set v0 up");
                Ip($"-n {ns} link set v1 up");
                Ip($"-n {ns} route add default dev v0");
                using (var host = new ServiceHost())
                {
                    host.Start(port, ns);

                    string answer = null;
                    var client = new Thread(() =>
                    {
                        using (var nsFile = File.OpenRead("/var/run/netns/" + ns))
                            Assert.Equal(0, setns((int)nsFile.SafeFileHandle.DangerousGetHandle(), CLONE_NEWNET));
                        // The service opens its discovery socket before its listener: once the port answers, it is up.
                        if (!ServiceHost.WaitFor(() => ServiceHost.Accepts(port), 30000)) return;
                        var done = new ManualResetEventSlim();
                        var discovery = new DiscoveryClient(datagram => { answer = datagram; done.Set(); });
                        done.Wait(15000);
                        discovery.Dispose();
                    });
                    client.Start();
                    client.Join();

                    Assert.Equal($"ALVARIO.Server|10.77.0.1:{port}", answer);
                }
            }
            finally
            {
                Ip("netns delete " + ns);
            }
        }
    }
}
