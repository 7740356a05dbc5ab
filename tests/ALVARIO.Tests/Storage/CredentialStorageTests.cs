using ALVARIO.Biometrics;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.CredentialStorage.Resources;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Models;
using ALVARIO.Services.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ALVARIO.Tests.Storage
{
    /// <summary>The credential store (ALVARIO.CredentialStorage on ALVARIO.CredentialStorage.Entities's entities) in the tests' own registry, called through IStorage as the programs do.</summary>
    [Collection("storage-registry")]
    public class CredentialStorageTests
    {
        // Each test signs in as a user of its own, so that the tests share the registry without seeing each other's entries.
        static ALVARIOCredentialIdentity NewUser() => new ALVARIOCredentialIdentity("CORP", "user" + Guid.NewGuid().ToString("N").Substring(0, 8));

        static ALVARIOCredentialsCard Card(IRDXCredentialIdentity user, string name, string password = "Secret1") =>
            new ALVARIOCredentialsCard(name, "card-" + Guid.NewGuid().ToString("N"), user, password);

        [Fact]
        public void SavesAndFindsByIdAndIdsThenDeletes()
        {
            var user = NewUser();
            IStorage storage = new StorageLocal();
            var first = Card(user, "Badge");
            var second = Card(user, "Spare");
            Assert.True(storage.SaveAsync(first).Result.Success);
            Assert.True(storage.SaveAsync(second).Result.Success);

            var found = storage.GetByIdAsync(first.Id).Result;
            Assert.True(found.Success);
            Assert.Equal("Badge", found.AlvarioCredentials.Name);
            Assert.Equal(user.User, found.AlvarioCredentials.User);
            Assert.Equal("Secret1", found.AlvarioCredentials.Password);

            var both = storage.GetByIdsAsync(new List<string> { first.Id, second.Id }).Result;
            Assert.Equal(new[] { "Badge", "Spare" }, both.AlvarioCredentials.Select(x => x.Name));

            Assert.True(storage.DeleteAsync(first.Id).Result.Success);
            Assert.Null(storage.GetByIdAsync(first.Id).Result.AlvarioCredentials);
            // A deleted entry cannot be deleted again.
            var again = storage.DeleteAsync(first.Id).Result;
            Assert.False(again.Success);
            Assert.Equal(Errors.UnknownExceptionDelete, again.Error);
        }

        [Fact]
        public void GetByIdentityWithWrongPasswordFlagsButKeepsTheEntries()
        {
            var user = NewUser();
            IStorage storage = new StorageLocal();
            storage.SaveAsync(Card(user, "Badge")).Wait();
            storage.SaveAsync(Card(user, "Spare")).Wait();

            var right = storage.GetByIdentityAsync(user, "Secret1").Result;
            Assert.False(right.InvalidPassword);
            Assert.Equal(new[] { "Badge", "Spare" }, right.Credentials.Select(x => x.Name).OrderBy(x => x));

            // After the Windows password changed the manager asks with the new one: the old entries are flagged, not
            // deleted, so that the password-changed screen can still convert them.
            var wrong = storage.GetByIdentityAsync(user, "NewSecret").Result;
            Assert.True(wrong.Success);
            Assert.True(wrong.InvalidPassword);
            Assert.Empty(wrong.Credentials);
            Assert.Equal(2, storage.GetByIdentityAsync(user, "Secret1").Result.Credentials.Count);

            // Only an explicit request deletes them.
            storage.GetByIdentityAsync(user, "NewSecret", true).Wait();
            Assert.Empty(storage.GetByIdentityAsync(user, "Secret1").Result.Credentials);
        }

        [Fact]
        public void GetByStampReturnsWhatChangedSinceIncludingDeletions()
        {
            var user = NewUser();
            IStorage storage = new StorageLocal();
            var old = Card(user, "Old");
            var gone = Card(user, "Gone");
            storage.SaveAsync(old).Wait();
            storage.SaveAsync(gone).Wait();
            Thread.Sleep(20);
            long stamp = DateTime.UtcNow.Ticks;
            Thread.Sleep(20);
            storage.SaveAsync(Card(user, "New")).Wait();
            storage.DeleteAsync(gone.Id).Wait();

            var changed = storage.GetByStampAsync(user, "Secret1", stamp).Result;
            Assert.True(changed.Success);
            Assert.Equal(new[] { "Gone", "New" }, changed.Credentials.Select(x => x.Name).OrderBy(x => x));
            Assert.NotEqual(0, changed.Credentials.Single(x => x.Name == "Gone").Deleted);
        }

        [Fact]
        public void FindsTheIdOfAFingerprintTemplate()
        {
            var user = NewUser();
            IStorage storage = new StorageLocal();
            var finger = IsoTemplates.Finger(7);
            var enrolled = new ALVARIOCredentialsFinger("Right index", FingerTypes.Right | FingerTypes.Index,
                Convert.ToBase64String(IsoTemplates.Encode(finger)), Guid.NewGuid().ToString(), user, "Secret1");
            Assert.True(storage.SaveAsync(enrolled).Result.Success);

            var sameFinger = Convert.ToBase64String(IsoTemplates.Encode(IsoTemplates.Impression(finger, 8)));
            var match = storage.GetIdByTemplateAsync(sameFinger).Result;
            Assert.True(match.Success);
            Assert.Equal(enrolled.Id, match.Id);

            var otherFinger = Convert.ToBase64String(IsoTemplates.Encode(IsoTemplates.Impression(IsoTemplates.Finger(99), 100)));
            var none = storage.GetIdByTemplateAsync(otherFinger).Result;
            Assert.True(none.Success);
            Assert.Null(none.Id);
        }

        [Fact]
        public void SavesUserAndMachineSettings()
        {
            var user = NewUser();
            IStorage storage = new StorageLocal();
            var settings = new SettingsUserModel { AutoSignout = true, PinUse = true, PinHash = "hash", OnLoginCmd = "echo hi" };
            Assert.True(storage.SaveUserSettingsAsync(user, settings).Result.Success);

            var read = storage.GetUserSettingsAsync(user).Result;
            Assert.True(read.Success);
            Assert.True(read.AutoSignout);
            Assert.False(read.FullSignout);
            Assert.Equal("hash", read.PinHash);
            Assert.Equal("echo hi", read.OnLoginCmd);
            Assert.NotEqual(0, read.Updated);

            var machine = "PC-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.True(storage.SaveMachineSettingsAsync(machine, new SettingsMachineModel { FutureProperty = true }).Result.Success);
            Assert.True(storage.GetMachineSettingsAsync(machine).Result.FutureProperty);
        }

        [Fact]
        public void StorageTypeNeedsTheServerLicenceAndAutoFlagsAreStored()
        {
            // The type the manager's storage screen writes: without the licence's "Server" module (the licence stand-in
            // refuses) it reads back as Local, and the programs get the local store.
            Assert.True(new StorageClientConfig().SetStorageType(StorageTypes.Network));
            Assert.Equal("0x2", TestRegistry.Open().GetValue("StorageType"));
            Assert.Equal(StorageTypes.Local, new StorageClientConfig().GetStorageType());
            Assert.IsType<StorageLocal>(ALVARIO.CredentialStorage.Storage.GetInstance());

            var config = new StorageConfig();
            Assert.True(config.SetStorageAutoSwitch(false));
            Assert.True(config.SetStorageAutoSave(true));
            Assert.False(new StorageConfig().GetStorageAutoSwitch());
            Assert.True(new StorageConfig().GetStorageAutoSave());
        }

        [Fact]
        public void BackupExportsAndImportsOnlyWithItsPassword()
        {
            var user = NewUser();
            var backup = new BackupClientV1 { Identifiers = new List<ALVARIOCredentialsCompat> { new ALVARIOCredentialsCompat(Card(user, "Badge")) } };
            var file = Path.Combine(Path.GetTempPath(), "alvario-backup-" + Guid.NewGuid().ToString("N") + ".rcb");
            try
            {
                Assert.True(BackupClientV1.Export(backup, file, "BackupPass", out var error), error);
                Assert.DoesNotContain("Badge", File.ReadAllText(file));

                var restored = BackupClientV1.Import(file, "BackupPass", out error);
                Assert.Null(error);
                Assert.Equal("Badge", restored.Identifiers.Single().Name);
                Assert.Equal(backup.Identifiers[0].Id, restored.Identifiers[0].Id);

                Assert.Null(BackupClientV1.Import(file, "WrongPass", out error));
                Assert.Equal(Errors.FileInvalidDecrypt, error);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LoginHistoryQueueAddsReadsAndDeletes()
        {
            LoginHistoryQueue.DeleteAsync().Wait();
            foreach (var user in new[] { "anna", "bob", "carl" })
            {
                Assert.True(LoginHistoryQueue.AddRecordAsync(new LoginHistoryModel
                {
                    Stamp = DateTime.UtcNow, Domain = "CORP", User = user, Host = "PC1", Identifier = "1234",
                    Type = LoginHistoryType.Card, Status = LoginHistoryStatus.Success
                }).Result);
            }
            try
            {
                Assert.Equal(new[] { "anna", "bob", "carl" }, LoginHistoryQueue.GetRecordsAsync().Result.Select(x => x.User));
            }
            finally
            {
                Assert.True(LoginHistoryQueue.DeleteAsync().Result);
            }
            Assert.Empty(LoginHistoryQueue.GetRecordsAsync().Result);
        }
    }
}
