// Stand-in for the Morpho fingerprint SDK: the fingerprint device itself.
// The folder named by the environment variable MORPHO_STANDIN_DIR holds one folder per connected scanner, named by its
// serial number. A finger is presented by putting a template file into that folder: the next capture takes the file
// (oldest name first), deletes it and returns its bytes as the template; an empty file is a capture with no finger on the
// sensor. With no file, a capture waits until its timeout ends.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Morpho
{
    internal static class FingerDevice
    {
        public const string DirectoryVariable = "MORPHO_STANDIN_DIR";

        /// <summary>The serial number in a device name such as "USB;SerialNumber=123;TYPE=MSO1300-E3L".</summary>
        public static string SerialNumber(string deviceName)
        {
            foreach (var part in (deviceName ?? string.Empty).Split(';'))
            {
                if (part.StartsWith("SerialNumber=", StringComparison.OrdinalIgnoreCase))
                    return part.Substring("SerialNumber=".Length);
            }
            return null;
        }

        /// <summary>The folder of a connected scanner, or null.</summary>
        public static string Folder(string deviceName)
        {
            var root = Environment.GetEnvironmentVariable(DirectoryVariable);
            var serial = SerialNumber(deviceName);
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(serial))
                return null;

            var folder = Path.Combine(root, serial);
            return Directory.Exists(folder) ? folder : null;
        }

        /// <summary>Waits up to timeoutSeconds for a presented finger; null when none came.</summary>
        public static byte[] Capture(string deviceName, int timeoutSeconds, CancellationToken cancel)
        {
            var end = DateTime.UtcNow.AddSeconds(Math.Max(timeoutSeconds, 0));
            do
            {
                var folder = Folder(deviceName);
                if (folder == null)
                    throw new IOException("The fingerprint device is not connected.");

                var file = Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
                if (file != null)
                {
                    var template = File.ReadAllBytes(file);
                    File.Delete(file);
                    return template;
                }
                Thread.Sleep(50);
            }
            while (DateTime.UtcNow < end && !cancel.IsCancellationRequested);

            return null;
        }
    }
}
