using ALVARIO.Forms;
using ALVARIO.Live;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Res = ALVARIO.Live.Resources;

namespace ALVARIO.Tests.Licence
{
    [CollectionDefinition("Live", DisableParallelization = true)]
    public class LiveCollection { }

    /// <summary>
    /// ALVARIO Live started as its start command does (its Main on a thread of its own, which also makes it the
    /// entry assembly, as the status bar expects), driven through the handlers its buttons call.
    /// </summary>
    internal sealed class LiveWindow : IDisposable
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        object previousInvokeControl;
        readonly Thread thread;
        public Form Form;

        public LiveWindow(params string[] args)
        {
            Exception error = null;
            // Its own window: not one of the windows (another program's MainForm) the test process already holds.
            var before = Application.OpenForms.Cast<Form>().ToList();
            thread = new Thread(() =>
            {
                try
                {
                    // Mono posts every WinForms synchronization-context callback (WebClient's progress and completion)
                    // to one control made on the first UI thread of the process; a test process has several.
                    // The control that was there is put back when the program ends.
                    var invokeControl = new Control();
                    invokeControl.CreateControl();
                    previousInvokeControl = Forms.UiThread.InvokeControl?.GetValue(null);
                    Forms.UiThread.InvokeControl?.SetValue(null, invokeControl);

                    AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(ProgramRunner.BinDirectory, "ALVARIO.Live.exe"), args);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Until(() => error != null || (Form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MainForm" && !before.Contains(f))) != null, "The main window was not shown.");
            if (error != null)
                throw new InvalidOperationException("ALVARIO Live did not start.", error);
            // A start with -m hides the window once it has first been shown (OnShown).
            Until(() => Ui(() => args.Length == 0 ? Form.Visible : (bool)Field(Form, "initied")), "The main window was not shown.");
        }

        public static object Field(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Members);
                if (field != null)
                    return field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static object Method(object target, string name, params object[] args)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(Members).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                if (method != null)
                    return method.Invoke(target, args);
            }
            throw new MissingMethodException(target.GetType().Name, name);
        }

        /// <summary>Runs on the UI thread and waits for the result.</summary>
        public T Ui<T>(Func<T> func) => (T)Form.Invoke(func);

        public void Ui(Action action) => Form.Invoke(action);

        public T Get<T>(object target, string field) => Ui(() => (T)Field(target, field));

        public T Get<T>(string field) => Get<T>(Form, field);

        /// <summary>Clicks through a handler without waiting, for handlers that open a modal dialog.</summary>
        public void Click(object target, string handler) => Form.BeginInvoke((Action)(() => Method(target, handler, target, EventArgs.Empty)));

        public Form WaitFor(string typeName, Func<Form, bool> where = null)
        {
            for (var until = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < until; Thread.Sleep(100))
            {
                var form = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && (typeName == null || f.GetType().Name == typeName) && (where == null || where(f))));
                if (form != null)
                    return form;
            }
            throw new TimeoutException(typeName + " was not shown.");
        }

        public static void Until(Func<bool> condition, string what)
        {
            for (var until = DateTime.UtcNow.AddSeconds(30); !condition(); Thread.Sleep(100))
                if (DateTime.UtcNow > until)
                    throw new TimeoutException(what);
        }

        public ALVARIOMessageBoxContent WaitForResult()
        {
            var result = WaitFor("ResultForm");
            var content = Get<ALVARIOMessageBoxContent>(result, "content");
            Ui(() => result.Close());
            return content;
        }

        /// <summary>Closes the dialogs left open (message boxes the program shows on its own).</summary>
        public void CloseDialogs()
        {
            Ui(() =>
            {
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != Form && f.Visible).ToList())
                    dialog.Close();
            });
        }

        /// <summary>The tray menu's Exit.</summary>
        public bool Exit(int wait = 30000)
        {
            Form.BeginInvoke((Action)(() => Method(Form, "ExitButton_Click", Form, EventArgs.Empty)));
            return thread.Join(wait);
        }

        public void Dispose()
        {
            if (thread.IsAlive)
            {
                CloseDialogs();
                // The program has ended, and its windows are gone, before the next test looks for windows by name.
                Exit();
            }
            Forms.UiThread.InvokeControl?.SetValue(null, previousInvokeControl);
        }
    }

    /// <summary>ALVARIO Live's jobs, from its main window, with the refusing licence stand-in and the update-service stand-in.</summary>
    [Collection("Live")]
    public class LiveTests : IClassFixture<UpdateServiceFixture>, IClassFixture<Server.AdminTests.WindowManager>
    {
        readonly UpdateServiceFixture updateService;
        static string Package => Path.Combine(Path.GetTempPath(), "ALVARIO.v9.9.9.msi");

        public LiveTests(UpdateServiceFixture updateService)
        {
            this.updateService = updateService;
            updateService.Start();
            using (var key = TestRegistry.Open())
            {
                key.SetValue("Version", "1.0.0");
                key.DeleteValue("DisableAutoUpdates", false);
                key.DeleteValue("AllowBetaUpdates", false);
            }
            new ALVARIO.Version.VersionInfo().Reset();
        }

        [Fact]
        public void EveryTextAndImageIsPresent()
        {
            var resources = typeof(MainForm).Assembly.GetTypes().Where(t => t.Namespace == "ALVARIO.Live.Resources").ToList();
            Assert.Equal(new[] { "Assets", "Buttons", "Errors", "Global", "Labels", "License", "Modules", "Validation", "Version" }, resources.Select(t => t.Name).OrderBy(n => n));
            foreach (var property in resources.SelectMany(t => t.GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)))
                if (property.PropertyType == typeof(string) || property.PropertyType == typeof(Icon) || property.PropertyType == typeof(Bitmap))
                    Assert.True(property.GetValue(null) != null, property.DeclaringType.Name + "." + property.Name);
            Assert.NotEqual(Res.Buttons.Activate, Res.Buttons.Refresh);
        }

        [Fact]
        public void LicenceScreenShowsNotActivatedAndOffersActivate()
        {
            using (var live = new LiveWindow())
            {
                var status = live.Get<Label>("labelLicenseStatus");
                var activate = live.Get<Button>("buttonActivate");
                Assert.Equal(Res.License.StatusDescNotActive, live.Ui(() => status.Text));
                Assert.Equal(Color.Red, live.Ui(() => status.ForeColor));
                Assert.Equal(Res.License.Type + ": " + Res.License.TypeNoLicense, live.Ui(() => live.Get<Label>("labelLicenseType").Text));
                Assert.True(live.Ui(() => activate.Visible));
                Assert.Equal(Res.Buttons.Activate, live.Ui(() => activate.Text));
                Assert.False(live.Ui(() => live.Get<Button>("buttonDeactivate").Visible));
            }
        }

        [Fact]
        public void ActivatingALicenceCodeOrATrialEndsInTheRefusal()
        {
            using (var live = new LiveWindow())
            {
                live.Click(live.Form, "ButtonActivate_Click");
                var chooser = live.WaitFor("ActivateForm");
                live.Click(chooser, "ButtonActivateLicense_Click");
                var licenceForm = live.WaitFor("ActivateLicenseForm");
                live.Ui(() =>
                {
                    live.Get<TextBox>(licenceForm, "textboxName").Text = "Anna";
                    live.Get<TextBox>(licenceForm, "textboxEmail").Text = "anna@example.com";
                    live.Get<TextBox>(licenceForm, "textboxLicenseCode").Text = "CODE-1234";
                });
                live.Click(licenceForm, "ButtonSubmit_Click");
                var result = live.WaitForResult();
                Assert.Equal(Res.License.StatusException, result.Title);
                Assert.Contains(LCS.Client.Api.NOT_AVAILABLE, result.Description);
                live.Ui(() => licenceForm.Close());
                // MainForm hides the chooser before it shows the next form; on Mono a hidden dialog keeps its loop
                // (and the program's exit waits for it) until its result is set.
                live.Ui(() => chooser.DialogResult = DialogResult.Cancel);

                live.Click(live.Form, "ButtonActivate_Click");
                chooser = live.WaitFor("ActivateForm");
                live.Click(chooser, "ButtonActivateTrial_Click");
                var trialForm = live.WaitFor("ActivateTrialForm");
                live.Ui(() =>
                {
                    live.Get<TextBox>(trialForm, "textboxName").Text = "Anna";
                    live.Get<TextBox>(trialForm, "textboxEmail").Text = "anna@example.com";
                });
                live.Click(trialForm, "ButtonSubmit_Click");
                result = live.WaitForResult();
                Assert.Equal(Res.License.StatusException, result.Title);
                Assert.Equal("Activate: " + LCS.Client.Api.NOT_AVAILABLE, result.Description);
                live.Ui(() => trialForm.Close());
            }
        }

        [Fact]
        public void ActivationFormsRejectEmptyFieldsAndAMalformedEmail()
        {
            string message;
            Assert.False(LicenseFormHelpers.IsNameValid("", false, out message));
            Assert.Equal(Res.Validation.NameIsRequired, message);
            Assert.True(LicenseFormHelpers.IsNameValid("", true, out message));
            Assert.False(LicenseFormHelpers.IsEmailValid("", false, out message));
            Assert.Equal(Res.Validation.EmailIsRequired, message);
            Assert.False(LicenseFormHelpers.IsEmailValid("anna@", true, out message));
            Assert.Equal(Res.Validation.ValidEmailIsRequired, message);
            Assert.True(LicenseFormHelpers.IsEmailValid("anna@example.com", false, out message));
            Assert.False(LicenseFormHelpers.IsLicenseCodeValid("", out message));
            Assert.Equal(Res.Validation.LicenseCodeIsRequired, message);
        }

        [Fact]
        public void CheckForUpdateShowsNewVersionUpToDateAndServiceDown()
        {
            using (var live = new LiveWindow())
            {
                var download = live.Get<Button>("buttonDownload");
                var info = live.Get<Label>("labelProductInfo");

                var response = live.Ui(() => (CYDAREL.Models.IServiceResponse)LiveWindow.Method(live.Form, "PerformCheckForUpdate"));
                Assert.Equal(CYDAREL.Enums.ResponseStatus.Success, response.Status);
                Assert.Equal(string.Format(Res.Version.NewVersionAvailable, "9.9.9"), live.Ui(() => info.Text));
                Assert.True(live.Ui(() => download.Visible));
                Assert.Equal(string.Format(Res.Buttons.DownloadVersion, "9.9.9"), live.Ui(() => download.Text));
                string popupText = string.Format(Res.Version.NewVersionAvailablePopup, "9.9.9").Replace("\\n", "\n");
                live.WaitFor(null, f => f.FormBorderStyle == FormBorderStyle.None && f.Controls.OfType<Label>().Any(l => l.Text == popupText));

                using (var key = TestRegistry.Open())
                    key.SetValue("Version", "9.9.9");
                live.Click(live.Form, "ButtonCheckForUpdate_Click");
                var result = live.WaitForResult();
                Assert.Equal(Res.Version.UpToDate, result.Title);
                Assert.Equal(string.Format(Res.Version.VersionUpToDateVersion, "9.9.9"), result.Description);
                Assert.Equal(Res.Version.VersionUpToDate, live.Ui(() => info.Text));

                updateService.Stop();
                live.Click(live.Form, "ButtonCheckForUpdate_Click");
                result = live.WaitForResult();
                Assert.Equal(Res.Version.ResultException, result.Title);
                Assert.False(string.IsNullOrEmpty(result.Description));
            }
        }

        [Fact]
        public void DownloadsTheNewVersionWithProgressAndCancels()
        {
            File.Delete(Package);
            try
            {
                using (var live = new LiveWindow())
                {
                    live.Ui(() => LiveWindow.Method(live.Form, "PerformCheckForUpdate"));

                    live.Click(live.Form, "ButtonDownload_Click");
                    var downloadForm = live.WaitFor("DownloadForm");
                    string completed = string.Format(Res.Labels.DownloadCompleted, "9.9.9");
                    LiveWindow.Until(() => live.Ui(() => live.Get<Label>(downloadForm, "labelDownload").Text) == completed, "The download did not complete: " + live.Ui(() => string.Join(" | ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + ":" + f.Text + ":" + string.Join(",", f.Controls.Cast<Control>().Select(c => c.Text))))));
                    Assert.Equal(100, live.Ui(() => live.Get<ProgressBar>(downloadForm, "progressBarDownload").Value));
                    Assert.True(live.Ui(() => live.Get<Button>(downloadForm, "buttonInstall").Enabled));
                    Assert.Equal(1 << 20, new FileInfo(Package).Length);
                    live.Ui(() => downloadForm.Close());

                    live.Click(live.Form, "ButtonDownload_Click");
                    downloadForm = live.WaitFor("DownloadForm");
                    live.Click(downloadForm, "buttonCancel_Click");
                    LiveWindow.Until(() => !live.Ui(() => downloadForm.Visible) && !File.Exists(Package), "The download was not cancelled.");
                    // A download cancelled midway ends without the error box of the completion handler.
                    Thread.Sleep(500);
                    Assert.DoesNotContain(live.Ui(() => Application.OpenForms.Cast<Form>().Where(f => f.Visible).Select(f => f.Text).ToList()), text => text == Res.Errors.ErrorTitle);
                }
            }
            finally
            {
                File.Delete(Package);
            }
        }

        [Fact]
        public void UpdateSettingsAreSavedAndShownAtTheNextStart()
        {
            using (var key = TestRegistry.Open())
            {
                key.SetValue("DisableAutoUpdates", 1);
                key.SetValue("AllowBetaUpdates", 1);
            }

            using (var live = new LiveWindow())
            {
                var autoUpdates = live.Get<CheckBox>("checkBoxAutoUpdates");
                var betaUpdates = live.Get<CheckBox>("checkBoxAllowBetaUpdates");
                Assert.False(live.Ui(() => autoUpdates.Checked));
                Assert.True(live.Ui(() => betaUpdates.Checked));

                // Turning auto updates on and beta updates off asks nothing.
                live.Ui(() => autoUpdates.Checked = true);
                live.Ui(() => betaUpdates.Checked = false);
            }

            using (var key = TestRegistry.Open())
            {
                Assert.Equal(0, key.GetValue("DisableAutoUpdates"));
                Assert.Equal(0, key.GetValue("AllowBetaUpdates"));
            }

            using (var live = new LiveWindow())
            {
                Assert.True(live.Ui(() => live.Get<CheckBox>("checkBoxAutoUpdates").Checked));
                Assert.False(live.Ui(() => live.Get<CheckBox>("checkBoxAllowBetaUpdates").Checked));
            }
        }

        [Fact]
        public void HidesToTrayRestoresAndExits()
        {
            using (var live = new LiveWindow())
            {
                var tray = live.Get<NotifyIcon>("notifyIcon");

                live.Ui(() => LiveWindow.Method(live.Form, "ButtonMinimize_Click", null, EventArgs.Empty));
                Assert.False(live.Ui(() => live.Form.Visible));
                Assert.True(live.Ui(() => tray.Visible));

                live.Ui(() => LiveWindow.Method(live.Form, "OpenButton_Click", null, EventArgs.Empty));
                Assert.True(live.Ui(() => live.Form.Visible));
                Assert.False(live.Ui(() => tray.Visible));

                Assert.True(live.Exit(), "The program did not exit.");
            }
        }

        [Fact]
        public void SecondStartShowsTheFirstOnesWindowHiddenInTheTray()
        {
            using (var first = new LiveProcess())
            {
                Assert.True(LiveProcess.Click(Res.Buttons.Minimize), "The main window was not shown.");
                LiveWindow.Until(() => !LiveProcess.Shown(Res.Buttons.Minimize), "The window was not hidden.");
                using (var second = first.Start())
                {
                    Assert.True(second.WaitForExit(60000), "The second start did not end.");
                    Assert.Equal(0, second.ExitCode);
                }
                LiveWindow.Until(() => LiveProcess.Shown(Res.Buttons.Minimize), "The second start did not show the window.");
                Assert.False(first.Process.HasExited);
            }
        }
    }

    /// <summary>
    /// ALVARIO Live started as the README does, in a process of its own with a temporary folder of its own, seen and clicked
    /// on the test display with xdotool (Mono names each control's X window by its text).
    /// </summary>
    internal sealed class LiveProcess : IDisposable
    {
        readonly string temp = Path.Combine(Path.GetTempPath(), "alvario-live-" + Guid.NewGuid().ToString("N"));
        public readonly Process Process;

        /// <summary>
        /// Started once its window stands in the taskbar: the program moves it there on its first show by re-creating it, and
        /// a click on the window shown before lands on one that is going.
        /// </summary>
        public LiveProcess()
        {
            Directory.CreateDirectory(temp);
            Process = Start();
            LiveWindow.Until(() => Process.HasExited || InTheTaskbar(), "The main window was not shown in the taskbar.");
        }

        static bool InTheTaskbar()
        {
            var windows = Run("xdotool", $"search --onlyvisible --name \"^{Res.Global.AppTitleServer}$\"")?.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var state = windows?.Length == 1 ? Run("xprop", $"-id {windows[0]} _NET_WM_STATE") : null;
            return state != null && state.Contains("=") && !state.Contains("_NET_WM_STATE_SKIP_TASKBAR");
        }

        public Process Start()
        {
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.BinDirectory, "ALVARIO.Live.exe")}\"") { UseShellExecute = false, WorkingDirectory = ProgramRunner.BinDirectory };
            psi.EnvironmentVariables["TMPDIR"] = temp;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        /// <summary>
        /// The output of a tool that succeeded within 30 s, else null. A run that a window of another program going away under
        /// it broke (X error BadWindow, as xdotool's search walks all windows) is run again.
        /// </summary>
        static string Run(string tool, string args)
        {
            for (var until = DateTime.UtcNow.AddSeconds(30); ;)
                using (var p = Process.Start(new ProcessStartInfo(tool, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
                {
                    var output = p.StandardOutput.ReadToEndAsync();
                    var error = p.StandardError.ReadToEndAsync();
                    bool ended = p.WaitForExit(30000);
                    if (!ended)
                        p.Kill();
                    else if (p.ExitCode != 0 && error.Result.Contains("BadWindow") && DateTime.UtcNow < until)
                        continue;
                    return ended && p.ExitCode == 0 ? output.Result : null;
                }
        }

        /// <summary>True when xdotool found what it looked for within 30 s.</summary>
        public static bool Xdotool(string args) => Run("xdotool", args) != null;

        public static bool Shown(string name) => Xdotool($"search --onlyvisible --name \"^{name}$\"");

        public static bool Click(string name) => Xdotool($"search --sync --onlyvisible --name \"^{name}$\" mousemove --window %1 5 5 click 1");

        public void Dispose()
        {
            if (!Process.HasExited)
                Process.Kill();
            Process.WaitForExit();
            Directory.Delete(temp, true);
        }
    }

    /// <summary>
    /// ALVARIO Live on the test display with a window manager, which a message box needs (it fills in its content when it is
    /// activated) and which iconifies a window that is shown minimized.
    /// </summary>
    [Collection("Live")]
    public class LiveStartTests : IClassFixture<Server.AdminTests.WindowManager>
    {
        readonly Server.AdminTests.WindowManager windowManager;

        public LiveStartTests(Server.AdminTests.WindowManager windowManager) => this.windowManager = windowManager;

        /// <summary>
        /// The window manager is held while the program starts in the tray and hides its window, as a busy one is: it takes in
        /// the start and the hide late and still holds the window iconified when Open comes.
        /// </summary>
        [Fact]
        public void TrayOpenAfterAStartInTheTrayShowsTheWindow()
        {
            windowManager.Signal("STOP");
            try
            {
                using (var live = new LiveWindow("-m"))
                {
                    LiveWindow.Until(() => !live.Ui(() => live.Form.Visible), "The window was not hidden.");
                    windowManager.Signal("CONT");
                    LiveWindow.Until(() => !LiveProcess.Shown(Res.Global.AppTitleServer), "A window was left on screen after the start in the tray.");
                    // A user's click comes after the program has taken in what the window manager did.
                    Thread.Sleep(1000);
                    live.Ui(() => LiveWindow.Method(live.Form, "OpenButton_Click", null, EventArgs.Empty));
                    LiveWindow.Until(() => LiveProcess.Shown(Res.Buttons.Minimize), "Open did not show the window.");
                }
            }
            finally
            {
                windowManager.Signal("CONT");
            }
        }

        /// <summary>A normal start re-creates the window (ShowInTaskbar), and the status bar goes on refreshing after it.</summary>
        [Fact]
        public void StatusBarShowsTheServerStatusAfterANormalStart()
        {
            using (var live = new LiveWindow())
            {
                var server = live.Get<ToolStripButton>(live.Get<ALVARIOStatusBar>("alvarioStatusBar1"), "toolStripButtonServer");
                LiveWindow.Until(() => live.Ui(() => server.Text) != ALVARIO.Forms.Resources.StatusBar.ServerDetect, "The server status was not shown.");
            }
        }

        /// <summary>In a process of its own, so that Mono's own handler of an exception on the UI thread is in force, not the test host's.</summary>
        [Fact]
        public void AResultBoxWithoutALinkClosesOnItsButtonAndTheProgramGoesOn()
        {
            // The installed version is the newest: the update service of the program's config answers "up to date", or,
            // where none runs, the check ends in its error. Neither box has a link.
            using (var key = TestRegistry.Open())
                key.SetValue("Version", "9.9.9");
            using (var live = new LiveProcess())
            {
                Assert.True(LiveProcess.Click(Res.Buttons.CheckForUpdate), "The main window was not shown.");
                Assert.True(LiveProcess.Click(Res.Buttons.Close), "The result box was not shown.");
                LiveWindow.Until(() => !LiveProcess.Shown(Res.Buttons.Close), "The result box did not close.");
                Assert.True(LiveProcess.Shown(Res.Buttons.CheckForUpdate), "The main window closed.");
                Assert.False(live.Process.HasExited);
            }
        }
    }
}
