using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Tests.Server;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using Xunit;

namespace ALVARIO.Tests.ReaderService
{
    /// <summary>
    /// The reader service looks for an ALVARIO server when it starts and asks a server it finds for a licence. Discovery
    /// broadcasts leave loopback, so the test plays the server in a network namespace of its own (ip netns, a veth pair
    /// with a default route for the broadcast): the suite's discovery answer and a Comm server that records what arrives.
    /// </summary>
    [Collection(ReaderServiceCollection.Name)]
    public class RemoteLicensingTests
    {
        [Fact]
        public void TheServiceStoresTheServerItDiscoversAndAsksItForALicence()
        {
            // The server's own port, free in the test's namespace (the discovery answer falls back to it where Mono's
            // registry handle of the answering setting is lost meanwhile, see the README).
            var port = Configuration.DEFAULT_SERVER_PORT;
            ServiceHost.SetServerPort(port);
            var ns = ServiceHost.AddBroadcastNetwork();
            var requests = new BlockingCollection<ServerRequest>();
            try
            {
                using (var server = new ALVARIO.Comm.Server { ClientMessage = (client, message) => requests.Add(new ServerRequest(message)) })
                using (ReaderServiceHost.InNetwork("/var/run/netns/" + ns, () => { server.Start(IPAddress.Any, port); var discovery = new DiscoveryServer(); discovery.Start(); return discovery; }))
                using (var reader = new ReaderServiceHost(netns: ns))
                {
                    ServerRequest request;
                    do
                        Assert.True(requests.TryTake(out request, TimeSpan.FromSeconds(30)), "no licence request reached the server");
                    while (request.RequestType != ServerRequestTypes.GetLicense);
                    var licence = new RequestGetLicense(request.Data);
                    Assert.Equal(Environment.MachineName, licence.HardwareInfo);
                    Assert.False(string.IsNullOrEmpty(licence.HardwareStamp));

                    var values = Path.Combine(reader.Registry, "LocalMachine", "software", "braribex", "alvario", "values.xml");
                    Assert.True(ServiceHost.WaitFor(() => File.Exists(values) && File.ReadAllText(values).Contains("10.77.0.1"), 30000), "the discovered server was not stored");
                    Assert.Contains(">" + port + "<", File.ReadAllText(values));
                }
            }
            finally
            {
                ServiceHost.Ip("netns delete " + ns);
            }
        }
    }
}
