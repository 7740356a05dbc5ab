using ALVARIO.PasswordStorage;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.PasswordStorage.Interfaces;
using ALVARIO.PasswordStorage.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ALVARIO.Tests.Storage
{
    /// <summary>The password store (ALVARIO.PasswordStorage on ALVARIO.PasswordStorage.Entities's entities) in the tests' own registry, called through IStorage as the password manager does.</summary>
    [Collection("storage-registry")]
    public class PasswordStorageTests
    {
        const string Master = "Master1";

        static string NewUser() => "CORP\\user" + Guid.NewGuid().ToString("N").Substring(0, 8);

        static PasswordGroupModel Group(string name) => new PasswordGroupModel { Name = name, Notes = "notes", Shared = new List<string>() };

        static PasswordEntryModel Entry(string title, string window = null, string rdpHost = null) => new PasswordEntryModel
        {
            Title = title, Username = title + "-user", Password = title + "-pass", Notes = "",
            AutoTypeEnable = window != null || rdpHost != null,
            AutoTypeType = rdpHost != null ? AutoTypeTypes.RDP : AutoTypeTypes.Window,
            AutoTypeWindow = window, AutoTypeRdpHost = rdpHost,
            AutoTypeSequence = "{USERNAME}{TAB}{PASSWORD}{ENTER}",
            Shared = new List<string>()
        };

        [Fact]
        public void SavesGroupsAndEntriesAndListsThem()
        {
            var user = NewUser();
            IStorage storage = new StorageLocal();
            var mail = storage.SaveGroupAsync(user, Group("Mail"), GroupTypes.Local, Master).Result;
            var bank = storage.SaveGroupAsync(user, Group("Bank"), GroupTypes.Local, Master).Result;
            Assert.True(mail.Success);
            Assert.NotEqual(Guid.Empty, mail.Uid);
            var webmail = storage.SaveEntryAsync(user, Entry("Webmail"), mail.Uid, GroupTypes.Local, Master).Result;
            Assert.True(webmail.Success);
            storage.SaveEntryAsync(user, Entry("Card"), bank.Uid, GroupTypes.Local, Master).Wait();
            storage.SaveEntryAsync(user, Entry("Online"), bank.Uid, GroupTypes.Local, Master).Wait();

            var groups = storage.GetGroupsAsync(user, GroupTypes.Local, Master).Result;
            Assert.True(groups.Success);
            Assert.False(groups.InvalidPasswordExists);
            Assert.Equal(new[] { "Bank", "Mail" }, groups.PasswordGroups.Select(x => x.Name).OrderBy(x => x));

            var entries = storage.GetEntriesAsync(user, mail.Uid, GroupTypes.Local, Master).Result.PasswordEntries;
            Assert.Equal("Webmail-pass", entries.Single().Password);
            Assert.Equal(webmail.Uid, entries.Single().Uid);

            var byGroups = storage.GetEntriesByGroupsAsync(user, new List<Guid> { mail.Uid, bank.Uid }, GroupTypes.Local, Master).Result;
            Assert.Single(byGroups.PasswordEntriesByGroups[mail.Uid.ToString()]);
            Assert.Equal(new[] { "Card", "Online" }, byGroups.PasswordEntriesByGroups[bank.Uid.ToString()].Select(x => x.Title).OrderBy(x => x));

            // An entry can only go into a group opened with the group's password.
            Assert.False(storage.SaveEntryAsync(user, Entry("Other"), mail.Uid, GroupTypes.Local, "Wrong").Result.Success);

            Assert.True(storage.DeleteEntryAsync(user, webmail.Uid, mail.Uid, GroupTypes.Local).Result.Success);
            Assert.Empty(storage.GetEntriesAsync(user, mail.Uid, GroupTypes.Local, Master).Result.PasswordEntries);
            Assert.True(storage.DeleteGroupAsync(user, bank.Uid, GroupTypes.Local).Result.Success);
            Assert.Equal(new[] { "Mail" }, storage.GetGroupsAsync(user, GroupTypes.Local, Master).Result.PasswordGroups.Select(x => x.Name));
        }

        [Fact]
        public void GroupsOfAnotherPasswordAreFlaggedAndDeletedOnlyOnRequest()
        {
            var user = NewUser();
            IStorage storage = new StorageLocal();
            storage.SaveGroupAsync(user, Group("Old"), GroupTypes.Local, "OldMaster").Wait();
            storage.SaveGroupAsync(user, Group("New"), GroupTypes.Local, Master).Wait();

            var groups = storage.GetGroupsAsync(user, GroupTypes.Local, Master).Result;
            Assert.True(groups.InvalidPasswordExists);
            Assert.Equal(new[] { "New" }, groups.PasswordGroups.Select(x => x.Name));
            Assert.Single(storage.GetGroupsAsync(user, GroupTypes.Local, "OldMaster").Result.PasswordGroups);

            storage.GetGroupsAsync(user, GroupTypes.Local, Master, true).Wait();
            Assert.Empty(storage.GetGroupsAsync(user, GroupTypes.Local, "OldMaster").Result.PasswordGroups);
            Assert.False(storage.GetGroupsAsync(user, GroupTypes.Local, Master).Result.InvalidPasswordExists);
        }

        [Fact]
        public void FindsTheEntryForAWindowTitleOrAnRdpHost()
        {
            var user = NewUser();
            IStorage storage = new StorageLocal();
            var group = storage.SaveGroupAsync(user, Group("Work"), GroupTypes.Local, Master).Result.Uid;
            storage.SaveEntryAsync(user, Entry("Portal", window: "*Intranet Portal*"), group, GroupTypes.Local, Master).Wait();
            storage.SaveEntryAsync(user, Entry("Notes"), group, GroupTypes.Local, Master).Wait();
            storage.SaveEntryAsync(user, Entry("Jump host", rdpHost: "jump.corp.local"), group, GroupTypes.Local, Master).Wait();

            var byTitle = storage.GetEntryAsync(user, new TargetWindowModel("Intranet Portal - Firefox", "firefox", null), GroupTypes.Local, Master).Result;
            Assert.True(byTitle.Success);
            Assert.Equal("Portal", byTitle.PasswordEntry.Title);

            var byHost = storage.GetEntryAsync(user, new TargetWindowModel("Remote Desktop Connection", "mstsc", "JUMP.corp.local"), GroupTypes.Local, Master).Result;
            Assert.Equal("Jump host", byHost.PasswordEntry.Title);

            var none = storage.GetEntryAsync(user, new TargetWindowModel("Calculator", "calc", null), GroupTypes.Local, Master).Result;
            Assert.True(none.Success);
            Assert.Null(none.PasswordEntry);
        }

        [Fact]
        public void WildcardsMatchAsTheAutoTypeWindowPatternsMean()
        {
            Assert.True(StorageLocal.CompareWildcardString("Intranet Portal - Firefox", "*Portal*"));
            Assert.True(StorageLocal.CompareWildcardString("Intranet Portal - Firefox", "Intranet*"));
            Assert.True(StorageLocal.CompareWildcardString("Intranet Portal - Firefox", "*Firefox"));
            Assert.False(StorageLocal.CompareWildcardString("Intranet Portal - Firefox", "*Chrome"));
            Assert.False(StorageLocal.CompareWildcardString("Intranet Portal - Firefox", "Intranet Portal"));
        }

        [Fact]
        public void ServerGroupsSavedByAnAdministratorComeBack()
        {
            var admin = NewUser();
            IStorage storage = new StorageLocal();
            var shared = Group("Shared servers");
            shared.Shared = new List<string> { admin.ToLower() };
            var saved = storage.SaveGroupAsync(admin, shared, GroupTypes.Server, "AdminWindowsPassword").Result;
            Assert.True(saved.Success);
            var entry = Entry("Router");
            entry.Shared = new List<string> { admin.ToLower() };
            Assert.True(storage.SaveEntryAsync(admin, entry, saved.Uid, GroupTypes.Server, "AdminWindowsPassword").Result.Success);

            // Server groups are read under the server's own account and key, whoever asks.
            var groups = storage.GetGroupsAsync(admin, GroupTypes.Server, "AdminWindowsPassword").Result;
            Assert.Contains(groups.PasswordGroups, x => x.Uid == saved.Uid);
            Assert.Equal("Router-pass", storage.GetEntriesAsync(admin, saved.Uid, GroupTypes.Server, null).Result.PasswordEntries.Single().Password);
            // Someone the group is not shared with does not see it.
            Assert.DoesNotContain(storage.GetGroupsAsync(NewUser(), GroupTypes.Server, "x").Result.PasswordGroups, x => x.Uid == saved.Uid);

            Assert.True(storage.DeleteGroupAsync(admin, saved.Uid, GroupTypes.Server).Result.Success);
            Assert.DoesNotContain(storage.GetGroupsAsync(admin, GroupTypes.Server, null).Result.PasswordGroups, x => x.Uid == saved.Uid);
        }

        [Fact]
        public void BackupExportsAndImportsAndBulkSaves()
        {
            var user = NewUser();
            IStorage storage = new StorageLocal();
            var group = storage.SaveGroupAsync(user, Group("Mail"), GroupTypes.Local, Master).Result.Uid;
            storage.SaveEntryAsync(user, Entry("Webmail"), group, GroupTypes.Local, Master).Wait();

            // Export as the password manager does: every group of the type with its entries.
            var all = storage.GetGroupsAndEntriesAsync(user, GroupTypes.Local, Master).Result;
            var backup = new BackupV1
            {
                PasswordGroups = all.PasswordGroups.Cast<PasswordGroupModel>().ToList(),
                PasswordEntriesByGroups = all.PasswordEntriesByGroups.ToDictionary(x => x.Key, x => x.Value.Cast<PasswordEntryModel>().ToList())
            };
            var file = Path.Combine(Path.GetTempPath(), "alvario-passwords-" + Guid.NewGuid().ToString("N") + ".rpb");
            try
            {
                Assert.True(BackupV1.Export(backup, file, "BackupPass", out var error), error);
                Assert.Null(BackupV1.Import(file, "WrongPass", out error));
                Assert.Equal(Errors.FileInvalidDecrypt, error);

                var restored = BackupV1.Import(file, "BackupPass", out error);
                Assert.Null(error);

                // Import into another user's store in one bulk save.
                var other = NewUser();
                var bulk = storage.SaveGroupsAndEntriesAsync(other, restored.PasswordGroups.Cast<IPasswordGroupModel>().ToList(),
                    restored.PasswordEntriesByGroups.ToDictionary(x => x.Key, x => x.Value.Cast<IPasswordEntryModel>().ToList()),
                    GroupTypes.Local, "OtherMaster").Result;
                Assert.True(bulk.Success);
                Assert.Equal(group, storage.GetGroupsAsync(other, GroupTypes.Local, "OtherMaster").Result.PasswordGroups.Single().Uid);
                Assert.Equal("Webmail-pass", storage.GetEntriesAsync(other, group, GroupTypes.Local, "OtherMaster").Result.PasswordEntries.Single().Password);

                // A key that is no group uid stops the bulk save with its own error.
                var broken = storage.SaveGroupsAndEntriesAsync(other, null,
                    new Dictionary<string, List<IPasswordEntryModel>> { ["no-uid"] = new List<IPasswordEntryModel> { Entry("X") } },
                    GroupTypes.Local, "OtherMaster").Result;
                Assert.False(broken.Success);
                Assert.Equal(Errors.ParseGroupGuidException, broken.Error);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
