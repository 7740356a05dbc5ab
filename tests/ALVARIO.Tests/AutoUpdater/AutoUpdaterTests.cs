using ALVARIO.Server.Service;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Responses;
using ALVARIO.Tests.Server;
using ALVARIO.Tests.Storage;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ALVARIO.Tests.AutoUpdater
{
    [Collection("server-service")]
    public class AutoUpdaterTests
    {
        const string Exe = "ALVARIO.AutoUpdater.exe";

        static void SetValues(params (string Name, object Value)[] values)
        {
            using (var key = TestRegistry.Open())
            {
                foreach (var v in values)
                {
                    if (v.Value == null) key.DeleteValue(v.Name, false);
                    else key.SetValue(v.Name, v.Value);
                }
                key.Flush();
            }
        }

        static string RunUpdater() => ProgramRunner.Run(Path.Combine(ProgramRunner.BinDirectory, Exe), Path.GetTempPath());

        [Fact]
        public void WithAutoUpdatesOffNothingIsAsked()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                SetValues(("DisableAutoUpdates", 1), ("AlvarioServerHost", "127.0.0.1"), ("AlvarioServerPort", ((IPEndPoint)listener.LocalEndpoint).Port.ToString()));
                Assert.Contains("Automatic updates are disabled.", RunUpdater());
                Assert.False(listener.Pending());
            }
            finally
            {
                listener.Stop();
                SetValues(("DisableAutoUpdates", null));
            }
        }

        [Fact]
        public void AgainstTheServerServiceTheRequestEndsInItsLicenceRefusal()
        {
            int port = ServiceHost.FreePort();
            ServiceHost.SetServerPort(port);
            SetValues(("AlvarioServerHost", "127.0.0.1"), ("AlvarioServerPort", port.ToString()));
            using (var service = new ServiceHost())
            {
                service.Start(port);
                Assert.Contains("Update failed: The server has no active license with the Server module.", RunUpdater());
            }
        }

        /// <summary>A finished download where no installer exists (msiexec is Windows'): reported as the other failures are.</summary>
        [Fact]
        public void AFinishedDownloadWithoutAnInstallerEndsInUpdateFailed()
        {
            var file = Path.Combine(Path.GetTempPath(), "ALVARIO.v3.0.0.0.x64.msi");
            using (var server = new LoopbackServer(request => new ResponseGetClientUpdate { Success = true, FileName = Path.GetFileName(file), FileData = "AQID" }.SerializeAsByteArray()))
            {
                SetValues(("AlvarioServerHost", "127.0.0.1"), ("AlvarioServerPort", server.Port.ToString()));
                try
                {
                    var output = RunUpdater();
                    Assert.Contains("Installing " + file, output);
                    Assert.Contains("Update failed: ", output);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void BlocksOfTheNewerSetupFromTheServersHandlerAreJoinedIntoOneFile()
        {
            var setup = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServerRemoteMethods).Assembly.CodeBase).LocalPath), "setup");
            var original = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7)).ToArray();
            Directory.CreateDirectory(setup);
            File.WriteAllBytes(Path.Combine(setup, "ALVARIO.v3.0.0.0.x64.msi"), original);
            var target = ProgramRunner.CopyToTempFolder();
            SetValues(("Version", "3.0.0.0"));
            try
            {
                // The server's handler answers as it does behind its licence gate, for a client of version 2.0.
                var result = ALVARIO.AutoUpdater.Program.DownloadAsync(async block => new ResponseGetClientUpdate((await ServerRemoteMethods.GetClientUpdate(
                    new RequestGetClientUpdate(new RequestGetClientUpdate { Version = "2.0.0.0", X64Bit = true, BlockIndex = block, BlockSize = 65536 }.SerializeAsByteArray())))
                    .Map().SerializeAsByteArray()).Map(), target).Result;

                Assert.True(result.Success);
                Assert.Equal(Path.Combine(target, "ALVARIO.v3.0.0.0.x64.msi"), result.FileName);
                Assert.Equal(original, File.ReadAllBytes(result.FileName));
            }
            finally
            {
                SetValues(("Version", null));
                Directory.Delete(setup, true);
                Directory.Delete(target, true);
            }
        }
    }
}
