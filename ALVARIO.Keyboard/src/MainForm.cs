using ALVARIO.App;
using ALVARIO.Forms;
using ALVARIO.Keyboard.Resources;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Shared;
using System;
using System.Text;
using System.Windows.Forms;

namespace ALVARIO.Keyboard
{
    /// <summary>
    /// The keyboard wedge, a tray application: it listens to the reader service as
    /// AppTypes.Keyboard, formats each card with the saved options (Options.xml beside the
    /// program) and types it into the focused window. The tray menu opens the options and exits.
    /// </summary>
    internal class MainForm : Form
    {
        private const string OPTIONS_FILE = "Options.xml";

        private readonly NotifyIcon notifyIcon;
        private IRDXReaderClient readerClient;
        private KeyboardOptions options;
        private OptionsForm optionsForm;

        public MainForm()
        {
            Icon = Assets.ALVARIO;
            Text = Global.AppTitle;
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;

            options = BaseSerializableOptions<KeyboardOptions>.LoadFromXml(OPTIONS_FILE);

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add(Labels.MenuOptions, null, (sender, e) => ShowOptions());
            menu.Items.Add(Labels.MenuExit, null, (sender, e) => ApplicationExit());
            notifyIcon = new NotifyIcon { Icon = Assets.ALVARIO, Text = Global.AppTitle, ContextMenuStrip = menu, Visible = true };
            notifyIcon.MouseDoubleClick += (sender, e) => ShowOptions();

            readerClient = ALVARIOReaderClientFactory.Instance(AppTypes.Keyboard, ClientTypes.Default);
            readerClient.DataReceived += ReaderClient_DataReceived;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Posted, so that the hide runs once this first show has completed, and minimized again first, as the
            // password manager's hide does: on Mono a window hidden while it is being mapped stays on screen, and a
            // window manager that takes the window in late then leaves it minimized.
            BeginInvoke((Action)(() =>
            {
                WindowState = FormWindowState.Minimized;
                Visible = false;
            }));

            LicenseCheck.Perform(ALVARIO.License.Configuration.MODULE_KEY_KEYBOARD);
        }

        /// <summary>
        /// The hidden wedge stays minimized when it is activated: Mono's message box (the licence message) belongs to
        /// the program's main window and, once closed, activates it, which makes the window manager show it again.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (!Visible)
                WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// A card read is formatted and typed; other data (fingerprints, certificates) is not a
        /// card number.
        /// </summary>
        private void ReaderClient_DataReceived(object sender, DataEventArgs e)
        {
            if (e.DataType == DataEventArgs.DATA_TYPE_CARD && e.Data != null)
            {
                new IWshRuntimeLibrary.WshShell().SendKeys(ToSendKeys(e.Data.ToKeyboardString(options)));
            }
        }

        /// <summary>
        /// The card text as SendKeys text: characters that SendKeys reads as commands are put in
        /// braces, a line end is the Enter key.
        /// </summary>
        internal static string ToSendKeys(string text)
        {
            StringBuilder keys = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\r' || c == '\n')
                {
                    keys.Append("{ENTER}");
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                }
                else if ("+^%~(){}[]".IndexOf(c) >= 0)
                {
                    keys.Append('{').Append(c).Append('}');
                }
                else
                {
                    keys.Append(c);
                }
            }
            return keys.ToString();
        }

        private void ShowOptions()
        {
            if (optionsForm != null)
            {
                optionsForm.Activate();
                return;
            }

            using (optionsForm = new OptionsForm((sender, e) => options = BaseSerializableOptions<KeyboardOptions>.LoadFromXml(OPTIONS_FILE)))
            {
                optionsForm.ShowDialog();
            }
            optionsForm = null;
        }

        private void ApplicationExit()
        {
            notifyIcon.Visible = false;
            if (readerClient != null)
            {
                readerClient.DataReceived -= ReaderClient_DataReceived;
                readerClient.Dispose();
                readerClient = null;
            }
            Application.Exit();
        }

        protected override void WndProc(ref Message message)
        {
            // A second start opens the options, the wedge's only window.
            if (message.Msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                BeginInvoke((Action)ShowOptions);
            }

            base.WndProc(ref message);
        }
    }
}
