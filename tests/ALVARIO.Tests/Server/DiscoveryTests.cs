using ALVARIO.Server.Shared;
using ALVARIO.Tests.ReaderService;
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
        [Fact]
        public void ClientBroadcastGetsTheServersAddressAndPort()
        {
            var port = ServiceHost.FreePort();
            ServiceHost.SetServerPort(port);
            var ns = ServiceHost.AddBroadcastNetwork();
            try
            {
                using (var host = new ServiceHost())
                {
                    host.Start(port, ns);

                    var answer = ReaderServiceHost.InNetwork("/var/run/netns/" + ns, () =>
                    {
                        // The service opens its discovery socket before its listener: once the port answers, it is up.
                        if (!ServiceHost.WaitFor(() => ServiceHost.Accepts(port), 30000)) return null;
                        string datagram = null;
                        var done = new ManualResetEventSlim();
                        using (new DiscoveryClient(x => { datagram = x; done.Set(); }))
                            done.Wait(15000);
                        return datagram;
                    });

                    Assert.Equal($"ALVARIO.Server|10.77.0.1:{port}", answer);
                }
            }
            finally
            {
                ServiceHost.Ip("netns delete " + ns);
            }
        }

        [Fact]
        public void AClientThatHearsAnotherDatagramFirstStillEndsWithNoServer()
        {
            var done = new ManualResetEventSlim();
            string datagram = "none";
            using (new DiscoveryClient(x => { datagram = x; done.Set(); }))
            using (var other = new System.Net.Sockets.UdpClient())
            {
                var stray = System.Text.Encoding.UTF8.GetBytes("not a server");
                other.Send(stray, stray.Length, "127.0.0.1", Configuration.DISCOVERY_SERVICE_PORT_CLIENT);
                Assert.True(done.Wait(Configuration.DISCOVERY_SERVICE_TIMEOUT + 5000), "the caller was never answered");
            }
            Assert.Null(datagram);
        }
    }
}
