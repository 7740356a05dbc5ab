using ALVARIO.Forms;
using ALVARIO.PasswordManager;
using ALVARIO.PasswordManager.Shared;
using ALVARIO.PasswordManager.Shared.Enums;
using ALVARIO.PasswordStorage;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.Tests.Forms;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using SharedResources = ALVARIO.PasswordManager.Shared.Resources;

namespace ALVARIO.Tests.PasswordManager
{
    /// <summary>One UI thread at a time: Mono's WinForms does not take several at once.</summary>
    [CollectionDefinition("password-manager", DisableParallelization = true)]
    public class PasswordManagerCollection { }

    /// <summary>
    /// The Password Manager's window (ALVARIO.PasswordManager MainForm on the shared ALVARIO.PasswordManager.Shared screens) under Xvfb, on local storage in the
    /// tests' registry. The licence stand-in refuses, so the licensed jobs stop at the licence message; behind it
    /// they are called the way MenuClick calls them.
    /// </summary>
    [Collection("password-manager")]
    public class MainWindowTests
    {
        const string Password = "windows-password";

        public MainWindowTests()
        {
            TestHost.Ready();
        }

        static object Call(BaseMainForm form, string method, params object[] args) =>
            typeof(BaseMainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);

        static T Field<T>(BaseMainForm form, string name) =>
            (T)typeof(BaseMainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        static string[] Rows(ListView list) => list.Items.Cast<ListViewItem>().Select(x => x.Text).ToArray();

        /// <summary>Ends the window the way the tray's Exit does (a user close only hides it), so the UI thread can end.</summary>
        static void Exit(UiThread ui, MainForm form) => ui.Invoke(() =>
        {
            typeof(MainForm).GetMethod("ApplicationExit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
            UiThread.Field<NotifyIcon>(form, "notifyIcon").Dispose();
            form.Dispose();
        });

        /// <summary>The window as MainFormShow leaves it after a valid sign-in, without the licence check.</summary>
        static MainForm SignedIn(UiThread ui, string user)
        {
            var form = ui.Show(() => new MainForm());
            ui.Invoke(() =>
            {
                form.Visible = true;
                form.WindowState = FormWindowState.Normal;
                form.Init(new NetworkCredential(user, Password, "DOM"));
            });
            return form;
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheLogonError()
        {
            var accounts = Path.GetTempFileName();
            File.WriteAllText(accounts, "DOM\\refused:right\n");
            Environment.SetEnvironmentVariable("ALVARIO_LOGON_ACCOUNTS", accounts);
            Environment.SetEnvironmentVariable("ALVARIO_LOGON", "DOM\\refused:wrong");
            try
            {
                using (var ui = new UiThread())
                {
                    var form = ui.Show(() => new MainForm());
                    ui.Invoke(() => form.MainFormShow());

                    Assert.Contains(CredentialsDialog.LOGON_USER_ERRORS[CredentialsDialog.ERROR_LOGON_FAILURE], ui.NextDialog());
                    Assert.False(ui.Invoke(() => form.Visible));
                    Exit(ui, form);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("ALVARIO_LOGON", null);
                File.Delete(accounts);
            }
        }

        [Fact]
        public void GroupAndEntryJobsStopAtTheLicenceAndWorkBehindIt()
        {
            const string user = "DOM\\editor";
            using (var ui = new UiThread())
            {
                var form = SignedIn(ui, "editor");
                var groups = Field<ListView>(form, "listViewGroups");
                var entries = Field<ListView>(form, "listViewEntries");

                ui.Invoke(() => Call(form, "MenuClick", null, MenuTypes.GroupAdd));
                Assert.Equal(SharedResources.Errors.LicenseErrorTitle + ": " + SharedResources.Errors.LicenseErrorDescription, ui.NextDialog());
                ui.Invoke(() => Call(form, "MenuClick", null, MenuTypes.EntryCopyPassword));
                Assert.Equal(SharedResources.Errors.LicenseErrorTitle + ": " + SharedResources.Errors.LicenseErrorDescription, ui.NextDialog());

                // Behind the licence: what the group and entry forms' Save hand back, and the copy.
                var group = new PasswordGroupModel { Name = "Mail" };
                ui.Invoke(() => Call(form, "GroupSave", new Form(), new GroupFormEventArgs(group)));
                Assert.Equal(new[] { "Mail" }, ui.Invoke(() => Rows(groups)));

                ui.Invoke(() => groups.Items[0].Selected = true);
                var entry = new PasswordEntryModel { Title = "Webmail", Username = "anna", Password = "s3cret" };
                ui.Invoke(() => Call(form, "EntrySave", new Form(), new EntryFormEventArgs(entry)));
                Assert.Equal(new[] { "Webmail" }, ui.Invoke(() => Rows(entries)));

                ui.Invoke(() => entries.Items[0].Selected = true);
                Assert.True(ui.Invoke(() => (bool)Call(form, "CopyClipboardUsername") && Clipboard.GetText() == "anna"));
                Assert.True(ui.Invoke(() => (bool)Call(form, "CopyClipboardPassword") && Clipboard.GetText() == "s3cret"));

                using (var storage = new StorageLocal())
                {
                    var stored = storage.GetGroupsAndEntriesAsync(user, GroupTypes.Local, Password).Result;
                    Assert.Equal(new[] { "Mail" }, stored.PasswordGroups.Select(x => x.Name));
                    Assert.Equal("s3cret", stored.PasswordEntriesByGroups.Values.Single().Single().Password);
                }
                Exit(ui, form);
            }
        }

        [Fact]
        public void GroupsAndEntriesAreEditedAndDeletedBehindTheLicence()
        {
            const string user = "DOM\\keeper";
            Guid mail;
            using (var storage = new StorageLocal())
            {
                mail = storage.SaveGroupAsync(user, new PasswordGroupModel { Name = "Mail" }, GroupTypes.Local, Password).Result.Uid;
                foreach (var title in new[] { "Webmail", "Old account" })
                    storage.SaveEntryAsync(user, new PasswordEntryModel { Title = title, Password = "old" }, mail, GroupTypes.Local, Password).Wait();
                storage.SaveGroupAsync(user, new PasswordGroupModel { Name = "Bank" }, GroupTypes.Local, Password).Wait();
            }

            using (var ui = new UiThread())
            {
                var form = SignedIn(ui, "keeper");
                var groups = Field<ListView>(form, "listViewGroups");
                var entries = Field<ListView>(form, "listViewEntries");
                ui.Invoke(() => groups.Items.Cast<ListViewItem>().Single(x => x.Text == "Mail").Selected = true);
                ui.Invoke(() => entries.Items.Cast<ListViewItem>().Single(x => x.Text == "Old account").Selected = true);
                ui.Invoke(() => Call(form, "MenuClick", null, MenuTypes.EntryDelete));
                Assert.Equal(SharedResources.Errors.LicenseErrorTitle + ": " + SharedResources.Errors.LicenseErrorDescription, ui.NextDialog());
                Assert.Equal(new[] { "Old account", "Webmail" }, ui.Invoke(() => Rows(entries).OrderBy(x => x).ToArray()));

                // Behind the licence: the group and entry forms edit the cached models and hand them back to Save.
                var cachedGroups = Field<System.Collections.Generic.Dictionary<GroupTypes, System.Collections.Generic.List<IPasswordGroupModel>>>(form, "groups")[GroupTypes.Local];
                var cachedEntries = Field<System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.List<IPasswordEntryModel>>>(form, "entries")[mail];
                var group = cachedGroups.Single(x => x.Name == "Mail");
                group.Name = "Mail (work)";
                ui.Invoke(() => Call(form, "GroupSave", new Form(), new GroupFormEventArgs(group)));
                var webmail = cachedEntries.Single(x => x.Title == "Webmail");
                webmail.Password = "new";
                ui.Invoke(() => Call(form, "EntrySave", new Form(), new EntryFormEventArgs(webmail)));

                ui.Answer = "Yes";
                ui.Invoke(() => Call(form, "EntryDelete", cachedEntries.Single(x => x.Title == "Old account")));
                Assert.StartsWith(SharedResources.Labels.EntryDelete + ":", ui.NextDialog());
                Assert.Equal(new[] { "Webmail" }, ui.Invoke(() => Rows(entries)));
                ui.Invoke(() => Call(form, "GroupDelete", cachedGroups.Single(x => x.Name == "Bank")));
                Assert.StartsWith(SharedResources.Labels.GroupDelete + ":", ui.NextDialog());
                Assert.Equal(new[] { "Mail (work)" }, ui.Invoke(() => Rows(groups)));
                Assert.Null(ui.NextDialog(1));
                Exit(ui, form);
            }

            using (var storage = new StorageLocal())
            {
                var stored = storage.GetGroupsAndEntriesAsync(user, GroupTypes.Local, Password).Result;
                Assert.Equal(new[] { "Mail (work)" }, stored.PasswordGroups.Select(x => x.Name));
                Assert.Equal("new", stored.PasswordEntriesByGroups[mail.ToString()].Single().Password);
            }
        }

        [Fact]
        public void GroupTypeIsLocalOnlyWithoutTheLicenceAndSwitchesToTheServersGroupsBehindIt()
        {
            const string user = "DOM\\switcher";
            using (var storage = new StorageLocal())
                storage.SaveGroupAsync(user, new PasswordGroupModel { Name = "Mine" }, GroupTypes.Local, Password).Wait();
            // The server's store, answered as its service answers GetGroups behind its licence.
            var serverStorage = new StorageLocal();
            serverStorage.SaveGroupAsync(user, new PasswordGroupModel { Name = "Team" }, GroupTypes.Remote, Password).Wait();
            var config = new ALVARIO.Server.Shared.ServerConfig();
            using (var server = new ALVARIO.Tests.Storage.LoopbackServer(request =>
            {
                if (request.RequestType != ALVARIO.Server.Shared.Enums.ServerRequestTypes.GetGroups)
                    return null;
                var asked = new ALVARIO.Server.Shared.Requests.RequestGetGroups(request.Data);
                return ALVARIO.Server.Service.Mapper.Map(serverStorage.GetGroupsAsync(asked.User, asked.GroupType, asked.Password).Result).SerializeAsByteArray();
            }))
            using (var ui = new UiThread())
            {
                try
                {
                    Assert.True(config.SetStorageHost("127.0.0.1") && config.SetStoragePort(server.Port.ToString()));
                    var form = SignedIn(ui, "switcher");
                    var selector = UiThread.Field<ToolStripComboBox>(form.mainMenu, "groupTypeComboBox");
                    var groups = Field<ListView>(form, "listViewGroups");
                    Assert.Equal(new[] { SharedResources.Menu.GroupTypeLocal }, ui.Invoke(() => selector.Items.Cast<object>().Select(x => x.ToString()).ToArray()));
                    Assert.False(ui.Invoke(() => selector.Enabled));
                    Assert.Equal(new[] { "Mine" }, ui.Invoke(() => Rows(groups)));

                    // Behind the licence the Network store enables the server's types, as Init does; then the user picks them.
                    ui.Invoke(() => form.mainMenu.SetGroupType(GroupTypes.Remote, true, false));
                    Assert.Equal(new[] { SharedResources.Menu.GroupTypeLocal, SharedResources.Menu.GroupTypeOnline, SharedResources.Menu.GroupTypeServerTheme },
                        ui.Invoke(() => selector.Items.Cast<object>().Select(x => x.ToString()).ToArray()));
                    ui.Invoke(() => selector.SelectedIndex = 0);
                    Assert.Equal(new[] { "Mine" }, ui.Invoke(() => Rows(groups)));
                    ui.Invoke(() => selector.SelectedIndex = 1);
                    Assert.Equal(new[] { "Team" }, ui.Invoke(() => Rows(groups)));
                    Assert.Null(ui.NextDialog(1));
                    Exit(ui, form);
                }
                finally
                {
                    using (var key = TestRegistry.Open())
                    {
                        key.DeleteValue("AlvarioServerHost", false);
                        key.DeleteValue("AlvarioServerPort", false);
                    }
                }
            }
        }

        [Fact]
        public void SearchListsMatchingTitlesUnderTheirGroups()
        {
            const string user = "DOM\\searcher";
            using (var storage = new StorageLocal())
            {
                foreach (var name in new[] { "Work", "Home" })
                {
                    var group = storage.SaveGroupAsync(user, new PasswordGroupModel { Name = name }, GroupTypes.Local, Password).Result;
                    foreach (var title in new[] { name + " mail", name + " bank" })
                        Assert.True(storage.SaveEntryAsync(user, new PasswordEntryModel { Title = title }, group.Uid, GroupTypes.Local, Password).Result.Success);
                }
            }

            using (var ui = new UiThread())
            {
                var form = SignedIn(ui, "searcher");
                Assert.Equal(new[] { "Home", "Work" }, ui.Invoke(() => Rows(Field<ListView>(form, "listViewGroups"))));

                // Typing into the search box raises the search, which needs no licence.
                ui.Invoke(() => Field<ListView>(form, "listViewGroups").Items.Cast<ListViewItem>().Single(x => x.Text == "Work").Selected = true);
                ui.Invoke(() => form.mainMenu.SearchText = "MAIL");
                ui.Invoke(() => Call(form, "MenuClick", null, MenuTypes.Search));
                Assert.Equal(new[] { "Home", "Home mail", "Work", "Work mail" }, ui.Invoke(() => Rows(Field<ListView>(form, "listViewEntries"))));

                // Behind the licence, an entry of another group than the selected one is saved and deleted in its own group.
                var homeMail = Field<System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.List<IPasswordEntryModel>>>(form, "entries")
                    .Values.SelectMany(x => x).Single(x => x.Title == "Home mail");
                homeMail.Password = "new";
                ui.Invoke(() => Call(form, "EntrySave", new Form(), new EntryFormEventArgs(homeMail)));
                using (var storage = new StorageLocal())
                {
                    var stored = storage.GetGroupsAndEntriesAsync(user, GroupTypes.Local, Password).Result;
                    var byName = stored.PasswordGroups.ToDictionary(x => x.Name, x => stored.PasswordEntriesByGroups[x.Uid.ToString()]);
                    Assert.Equal(new[] { "Work bank", "Work mail" }, byName["Work"].Select(x => x.Title).OrderBy(x => x));
                    Assert.Equal("new", byName["Home"].Single(x => x.Title == "Home mail").Password);
                }
                ui.Answer = "Yes";
                ui.Invoke(() => Call(form, "EntryDelete", homeMail));
                Assert.StartsWith(SharedResources.Labels.EntryDelete + ":", ui.NextDialog());
                Assert.Equal(new[] { "Work", "Work mail" }, ui.Invoke(() => Rows(Field<ListView>(form, "listViewEntries"))));
                Assert.Null(ui.NextDialog(1));
                Exit(ui, form);
            }
        }

        [Fact]
        public void BackupExportsTheGroupsAndImportsThemForAnotherUser()
        {
            var file = Path.Combine(Path.GetTempPath(), "alvario-" + Guid.NewGuid().ToString("N") + ".rpb");
            using (var storage = new StorageLocal())
            {
                var group = storage.SaveGroupAsync("DOM\\exporter", new PasswordGroupModel { Name = "Servers" }, GroupTypes.Local, Password).Result;
                storage.SaveEntryAsync("DOM\\exporter", new PasswordEntryModel { Title = "Router", Username = "admin", Password = "r0uter" }, group.Uid, GroupTypes.Local, Password).Wait();
            }

            try
            {
                using (var ui = new UiThread())
                {
                    var form = SignedIn(ui, "exporter");
                    Assert.Null(ui.Invoke(() => Call(form, "ExportMethod", GroupTypes.Local, "DOM\\exporter", Password, file, "backup-password")));
                    Assert.True(File.Exists(file));

                    Exit(ui, form);
                    var other = SignedIn(ui, "importer");
                    Assert.NotNull(ui.Invoke(() => Call(other, "ImportMethod", GroupTypes.Local, "DOM\\importer", Password, file, "wrong")));
                    Assert.Empty(ui.Invoke(() => Rows(Field<ListView>(other, "listViewGroups"))));
                    Assert.Null(ui.Invoke(() => Call(other, "ImportMethod", GroupTypes.Local, "DOM\\importer", Password, file, "backup-password")));
                    Assert.Equal(new[] { "Servers" }, ui.Invoke(() => Rows(Field<ListView>(other, "listViewGroups"))));
                    Exit(ui, other);
                }

                using (var storage = new StorageLocal())
                {
                    var imported = storage.GetGroupsAndEntriesAsync("DOM\\importer", GroupTypes.Local, Password).Result;
                    Assert.Equal("r0uter", imported.PasswordEntriesByGroups.Values.Single().Single().Password);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>The Password Manager started as the README does, on the test display with a window manager.</summary>
    [Collection("password-manager")]
    public class PasswordManagerStartTests : IClassFixture<Server.AdminTests.WindowManager>
    {
        const string Password = "windows-password";
        readonly Server.AdminTests.WindowManager windowManager;

        public PasswordManagerStartTests(Server.AdminTests.WindowManager windowManager) => this.windowManager = windowManager;

        [Fact]
        public void SecondStartSignsInAndOpensTheWindow()
        {
            var accounts = Path.GetTempFileName();
            File.WriteAllText(accounts, "DOM\\starter:" + Password + "\n");
            var exe = Path.Combine(ProgramRunner.BinDirectory, "ALVARIO.PasswordManager.exe");
            ProcessStartInfo Start() => new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = ProgramRunner.BinDirectory,
                EnvironmentVariables = { ["MONO_IOMAP"] = "all", ["ALVARIO_LOGON"] = "DOM\\starter:" + Password, ["ALVARIO_LOGON_ACCOUNTS"] = accounts }
            };
            // The window manager is held while the program starts in the tray, as a busy one is: it takes in the start and
            // the hide late.
            windowManager.Signal("STOP");
            using (var first = Process.Start(Start()))
            {
                try
                {
                    // Started in the tray: no window is shown until the second start hands over.
                    System.Threading.Thread.Sleep(5000);
                    windowManager.Signal("CONT");
                    System.Threading.Thread.Sleep(3000);
                    Assert.False(Licence.LiveProcess.Shown("ALVARIO Password Manager"), "shown before sign-in");
                    using (var second = Process.Start(Start()))
                        Assert.True(second.WaitForExit(30000), "the second start did not end");

                    // The window is judged by the search that found it: a second search can fall in the moment the program
                    // re-creates the window it has just shown.
                    var end = DateTime.UtcNow.AddSeconds(20);
                    bool shown;
                    while (!(shown = Licence.LiveProcess.Shown("ALVARIO Password Manager")) && DateTime.UtcNow < end)
                        System.Threading.Thread.Sleep(250);
                    Assert.True(shown, "the window did not open after sign-in");
                    Assert.False(first.HasExited);
                }
                finally
                {
                    windowManager.Signal("CONT");
                    if (!first.HasExited)
                        first.Kill();
                    File.Delete(accounts);
                }
            }
        }
    }
}
