using ALVARIO.Server.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ALVARIO.Tests.Storage
{
    /// <summary>
    /// The storage tests write the shared test registry and delete keys in it. Mono's file registry marks a key handle
    /// "for deletion" when another thread deletes keys at the same moment, so these tests run alone.
    /// </summary>
    [CollectionDefinition("storage-registry", DisableParallelization = true)]
    public class StorageRegistryCollection
    {
    }

    /// <summary>
    /// Builds ISO/IEC 19794-2:2005 finger minutiae records: a finger is a seeded set of minutiae, a second impression of it
    /// is the same set turned, shifted, jittered, with some minutiae lost and some spurious ones added.
    /// </summary>
    internal static class IsoTemplates
    {
        public static List<(double X, double Y, double Angle)> Finger(int seed, int count = 35)
        {
            var random = new Random(seed);
            return Enumerable.Range(0, count)
                .Select(_ => (20 + random.NextDouble() * 216, 20 + random.NextDouble() * 320, random.NextDouble() * 360))
                .ToList();
        }

        /// <summary>The finger turned counterclockwise by <paramref name="degrees"/> about the image centre and shifted.</summary>
        public static List<(double X, double Y, double Angle)> Impression(List<(double X, double Y, double Angle)> finger, int seed,
            double degrees = 12, double shiftX = 9, double shiftY = -6)
        {
            var random = new Random(seed);
            double phi = degrees * Math.PI / 180, cx = 128, cy = 180;
            var result = new List<(double X, double Y, double Angle)>();
            foreach (var m in finger.Skip(5))
            {
                double dx = m.X - cx, dy = m.Y - cy;
                result.Add((cx + dx * Math.Cos(phi) + dy * Math.Sin(phi) + shiftX + random.NextDouble() * 4 - 2,
                    cy - dx * Math.Sin(phi) + dy * Math.Cos(phi) + shiftY + random.NextDouble() * 4 - 2,
                    (m.Angle + degrees + random.NextDouble() * 8 - 4 + 360) % 360));
            }
            result.AddRange(Finger(seed + 1000, 4));
            return result;
        }

        public static byte[] Encode(List<(double X, double Y, double Angle)> minutiae)
        {
            var bytes = new List<byte>();
            int length = 24 + 4 + minutiae.Count * 6 + 2;
            bytes.AddRange(new byte[] { (byte)'F', (byte)'M', (byte)'R', 0, (byte)' ', (byte)'2', (byte)'0', 0 });
            bytes.AddRange(new[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length });
            bytes.AddRange(new byte[] { 0, 0, 1, 0, 1, 104, 0, 197, 0, 197, 1, 0 }); // 256 x 360 pixels at 500 dpi, one view
            bytes.AddRange(new byte[] { 2, 0, 80, (byte)minutiae.Count });
            foreach (var m in minutiae)
            {
                int x = (int)Math.Round(Math.Max(0, m.X)), y = (int)Math.Round(Math.Max(0, m.Y));
                bytes.AddRange(new[] { (byte)(0x40 | (x >> 8)), (byte)x, (byte)(y >> 8), (byte)y, (byte)Math.Round(m.Angle * 256 / 360 % 256), (byte)60 });
            }
            bytes.AddRange(new byte[] { 0, 0 });
            return bytes.ToArray();
        }
    }

    /// <summary>
    /// An ALVARIO server on 127.0.0.1 for the client side: the suite's own Comm.Server, answering each ServerRequest with
    /// what <see cref="Answer"/> gives (no answer when it gives null).
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly ALVARIO.Comm.Server server = new ALVARIO.Comm.Server();

        public int Port { get; } = FreePort();

        public Func<ServerRequest, byte[]> Answer { get; set; }

        public ConcurrentQueue<ServerRequest> Requests { get; } = new ConcurrentQueue<ServerRequest>();

        public LoopbackServer(Func<ServerRequest, byte[]> answer = null)
        {
            Answer = answer;
            server.ClientMessage = (client, message) =>
            {
                var request = new ServerRequest(message);
                Requests.Enqueue(request);
                var data = Answer?.Invoke(request);
                if (data != null)
                    server.Send(client, new ServerResponse(request.Uid, data).SerializeAsBase64());
            };
            server.Start(IPAddress.Loopback, Port);
        }

        /// <summary>A port on this machine that nothing listens on.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => server.Dispose();
    }
}
