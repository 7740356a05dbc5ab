using ALVARIO.Reader.Service;
using ALVARIO.Tests.Server;
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace ALVARIO.Tests.ReaderService
{
    /// <summary>
    /// The reader service looks for an ALVARIO server when it starts and asks a server it finds for a licence. Discovery
    /// broadcasts leave loopback, so the server service and the reader service meet in a network namespace that the test
    /// makes (ip netns, a veth pair with a default route for the broadcast).
    /// </summary>
    [Collection(ReaderServiceCollection.Name)]
    public class RemoteLicensingTests
    {
        [Fact]
        public void ADiscoveredServerIsStoredAndRefusesTheLicence()
        {
            var port = ServiceHost.FreePort();
            ServiceHost.SetServerPort(port);
            var ns = ServiceHost.AddBroadcastNetwork();
            try
            {
                using (var server = new ServiceHost())
                {
                    server.Start(port, ns);
                    Assert.True(ServiceHost.WaitFor(() => ReaderServiceHost.InNetwork("/var/run/netns/" + ns, () => ServiceHost.Accepts(port)), 30000), "the server service did not start: " + server.Output);

                    using (var reader = new ReaderServiceHost(netns: ns))
                    {
                        var values = Path.Combine(reader.Registry, "LocalMachine", "software", "braribex", "alvario", "values.xml");
                        Func<string> stored = () => File.Exists(values) ? File.ReadAllText(values) : string.Empty;
                        Assert.True(ServiceHost.WaitFor(() => stored().Contains("10.77.0.1"), 30000), "the discovered server was not stored");
                        Assert.Contains(">" + port + "<", stored());

                        // The licence request that discovery started gets the server's refusal, and the service stays unlicensed.
                        var answer = reader.InNetwork(() =>
                        {
                            using (var remoteMethods = new RemoteMethods("10.77.0.1", port))
                                return remoteMethods.GetLicense("stamp", Environment.MachineName).Result;
                        });
                        Assert.False(answer.Success);
                        Assert.False(string.IsNullOrEmpty(answer.Error));
                        Thread.Sleep(3000);
                        Assert.DoesNotContain("DisabledServerLicensing", stored(), StringComparison.OrdinalIgnoreCase);
                        Assert.DoesNotContain("StorageType", stored(), StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            finally
            {
                ServiceHost.Ip("netns delete " + ns);
            }
        }
    }
}
