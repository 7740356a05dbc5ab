using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.Reader.Shared.Extensions;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Server.Db;
using ALVARIO.Server.Db.Models;
using ALVARIO.Server.Service;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Models;
using ALVARIO.Server.Utils;
using ALVARIO.Server.Utils.Models;
using ALVARIO.Services.Shared;
using ALVARIO.Tests.ReaderService;
using ALVARIO.Utils.Cryptography;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using PasswordStorageRemote = ALVARIO.PasswordStorage.StorageRemote;
using ReaderServiceRemote = ALVARIO.Reader.Service.RemoteMethods;
using UpdaterRemote = ALVARIO.AutoUpdater.RemoteMethods;

namespace ALVARIO.Tests.Server
{
    /// <summary>
    /// The service's request handling, behind its licence gate: the service runs in this process from its OnStart, the
    /// requests come from the clients' own classes over TCP on 127.0.0.1, and the gate reads, in this test process only,
    /// a licence that answers as a licensed server's would (the program itself keeps the refusing licence client).
    /// </summary>
    [Collection("server-service")]
    public class ServiceHandlerTests
    {
        static void Serve(Action<int> requests)
        {
            var port = ServiceHost.FreePort();
            ServiceHost.SetServerPort(port);
            Licensed.Serve(new ALVARIOServerService(), () =>
            {
                Assert.True(ServiceHost.WaitFor(() => ServiceHost.Accepts(port), 5000));
                requests(port);
            }, "Server");
        }

        static ExternalIdentifierModel Id(string user, string id, string name = "", string password = "") =>
            new ExternalIdentifierModel { Domain = "CORP", User = user, ID = id.ConvertMediaId(new MediaIdConvertorModel()), Name = name, Password = password };

        [Fact]
        public void CredentialRequestsServeWhatTheImportAndTheClientsWrote()
        {
            var report = new List<string>();
            var dana = Id("dana", "0A0B0C0D", "Dana", "Pw1");
            ImportProvider.ImportExternalIdentifiers(report, new List<ExternalIdentifierModel> { dana, Id("eve", "0E0F1011") }, true, false, false);
            Assert.Contains("Imported: 2", report);
            report.Clear();
            ImportProvider.ImportExternalIdentifiers(report, new List<ExternalIdentifierModel> { dana }, false, false, false);
            Assert.Contains("Skipped: 1", report);

            Serve(port =>
            {
                using (var credentials = new StorageRemote("127.0.0.1", port))
                {
                    var byId = credentials.GetByIdAsync(dana.ID).Result;
                    Assert.True(byId.Success);
                    Assert.Equal("dana", byId.AlvarioCredentials.User);
                    Assert.Equal("Dana", byId.AlvarioCredentials.Name);

                    var frank = new ALVARIOCredentialsCard("Frank", "1A2B3C4D", "CORP", "frank", "Pw2");
                    Assert.True(credentials.SaveAsync(frank).Result.Success);
                    Assert.Equal(new[] { "dana", "frank" }, credentials.GetByIdsAsync(new List<string> { dana.ID, "1A2B3C4D" }).Result.AlvarioCredentials.Select(x => x?.User));
                    Assert.Equal(new[] { "Frank" }, credentials.GetByIdentityAsync(new ALVARIOCredentialIdentity("CORP", "frank"), "Pw2").Result.Credentials.Select(x => x.Name));

                    Assert.True(credentials.DeleteAsync("1A2B3C4D").Result.Success);
                    Assert.Null(credentials.GetByIdAsync("1A2B3C4D").Result.AlvarioCredentials);
                }
            });
        }

        [Fact]
        public void PasswordRequestsSaveGroupsAndEntriesAndFindTheEntryForAWindow()
        {
            const string user = @"CORP\pia", password = "Secret1";
            PasswordEntryModel Entry(string title, string window) => new PasswordEntryModel
            {
                Title = title, Username = "pia", Password = title + "-pw", AutoTypeEnable = true, AutoTypeType = AutoTypeTypes.Window,
                AutoTypeWindow = window, AutoTypeSequence = "{USERNAME}{TAB}{PASSWORD}{ENTER}"
            };
            Serve(port =>
            {
                using (var passwords = new PasswordStorageRemote("127.0.0.1", port))
                {
                    var group = passwords.SaveGroupAsync(user, new PasswordGroupModel { Name = "Web" }, GroupTypes.Remote, password).Result;
                    Assert.True(group.Success);
                    Assert.True(passwords.SaveEntryAsync(user, Entry("Webmail", "*Webmail*"), group.Uid, GroupTypes.Remote, password).Result.Success);
                    Assert.True(passwords.SaveEntryAsync(user, Entry("Bank", "Bank login"), group.Uid, GroupTypes.Remote, password).Result.Success);
                    Assert.Equal(new[] { "Bank", "Webmail" }, passwords.GetEntriesAsync(user, group.Uid, GroupTypes.Remote, password).Result.PasswordEntries.Select(x => x.Title).OrderBy(x => x));

                    // The auto-type lookup: the entry whose window pattern matches, and no entry (not an error) for another window.
                    var found = passwords.GetEntryAsync(user, new TargetWindowModel("Webmail - Inbox", "firefox", null), GroupTypes.Remote, password).Result;
                    Assert.True(found.Success);
                    Assert.Equal("Webmail-pw", found.PasswordEntry.Password);
                    var none = passwords.GetEntryAsync(user, new TargetWindowModel("Calculator", "gnome-calculator", null), GroupTypes.Remote, password).Result;
                    Assert.True(none.Success);
                    Assert.Null(none.PasswordEntry);

                    Assert.True(passwords.DeleteGroupAsync(user, group.Uid, GroupTypes.Remote).Result.Success);
                    Assert.Empty(passwords.GetGroupsAsync(user, GroupTypes.Remote, password).Result.PasswordGroups);
                }
            });
        }

        [Fact]
        public void SettingsRequestsKeepUserAndMachineSettings()
        {
            var user = new ALVARIOCredentialIdentity("CORP", "sam");
            Serve(port =>
            {
                using (var settings = new StorageRemote("127.0.0.1", port))
                {
                    Assert.True(settings.SaveUserSettingsAsync(user, new SettingsUserModel { PinUse = true, OnLoginCmd = "echo hi" }).Result.Success);
                    var read = settings.GetUserSettingsAsync(user).Result;
                    Assert.True(read.Success);
                    Assert.True(read.PinUse);
                    Assert.Equal("echo hi", read.OnLoginCmd);

                    Assert.True(settings.SaveMachineSettingsAsync("PC-SAM", new SettingsMachineModel { FutureProperty = true }).Result.Success);
                    Assert.True(settings.GetMachineSettingsAsync("PC-SAM").Result.FutureProperty);
                }
            });
        }

        [Fact]
        public void AddLoginHistoryLandsInTheHistoryFileAndQueriesFilterAndSort()
        {
            var file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(LoginHistoryDatabase).Assembly.CodeBase).LocalPath), LoginHistoryDatabase.LOGIN_HISTORY_FILE);
            File.Delete(file);
            var now = DateTime.UtcNow;
            LoginHistoryModel R(string user, int daysAgo, LoginHistoryType type, LoginHistoryStatus status) => new LoginHistoryModel
            {
                Stamp = now.AddDays(-daysAgo), Domain = "CORP", User = user, Host = "PC-" + user, Identifier = "ID" + user, Type = type, Status = status
            };
            try
            {
                Serve(port =>
                {
                    using (var reader = new ReaderServiceRemote("127.0.0.1", port))
                        Assert.True(reader.AddLoginHistory(new List<LoginHistoryModel>
                        {
                            R("anna", 0, LoginHistoryType.Card, LoginHistoryStatus.Success),
                            R("bob", 0, LoginHistoryType.Fingerprint, LoginHistoryStatus.InvalidCredentials),
                            R("carl", 0, LoginHistoryType.LogoutAuto, LoginHistoryStatus.Success),
                            R("dora", 400, LoginHistoryType.Logout, LoginHistoryStatus.Error),
                        }).Result.Success);
                });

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
        public void ImAliveRecordsTheClientAndWhetherItHoldsALicence()
        {
            Serve(port =>
            {
                using (var reader = new ReaderServiceRemote("127.0.0.1", port))
                {
                    Assert.True(reader.ImAlive("stamp-1", "PC-LICENSED", "CLIENT-CODE").Result.Success);
                    Assert.True(reader.ImAlive("stamp-2", "PC-PLAIN", null).Result.Success);
                }
            });
            var licensed = new ClientLicenses().GetLicense("PC-LICENSED");
            Assert.Equal("stamp-1", licensed.HardwareStamp);
            Assert.True(licensed.ActiveLicense);
            Assert.Equal(new HashProvider().ComputeHash(Licensed.Code), licensed.LicenseCodeHash);
            Assert.True(DateTime.UtcNow - licensed.LastAliveReport < TimeSpan.FromMinutes(1));
            var plain = new ClientLicenses().GetLicense("PC-PLAIN");
            Assert.False(plain.ActiveLicense);
            Assert.Equal(string.Empty, plain.LicenseCodeHash);
        }

        [Fact]
        public void ClientUpdateSendsBlocksOfTheNewerSetupOnly()
        {
            var setup = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServerRemoteMethods).Assembly.CodeBase).LocalPath), "setup");
            Directory.CreateDirectory(setup);
            File.WriteAllBytes(Path.Combine(setup, "ALVARIO.v2.5.0.0.x64.msi"), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });
            using (var key = TestRegistry.Open()) key.SetValue("Version", "2.5.0.0");
            try
            {
                Serve(port =>
                {
                    using (var updater = new UpdaterRemote("127.0.0.1", port))
                    {
                        var second = updater.GetClientUpdate("2.4.0.0", true, 1, 4).Result;
                        Assert.True(second.Success);
                        Assert.Equal("ALVARIO.v2.5.0.0.x64.msi", second.FileName);
                        Assert.Equal(new byte[] { 5, 6, 7, 8 }, Convert.FromBase64String(second.FileData));
                        Assert.Equal(new byte[] { 9, 10 }, Convert.FromBase64String(updater.GetClientUpdate("2.4.0.0", true, 2, 4).Result.FileData));

                        var current = updater.GetClientUpdate("2.5.0.0", true, 0, 4).Result;
                        Assert.True(current.Success);
                        Assert.Null(current.FileData);
                    }
                });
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
