using ALVARIO.Keyboard;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Tests.Forms;
using ALVARIO.Tests.PasswordManager;
using ALVARIO.Tests.ReaderService;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;
using KeyboardLabels = ALVARIO.Keyboard.Resources.Labels;

namespace ALVARIO.Tests.Keyboard
{
    /// <summary>
    /// The keyboard wedge (ALVARIO.Keyboard): card numbers formatted by the saved options and typed into the focused window.
    /// </summary>
    [Collection("password-manager")]
    public class KeyboardTests
    {
        static string Format(string card, KeyboardOptions options) => Encoding.UTF8.GetBytes(card).ToKeyboardString(options);

        /// <summary>Ends the wedge's reader client (as its Exit does) with the window, so that it registers no more.</summary>
        static void Close(UiThread ui, MainForm wedge) => ui.Invoke(() => { UiThread.Field<IRDXReaderClient>(wedge, "readerClient").Dispose(); wedge.Dispose(); });

        [Fact]
        public void CardNumbersAreFormattedByTheOptions()
        {
            Assert.Equal("000A1234", Format("000A1234\r\n", new KeyboardOptions()));
            Assert.Equal("660020", Format("000A1234", new KeyboardOptions { Format = OutputFormat.DEC }));
            Assert.Equal("0466000000000000", Format("000A1234", new KeyboardOptions { Format = OutputFormat.Wiegand26 }));
            Assert.Equal("046600000000000A", Format("000A1234", new KeyboardOptions { Format = OutputFormat.Wiegand26_site }));
            Assert.Equal("C3B2A1", Format("A1B2C3", new KeyboardOptions { TurnBytes = true }));
            Assert.Equal("84C2", Format("1234", new KeyboardOptions { ReverseBits = true }));
            Assert.Equal("0A12", Format("000A1234", new KeyboardOptions { RemoveFromLeft = 2, RemoveFromRight = 2 }));
            Assert.Equal("<A1234>\r\n", Format("000A1234", new KeyboardOptions { RemoveZeros = true, Prefix = "<", Suffix = ">", RemoveCrLf = false, AddCr = true }));
            Assert.Equal("000A1234\n", Format("000A1234\n", new KeyboardOptions { RemoveCrLf = false }));
            Assert.Equal("000A12", Format("000A1234", new KeyboardOptions { Length = 6 }));
            Assert.Equal("00123", Format("123", new KeyboardOptions { Length = 5 }));
        }

        /// <summary>
        /// The wedge registers with the reader service as it starts: the service starts the TCP reader configured for the
        /// keyboard. Behind the service's licence gate, a card the reader reads is formatted and typed into the focused window.
        /// </summary>
        [Fact]
        public void CardFromTheReaderServiceIsFormattedAndTypedIntoTheFocusedWindow()
        {
            TestHost.Ready();
            using (var ui = new UiThread())
            {
                MainForm wedge = null;
                try
                {
                    using (var host = new ReaderServiceHost(licensed: true))
                    {
                        var reader = host.TcpReaderFor(AppTypes.Keyboard);
                        wedge = ui.Invoke(() => new MainForm());
                        var connection = ReaderServiceHost.Running(reader);
                        Assert.True(connection != null, "the service started no reader for the wedge");

                        var title = "Wedge target " + Guid.NewGuid().ToString("N");
                        TextBox box = null;
                        ui.Show(() =>
                        {
                            var f = new TargetForm { Text = title };
                            box = new TextBox { Multiline = true, Width = 200, Height = 60 };
                            f.Controls.Add(box);
                            return f;
                        });
                        ui.Invoke(() => box.Focus());
                        AutoTypeTests.Xdotool("search --sync --name \"" + title + "\" windowfocus");

                        Assert.True(ReaderServiceHost.Present(reader, ref connection, "000A1234+1\r\n", () => ui.Invoke(() => box.Text) == "000A1234+1"), "typed: '" + ui.Invoke(() => box.Text) + "'");
                    }
                }
                finally
                {
                    if (wedge != null)
                        Close(ui, wedge);
                }
            }
        }

        [Fact]
        public void OptionsAreSavedToOptionsXmlAndResetAfterConfirmation()
        {
            TestHost.Ready();
            var file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(KeyboardOptions).Assembly.CodeBase).LocalPath), "Options.xml");
            File.Delete(file);
            using (var ui = new UiThread())
            {
                // Its window handle, as Application.Run gives it, without the start's licence check (OnShown).
                var wedge = ui.Invoke(() => { var f = new MainForm(); _ = f.Handle; return f; });
                // As the tray menu and a second start open it: modal, after which the wedge reads the file again.
                OptionsForm Open()
                {
                    Assert.True(ui.WaitUntil(() => UiThread.Field<OptionsForm>(wedge, "optionsForm") == null));
                    ui.Invoke(() => wedge.BeginInvoke((Action)(() => typeof(MainForm).GetMethod("ShowOptions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(wedge, null))));
                    OptionsForm shown = null;
                    Assert.True(ui.WaitUntil(() => (shown = Application.OpenForms.OfType<OptionsForm>().FirstOrDefault(x => x.Visible)) != null));
                    return shown;
                }
                try
                {
                    var form = Open();
                    ui.Invoke(() =>
                    {
                        UiThread.Field<CheckBox>(form, "checkBoxTurnBytes").Checked = true;
                        UiThread.Field<ComboBox>(form, "comboBoxFormat").SelectedIndex = (int)OutputFormat.DEC;
                        UiThread.Field<TextBox>(form, "textBoxPrefix").Text = "#";
                    });
                    ui.Click(form, "buttonSave");
                    Assert.True(ui.WaitUntil(() => UiThread.Field<KeyboardOptions>(wedge, "options").Prefix == "#"));
                    var used = ui.Invoke(() => UiThread.Field<KeyboardOptions>(wedge, "options"));
                    Assert.True(used.TurnBytes && used.Format == OutputFormat.DEC && File.Exists(file));

                    form = Open();
                    Assert.Equal("#", ui.Invoke(() => UiThread.Field<TextBox>(form, "textBoxPrefix").Text));
                    ui.Answer = "No";
                    ui.Click(form, "buttonReset");
                    Assert.StartsWith(KeyboardLabels.ConfirmReset + ": ", ui.NextDialog());
                    Assert.True(File.Exists(file));
                    ui.Answer = "Yes";
                    ui.Click(form, "buttonReset");
                    Assert.NotNull(ui.NextDialog());
                    Assert.False(File.Exists(file));
                    Assert.Equal("", ui.Invoke(() => UiThread.Field<TextBox>(form, "textBoxPrefix").Text));
                    Assert.Equal((int)OutputFormat.None, ui.Invoke(() => UiThread.Field<ComboBox>(form, "comboBoxFormat").SelectedIndex));
                    ui.Click(form, "buttonCancel");
                }
                finally
                {
                    Close(ui, wedge);
                    File.Delete(file);
                }
            }
        }

        class TargetForm : Form { }
    }

    /// <summary>The wedge started as the README does, on the test display with a window manager.</summary>
    [Collection("password-manager")]
    public class KeyboardStartTests : IClassFixture<Server.AdminTests.WindowManager>
    {
        readonly Server.AdminTests.WindowManager windowManager;

        public KeyboardStartTests(Server.AdminTests.WindowManager windowManager) => this.windowManager = windowManager;

        /// <summary>The window manager is held while the wedge starts, as a busy one is: it takes in the start and the hide late.</summary>
        [Fact]
        public void StartLeavesOnlyTheLicenceMessageOnScreenAndASecondStartOpensTheOptions()
        {
            ProcessStartInfo Start() => new ProcessStartInfo("mono", "\"" + Path.Combine(ProgramRunner.BinDirectory, "ALVARIO.Keyboard.exe") + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = ProgramRunner.BinDirectory,
                EnvironmentVariables = { ["MONO_IOMAP"] = "all" }
            };
            string licenceOff = ALVARIO.Forms.Resources.StatusBar.LicenseOff;
            windowManager.Signal("STOP");
            using (var wedge = Process.Start(Start()))
            {
                try
                {
                    // The refusing licence stand-in: the check's message box, titled by the status bar's "off" text; the
                    // start checks the licence once it has hidden its window.
                    Assert.True(Licence.LiveProcess.Xdotool($"search --sync --name \"^{licenceOff}$\""), "no licence message");
                    System.Threading.Thread.Sleep(1000);
                    windowManager.Signal("CONT");
                    Assert.True(Licence.LiveProcess.Xdotool($"search --sync --onlyvisible --name \"^{licenceOff}$\""), "no licence message");
                    System.Threading.Thread.Sleep(2000);
                    Assert.False(Licence.LiveProcess.Shown(ALVARIO.Keyboard.Resources.Global.AppTitle), "a window was left on screen after the start");
                    // Closed with OK, the message hands the activation back to the wedge's window, which stays hidden.
                    Assert.True(Licence.LiveProcess.Click("OK"), "no OK button");
                    System.Threading.Thread.Sleep(2000);
                    Assert.False(Licence.LiveProcess.Shown(ALVARIO.Keyboard.Resources.Global.AppTitle), "the window was shown when the licence message closed");

                    using (var second = Process.Start(Start()))
                        Assert.True(second.WaitForExit(30000), "the second start did not end");
                    Assert.True(Licence.LiveProcess.Xdotool($"search --sync --onlyvisible --name \"^{ALVARIO.Keyboard.Resources.Buttons.Save}$\""), "the options did not open");
                    Assert.False(wedge.HasExited);
                }
                finally
                {
                    windowManager.Signal("CONT");
                    if (!wedge.HasExited)
                        wedge.Kill();
                }
            }
        }
    }
}
