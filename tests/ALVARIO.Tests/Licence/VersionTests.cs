using ALVARIO.Version;
using CYDAREL.Enums;
using CYDAREL.Utils;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using UpdaterConfiguration = ALVARIO.AutoUpdater.Shared.Configuration;

namespace ALVARIO.Tests.Licence
{
    public class VersionComparerTests
    {
        [Fact]
        public void VersionsCompareNumericallyPartByPart()
        {
            var comparer = new VersionComparer();
            Assert.Equal(-1, comparer.Compare("1.2", "1.10"));
            Assert.Equal(1, comparer.Compare("1.0", "1"));
            Assert.Equal(0, comparer.Compare("2.5.1", "2.5.1"));
            Assert.Equal(new[] { 1, 10, 3 }, VersionHelper.ParseVersion("1.10.3"));
            Assert.Null(VersionHelper.ParseVersion("1..2"));
            Assert.False(VersionHelper.IsValidVersion("1.a"));
            Assert.Throws<InvalidCastException>(() => comparer.Compare("x", "1"));
        }
    }

    /// <summary>Starts the update-service stand-in at the address of the test project's App.config, from a data file of its own.</summary>
    public sealed class UpdateServiceFixture : IDisposable
    {
        public const int Port = 18731;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "alvario-updates-" + Guid.NewGuid().ToString("N"));
        Process process;

        public UpdateServiceFixture()
        {
            Directory.CreateDirectory(Folder);
            // A package large enough that its download shows progress and can be cancelled.
            File.WriteAllBytes(Path.Combine(Folder, "ALVARIO.v9.9.9.msi"), new byte[1 << 20]);
            File.WriteAllText(Path.Combine(Folder, "versions.txt"), VersionInfo.ProductKey + " 9.9.9 2026-12-01T00:00:00Z ALVARIO.v9.9.9.msi\n");

            Start();
        }

        /// <summary>Starts the stand-in unless it runs.</summary>
        public void Start()
        {
            if (process != null && !process.HasExited)
                return;

            process?.Dispose();
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.BinDirectory, "UpdateService.exe")}\" \"{Path.Combine(Folder, "versions.txt")}\" {Port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            process = Process.Start(psi);
            string line = process.StandardOutput.ReadLine();
            Assert.StartsWith("Update service listening", line);
            process.StandardOutput.ReadToEndAsync();
        }

        public void Stop()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Stop();
            process.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>Version and update settings in the registry, and the latest-version check against the update-service stand-in.</summary>
    public class VersionTests : IClassFixture<UpdateServiceFixture>
    {
        [Fact]
        public void CurrentVersionComesFromTheRegistry()
        {
            using (var key = TestRegistry.Open())
            {
                var versionInfo = new VersionInfo();
                key.DeleteValue("Version", false);
                Assert.Equal("0.0.0", versionInfo.CurrentVersion);

                key.SetValue("Version", "2.5.1");
                Assert.Equal("2.5.1", versionInfo.CurrentVersion);
                Assert.True(versionInfo.IsCurrentVersionGreater("2.5.0"));
                Assert.False(versionInfo.IsCurrentVersionGreater("2.5.1"));
                key.DeleteValue("Version", false);
            }
        }

        [Fact]
        public void NewerVersionGivesItsDownloadLocationAndSameVersionIsUpToDate()
        {
            using (var key = TestRegistry.Open())
            {
                var versionInfo = new VersionInfo();
                versionInfo.Reset();
                key.SetValue("Version", "1.0.0");

                var response = VersionInfo.CheckForLatestVersionAsync(VersionInfo.ProductKey).Result;
                Assert.Equal(ResponseStatus.Success, response.Status);
                Assert.Equal("9.9.9", versionInfo.LatestVersion);
                Assert.Equal($"http://127.0.0.1:{UpdateServiceFixture.Port + 1}/files/ALVARIO.v9.9.9.msi", versionInfo.DownloadUrl);
                Assert.Equal(new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), DateTime.FromFileTimeUtc(versionInfo.LatestVersionCreation));
                Assert.False(versionInfo.IsLatestVersion);

                key.SetValue("Version", "9.9.9");
                versionInfo.Reset();
                Assert.Equal(ResponseStatus.Success, VersionInfo.CheckForLatestVersionAsync(VersionInfo.ProductKey).Result.Status);
                Assert.True(versionInfo.IsLatestVersion);
                key.DeleteValue("Version", false);
            }
        }

        [Fact]
        public void UnknownProductKeyAndUnreachableServiceGiveNoVersion()
        {
            var versionInfo = new VersionInfo();
            versionInfo.Reset();

            // The beta address (over https) with nothing listening: an error status with its message.
            var response = VersionInfo.CheckForLatestVersionAsync(VersionInfo.ProductKey, "https://127.0.0.1:1/UpdateService").Result;
            Assert.Equal(ResponseStatus.Exception, response.Status);
            Assert.NotEmpty(response.Message);
            Assert.Null(versionInfo.LastCheck);

            // The service knows no such product: no version, which the program reports as an unknown error.
            response = VersionInfo.CheckForLatestVersionAsync("UNKNOWNx64").Result;
            Assert.Null(response.Response);
            Assert.Null(versionInfo.IsLatestVersion);
        }

        [Fact]
        public void AutoUpdateAndBetaUpdateSettingsAreSavedInTheRegistry()
        {
            using (var key = TestRegistry.Open())
            {
                key.DeleteValue("DisableAutoUpdates", false);
                key.DeleteValue("AllowBetaUpdates", false);
                Assert.True(new UpdaterConfiguration().GetAllowAutoUpdates());
                Assert.False(new UpdaterConfiguration().GetAllowBetaUpdates());

                Assert.True(new UpdaterConfiguration().SetAllowAutoUpdates(false));
                Assert.True(new UpdaterConfiguration().SetAllowBetaUpdates(true));
                Assert.Equal(1, key.GetValue("DisableAutoUpdates"));
                Assert.Equal(1, key.GetValue("AllowBetaUpdates"));
                Assert.False(new UpdaterConfiguration().GetAllowAutoUpdates());
                Assert.True(new UpdaterConfiguration().GetAllowBetaUpdates());

                Assert.True(new UpdaterConfiguration().SetAllowAutoUpdates(true));
                Assert.True(new UpdaterConfiguration().SetAllowBetaUpdates(false));
                Assert.True(new UpdaterConfiguration().GetAllowAutoUpdates());
                Assert.False(new UpdaterConfiguration().GetAllowBetaUpdates());
                key.DeleteValue("DisableAutoUpdates", false);
                key.DeleteValue("AllowBetaUpdates", false);
            }
        }
    }
}
