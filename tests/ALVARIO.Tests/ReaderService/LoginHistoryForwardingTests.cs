using ALVARIO.CredentialStorage;
using ALVARIO.Reader.Service;
using ALVARIO.Server.Db;
using ALVARIO.Server.Service;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Services.Shared;
using ALVARIO.Tests.Storage;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ALVARIO.Tests.ReaderService
{
    /// <summary>
    /// The reader service forwards the login history that its login service queued to the ALVARIO server. The server
    /// side is the server service's own handling of AddLoginHistory, behind its licence gate, on 127.0.0.1; the reader
    /// side is the forwarding that runs while the storage is the server (behind the client's licence gate).
    /// </summary>
    [Collection("storage-registry")]
    public class LoginHistoryForwardingTests
    {
        static LoginHistoryModel Record(string user, LoginHistoryType type) => new LoginHistoryModel
        {
            Stamp = DateTime.UtcNow, Domain = "CORP", User = user, Host = "PC1", Identifier = string.Empty, Type = type, Status = LoginHistoryStatus.Success
        };

        [Fact]
        public void QueuedRecordsReachTheServersHistoryAndLeaveTheQueue()
        {
            var user = "fwd" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var config = new ServerConfig();
            using (var server = new LoopbackServer(request => request.RequestType == ServerRequestTypes.AddLoginHistory
                ? ServerRemoteMethods.AddLoginHistory(new RequestAddLoginHistory(request.Data)).Result.Map().SerializeAsByteArray()
                : null))
            {
                try
                {
                    Assert.True(config.SetStorageHost("127.0.0.1"));
                    Assert.True(config.SetStoragePort(server.Port.ToString()));
                    LoginHistoryQueue.DeleteAsync().Wait();
                    Assert.True(LoginHistoryQueue.AddRecordAsync(Record(user, LoginHistoryType.Other)).Result);
                    Assert.True(LoginHistoryQueue.AddRecordAsync(Record(user, LoginHistoryType.LogoutAuto)).Result);

                    Assert.Equal(2, LoginHistoryQueueService.ForwardRecordsAsync().Result);

                    Assert.Empty(LoginHistoryQueue.GetRecordsAsync().Result);
                    var history = LoginHistoryFile.GetRecordsAsync(Path.Combine(ProgramRunner.BinDirectory, LoginHistoryDatabase.LOGIN_HISTORY_FILE), LoginHistoryDatabase.LOGIN_HISTORY_MUTEX).Result;
                    Assert.Equal(new[] { LoginHistoryType.Other, LoginHistoryType.LogoutAuto }, history.Where(x => x.User == user).Select(x => x.Type).ToArray());

                    // With the server gone the records wait in the queue.
                    server.Dispose();
                    Assert.True(LoginHistoryQueue.AddRecordAsync(Record(user, LoginHistoryType.Logout)).Result);
                    Assert.Equal(0, LoginHistoryQueueService.ForwardRecordsAsync().Result);
                    Assert.Single(LoginHistoryQueue.GetRecordsAsync().Result);
                }
                finally
                {
                    LoginHistoryQueue.DeleteAsync().Wait();
                    using (var key = TestRegistry.Open())
                    {
                        key.DeleteValue("AlvarioServerHost", false);
                        key.DeleteValue("AlvarioServerPort", false);
                    }
                }
            }
        }
    }
}
