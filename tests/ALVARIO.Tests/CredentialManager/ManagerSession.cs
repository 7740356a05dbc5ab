using ALVARIO.CredentialManager;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Tests.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ALVARIO.Tests.CredentialManager
{
    /// <summary>
    /// The Credential Manager on a UI thread of its own, signed in as a user of its own through the Windows-logon
    /// stand-in (stubs/WinLogon): the account list is a temporary file named in ALVARIO_LOGON_ACCOUNTS, the credentials
    /// the prompt "enters" are ALVARIO_LOGON. A reader is configured for the application, as login requires.
    /// </summary>
    internal sealed class ManagerSession : IDisposable
    {
        public const string Domain = "TESTDOM";
        public const string Password = "Secret1";

        public readonly UiThread Ui = new UiThread();
        public readonly string User = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string accounts = Path.GetTempFileName();

        public ALVARIOCredentialIdentity Identity => new ALVARIOCredentialIdentity(Domain, User);

        public LoginForm Login { get; private set; }

        /// <summary>Exceptions that reached the UI thread's message loop.</summary>
        public readonly List<string> Errors = new List<string>();

        /// <summary>The native stand-ins and the entry assembly the manager's windows need (see TestHost).</summary>
        static ManagerSession()
        {
            TestHost.Ready();
        }

        public ManagerSession(string accountPassword = Password, bool configureReader = true)
        {
            File.WriteAllText(accounts, Domain + "\\" + User + ":" + accountPassword + "\n");
            if (configureReader)
                new ALVARIOReaderConfig().Save(AppTypes.CredentialProvider, new List<IDeviceConfig> { new DeviceConfig(@"USB\\VID_0483&PID_A33C\\rd5serial1") });
            Ui.Invoke(() => Application.ThreadException += (sender, e) => Errors.Add(e.Exception.ToString()));
            // The login window's licence check reports the refusal in a message box on this UI thread, which holds every
            // other window disabled until it is closed: the window is shown once the UI thread has answered it (OK).
            var login = Ui.Invoke(() => new LoginForm());
            if (Ui.NextDialog()?.StartsWith(ALVARIO.Forms.Resources.StatusBar.LicenseOff + ": ") != true)
                throw new TimeoutException("no licence refusal");
            Login = Ui.Show(() => login);
        }

        /// <summary>The prompt is answered with these credentials; Login is pressed.</summary>
        public void PressLogin(string password = Password)
        {
            // A message box of the previous attempt keeps the login window disabled until it has closed.
            Ui.WaitUntil(() => Login.Enabled && !Application.OpenForms.Cast<Form>().Any(x => x.GetType().Namespace == "System.Windows.Forms" && x.Visible));
            Environment.SetEnvironmentVariable("ALVARIO_LOGON_ACCOUNTS", accounts);
            Environment.SetEnvironmentVariable("ALVARIO_LOGON", Domain + "\\" + User + ":" + password);
            ClickLater(Login, "buttonLogin");
        }

        /// <summary>Signs in and raises the main window's first activation (Xvfb has no window manager to do it).</summary>
        public MainForm SignIn(string password = Password)
        {
            PressLogin(password);
            var main = WaitFor<MainForm>();
            Activate(main);
            return main;
        }

        public void Activate(Form form) => Ui.Invoke(() => form.BeginInvoke((Action)(() =>
            typeof(Form).GetMethod("OnActivated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { EventArgs.Empty }))));

        /// <summary>Presses a button without waiting for what it opens (a modal dialog keeps the click running).</summary>
        public void ClickLater(Form form, string button) => Ui.Invoke(() => form.BeginInvoke((Action)(() => UiThread.Field<Button>(form, button).PerformClick())));

        /// <summary>Calls a handler of a form on the UI thread without waiting for it.</summary>
        public void CallLater(Form form, string method, params object[] args) => Ui.Invoke(() => form.BeginInvoke((Action)(() =>
            form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args))));

        /// <summary>Opens the settings from the main window and waits until they are loaded.</summary>
        public SettingsForm OpenSettings(MainForm main)
        {
            ClickLater(main, "buttonSetting");
            var settings = WaitFor<SettingsForm>();
            if (!Ui.WaitUntil(() => Get<Button>(settings, "buttonSave").Enabled))
                throw new TimeoutException("settings not loaded; message boxes: " + string.Join(" | ", Ui.Dialogs));
            return settings;
        }

        /// <summary>Ticks automatic sign-out, types the on-login command and saves the settings.</summary>
        public void SaveSettings(MainForm main, string command)
        {
            var settings = OpenSettings(main);
            Ui.Invoke(() => Get<CheckBox>(settings, "checkBoxAutoSignout").Checked = true);
            SetText(settings, "textBoxCmd", command);
            ClickLater(settings, "buttonSave");
            if (!Closed(settings))
                throw new TimeoutException("settings did not close");
        }

        public T WaitFor<T>(int seconds = 20) where T : Form
        {
            T found = null;
            if (!Ui.WaitUntil(() => (found = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible && !x.IsDisposed)) != null, seconds))
                throw new TimeoutException(typeof(T).Name + " did not open; message boxes: " + string.Join(" | ", Ui.Dialogs) + "; errors: " + string.Join(" | ", Errors));
            return found;
        }

        public bool Closed(Form form) => Ui.WaitUntil(() => form.IsDisposed || !form.Visible);

        public T Get<T>(Form form, string field) => Ui.Invoke(() => UiThread.Field<T>(form, field));

        public void SetText(Form form, string field, string text) => Ui.Invoke(() => UiThread.Field<Control>(form, field).Text = text);

        /// <summary>The names the main window lists, in order.</summary>
        public string[] Listed(MainForm main) => Ui.Invoke(() => Get<ListView>(main, "listViewCredentials").Items.Cast<ListViewItem>().Select(x => x.Text).ToArray());

        /// <summary>The next message box whose text holds <paramref name="text"/> (boxes before it are passed over).</summary>
        public string Dialog(string text, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            var seen = new List<string>();
            while (DateTime.UtcNow < end)
            {
                var dialog = Ui.NextDialog(1);
                if (dialog != null && dialog.Contains(text))
                    return dialog;
                if (dialog != null)
                    seen.Add(dialog);
            }
            throw new TimeoutException("no message box with \"" + text + "\"; seen: " + string.Join(" | ", seen));
        }

        public void Dispose()
        {
            // The main window shows the login window again as it closes, so it closes first.
            try
            {
                Ui.Invoke(() =>
                {
                    foreach (var main in Application.OpenForms.OfType<MainForm>().ToList())
                        main.Close();
                });
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            Ui.Dispose();
            Environment.SetEnvironmentVariable("ALVARIO_LOGON", null);
            File.Delete(accounts);
        }
    }
}
