using ALVARIO.CredentialStorage.Entities;
using ALVARIO.PasswordManager;
using ALVARIO.PasswordManager.Shared;
using ALVARIO.PasswordManager.Shared.Models;
using ALVARIO.PasswordStorage;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Tests.Devices;
using ALVARIO.Tests.Forms;
using ALVARIO.Tests.Readers;
using ALVARIO.Tests.ReaderService;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ALVARIO.Tests.PasswordManager
{
    /// <summary>
    /// Auto-type into another X window under Xvfb (through the WshShell stand-in and xdotool): a test window with a
    /// focused text box receives what is typed.
    /// </summary>
    [Collection("password-manager")]
    public class AutoTypeTests
    {
        /// <summary>Its own type, so that UiThread does not take it for a message box.</summary>
        class TargetForm : Form { }

        /// <summary>
        /// A program's own message loop hands a key to the focused control's PreProcessMessage first (where Tab moves to the
        /// next control); UiThread pumps with Application.DoEvents, which under Mono leaves that out: the target window does it.
        /// </summary>
        sealed class DialogKeys : IMessageFilter
        {
            readonly Form form;

            public DialogKeys(Form form) => this.form = form;

            public bool PreFilterMessage(ref Message m)
            {
                const int WM_KEYDOWN = 0x100;
                var control = m.Msg == WM_KEYDOWN ? Control.FromHandle(m.HWnd) : null;
                return control != null && control.FindForm() == form && control.PreProcessMessage(ref m);
            }
        }

        /// <summary>A window whose text box collects the typed keys; Tab moves to the second box.</summary>
        static Form TargetWindow(UiThread ui, string title, out TextBox first, out TextBox second)
        {
            TextBox a = null, b = null;
            var form = ui.Show(() =>
            {
                var f = new TargetForm { Text = title, Width = 400, Height = 200 };
                a = new TextBox { Top = 10, Left = 10, Width = 300 };
                b = new TextBox { Top = 50, Left = 10, Width = 300 };
                f.Controls.Add(a);
                f.Controls.Add(b);
                var keys = new DialogKeys(f);
                Application.AddMessageFilter(keys);
                f.FormClosed += (s, e) => Application.RemoveMessageFilter(keys);
                return f;
            });
            ui.Invoke(() => a.Focus());
            // Under Xvfb no window manager gives the window the keyboard: it is handed over as a user's click would.
            Xdotool("search --sync --name \"" + title + "\" windowfocus");
            first = a;
            second = b;
            return form;
        }

        internal static void Xdotool(string arguments)
        {
            using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                if (!p.WaitForExit(10000))
                    p.Kill();
            }
        }

        [Fact]
        public void SequenceIsTypedIntoTheFocusedWindow()
        {
            using (var ui = new UiThread())
            {
                TargetWindow(ui, "Auto-type target " + Guid.NewGuid().ToString("N"), out var user, out var password);

                // SendKeys' own characters in the values are typed as they are.
                AutoType.Perform(new AutoTypeModel { Username = "an+na", Password = "p+a^b%c~(d){e}", Sequence = "{USERNAME}{TAB}{PASSWORD}", Keypress = true });

                Assert.True(ui.WaitUntil(() => password.Text == "p+a^b%c~(d){e}"), "typed: '" + ui.Invoke(() => user.Text) + "' / '" + ui.Invoke(() => password.Text) + "'");
                Assert.Equal("an+na", ui.Invoke(() => user.Text));
            }
        }

        [Fact]
        public void WindowClickClicksIntoTheTargetWindowBeforeTyping()
        {
            var title = "Click target " + Guid.NewGuid().ToString("N");
            using (var ui = new UiThread())
            {
                TargetWindow(ui, title, out var first, out var second);
                // The click lands 10 px right of and 100 px below the window's corner: on the second box.
                ui.Invoke(() => second.SetBounds(0, 90, 300, 30));
                var window = WindowsApi.GetWindows(true).First(x => x.Title == title);

                AutoType.Perform(new AutoTypeModel { Password = "s3cret", Sequence = "{WINDOW-CLICK}{PASSWORD}", Keypress = true, WindowHandle = window.Handle });

                Assert.True(ui.WaitUntil(() => second.Text == "s3cret"), "typed: '" + ui.Invoke(() => first.Text) + "' / '" + ui.Invoke(() => second.Text) + "'");
                Assert.Equal("", ui.Invoke(() => first.Text));
            }
        }

        /// <summary>
        /// The password manager's reader registers with the reader service, which opens the RFID reader configured for it
        /// (the RH5MC stand-in on its pty); behind the service's licence gate, the card it reads finds its credential and
        /// the typer types the entry of the focused window.
        /// </summary>
        [Fact]
        public void CardFromTheReaderServiceTypesTheEntryOfTheFocusedWindow()
        {
            const string password = "windows-password";
            var title = "Card target " + Guid.NewGuid().ToString("N");
            var card = new ALVARIOCredentialsCard("card", "card-" + Guid.NewGuid().ToString("N"), "DOM", "carduser", password);
            using (var credentials = new ALVARIO.CredentialStorage.StorageLocal())
                Assert.True(credentials.SaveAsync(card).Result.Success);
            Guid entryUid;
            using (var storage = new StorageLocal())
            {
                var group = storage.SaveGroupAsync(@"DOM\carduser", new PasswordGroupModel { Name = "Web" }, GroupTypes.Local, password).Result;
                Assert.True(group.Success, group.Error);
                var entry = storage.SaveEntryAsync(@"DOM\carduser", new PasswordEntryModel
                {
                    Title = "Shop",
                    Username = "anna",
                    Password = "s3cret",
                    AutoTypeEnable = true,
                    AutoTypeType = AutoTypeTypes.Window,
                    AutoTypeWindow = "Card target *",
                    AutoTypeSequence = "{USERNAME}{TAB}{PASSWORD}",
                    AutoTypeKeypress = true
                }, group.Uid, GroupTypes.Local, password).Result;
                Assert.True(entry.Success, entry.Error);
                entryUid = entry.Uid;
            }
            // The card lies on the RH5MC RFID reader (its stand-in on a pty) as the password manager starts.
            DevicesTests.WriteUsbFixture();
            using (var standIn = new SerialReaderStandIn { Card = card.Id, CardInField = true })
            using (var ui = new UiThread())
            {
                // As MainForm joins them: the reader hands what it reads to the typer.
                var typer = new MainTyper();
                MainReader reader = null;
                try
                {
                    // One machine, one registry: the service's gets the machine's USB keys, and its COM5 (opened from its
                    // folder) is the stand-in's pty.
                    using (var host = new ReaderServiceHost(folder =>
                    {
                        using (var copy = System.Diagnostics.Process.Start("sh", $"-c \"cp -r '{TestRegistry.Folder}/LocalMachine/system' '{folder}/registry/LocalMachine/' && ln -s '{standIn.Port}' '{folder}/COM5'\""))
                            copy.WaitForExit();
                    }, licensed: true))
                    {
                        using (var client = ReaderServiceHost.Client(AppTypes.PasswordManager))
                            ReaderServiceHost.Command(client, Commands.SetDevicesConfiguration, new CommandSetDevicesConfigRequest(new[] { DevicesTests.Rd5 }).SerializeAsByteArray());
                        TargetWindow(ui, title, out var user, out var pass);
                        reader = new MainReader(typer.CredentialsReceived);

                        Assert.True(ui.WaitUntil(() => pass.Text == "s3cret"), "typed: '" + ui.Invoke(() => user.Text) + "' / '" + ui.Invoke(() => pass.Text) + "'");
                        Assert.Equal("anna", ui.Invoke(() => user.Text));

                        // The entry is deleted while the card still lies on the reader: another such window gets nothing.
                        typer.DeletePersistentEntry(@"DOM\carduser", entryUid, GroupTypes.Local);
                        TargetWindow(ui, title + " 2", out user, out pass);
                        System.Threading.Thread.Sleep(3000);
                        Assert.Equal("", ui.Invoke(() => pass.Text));
                    }
                }
                finally
                {
                    reader?.Dispose();
                    Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
                    using (var credentials = new ALVARIO.CredentialStorage.StorageLocal())
                        credentials.DeleteAsync(card.Id).Wait();
                }
            }
        }

        [Fact]
        public void WindowWatcherListsTheOpenWindows()
        {
            var title = "Watched window " + Guid.NewGuid().ToString("N");
            using (var ui = new UiThread())
            {
                TargetWindow(ui, title, out _, out _);
                var changed = new System.Threading.ManualResetEventSlim();
                EventHandler<EventArgs> handler = (sender, e) => { if (AutoTypeWindowWatcher.GetWindows().Any(x => x.Title == title)) changed.Set(); };
                AutoTypeWindowWatcher.OnChanged += handler;
                try
                {
                    Assert.True(changed.Wait(TimeSpan.FromSeconds(20)), "the window was not listed");
                    var window = AutoTypeWindowWatcher.GetWindows().First(x => x.Title == title);
                    Assert.NotEqual(IntPtr.Zero, window.Handle);
                }
                finally
                {
                    AutoTypeWindowWatcher.OnChanged -= handler;
                }
            }
        }
    }
}
