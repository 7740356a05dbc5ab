using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Reader;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace ALVARIO.Tests.Readers
{
    /// <summary>What the reader service hands a reader: the fingerprint template format its clients want.</summary>
    internal sealed class ServiceLayer : IRDXReaderServiceXferLayer
    {
        public FingerprintTemplateFormats ActiveFingerprintTemplateFormat { get; set; }
    }

    /// <summary>
    /// The reader drivers (ALVARIO.Reader), made the way the reader service makes them (ALVARIOReader.InitializeReader) for a device
    /// as the device layer describes it, against device stand-ins: a TCP reader on 127.0.0.1 and the fingerprint SDK's
    /// stand-in (stubs/Morpho).
    /// </summary>
    public class ReaderDriverTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        static RemoteDevice Device(string id, DeviceTypes type, DeviceUsageTypes usage, string port) => new RemoteDevice
        {
            DeviceID = new DeviceIdentity(id), DeviceType = type, UsageType = usage, PortName = port, Connected = true
        };

        [Fact]
        public void TcpReaderPassesCardLinesAndReturnsTheReplyToACommand()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var device = Device(@"EXTERNAL\\VID_0000&PID_0001\\1", DeviceTypes.RD3B_TCP, DeviceUsageTypes.TcpReader, "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            var data = new BlockingCollection<ReaderDataEventArgs>();
            var responses = new BlockingCollection<ReaderResponseEventArgs>();
            using (var reader = ALVARIOReader.InitializeReader(device, new ServiceLayer()))
            {
                Assert.IsType<ALVARIOTcpReader>(reader);
                reader.DataReceived += (s, e) => data.Add(e);
                reader.ResponseReceived += (s, e) => responses.Add(e);
                reader.Start();
                var accept = listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(Wait), "the reader did not connect");
                using (var standIn = accept.Result)
                {
                    var stream = standIn.GetStream();
                    var card = Encoding.ASCII.GetBytes("0012345678\r\n");
                    stream.Write(card, 0, card.Length);
                    Assert.True(data.TryTake(out var read, Wait));
                    Assert.Equal("0012345678\r\n", Encoding.ASCII.GetString(read.Data));
                    Assert.Equal(device.DeviceID.ToString(), read.DeviceID);

                    // A command goes out as it is; the reader's reply line comes back as the one answer to it.
                    var tag = Guid.NewGuid();
                    reader.SendData(Guid.NewGuid(), Encoding.ASCII.GetBytes("#\r\n"), tag, true);
                    var buffer = new byte[16];
                    Assert.Equal("#\r\n", Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
                    // A card line that follows the reply in the same read is kept and passed on with the next read.
                    var reply = Encoding.ASCII.GetBytes("RD3B-1.02\r\n0087654321\r\n");
                    stream.Write(reply, 0, reply.Length);
                    Assert.True(responses.TryTake(out var response, Wait));
                    Assert.Equal(ResponseStatus.Success, response.Status);
                    Assert.Equal(tag, response.Tag);
                    Assert.Equal("RD3B-1.02\r\n", Encoding.ASCII.GetString(response.Data));
                    stream.Write(card, 0, card.Length);
                    Assert.True(data.TryTake(out read, Wait));
                    Assert.StartsWith("0087654321\r\n", Encoding.ASCII.GetString(read.Data));

                    // A command that gets no reply ends in NoResponse.
                    reader.SendData(Guid.NewGuid(), Encoding.ASCII.GetBytes("$RDS\r\n"), tag, true);
                    Assert.True(responses.TryTake(out response, Wait));
                    Assert.Equal(ResponseStatus.NoResponse, response.Status);
                    Assert.False(responses.TryTake(out _, TimeSpan.FromMilliseconds(700)));
                }
            }
            listener.Stop();
        }

        [Fact]
        public void FingerprintReaderDeliversAPresentedFingerInTheActiveFormat()
        {
            var folder = Path.Combine(Path.GetTempPath(), "alvario-morpho-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "fp1"));
            Environment.SetEnvironmentVariable("MORPHO_STANDIN_DIR", folder);
            var data = new BlockingCollection<ReaderDataEventArgs>();
            var device = Device(@"USB\\VID_225D&PID_000B\\fp1", DeviceTypes.RD3F, DeviceUsageTypes.FingerprintReader, "USB");
            try
            {
                using (var reader = ALVARIOReader.InitializeReader(device, new ServiceLayer { ActiveFingerprintTemplateFormat = FingerprintTemplateFormats.PKCOMPV2 }))
                {
                    reader.DataReceived += (s, e) => data.Add(e);
                    reader.Start();
                    Assert.False(data.TryTake(out _, TimeSpan.FromSeconds(2)), "data without a finger");

                    var template = new byte[] { 1, 2, 3, 4, 5 };
                    File.WriteAllBytes(Path.Combine(folder, "fp1", "finger.tpl"), template);
                    Assert.True(data.TryTake(out var read, Wait));
                    Assert.Equal(template, read.Data);
                    Assert.Equal(ReaderDataEventArgs.DATA_TYPE_FINGERPRINT, read.DataType);
                    Assert.Equal((int)FingerprintTemplateFormats.PKCOMPV2, read.DataFormat);
                    Assert.True(reader.IsConnected);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
