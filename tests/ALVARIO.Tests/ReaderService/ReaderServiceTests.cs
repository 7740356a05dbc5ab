using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Resources;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace ALVARIO.Tests.ReaderService
{
    /// <summary>Every test that starts the reader service: they share its pipe name, so they run one after another.</summary>
    [CollectionDefinition(Name)]
    public class ReaderServiceCollection
    {
        public const string Name = "Reader service";
    }

    /// <summary>One reader service for the command tests; each command goes over the pipe from a library client.</summary>
    public sealed class RunningReaderService : IDisposable
    {
        internal ReaderServiceHost Host { get; } = new ReaderServiceHost();
        public void Dispose() => Host.Dispose();
    }

    [Collection(ReaderServiceCollection.Name)]
    public class ReaderServiceCommandTests : IClassFixture<RunningReaderService>
    {
        const string Rd5 = @"USB\\VID_0483&PID_A33C\\rd5serial1";

        [Fact]
        public void RefreshesTheConfiguration()
        {
            using (var client = ReaderServiceHost.Client(AppTypes.Keyboard))
            {
                var answer = new CommandRefreshConfigResponse(ReaderServiceHost.Command(client, Commands.RefreshConfig, new CommandRefreshConfigRequest().SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.Success, answer.Status);
            }
        }

        [Fact]
        public void SavesTheDevicesOfEachApplication()
        {
            using (var keyboard = ReaderServiceHost.Client(AppTypes.Keyboard))
            using (var server = ReaderServiceHost.Client(AppTypes.Server))
            {
                var set = new CommandSetDevicesConfigResponse(ReaderServiceHost.Command(keyboard, Commands.SetDevicesConfiguration, new CommandSetDevicesConfigRequest(new[] { Rd5 }).SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.Success, set.Status);
                set = new CommandSetDevicesConfigResponse(ReaderServiceHost.Command(server, Commands.SetDevicesConfiguration, new CommandSetDevicesConfigRequest(new string[0]).SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.Success, set.Status);

                var get = new CommandGetDevicesConfigResponse(ReaderServiceHost.Command(keyboard, Commands.GetDevicesConfiguration, new CommandGetDevicesConfigRequest().SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.Success, get.Status);
                Assert.Equal(new[] { Rd5 }, get.DeviceIDs);
                get = new CommandGetDevicesConfigResponse(ReaderServiceHost.Command(server, Commands.GetDevicesConfiguration, new CommandGetDevicesConfigRequest().SerializeAsByteArray()));
                Assert.Empty(get.DeviceIDs);
            }
        }

        [Fact]
        public void AddsListsAndRemovesExternalReaders()
        {
            using (var client = ReaderServiceHost.Client(AppTypes.Keyboard))
            {
                var added = new CommandAddExternalDeviceResponse(ReaderServiceHost.Command(client, Commands.AddExternalDevice, new CommandAddExternalDeviceRequest("0001", "127.0.0.1", 13001).SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.Success, added.Status);
                Assert.False(string.IsNullOrEmpty(added.DeviceID));
                // Only the RD3B-TCP product can be added.
                var other = new CommandAddExternalDeviceResponse(ReaderServiceHost.Command(client, Commands.AddExternalDevice, new CommandAddExternalDeviceRequest("0002", "127.0.0.1", 13002).SerializeAsByteArray()));
                Assert.Null(other.DeviceID);

                var devices = new CommandGetDevicesResponse(ReaderServiceHost.Command(client, Commands.GetDevices, new CommandGetDevicesRequest(new[] { DeviceTypes.Any }).SerializeAsByteArray())).GetRemoteDevices();
                var reader = Assert.Single(devices);
                Assert.Equal(added.DeviceID, reader.DeviceID.ToString());
                Assert.Equal(DeviceTypes.RD3B_TCP, reader.DeviceType);
                Assert.Equal("127.0.0.1:13001", reader.GetPortName());

                var removed = new CommandRemoveExternalDeviceResponse(ReaderServiceHost.Command(client, Commands.RemoveExternalDevice, new CommandRemoveExternalDeviceRequest(new DeviceIdentity(added.DeviceID)).SerializeAsByteArray()));
                Assert.True(removed.Success);
                removed = new CommandRemoveExternalDeviceResponse(ReaderServiceHost.Command(client, Commands.RemoveExternalDevice, new CommandRemoveExternalDeviceRequest(new DeviceIdentity(added.DeviceID)).SerializeAsByteArray()));
                Assert.False(removed.Success);
                Assert.Empty(new CommandGetDevicesResponse(ReaderServiceHost.Command(client, Commands.GetDevices, new CommandGetDevicesRequest(new[] { DeviceTypes.Any }).SerializeAsByteArray())).GetRemoteDevices());
            }
        }

        [Fact]
        public void AddsAndRemovesAListener()
        {
            using (var client = ReaderServiceHost.Client(AppTypes.Keyboard))
            {
                Assert.Equal(ResponseStatus.Success, new CommandAddListenerResponse(ReaderServiceHost.Command(client, Commands.AddListener, new CommandAddListenerRequest().SerializeAsByteArray())).Status);
                Assert.Equal(ResponseStatus.Success, new CommandRemoveListenerResponse(ReaderServiceHost.Command(client, Commands.RemoveListener, new CommandRemoveListenerRequest().SerializeAsByteArray())).Status);
            }
        }

        [Fact]
        public void SavesTheFingerprintTemplateFormatOfEachApplication()
        {
            using (var keyboard = ReaderServiceHost.Client(AppTypes.Keyboard))
            using (var tools = ReaderServiceHost.Client(AppTypes.Tools))
            {
                var set = new CommandSetFingerprintTemplateFormatResponse(ReaderServiceHost.Command(keyboard, Commands.SetFingerprintTemplateFormat, new CommandSetFingerprintTemplateFormatRequest(FingerprintTemplateFormats.PKCOMPV2).SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.Success, set.Status);
                set = new CommandSetFingerprintTemplateFormatResponse(ReaderServiceHost.Command(tools, Commands.SetFingerprintTemplateFormat, new CommandSetFingerprintTemplateFormatRequest(FingerprintTemplateFormats.ISO_19794_2_FMR).SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.Success, set.Status);

                var get = new CommandGetFingerprintTemplateFormatResponse(ReaderServiceHost.Command(keyboard, Commands.GetFingerprintTemplateFormat, new CommandGetFingerprintTemplateFormatRequest().SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.Success, get.Status);
                Assert.Equal(FingerprintTemplateFormats.PKCOMPV2, get.TemplateFormat);
                get = new CommandGetFingerprintTemplateFormatResponse(ReaderServiceHost.Command(tools, Commands.GetFingerprintTemplateFormat, new CommandGetFingerprintTemplateFormatRequest().SerializeAsByteArray()));
                Assert.Equal(FingerprintTemplateFormats.ISO_19794_2_FMR, get.TemplateFormat);

                var refreshed = new CommandRefreshFingerprintTemplateFormatsResponse(ReaderServiceHost.Command(keyboard, Commands.RefreshFingerprintTemplateFormats, new CommandRefreshFingerprintTemplateFormatsRequest().SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.Success, refreshed.Status);
            }
        }

        [Fact]
        public void SendingDataToAReaderIsRefusedWithoutALicence()
        {
            using (var client = ReaderServiceHost.Client(AppTypes.Keyboard))
            {
                var answer = new CommandSendDataResponse(ReaderServiceHost.Command(client, Commands.SendDataToReader, new CommandSendDataRequest(Rd5, Encoding.ASCII.GetBytes("#")).SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.InvalidLicense, answer.Status);
                Assert.Equal(Exceptions.SendDataInvalidLicenseException, answer.Error);
                Assert.Equal(Rd5, answer.DeviceID);

                // A request without a device is turned away before the licence is asked.
                answer = new CommandSendDataResponse(ReaderServiceHost.Command(client, Commands.SendDataToReader, new CommandSendDataRequest("", Encoding.ASCII.GetBytes("#")).SerializeAsByteArray()));
                Assert.Equal(ResponseStatus.InvalidDevice, answer.Status);
            }
        }
    }

    [Collection(ReaderServiceCollection.Name)]
    public class ReaderServiceLifeTests
    {
        [Fact]
        public void StartsUnderMonoServiceAndStopsOnTerm()
        {
            using (var host = new ReaderServiceHost())
            {
                // Asking whether the service runs (a connection closed at once) leaves no pipe behind.
                using (var client = ReaderServiceHost.Client(AppTypes.Keyboard))
                {
                    Assert.True(client.HelloService(out _, 500));
                    System.Threading.Thread.Sleep(1000);
                    int open = host.OpenFiles;
                    for (int i = 0; i < 20; i++)
                        Assert.True(client.HelloService(out _, 500));
                    System.Threading.Thread.Sleep(1000);
                    Assert.True(host.OpenFiles < open + 10, $"{host.OpenFiles - open} more files open after 20 hellos");
                }

                Assert.True(host.Stop(), "the service did not end after SIGTERM");
                using (var client = ReaderServiceHost.Client(AppTypes.Keyboard))
                    Assert.False(client.HelloService(out _, 500));
            }
        }

        /// <summary>
        /// A TCP reader (RD3B-TCP) configured for the keyboard: the reader starts as soon as a keyboard client listens,
        /// but the card it reads reaches no client, because no application is licensed.
        /// </summary>
        [Fact]
        public void AListeningClientGetsNoDataWithoutALicenceWhileTheReaderRuns()
        {
            using (var host = new ReaderServiceHost())
            using (var client = ReaderServiceHost.Client(AppTypes.Keyboard))
            {
                var listener = host.InNetwork(() => { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); return l; });
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var deviceId = new CommandAddExternalDeviceResponse(ReaderServiceHost.Command(client, Commands.AddExternalDevice, new CommandAddExternalDeviceRequest("0001", "127.0.0.1", port).SerializeAsByteArray())).DeviceID;
                ReaderServiceHost.Command(client, Commands.SetDevicesConfiguration, new CommandSetDevicesConfigRequest(new[] { deviceId }).SerializeAsByteArray());

                var received = new BlockingCollection<DataEventArgs>();
                client.DataReceived += (s, e) => received.Add(e);

                var accept = listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(ReaderServiceHost.Wait), "the TCP reader did not connect");
                Assert.True(host.Printed("INITIALIZE: " + deviceId, ReaderServiceHost.Wait));
                using (var reader = accept.Result)
                {
                    var card = Encoding.ASCII.GetBytes("0012345678\r\n");
                    reader.GetStream().Write(card, 0, card.Length);
                    Assert.False(received.TryTake(out _, TimeSpan.FromSeconds(3)), "a client got data with no licence");
                }
                listener.Stop();
            }
        }
    }

    /// <summary>Behind the licence gate: the service with a licence that answers active, played in its own process.</summary>
    [Collection(ReaderServiceCollection.Name)]
    public class ReaderServiceLicensedTests
    {
        /// <summary>
        /// Data for a reader the service does not know, for a configured reader whose entry is gone since, and for a
        /// serial reader whose port cannot be opened (the USB fixture's RD5 on COM5), which is answered once.
        /// </summary>
        [Fact]
        public void SendingDataAnswersAnUnknownADisconnectedAndAnOccupiedReader()
        {
            // The USB fixture, written to the tests' registry, goes to the service's.
            Devices.DevicesTests.WriteUsbFixture();
            var system = Directory.GetDirectories(Path.Combine(TestRegistry.Folder, "LocalMachine")).Single(x => Path.GetFileName(x).ToLower() == "system");
            void Copy(string from, string to)
            {
                Directory.CreateDirectory(to);
                foreach (var file in Directory.GetFiles(from))
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
                foreach (var folder in Directory.GetDirectories(from))
                    Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
            void Move(string folder)
            {
                Copy(system, Path.Combine(folder, "registry", "LocalMachine", Path.GetFileName(system)));
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            }
            using (var host = new ReaderServiceHost(Move, licensed: true))
            using (var client = ReaderServiceHost.Client(AppTypes.Keyboard))
            {
                CommandSendDataResponse Send(string deviceId) =>
                    new CommandSendDataResponse(ReaderServiceHost.Command(client, Commands.SendDataToReader, new CommandSendDataRequest(deviceId, Encoding.ASCII.GetBytes("#")).SerializeAsByteArray()));
                var answer = Send(@"EXTERNAL\\VID_0000&PID_0001\\99");
                Assert.Equal(ResponseStatus.InvalidDevice, answer.Status);
                Assert.Equal(Exceptions.SendDataInvalidDeviceException, answer.Error);

                host.TcpReaderFor(AppTypes.Keyboard);
                const string reader = @"EXTERNAL\\VID_0000&PID_0001\\1";
                Assert.True(new CommandRemoveExternalDeviceResponse(ReaderServiceHost.Command(client, Commands.RemoveExternalDevice, new CommandRemoveExternalDeviceRequest(new DeviceIdentity(reader)).SerializeAsByteArray())).Success);
                answer = Send(reader);
                Assert.Equal(ResponseStatus.DeviceNotConnected, answer.Status);
                Assert.Equal(Exceptions.SendDataDeviceNotConnectedException, answer.Error);
                Assert.Equal(reader, answer.DeviceID);

                // The RD5 is the keyboard's reader, and the keyboard listens: the service keeps its reader running.
                const string rd5 = Devices.DevicesTests.Rd5;
                ReaderServiceHost.Command(client, Commands.SetDevicesConfiguration, new CommandSetDevicesConfigRequest(new[] { rd5 }).SerializeAsByteArray());
                client.DataReceived += (s, e) => { };
                Assert.True(host.Printed("INITIALIZE: " + rd5, ReaderServiceHost.Wait));
                answer = Send(rd5);
                Assert.Equal(ResponseStatus.CouldNotConnect, answer.Status);
                Assert.Equal(Exceptions.SendDataCouldNotConnectException, answer.Error);
                // The request's thread has ended: the service is idle again.
                System.Threading.Thread.Sleep(1000);
                long ticks = host.ProcessorTicks;
                System.Threading.Thread.Sleep(2000);
                Assert.True(host.ProcessorTicks - ticks < 100, $"the service used {host.ProcessorTicks - ticks} ticks in 2 s after the answer");
            }
        }
    }

    [Collection(ReaderServiceCollection.Name)]
    public class ReaderServiceRemoteAccessTests
    {
        static bool Listens(ReaderServiceHost host, int port) => host.InNetwork(() =>
        {
            using (var probe = new TcpClient())
            {
                try { probe.Connect(IPAddress.Loopback, port); return true; }
                catch (SocketException) { return false; }
            }
        });

        /// <summary>With the marker file RemoteAccess.Allowed beside it, the service takes the same commands over the encrypted TCP transport.</summary>
        [Fact]
        public void AnswersCommandsOverTcpWhenRemoteAccessIsAllowed()
        {
            using (var host = new ReaderServiceHost(folder => File.WriteAllText(Path.Combine(folder, "RemoteAccess.Allowed"), "")))
            {
                // The TCP server starts beside the pipe; the client connects once, inside the service's namespace.
                var end = DateTime.UtcNow + ReaderServiceHost.Wait;
                while (!Listens(host, 8080) && DateTime.UtcNow < end)
                    System.Threading.Thread.Sleep(100);
                var client = host.InNetwork(() => ReaderServiceHost.Client(AppTypes.Keyboard, "127.0.0.1:8080"));
                try
                {
                    while (!client.HelloService(out _, 500) && DateTime.UtcNow < end)
                        System.Threading.Thread.Sleep(100);
                    // The service keeps one request per connection, the last message: let the client's connect message
                    // be handled before the first command.
                    System.Threading.Thread.Sleep(500);

                    var added = new CommandAddExternalDeviceResponse(ReaderServiceHost.Command(client, Commands.AddExternalDevice, new CommandAddExternalDeviceRequest("0001", "127.0.0.1", 13001).SerializeAsByteArray()));
                    Assert.False(string.IsNullOrEmpty(added.DeviceID));
                    var set = new CommandSetDevicesConfigResponse(ReaderServiceHost.Command(client, Commands.SetDevicesConfiguration, new CommandSetDevicesConfigRequest(new[] { added.DeviceID }).SerializeAsByteArray()));
                    Assert.Equal(ResponseStatus.Success, set.Status);
                    var get = new CommandGetDevicesConfigResponse(ReaderServiceHost.Command(client, Commands.GetDevicesConfiguration, new CommandGetDevicesConfigRequest().SerializeAsByteArray()));
                    Assert.Equal(new[] { added.DeviceID }, get.DeviceIDs);
                    var sent = new CommandSendDataResponse(ReaderServiceHost.Command(client, Commands.SendDataToReader, new CommandSendDataRequest(added.DeviceID, Encoding.ASCII.GetBytes("#")).SerializeAsByteArray()));
                    Assert.Equal(ResponseStatus.InvalidLicense, sent.Status);
                }
                finally
                {
                    client.Dispose();
                }
            }
        }

        [Fact]
        public void OpensNoTcpPortWithoutTheMarkerFile()
        {
            using (var host = new ReaderServiceHost())
                Assert.False(Listens(host, 8080));
        }
    }
}
