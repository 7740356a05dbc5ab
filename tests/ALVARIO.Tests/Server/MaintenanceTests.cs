using ALVARIO.Services.Shared;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ALVARIO.Tests.Server
{
    public class MaintenanceTests
    {
        const string Data = "ALVARIO.LoginHistory.dat";

        static LoginHistoryModel Record(string user, int minutes) => new LoginHistoryModel
        {
            Stamp = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc).AddMinutes(minutes),
            Domain = "CORP", User = user, Host = "PC1", Identifier = "1234",
            Type = LoginHistoryType.Card, Status = LoginHistoryStatus.Success
        };

        [Fact]
        public void RemovesDuplicatesKeepsBackupAndReportsCounts()
        {
            var dir = ProgramRunner.CopyToTempFolder("ALVARIO.Server.Maintenance.exe", "ALVARIO.dll");
            var exe = Path.Combine(dir, "ALVARIO.Server.Maintenance.exe");
            var file = Path.Combine(dir, Data);

            Assert.Contains("Login history file not found.", ProgramRunner.Run(exe, dir));

            var records = new[] { Record("anna", 0), Record("bob", 1), Record("anna", 0), Record("carl", 2), Record("bob", 1) };
            Assert.True(LoginHistoryFile.AddRecordsAsync(file, records, "test-mutex").Result);

            var output = ProgramRunner.Run(exe, dir);
            Assert.Contains("Removed 2 duplicit records.", output);
            Assert.True(File.Exists(Path.Combine(dir, "ALVARIO.LoginHistory.bak")));
            var kept = LoginHistoryFile.GetRecordsAsync(file, "test-mutex").Result;
            Assert.Equal(new[] { "anna", "bob", "carl" }, kept.Select(x => x.User));

            output = ProgramRunner.Run(exe, dir);
            Assert.Contains("Removed 0 duplicit records.", output);
            Assert.True(File.Exists(Path.Combine(dir, "ALVARIO.LoginHistory.bak1")));
            Assert.Equal(3, LoginHistoryFile.GetRecordsAsync(file, "test-mutex").Result.Count);
        }
    }
}
