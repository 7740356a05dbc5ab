using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Reader;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Tests.ReaderService;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ALVARIO.Tests.Readers
{
    /// <summary>
    /// A MIFARE card on a PC/SC reader: Debian's pcscd with the virtual reader driver of vsmartcard-vpcd, named like an
    /// ACS ACR122U ("ACS ACR122 00 00", which the driver's SCardLib gives its Windows form "ACS ACR122 0"), and a card
    /// stand-in that plugs into the virtual reader over TCP and answers the UID command. pcscd runs in a network namespace
    /// of its own; its socket is the usual one (/run/pcscd), so no other pcscd may run meanwhile.
    /// </summary>
    public sealed class VirtualCard : IDisposable
    {
        private readonly TcpClient reader;
        private readonly Thread thread;
        private readonly byte[] uid;
        private readonly byte[] status;

        /// <param name="status">The status word that ends its answer to the UID command: 90 00 unless given.</param>
        public VirtualCard(TcpClient reader, byte[] uid, byte[] status = null)
        {
            this.reader = reader;
            this.uid = uid;
            this.status = status ?? new byte[] { 0x90, 0x00 };
            thread = new Thread(Answer) { IsBackground = true };
            thread.Start();
        }

        private static byte[] Read(Stream stream, int count)
        {
            var bytes = new byte[count];
            for (int done = 0; done < count;)
            {
                int read = stream.Read(bytes, done, count - done);
                if (read <= 0)
                    return null;
                done += read;
            }
            return bytes;
        }

        private static void Write(Stream stream, byte[] message)
        {
            stream.Write(new[] { (byte)(message.Length >> 8), (byte)message.Length }, 0, 2);
            stream.Write(message, 0, message.Length);
        }

        /// <summary>vpcd's messages: 2-byte length, then a control byte (0 off, 1 on, 2 reset, 4 ATR) or a command APDU.</summary>
        private void Answer()
        {
            try
            {
                var stream = reader.GetStream();
                byte[] length;
                while ((length = Read(stream, 2)) != null)
                {
                    var message = Read(stream, (length[0] << 8) | length[1]);
                    if (message == null)
                        return;
                    if (message.Length == 1)
                    {
                        if (message[0] == 4)
                            Write(stream, new byte[] { 0x3B, 0x80, 0x01, 0x81 }); // an ATR offering T=1 only
                    }
                    else if (message.Take(4).SequenceEqual(new byte[] { 0xFF, 0xCA, 0x00, 0x00 }))
                    {
                        Write(stream, uid.Concat(status).ToArray());
                    }
                    else
                    {
                        Write(stream, new byte[] { 0x6D, 0x00 });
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

        /// <summary>Takes the card off the reader.</summary>
        public void Dispose() => reader.Close();
    }

    public class MifareReaderTests : IDisposable
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
        readonly string folder = Path.Combine(Path.GetTempPath(), "alvario-pcsc-" + Guid.NewGuid().ToString("N"));
        Process pcscd;

        public void Dispose()
        {
            if (pcscd != null && !pcscd.HasExited)
            {
                using (var kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + pcscd.Id) { UseShellExecute = false }))
                    kill.WaitForExit();
                if (!pcscd.WaitForExit(5000))
                    pcscd.Kill();
            }
            pcscd?.WaitForExit();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        [Fact]
        public void CardUidArrivesAsDataWithTheFieldStatus()
        {
            Assert.True(File.Exists("/usr/sbin/pcscd") && File.Exists("/usr/lib/pcsc/drivers/serial/libifdvpcd.so"), "install pcscd and vsmartcard-vpcd (see the README)");
            Directory.CreateDirectory(Path.Combine(folder, "reader.conf.d"));
            File.WriteAllText(Path.Combine(folder, "reader.conf.d", "vpcd"),
                "FRIENDLYNAME \"ACS ACR122\"\nDEVICENAME /dev/null:0x8C7B\nLIBPATH /usr/lib/pcsc/drivers/serial/libifdvpcd.so\nCHANNELID 0x8C7B\n");
            Assert.False(File.Exists("/run/pcscd/pcscd.pid") && Process.GetProcesses().Any(p => p.ProcessName == "pcscd"), "another pcscd is running");
            var psi = new ProcessStartInfo("unshare", $"-n sh -c \"ip link set lo up && exec pcscd --foreground --config {folder}/reader.conf.d\"") { UseShellExecute = false, RedirectStandardOutput = true };
            pcscd = Process.Start(psi);
            pcscd.OutputDataReceived += (s, e) => { };
            pcscd.BeginOutputReadLine();

            var device = new RemoteDevice
            {
                DeviceID = new DeviceIdentity(@"USB\\VID_072F&PID_2200\\acr1"), DeviceType = DeviceTypes.ACR122U, DeviceName = DeviceACR122U.DEVICE_NAME,
                UsageType = DeviceUsageTypes.MifareReader, PortName = DeviceACR122U.DEVICE_NAME, Connected = true
            };
            var data = new BlockingCollection<ReaderDataEventArgs>();
            var status = new BlockingCollection<ReaderStatusEventArgs>();
            using (var reader = ALVARIOReader.InitializeReader(device, new ServiceLayer()))
            {
                Assert.IsType<ALVARIOMifareReader>(reader);
                reader.DataReceived += (s, e) => data.Add(e);
                reader.OnStatus += (s, e) => status.Add(e);

                // The virtual reader takes cards once pcscd runs; the driver finds the reader by its name.
                var until = DateTime.UtcNow + Wait;
                TcpClient slot = null;
                while (slot == null && DateTime.UtcNow < until)
                {
                    slot = ReaderServiceHost.InNetwork($"/proc/{pcscd.Id}/ns/net", () =>
                    {
                        var client = new TcpClient();
                        try { client.Connect("127.0.0.1", 0x8C7B); return client; }
                        catch (SocketException) { client.Close(); return null; }
                    });
                    if (slot == null)
                        Thread.Sleep(200);
                }
                Assert.NotNull(slot);
                reader.Start();
                Assert.True(WaitFor(() => reader.IsConnected), "the driver found no reader named " + device.DeviceName);

                using (new VirtualCard(slot, new byte[] { 0x04, 0xA1, 0xB2, 0xC3 }))
                {
                    Assert.True(data.TryTake(out var card, Wait), "no card data");
                    Assert.Equal("C3B2A10400000000", Encoding.ASCII.GetString(card.Data));
                    Assert.Contains(status.ToArray(), x => x.EventType == StatusEventTypes.InFieldMifare);
                }
                Assert.True(WaitFor(() => status.ToArray().Last().EventType == StatusEventTypes.OutFieldMifare), "the card's removal was not seen");

                // A card that refuses the UID command (status 6A 81) is in the field, but gives no card data.
                using (new VirtualCard(ReaderServiceHost.InNetwork($"/proc/{pcscd.Id}/ns/net", () => new TcpClient("127.0.0.1", 0x8C7B)), new byte[0], new byte[] { 0x6A, 0x81 }))
                {
                    Assert.True(WaitFor(() => status.ToArray().Last().EventType == StatusEventTypes.InFieldMifare), "the second card was not seen");
                    Assert.False(data.TryTake(out var refused, TimeSpan.FromSeconds(2)), "card data from a refused UID command: " + (refused == null ? "" : Encoding.ASCII.GetString(refused.Data)));
                }
            }
        }

        static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow + Wait;
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
