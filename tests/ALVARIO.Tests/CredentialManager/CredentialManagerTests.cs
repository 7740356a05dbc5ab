using ALVARIO.CredentialManager;
using ALVARIO.CredentialManager.Shared;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.Forms;
using ALVARIO.Reader.Shared;
using ALVARIO.Tests.Forms;
using ALVARIO.Utils.Cryptography;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using Buttons = ALVARIO.CredentialManager.Resources.Buttons;
using Labels = ALVARIO.CredentialManager.Resources.Labels;
using ManagerErrors = ALVARIO.CredentialManager.Resources.Errors;
using PwdChanged = ALVARIO.CredentialManager.Resources.PwdChanged;
using Settings = ALVARIO.CredentialManager.Resources.Settings;

namespace ALVARIO.Tests.CredentialManager
{
    /// <summary>
    /// The Credential Manager's jobs under Xvfb, from its login window on local storage in the tests' registry. Its
    /// windows share Mono's one WinForms thread and the credential store, so these run in the storage collection,
    /// which runs alone.
    /// </summary>
    [Collection("storage-registry")]
    public class CredentialManagerTests
    {
        static IStorage Local => new StorageLocal();

        static ALVARIOCredentialsCard Card(ManagerSession session, string name, string password = ManagerSession.Password) =>
            new ALVARIOCredentialsCard(name, "card-" + Guid.NewGuid().ToString("N"), session.Identity, password);

        [Fact]
        public void StartShowsTheLoginWindowAndASecondStartOnlyWakesTheFirst()
        {
            var exe = Path.Combine(ProgramRunner.BinDirectory, "ALVARIO.CredentialManager.exe");
            var psi = new System.Diagnostics.ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = ProgramRunner.BinDirectory };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            var pidFile = Path.Combine(Path.GetTempPath(), "ALVARIO.CredentialManager.pid");
            var signal = Path.Combine(Path.GetTempPath(), "ALVARIO.CredentialManager.show");
            File.Delete(signal);
            using (var first = System.Diagnostics.Process.Start(psi))
            {
                try
                {
                    Assert.True(Server.ServiceHost.WaitFor(() => File.Exists(pidFile) && File.ReadAllText(pidFile) == first.Id.ToString(), 30000), "first instance did not start");
                    ProgramRunner.Run(exe, ProgramRunner.BinDirectory, "", 30000);
                    Assert.True(File.Exists(signal), "the second start did not wake the first");
                    Assert.False(first.HasExited);
                }
                finally
                {
                    if (!first.HasExited)
                        first.Kill();
                    first.WaitForExit(5000);
                }
            }
        }

        [Fact]
        public void LoginShowsTheLogonErrorForAWrongPasswordAndOpensTheMainWindowWithTheRightOne()
        {
            using (var session = new ManagerSession())
            {
                Assert.Equal(Labels.LoginTitle, session.Get<Label>(session.Login, "labelTitle").Text);
                Assert.NotNull(session.Get<PictureBox>(session.Login, "pictureBoxALVARIO").Image);

                session.PressLogin("Wrong1");
                Assert.NotNull(session.Dialog(CredentialsDialog.LOGON_USER_ERRORS[1326]));
                Assert.Empty(session.Ui.Invoke(() => Application.OpenForms.OfType<MainForm>().ToArray()));

                var main = session.SignIn();
                Assert.Equal(ManagerSession.Domain + "\\" + session.User, session.Get<Label>(main, "labelUser").Text);
            }
        }

        [Fact]
        public void MainWindowListsOnlyTheCredentialsOfTheSignedInUser()
        {
            using (var session = new ManagerSession())
            {
                Local.SaveAsync(Card(session, "Badge")).Wait();
                Local.SaveAsync(Card(session, "Spare")).Wait();
                var other = new ALVARIOCredentialIdentity(ManagerSession.Domain, "other" + session.User);
                Local.SaveAsync(new ALVARIOCredentialsCard("Not mine", "card-" + Guid.NewGuid().ToString("N"), other, ManagerSession.Password)).Wait();

                var main = session.SignIn();
                Assert.True(session.Ui.WaitUntil(() => session.Listed(main).Length == 2), "list not loaded");
                Assert.Equal(new[] { "Badge", "Spare" }, session.Listed(main).OrderBy(x => x));
            }
        }

        /// <summary>
        /// The refusing licence stand-in stops enrolment at its message; behind the check, a card read becomes a new
        /// credential named by the card form and saved for the user.
        /// </summary>
        [Fact]
        public void AddCardEndsAtTheLicenceMessageAndBehindItACardReadIsSaved()
        {
            using (var session = new ManagerSession())
            {
                var main = session.SignIn();
                session.CallLater(main, "ButtonAddCard_Click", null, EventArgs.Empty);
                Assert.NotNull(session.Dialog(ManagerErrors.LicenseErrorText));

                var card = Encoding.ASCII.GetBytes("04A1B2" + Guid.NewGuid().ToString("N").Substring(0, 8) + "\r\n");
                session.CallLater(main, "DataReceived", null, new DataEventArgs("COM5", card, DataEventArgs.DATA_TYPE_CARD));
                var info = session.WaitFor<InfoCardForm>();
                Assert.Equal(string.Format(Labels.DefaultCardName, 1), session.Get<TextBox>(info, "textBoxName").Text);
                session.ClickLater(info, "buttonSave");

                Assert.True(session.Closed(info));
                Assert.True(session.Ui.WaitUntil(() => session.Listed(main).Contains("Card 1")));
                var saved = Local.GetByIdAsync(card.ToCredentialId()).Result.AlvarioCredentials;
                Assert.Equal("Card 1", saved.Name);
                Assert.Equal(session.User, saved.User);
            }
        }

        [Fact]
        public void AddFingerprintAndAddCertificateEndAtTheLicenceMessage()
        {
            using (var session = new ManagerSession())
            {
                var main = session.SignIn();
                session.CallLater(main, "ButtonAddFingerprint_Click", null, EventArgs.Empty);
                Assert.NotNull(session.Dialog(ManagerErrors.LicenseErrorText));
                session.CallLater(main, "ButtonAddCertificate_Click", null, EventArgs.Empty);
                Assert.NotNull(session.Dialog(ManagerErrors.LicenseErrorText));
                Assert.Empty(session.Ui.Invoke(() => Application.OpenForms.OfType<ALVARIO.Devices.Forms.ReaderDialog>().ToArray()));
            }
        }

        [Fact]
        public void EditRefusesAnEmptyOrDuplicateNameAndSavesANewOne()
        {
            using (var session = new ManagerSession())
            {
                var badge = Card(session, "Badge");
                Local.SaveAsync(badge).Wait();
                Local.SaveAsync(Card(session, "Spare")).Wait();
                var main = session.SignIn();
                Assert.True(session.Ui.WaitUntil(() => session.Listed(main).Length == 2));

                session.Ui.Invoke(() => session.Get<ListView>(main, "listViewCredentials").Items.Cast<ListViewItem>().Single(x => x.Text == "Badge").Selected = true);
                session.ClickLater(main, "buttonEdit");
                var info = session.WaitFor<InfoCardForm>();
                var errors = session.Get<ErrorProvider>(info, "errorProviderName");
                var label = session.Get<Label>(info, "labelName");

                foreach (var (name, error) in new[] { ("", ManagerErrors.CardNameRequired), ("Spare", ManagerErrors.CardNameAlreadyExists) })
                {
                    session.SetText(info, "textBoxName", name);
                    session.ClickLater(info, "buttonSave");
                    Assert.True(session.Ui.WaitUntil(() => errors.GetError(label) == error), error);
                    Assert.False(info.IsDisposed);
                }

                session.SetText(info, "textBoxName", "Office");
                session.ClickLater(info, "buttonSave");
                Assert.True(session.Closed(info));
                Assert.True(session.Ui.WaitUntil(() => session.Listed(main).Contains("Office")));
                Assert.Equal("Office", Local.GetByIdAsync(badge.Id).Result.AlvarioCredentials.Name);
            }
        }

        [Fact]
        public void RemoveDeletesTheSelectedCredentialsAfterConfirmation()
        {
            using (var session = new ManagerSession())
            {
                var badge = Card(session, "Badge");
                var spare = Card(session, "Spare");
                Local.SaveAsync(badge).Wait();
                Local.SaveAsync(spare).Wait();
                var main = session.SignIn();
                Assert.True(session.Ui.WaitUntil(() => session.Listed(main).Length == 2));

                session.Ui.Answer = "Yes";
                session.Ui.Invoke(() => { foreach (ListViewItem item in session.Get<ListView>(main, "listViewCredentials").Items) item.Selected = true; });
                session.ClickLater(main, "buttonRemove");

                Assert.NotNull(session.Dialog(string.Format(Labels.ConfirmRemoveDescriptionM, 2)));
                Assert.True(session.Ui.WaitUntil(() => session.Listed(main).Length == 0));
                Assert.Null(Local.GetByIdAsync(badge.Id).Result.AlvarioCredentials);
                Assert.Null(Local.GetByIdAsync(spare.Id).Result.AlvarioCredentials);
            }
        }

        [Fact]
        public void UserSettingsAreSavedForTheUser()
        {
            using (var session = new ManagerSession())
            {
                session.SaveSettings(session.SignIn(), "logger signed-in");
                var saved = Local.GetUserSettingsAsync(session.Identity).Result;
                Assert.True(saved.AutoSignout);
                Assert.Equal("logger signed-in", saved.OnLoginCmd);
            }
        }

        [Fact]
        public void PinFormRefusesAShortOrUnconfirmedPinAndStoresTheHashOfAValidOne()
        {
            using (var session = new ManagerSession())
            {
                var main = session.SignIn();
                session.ClickLater(main, "buttonSetPin");
                var pin = session.WaitFor<PinForm>();

                void Enter(string pinNew, string pinConfirm)
                {
                    session.SetText(pin, "textBoxPinNew", pinNew);
                    session.SetText(pin, "textBoxPinConfirm", pinConfirm);
                    session.ClickLater(pin, "buttonSave");
                }

                Enter("12", "12");
                Assert.NotNull(session.Dialog(string.Format(Settings.ErrorPinShort, 4)));
                Enter("1234", "1235");
                Assert.NotNull(session.Dialog(Settings.ErrorPinConfirmDoesntMatch));
                Assert.False(pin.IsDisposed);

                Enter("1234", "1234");
                Assert.True(session.Closed(pin));
                Assert.Equal(new HashProvider().ComputeHash("1234"), Local.GetUserSettingsAsync(session.Identity).Result.PinHash);
            }
        }

        /// <summary>
        /// A backup holds the user's credentials under its password; a wrong password is refused, and restoring over
        /// existing entries asks whether to overwrite or skip them.
        /// </summary>
        [Fact]
        public void BackupAndRestoreWithAPasswordAskOverwriteForExistingEntries()
        {
            var file = Path.Combine(Path.GetTempPath(), "alvario-" + Guid.NewGuid().ToString("N") + ".rib");
            try
            {
                using (var session = new ManagerSession())
                {
                    var badge = Card(session, "Badge");
                    Local.SaveAsync(badge).Wait();
                    var main = session.SignIn();
                    Assert.True(session.Ui.WaitUntil(() => session.Listed(main).Length == 1));

                    session.ClickLater(main, "buttonBackupRestore");
                    var dialog = session.WaitFor<ALVARIOExportImportForm>();
                    session.SetText(dialog, "textBoxFileExport", file);
                    session.SetText(dialog, "textBoxPasswordExport", "Backup#2026");
                    session.SetText(dialog, "textBoxRepeatExport", "Backup#2026");
                    session.ClickLater(dialog, "buttonExport");
                    Assert.NotNull(session.Dialog(string.Format(Labels.BackupResultSuccess, 1)));
                    Assert.True(session.Closed(dialog));
                    Assert.True(File.Exists(file));

                    // The entry changes after the backup; restoring it asks, and Overwrite brings the old name back.
                    badge.Name = "Renamed";
                    Local.SaveAsync(badge).Wait();

                    session.ClickLater(main, "buttonBackupRestore");
                    dialog = session.WaitFor<ALVARIOExportImportForm>();
                    session.Ui.Invoke(() => UiThread.Field<TabControl>(dialog, "tabControl1").SelectedIndex = 1);
                    session.SetText(dialog, "textBoxFileImport", file);
                    session.SetText(dialog, "textBoxPasswordImport", "Wrong#2026");
                    session.ClickLater(dialog, "buttonImport");
                    Assert.NotNull(session.Dialog(CredentialStorage.Resources.Errors.FileInvalidDecrypt));
                    Assert.False(dialog.IsDisposed);
                    // The box is answered before the form turns its controls on again, and a click on a disabled button is lost.
                    Assert.True(session.Ui.WaitUntil(() => UiThread.Field<Button>(dialog, "buttonImport").Enabled));

                    session.SetText(dialog, "textBoxPasswordImport", "Backup#2026");
                    session.ClickLater(dialog, "buttonImport");
                    var ask = session.WaitFor<ALVARIOMessageBox>();
                    session.Activate(ask);
                    Assert.True(session.Ui.WaitUntil(() => UiThread.Field<LinkLabel>(ask, "linkLabelDescription").Text.Contains("Renamed")), "no overwrite question: " + session.Ui.Invoke(() => string.Join(" / ", ask.Controls.Cast<Control>().Select(x => x.Name + "=" + x.Text))));
                    session.ClickLater(ask, "buttonMiddle");

                    Assert.NotNull(session.Dialog(string.Format(Labels.RestoreResultSuccess, 1)));
                    Assert.Equal("Badge", Local.GetByIdAsync(badge.Id).Result.AlvarioCredentials.Name);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Entries saved under the old Windows password: the password-changed window refuses a wrong old password and
        /// converts them with the right one.
        /// </summary>
        [Fact]
        public void PasswordChangedWindowConvertsEntriesStoredUnderTheOldPassword()
        {
            using (var session = new ManagerSession())
            {
                var badge = Card(session, "Badge", "OldSecret");
                Local.SaveAsync(badge).Wait();
                session.PressLogin();
                var main = session.WaitFor<MainForm>();
                session.Activate(main);
                var changed = session.WaitFor<PasswordChangedForm>();

                session.SetText(changed, "textboxPassword", "Nope");
                session.ClickLater(changed, "buttonProceed");
                Assert.NotNull(session.Dialog(PwdChanged.InvalidPasswordText));
                Assert.False(changed.IsDisposed);

                session.SetText(changed, "textboxPassword", "OldSecret");
                session.ClickLater(changed, "buttonProceed");
                Assert.True(session.Closed(changed));
                // The main window lists the converted entry (read once the window has done so: on Mono, two reads of one
                // key at once in a process can close each other's handles).
                Assert.True(session.Ui.WaitUntil(() => session.Get<ListView>(main, "listViewCredentials").Items.Cast<ListViewItem>().Any(x => x.Text == "Badge")));
                Assert.Equal(new[] { "Badge" }, Local.GetByIdentityAsync(session.Identity, ManagerSession.Password).Result.Credentials.Select(x => x.Name));
            }
        }

        [Fact]
        public void PasswordChangedWindowDeletesEntriesStoredUnderTheOldPassword()
        {
            using (var session = new ManagerSession())
            {
                var badge = Card(session, "Badge", "OldSecret");
                Local.SaveAsync(badge).Wait();
                session.PressLogin();
                var main = session.WaitFor<MainForm>();
                session.Activate(main);
                var changed = session.WaitFor<PasswordChangedForm>();

                session.Ui.Answer = "Yes";
                session.Ui.Invoke(() => session.Get<RadioButton>(changed, "radioButtonDelete").Checked = true);
                session.ClickLater(changed, "buttonProceed");
                Assert.NotNull(session.Dialog(PwdChanged.DeleteConfirm));
                Assert.True(session.Closed(changed));
                Assert.Null(Local.GetByIdAsync(badge.Id).Result.AlvarioCredentials);
                Assert.False(main.IsDisposed);
            }
        }

        [Fact]
        public void LogoutReturnsToTheLoginWindowByButtonAndAfterTheInactivityTime()
        {
            using (var session = new ManagerSession())
            {
                var main = session.SignIn();
                Assert.True(session.Ui.WaitUntil(() => new LoginParams().GetPostSignOutInfo() == "true"));
                session.ClickLater(main, "buttonLogout");
                Assert.True(session.Closed(main));
                Assert.True(session.Ui.WaitUntil(() => session.Login.Visible));
                Assert.Equal("", new LoginParams().GetPostSignOutInfo());
            }

            using (var session = new ManagerSession())
            {
                // Five minutes without activity: the countdown reaches zero and logs out.
                var main = session.SignIn();
                Assert.True(session.Ui.WaitUntil(() => UiThread.Field<Button>(main, "buttonLogout").Text.StartsWith(string.Format(Buttons.Logout, "4:5").TrimEnd(')'))));
                session.Ui.Invoke(() => typeof(MainForm).GetField("lastActivity", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(main, DateTime.Now.AddMinutes(-5)));
                Assert.True(session.Closed(main), "no logout after the inactivity time");
                Assert.True(session.Ui.WaitUntil(() => session.Login.Visible));
            }
        }
    }
}
