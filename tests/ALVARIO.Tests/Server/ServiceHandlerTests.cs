using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.Reader.Shared.Extensions;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Server.Db;
using ALVARIO.Server.Db.Models;
using ALVARIO.Server.Service;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Responses;
using ALVARIO.Server.Shared.Results;
using ALVARIO.Server.Utils;
using ALVARIO.Server.Utils.Models;
using ALVARIO.Services.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ALVARIO.Tests.Server
{
    /// <summary>
    /// Behind the licence gate (which the stand-in always closes): the calls each request case of the service makes, with the
    /// server's entity type, its mapper and the client's parsing of the reply.
    /// </summary>
    [Collection("server-service")]
    public class ServiceHandlerTests
    {
        static ExternalIdentifierModel Id(string user, string id, string name = "", string password = "") =>
            new ExternalIdentifierModel { Domain = "CORP", User = user, ID = id.ConvertMediaId(new MediaIdConvertorModel()), Name = name, Password = password };

        [Fact]
        public void CredentialRequestsServeWhatTheImportWrote()
        {
            var report = new List<string>();
            var dana = Id("dana", "0A0B0C0D", "Dana", "Pw1");
            ImportProvider.ImportExternalIdentifiers(report, new List<ExternalIdentifierModel> { dana, Id("eve", "0E0F1011") }, true, false, false);
            Assert.Contains("Imported: 2", report);

            var storage = new StorageLocal();

            // GetById: storage.GetByIdAsync(id, <server entity type>, false, login, host, type) -> Mapper -> bytes -> client.
            var bytes = storage.GetByIdAsync(dana.ID, EntityTypes.Remote, false, false, null, null).Result.Map().SerializeAsByteArray();
            var byId = new ResponseGetById(bytes).Map();
            Assert.True(byId.Success);
            Assert.Equal("dana", byId.AlvarioCredentials.User);
            Assert.Equal("Dana", byId.AlvarioCredentials.Name);

            // Save from a client, then GetByIds.
            var card = new ALVARIOCredentialsCard("Frank", "1A2B3C4D", "CORP", "frank", "Pw2");
            var saved = new ResponseSave(storage.SaveAsync(card, EntityTypes.Remote).Result.Map().SerializeAsByteArray()).Map();
            Assert.True(saved.Success);
            var byIds = new ResponseGetByIds(storage.GetByIdsAsync(new List<string> { dana.ID, "1A2B3C4D" }, EntityTypes.Remote).Result.Map().SerializeAsByteArray()).Map();
            Assert.Equal(new[] { "dana", "frank" }, byIds.AlvarioCredentials.Select(x => x?.User));

            // A second run with "new only" skips what exists.
            report.Clear();
            ImportProvider.ImportExternalIdentifiers(report, new List<ExternalIdentifierModel> { dana }, false, false, false);
            Assert.Contains("Skipped: 1", report);
        }

        [Fact]
        public void AddLoginHistoryLandsInTheHistoryFileAndQueriesFilterAndSort()
        {
            var file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(LoginHistoryDatabase).Assembly.CodeBase).LocalPath), LoginHistoryDatabase.LOGIN_HISTORY_FILE);
            File.Delete(file);
            try
            {
                var now = DateTime.UtcNow;
                LoginHistoryModel R(string user, int daysAgo, LoginHistoryType type, LoginHistoryStatus status) => new LoginHistoryModel
                {
                    Stamp = now.AddDays(-daysAgo), Domain = "CORP", User = user, Host = "PC-" + user, Identifier = "ID" + user,
                    Type = type, Status = status
                };
                var items = new List<LoginHistoryModel>
                {
                    R("anna", 0, LoginHistoryType.Card, LoginHistoryStatus.Success),
                    R("bob", 0, LoginHistoryType.Fingerprint, LoginHistoryStatus.InvalidCredentials),
                    R("carl", 0, LoginHistoryType.LogoutAuto, LoginHistoryStatus.Success),
                    R("dora", 400, LoginHistoryType.Logout, LoginHistoryStatus.Error),
                };

                // The service's case: RequestAddLoginHistory from the wire, ServerRemoteMethods, Mapper, the client's parsing.
                var request = new RequestAddLoginHistory(new RequestAddLoginHistory { Items = items }.SerializeAsByteArray());
                var reply = new ResponseAddLoginHistory(ServerRemoteMethods.AddLoginHistory(request).Result.Map().SerializeAsByteArray()).Map();
                Assert.True(reply.Success);
                Assert.True(File.Exists(file));

                using (var db = new LoginHistoryDatabase())
                {
                    IEnumerable<string> Users(LoginHistoryFilter f) => db.GetRecordsAsync(f).Result.Select(x => x.User).ToList();

                    Assert.Equal(new[] { "anna", "bob", "carl", "dora" }, Users(new LoginHistoryFilter { TimeRange = LoginHistoryFilterTimeRange.AllTime, Sort = LoginHistoryFilterSortColumn.User }));
                    Assert.DoesNotContain("dora", Users(new LoginHistoryFilter { TimeRange = LoginHistoryFilterTimeRange.LastMonth }));
                    Assert.Equal(new[] { "carl", "dora" }, Users(new LoginHistoryFilter { TimeRange = LoginHistoryFilterTimeRange.AllTime, Type = LoginHistoryFilterType.Logout, Sort = LoginHistoryFilterSortColumn.User }));
                    Assert.Equal(new[] { "bob" }, Users(new LoginHistoryFilter { TimeRange = LoginHistoryFilterTimeRange.AllTime, Status = LoginHistoryFilterStatus.InvalidCredentials }));
                    Assert.Equal(new[] { "bob" }, Users(new LoginHistoryFilter { TimeRange = LoginHistoryFilterTimeRange.AllTime, Host = "pc-B" }));
                    Assert.Equal(new[] { "dora", "carl", "bob", "anna" }, Users(new LoginHistoryFilter { TimeRange = LoginHistoryFilterTimeRange.AllTime, Sort = LoginHistoryFilterSortColumn.User, Order = SortOrder.Descending }));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ClientUpdateSendsBlocksOfTheNewerSetupOnly()
        {
            var setup = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServerRemoteMethods).Assembly.CodeBase).LocalPath), "setup");
            var file = Path.Combine(setup, "ALVARIO.v2.5.0.0.x64.msi");
            Directory.CreateDirectory(setup);
            File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });
            using (var key = TestRegistry.Open()) key.SetValue("Version", "2.5.0.0");
            try
            {
                ResultGetClientUpdate Ask(string version, int block) => new ResponseGetClientUpdate(ServerRemoteMethods.GetClientUpdate(
                    new RequestGetClientUpdate(new RequestGetClientUpdate { Version = version, X64Bit = true, BlockIndex = block, BlockSize = 4 }.SerializeAsByteArray())
                    ).Result.Map().SerializeAsByteArray()).Map();

                var second = Ask("2.4.0.0", 1);
                Assert.True(second.Success);
                Assert.Equal("ALVARIO.v2.5.0.0.x64.msi", second.FileName);
                Assert.Equal(new byte[] { 5, 6, 7, 8 }, Convert.FromBase64String(second.FileData));
                Assert.Equal(new byte[] { 9, 10 }, Convert.FromBase64String(Ask("2.4.0.0", 2).FileData));

                var current = Ask("2.5.0.0", 0);
                Assert.True(current.Success);
                Assert.Null(current.FileData);
            }
            finally
            {
                using (var key = TestRegistry.Open()) key.DeleteValue("Version", false);
                Directory.Delete(setup, true);
            }
        }

        [Fact]
        public void DatabaseImportsEndInTheirConnectionError()
        {
            var ids = new List<ExternalIdentifierModel>();
            var report = new List<string>();
            var oracle = new ImportConfigDbModel { Provider = (int)Providers.Oracle, Server = "127.0.0.1:1", Database = "HR", SqlQuery = "SELECT 1 FROM DUAL" };
            ImportProvider.DbToExternalIdentifiers(oracle, report, ref ids, x => x);
            Assert.Contains(string.Format("Exception: {0}", Oracle.ManagedDataAccess.Client.OracleConnection.NotAvailableMessage), report);

            report.Clear();
            var ads = new ImportConfigAdsModel { Provider = (int)Providers.MsSql, Server = "127.0.0.1;Connect Timeout=2", Database = "ADS", Username = "sa", Password = "x" };
            ImportProvider.AdsToExternalIdentifiers(ads, report, ref ids, x => x);
            Assert.Contains("Type: MsSql", report);
            Assert.Contains(report, line => line.StartsWith("Exception: "));
            Assert.Empty(ids);
        }
    }
}
