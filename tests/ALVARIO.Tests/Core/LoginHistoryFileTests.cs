using ALVARIO.Services.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ALVARIO.Tests.Core
{
    /// <summary>The login-history queue file the sign-in programs append to and the storage sync reads and clears.</summary>
    public class LoginHistoryFileTests
    {
        [Fact]
        public void RecordsAreAddedReadBackAndDeleted()
        {
            var file = Path.Combine(Path.GetTempPath(), "alvario-history-" + Guid.NewGuid().ToString("N") + ".dat");
            const string mutex = "alvario-test-history";
            try
            {
                var first = new LoginHistoryModel
                {
                    Stamp = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), Domain = "CORP", User = "jiří", Host = "PC-1",
                    Identifier = "0012ABCD", Type = LoginHistoryType.Card, Status = LoginHistoryStatus.Success
                };
                var second = new LoginHistoryModel
                {
                    Stamp = first.Stamp.AddMinutes(5), Domain = "CORP", User = "anna", Host = "PC-2",
                    Identifier = "", Type = LoginHistoryType.Logout, Status = LoginHistoryStatus.Error
                };
                Assert.True(LoginHistoryFile.AddRecordAsync(file, first, mutex).Result);
                Assert.True(LoginHistoryFile.AddRecordAsync(file, second, mutex).Result);

                var progress = new List<int>();
                var records = LoginHistoryFile.GetRecordsAsync(file, mutex, (s, e) => progress.Add(e.Percent)).Result;
                Assert.Equal(new[] { first, second }, records);
                Assert.Equal(first.Stamp, records[0].Stamp);
                Assert.Equal("jiří", records[0].User);
                Assert.Equal(LoginHistoryType.Logout, records[1].Type);
                Assert.Equal(100, progress.Last());

                // Deleting the records sent so far keeps what was queued after them.
                Assert.True(LoginHistoryFile.DeleteAsync(file, 1, mutex).Result);
                Assert.Equal(new[] { second }, LoginHistoryFile.GetRecordsAsync(file, mutex).Result);

                Assert.True(LoginHistoryFile.DeleteAsync(file, mutex).Result);
                Assert.False(File.Exists(file));
                Assert.Empty(LoginHistoryFile.GetRecordsAsync(file, mutex).Result);
                Assert.True(LoginHistoryFile.DeleteAsync(file, mutex).Result);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
