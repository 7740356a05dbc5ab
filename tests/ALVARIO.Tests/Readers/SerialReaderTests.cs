using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Reader;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Response;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ALVARIO.Tests.Readers
{
    /// <summary>
    /// An RFID reader of the RD5 family (RH5MC, which reports whether a card is in the field) as a stand-in on a
    /// pseudo-terminal: socat makes a pty pair, the driver opens one end as its serial port and the stand-in speaks the
    /// reader's side of the protocol on the other end. Mono's SerialPort opens a pty only with the ioctl shim
    /// (stubs/SerialPty) preloaded into the test run (LD_PRELOAD, as the README's test command does).
    /// </summary>
    public sealed class SerialReaderStandIn : IDisposable
    {
        public string Port { get; }
        public string Card { get; set; }
        public bool CardInField { get; set; }
        public BlockingCollection<string> Heard { get; } = new BlockingCollection<string>();

        private readonly string folder = Path.Combine(Path.GetTempPath(), "alvario-serial-" + Guid.NewGuid().ToString("N"));
        private readonly Process socat;
        private readonly FileStream device;
        private readonly Thread thread;

        public SerialReaderStandIn()
        {
            Directory.CreateDirectory(folder);
            Port = Path.Combine(folder, "reader");
            var end = Path.Combine(folder, "device");
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={end}") { UseShellExecute = false });
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!(File.Exists(Port) && File.Exists(end)) && DateTime.UtcNow < until)
                Thread.Sleep(50);
            device = new FileStream(end, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            thread = new Thread(Answer) { IsBackground = true };
            thread.Start();
        }

        public void Send(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            device.Write(bytes, 0, bytes.Length);
            device.Flush();
        }

        /// <summary>The reader's answers: "$FST" → T01/T00 (card in the field or not), "?" → the last card, "#" → its version.</summary>
        private void Answer()
        {
            var line = new StringBuilder();
            var buffer = new byte[64];
            try
            {
                int read;
                while ((read = device.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (char c in Encoding.ASCII.GetString(buffer, 0, read))
                    {
                        if (c == '?')
                        {
                            Heard.Add("?");
                            Send(Card + "\r\n");
                        }
                        else if (c == '\n')
                        {
                            var command = line.ToString().TrimEnd('\r');
                            line.Clear();
                            Heard.Add(command);
                            if (command == "$FST")
                                Send(CardInField ? "T01\r\n" : "T00\r\n");
                            else if (command == "#")
                                Send("RH5MC-B-2.16\r\n");
                        }
                        else
                        {
                            line.Append(c);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            if (!socat.HasExited)
                socat.Kill();
            socat.WaitForExit();
            device.Dispose();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>The driver takes a reply that comes within 500 ms; these tests run alone so that the machine is not busy.</summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class SerialTimingCollection
    {
        public const string Name = "serial-timing";
    }

    [Collection(SerialTimingCollection.Name)]
    public class SerialReaderTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public void RfidCardsFieldChangesAndCommandRepliesArriveFromTheSerialReader()
        {
            Assert.True(File.ReadAllText("/proc/self/maps").Contains("ptyshim"), "run the tests with LD_PRELOAD set to the pty ioctl shim (stubs/SerialPty, see the README)");

            using (var standIn = new SerialReaderStandIn())
            {
                var device = new RemoteDevice
                {
                    DeviceID = new DeviceIdentity(@"USB\\VID_0483&PID_A33C\\rh5mc1"), DeviceType = DeviceTypes.RD5, DeviceName = DeviceRD5.DEVICE_NAME_RH5MC,
                    UsageType = DeviceUsageTypes.RfidReader, PortName = standIn.Port, Connected = true
                };
                var data = new BlockingCollection<ReaderDataEventArgs>();
                var status = new BlockingCollection<ReaderStatusEventArgs>();
                var responses = new BlockingCollection<ReaderResponseEventArgs>();
                using (var reader = ALVARIOReader.InitializeReader(device, new ServiceLayer()))
                {
                    Assert.IsType<ALVARIORfidReader>(reader);
                    reader.DataReceived += (s, e) => data.Add(e);
                    reader.OnStatus += (s, e) => status.Add(e);
                    reader.ResponseReceived += (s, e) => responses.Add(e);
                    reader.Start();
                    Assert.True(reader.IsConnected, "the serial port did not open");

                    // At start the reader asks whether a card is in the field: no.
                    Assert.True(status.TryTake(out var field, Wait));
                    Assert.Equal(StatusEventTypes.OutFieldRfid, field.EventType);

                    // A raw command is written to the port as it is and the reader's reply line is its answer.
                    var tag = Guid.NewGuid();
                    reader.SendData(Guid.NewGuid(), Encoding.ASCII.GetBytes("#\r\n"), tag, true);
                    Assert.True(responses.TryTake(out var response, Wait));
                    Assert.Equal(ResponseStatus.Success, response.Status);
                    Assert.Equal(tag, response.Tag);
                    Assert.Equal("RH5MC-B-2.16\n", Encoding.ASCII.GetString(response.Data).Replace("\r", ""));

                    // A card: its code arrives as data and the card is in the field.
                    standIn.Card = "0012345678";
                    standIn.CardInField = true;
                    standIn.Send("0012345678\r\n");
                    Assert.True(status.TryTake(out field, Wait));
                    Assert.Equal(StatusEventTypes.InFieldRfid, field.EventType);
                    Assert.True(data.TryTake(out var card, Wait));
                    Assert.Equal("0012345678", Encoding.ASCII.GetString(card.Data).Trim());
                    Assert.Equal(device.DeviceID.ToString(), card.DeviceID);

                    // The in-field query is answered by the driver itself.
                    reader.SendData(Guid.NewGuid(), new SendDataIsInFieldRequest(false, false).SerializeAsByteArray(), tag, true);
                    Assert.True(responses.TryTake(out response, Wait));
                    Assert.Equal(ResponseStatus.Success, response.Status);
                    var inField = new SendDataIsInFieldResponse(response.Data);
                    Assert.True(inField.IsInFieldRfid);
                    Assert.Equal("0012345678", inField.RfidCodeInField);

                    // The card is taken away: the next field query says so.
                    standIn.CardInField = false;
                    Assert.True(status.TryTake(out field, Wait));
                    Assert.Equal(StatusEventTypes.OutFieldRfid, field.EventType);
                    Assert.False(data.TryTake(out _, TimeSpan.Zero));
                }
            }
        }

        [Fact]
        public void AReaderWhosePortCannotBeSetYetConnectsOnceItIsKnown()
        {
            using (var standIn = new SerialReaderStandIn())
            {
                var device = new RemoteDevice
                {
                    DeviceID = new DeviceIdentity(@"USB\\VID_0483&PID_A33C\\rh5mc2"), DeviceType = DeviceTypes.RD5, DeviceName = DeviceRD5.DEVICE_NAME_RH5MC,
                    UsageType = DeviceUsageTypes.RfidReader, PortName = null, Connected = true
                };
                using (var reader = ALVARIOReader.InitializeReader(device, new ServiceLayer()))
                {
                    reader.Start();
                    Assert.False(reader.IsConnected);
                    Assert.True(reader.IsPortOccupied);

                    // Just attached, the device has no port name yet, and the port cannot be set; once it has one, the reader's
                    // retry opens it.
                    device.PortName = standIn.Port;
                    var until = DateTime.UtcNow + Wait;
                    while (!reader.IsConnected && DateTime.UtcNow < until)
                        System.Threading.Thread.Sleep(100);
                    Assert.True(reader.IsConnected, "the reader did not retry its port");
                }
            }
        }
    }
}
