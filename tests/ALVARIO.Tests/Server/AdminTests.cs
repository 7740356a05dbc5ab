using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.Reader.Shared.Extensions;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Server.Utils.Models;
using ALVARIO.Services.Shared;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ALVARIO.Tests.Server
{
    /// <summary>
    /// The administration program from its start, on the test run's X display (xvfb-run), driven with xdotool: Mono gives every
    /// control an X window named by its text, so buttons and labels are found by name and clicked with real pointer events.
    /// </summary>
    [Collection("server-service")]
    public class AdminTests : IClassFixture<AdminTests.WindowManager>
    {
        /// <summary>
        /// A desktop has a window manager, and WinForms under Mono raises a form's Activated event (where the login history
        /// starts loading and the licensed clients window closes) only through one: Debian's openbox on the test display.
        /// </summary>
        public sealed class WindowManager : IDisposable
        {
            readonly Process openbox = Process.Start(new ProcessStartInfo("openbox") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });

            public WindowManager() => Thread.Sleep(1000);

            /// <summary>Stops the window manager (STOP) or lets it go on (CONT): a busy one answers late.</summary>
            public void Signal(string signal)
            {
                using (var kill = Process.Start(new ProcessStartInfo("kill", $"-{signal} {openbox.Id}") { UseShellExecute = false }))
                    kill.WaitForExit();
            }

            public void Dispose()
            {
                try { openbox.Kill(); openbox.WaitForExit(5000); } catch { }
            }
        }

        const string Exe = "ALVARIO.Server.exe";

        sealed class Admin : IDisposable
        {
            public readonly string Directory;
            readonly Process process;

            public Admin()
            {
                var bin = ProgramRunner.BinDirectory;
                var files = System.IO.Directory.GetFiles(bin, "*.dll").Select(Path.GetFileName)
                    .Where(f => !f.StartsWith("ALVARIO.Tests") && !f.StartsWith("xunit") && !f.StartsWith("Microsoft.TestPlatform") && !f.StartsWith("Microsoft.VisualStudio"))
                    .Concat(new[] { Exe }).ToArray();
                Directory = ProgramRunner.CopyToTempFolder(files);
                var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(Directory, Exe)}\"") { WorkingDirectory = Directory, UseShellExecute = false };
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                process = Process.Start(psi);
            }

            public void Dispose()
            {
                try { process.Kill(); process.WaitForExit(5000); } catch { }
                try { System.IO.Directory.Delete(Directory, true); } catch { }
            }
        }

        static string Xdotool(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>The visible windows whose name is exactly <paramref name="name"/>.</summary>
        static string[] Windows(string name) =>
            Xdotool($"search --onlyvisible --name \"^{System.Text.RegularExpressions.Regex.Escape(name)}$\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

        static string[] WaitForWindows(string name, int count = 1)
        {
            string[] found = null;
            Assert.True(ServiceHost.WaitFor(() => (found = Windows(name)).Length >= count, 20000), "no window named " + name + " among: " + Xdotool("search --onlyvisible --name \"\" getwindowname %@").Replace("\n", "|"));
            return found;
        }

        static void Click(string window) => Xdotool($"mousemove --window {window} 5 5 click 1");

        /// <summary>The start: the main window with its three buttons, then the licence check's refusal, closed with OK.</summary>
        static string StartAndCloseTheLicenceRefusal(Admin admin)
        {
            WaitForWindows(ALVARIO.Server.Resources.Global.AppTitle);
            var import = WaitForWindows(ALVARIO.Server.Resources.Buttons.Import).Single();
            WaitForWindows(ALVARIO.Server.Resources.Buttons.LoginHistory);
            WaitForWindows(ALVARIO.Server.Resources.Buttons.LicensedClients);
            WaitForWindows(ALVARIO.Forms.Resources.StatusBar.LicenseOff);
            Click(WaitForWindows("OK").Single());
            Assert.True(ServiceHost.WaitFor(() => Windows(ALVARIO.Forms.Resources.StatusBar.LicenseOff).Length == 0, 10000));
            return import;
        }

        [Fact]
        public void StartOpensTheMainWindowAndTheLicenceCheckReportsTheRefusal()
        {
            using (var admin = new Admin())
            {
                StartAndCloseTheLicenceRefusal(admin);
            }
        }

        [Fact]
        public void LicensedClientsWindowClosesWithItsLicenceMessage()
        {
            using (var admin = new Admin())
            {
                StartAndCloseTheLicenceRefusal(admin);
                Click(WaitForWindows(ALVARIO.Server.Resources.Buttons.LicensedClients).Single());
                WaitForWindows(ALVARIO.Server.Resources.Errors.LicenseErrorTitle);
                Click(WaitForWindows("OK").Single());
                // The form closes itself on its first activation: the main window is all that is left.
                Assert.True(ServiceHost.WaitFor(() => Windows(ALVARIO.Server.Resources.Global.AppTitle).Length == 1 && Windows(ALVARIO.Server.Resources.LicensedClients.ColHardwareInfo).Length == 0, 10000));
            }
        }

        [Fact]
        public void LoginHistoryWindowOpensFromTheMainWindow()
        {
            using (var admin = new Admin())
            {
                var record = new LoginHistoryModel { Stamp = DateTime.UtcNow, Domain = "CORP", User = "anna", Host = "PC1", Identifier = "1234", Type = LoginHistoryType.Card, Status = LoginHistoryStatus.Success };
                Assert.True(LoginHistoryFile.AddRecordsAsync(Path.Combine(admin.Directory, "ALVARIO.LoginHistory.dat"), new[] { record }, "test-mutex").Result);
                StartAndCloseTheLicenceRefusal(admin);
                Click(WaitForWindows(ALVARIO.Server.Resources.Buttons.LoginHistory).Single());
                WaitForWindows(ALVARIO.Server.Resources.LoginHistory.LabelTimeRange);
                WaitForWindows(ALVARIO.Server.Resources.Global.AppTitle, 2);
            }
        }

        [Fact]
        public void ImportSettingsAreReadFromImportConfigAndSavedBackOnClose()
        {
            using (var admin = new Admin())
            {
                var file = Path.Combine(admin.Directory, "ImportConfig.xml");
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ImportConfigModel));
                var config = new ImportConfigModel();
                config.Csv.FilePath = "/srv/cards.csv";
                config.Csv.ScheduleDays = 5;
                config.Csv.ScheduleHour = 7;
                config.Ad.Path = "LDAP://127.0.0.1/dc=example,dc=org";
                config.Ad.RememberPassword = true;
                config.Ad.Password = "secret";
                using (var w = new StreamWriter(file)) serializer.Serialize(w, config);
                File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(-5));
                var written = File.GetLastWriteTimeUtc(file);
                var mainImport = StartAndCloseTheLicenceRefusal(admin);

                Click(mainImport);
                WaitForWindows(ALVARIO.Server.Resources.Import.LabelTitle);
                Thread.Sleep(2000);
                Xdotool("key alt+F4");
                Assert.True(ServiceHost.WaitFor(() => Windows(ALVARIO.Server.Resources.Import.LabelTitle).Length == 0, 10000), "the import window did not close");
                Assert.True(ServiceHost.WaitFor(() => File.GetLastWriteTimeUtc(file) > written, 5000), "ImportConfig.xml was not saved");

                ImportConfigModel saved;
                using (var r = new StreamReader(file)) saved = (ImportConfigModel)serializer.Deserialize(r);
                Assert.Equal("/srv/cards.csv", saved.Csv.FilePath);
                Assert.Equal(5, saved.Csv.ScheduleDays);
                Assert.Equal(7, saved.Csv.ScheduleHour);
                Assert.Equal("LDAP://127.0.0.1/dc=example,dc=org", saved.Ad.Path);
                Assert.Equal("secret", saved.Ad.Password);
            }
        }

        [Fact]
        public void CsvFileImportsIntoTheServerStoreAndShowsTheReport()
        {
            using (var admin = new Admin())
            {
                var csv = Path.Combine(admin.Directory, "cards.csv");
                File.WriteAllText(csv, "CORP;gina;0B1C2D3E;Gina's card;Pw3\r\n");
                // The import window reads its settings from ImportConfig.xml, as saved by an earlier session.
                var config = new ImportConfigModel();
                config.Csv.FilePath = csv;
                config.Csv.ImportNewOnly = false;
                using (var w = new StreamWriter(Path.Combine(admin.Directory, "ImportConfig.xml")))
                    new System.Xml.Serialization.XmlSerializer(typeof(ImportConfigModel)).Serialize(w, config);
                var mainImport = StartAndCloseTheLicenceRefusal(admin);

                Click(mainImport);
                WaitForWindows(ALVARIO.Server.Resources.Import.LabelTitle);
                var csvImport = WaitForWindows(ALVARIO.Server.Resources.Buttons.Import, 2).Single(w => w != mainImport);
                // The settings are loaded on the window's first activation: until then the path is empty and refused.
                for (int i = 0; i < 5 && Windows(ALVARIO.Server.Resources.Global.AppTitle).Length < 3; i++)
                {
                    var refused = Windows(ALVARIO.Server.Resources.Import.CsvValidErrorTitle).Length > 0;
                    if (refused) Click(WaitForWindows("OK").Single());
                    Thread.Sleep(1000);
                    if (refused || i == 0) Click(csvImport);
                    ServiceHost.WaitFor(() => Windows(ALVARIO.Server.Resources.Global.AppTitle).Length >= 3 || Windows(ALVARIO.Server.Resources.Import.CsvValidErrorTitle).Length > 0, 5000);
                }

                // The report: a third window of the program, with OK.
                WaitForWindows(ALVARIO.Server.Resources.Global.AppTitle, 3);
                WaitForWindows(ALVARIO.Server.Resources.Buttons.Ok);

                var id = "0B1C2D3E".ConvertMediaId(new MediaIdConvertorModel());
                var stored = new StorageLocal().GetByIdAsync(id, EntityTypes.Remote).Result;
                Assert.Equal("gina", stored.AlvarioCredentials?.User);
                var log = Path.Combine(admin.Directory, "logs", $"import-report-{DateTime.Now:yyyy}-{DateTime.Now:MM}.log");
                Assert.Contains("Imported: 1", File.ReadAllText(log));
            }
        }
    }
}
