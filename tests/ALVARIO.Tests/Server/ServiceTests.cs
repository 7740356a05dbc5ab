using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.Reader.Shared.Extensions;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Server.Service;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Utils.Models;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace ALVARIO.Tests.Server
{
    /// <summary>The service programs bind UDP 8888 (discovery): one at a time.</summary>
    [CollectionDefinition("server-service", DisableParallelization = true)]
    public class ServerServiceCollection { }

    [Collection("server-service")]
    public class ServiceTests
    {
        static string LicenseError => ALVARIO.Server.Service.Resources.Errors.LicenseError;

        [Fact]
        public void UnderMonoServiceEveryRequestGetsTheLicenceErrorAndSigtermStopsIt()
        {
            var port = ServiceHost.FreePort();
            ServiceHost.SetServerPort(port);
            using (var host = new ServiceHost())
            {
                host.Start(port);

                using (var comm = new ServerComm("127.0.0.1", port))
                {
                    var hello = comm.HelloAsync().Result;
                    Assert.False(hello.Success);
                    Assert.Equal(LicenseError, hello.Error);
                }

                using (var credentials = new StorageRemote("127.0.0.1", port))
                {
                    var result = credentials.GetByIdAsync("04A1B2C3").Result;
                    Assert.False(result.Success);
                    Assert.Equal(LicenseError, result.Error);
                }

                using (var passwords = new PasswordStorage.StorageRemote("127.0.0.1", port))
                {
                    var result = passwords.GetGroupsAsync(@"CORP\anna", GroupTypes.Server, "secret").Result;
                    Assert.False(result.Success);
                    Assert.Equal(LicenseError, result.Error);
                }

                Assert.True(host.Stop(), "OnStop did not end the service");
                Assert.Contains("Server listening on port " + port, host.Output);
                Assert.False(ServiceHost.Accepts(port));
                Assert.DoesNotContain("Exception", host.Output);
            }
        }

        [Fact]
        public void ChangedServerPortMovesTheListener()
        {
            // Mono keeps registry values it has read in memory per process, so the new port is written in the process
            // that runs the service: OnStart as the service host calls it.
            var first = ServiceHost.FreePort();
            ServiceHost.SetServerPort(first);
            var service = new ALVARIOServerService();
            var onStart = typeof(ALVARIOServerService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);
            var onStop = typeof(ALVARIOServerService).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic);
            onStart.Invoke(service, new object[] { new string[0] });
            try
            {
                Assert.True(ServiceHost.WaitFor(() => ServiceHost.Accepts(first), 5000));
                var second = ServiceHost.FreePort();
                ServiceHost.SetServerPort(second);
                Assert.True(ServiceHost.WaitFor(() => ServiceHost.Accepts(second), 8000), "the listener did not move");
                Assert.False(ServiceHost.Accepts(first));
            }
            finally
            {
                onStop.Invoke(service, null);
            }
            // Stopped means stopped: no port timer is left to open a listener again.
            var third = ServiceHost.FreePort();
            ServiceHost.SetServerPort(third);
            Assert.False(ServiceHost.WaitFor(() => ServiceHost.Accepts(third), 4500), "a listener opened after OnStop");
        }

        [Fact]
        public void ScheduledCsvImportWritesTheIdentifiersAndAppendsTheMonthlyReport()
        {
            var port = ServiceHost.FreePort();
            ServiceHost.SetServerPort(port);
            using (var host = new ServiceHost())
            {
                var now = DateTime.Now;
                if (now.Minute == 59 && now.Second > 45)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(61 - now.Second));
                    now = DateTime.Now;
                }
                var csv = Path.Combine(host.Directory, "ids.csv");
                File.WriteAllText(csv, "CORP;anna;04a1b2c3;Anna's card;Secret1\r\nCORP;bob;04D5E6F7\r\nCORP;carl\r\n");
                var config = new ImportConfigModel();
                config.Csv.FilePath = csv;
                config.Csv.ScheduleDays = 127;
                config.Csv.ScheduleHour = now.Hour;
                config.Csv.ImportNewOnly = false;
                WriteXml(config, Path.Combine(host.Directory, "ImportConfig.xml"));

                host.Start(port);
                var log = Path.Combine(host.Directory, "logs", $"import-report-{now:yyyy}-{now:MM}.log");
                Assert.True(ServiceHost.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Imported: 2")), "no report: " + host.Output);
                Assert.True(host.Stop());

                var text = File.ReadAllText(log);
                Assert.Contains(string.Format(ALVARIO.Server.Service.Resources.Import.ReportAutoImport, now.ToShortDateString(), ""), text);
                Assert.Contains("Row 3: Unexpected error during entry parsing", text);

                var storage = new StorageLocal();
                var options = new MediaIdConvertorModel();
                var remote = storage.GetByIdAsync("04A1B2C3".ConvertMediaId(options), EntityTypes.Remote).Result;
                Assert.True(remote.Success);
                Assert.Equal("anna", remote.AlvarioCredentials.User);
                Assert.Equal("Anna's card", remote.AlvarioCredentials.Name);
                var pending = storage.GetByIdAsync("04D5E6F7".ConvertMediaId(options), EntityTypes.Pending).Result;
                Assert.Equal("bob", pending.AlvarioCredentials.User);
            }
        }

        static void WriteXml(ImportConfigModel config, string path)
        {
            using (var w = new StreamWriter(path))
                new System.Xml.Serialization.XmlSerializer(typeof(ImportConfigModel)).Serialize(w, config);
        }
    }
}
