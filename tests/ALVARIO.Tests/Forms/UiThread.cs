using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ALVARIO.Tests.Forms
{
    /// <summary>
    /// A WinForms UI thread for one test (under Xvfb). Forms are shown non-modally; a timer answers every message box
    /// that opens on top of them (with the button named in Answer, else by closing it) and keeps its caption and text.
    /// </summary>
    internal sealed class UiThread : IDisposable
    {
        readonly Thread thread;
        readonly ManualResetEventSlim ready = new ManualResetEventSlim();
        Control invoker;
        /// <summary>The one control to which Mono sends every WinForms synchronization-context callback of the process.</summary>
        internal static readonly FieldInfo InvokeControl = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic);
        object previousInvokeControl;
        volatile bool stopping;

        /// <summary>"caption: text" of each message box answered, in order.</summary>
        public readonly BlockingCollection<string> Dialogs = new BlockingCollection<string>();

        /// <summary>Exceptions that reached the message loop (for instance from Mono's own controls).</summary>
        public readonly BlockingCollection<Exception> Errors = new BlockingCollection<Exception>();

        /// <summary>Text of the message box button to press (for instance "Yes"); null closes the box.</summary>
        public volatile string Answer;

        public UiThread()
        {
            Exception failed = null;
            thread = new Thread(() =>
            {
                System.Windows.Forms.Timer timer;
                try
                {
                    // An exception in an event handler is kept instead of opening Mono's modal error dialog.
                    Application.ThreadException += (s, e) => Errors.Add(e.Exception);
                    invoker = new Control();
                    invoker.CreateControl();
                    // Mono sends every WinForms synchronization-context callback to one control, made on the first UI
                    // thread of the process: a program has one, the test process one for each test (see LiveWindow).
                    previousInvokeControl = InvokeControl?.GetValue(null);
                    InvokeControl?.SetValue(null, invoker);
                    timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) => AnswerDialogs();
                    timer.Start();
                }
                catch (Exception ex)
                {
                    failed = ex;
                    return;
                }
                finally
                {
                    ready.Set();
                }
                // A plain message loop: Mono ends Application.Run of a later UI thread only late.
                while (!stopping)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                timer.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            if (failed != null)
                throw new InvalidOperationException("The UI thread did not start.", failed);
        }

        public T Invoke<T>(Func<T> func) => (T)invoker.Invoke(func);

        public void Invoke(Action action) => invoker.Invoke(action);

        /// <summary>Creates the form on the UI thread, shows it non-modally and activates it.</summary>
        public T Show<T>(Func<T> create) where T : Form => Invoke(() =>
        {
            var form = create();
            form.Show();
            // Xvfb runs no window manager, so nothing activates a new window: raise Activated as one would.
            typeof(Form).GetMethod("OnActivated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { EventArgs.Empty });
            return form;
        });

        /// <summary>Presses a button of a form (its private field), the way a user's click does.</summary>
        public void Click(Form form, string button) => Invoke(() => Field<Button>(form, button).PerformClick());

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        /// <summary>Polls the condition on the UI thread until it holds or the time is up.</summary>
        public bool WaitUntil(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (Invoke(condition))
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        public string NextDialog(int seconds = 20) =>
            Dialogs.TryTake(out var dialog, TimeSpan.FromSeconds(seconds)) ? dialog : null;

        /// <summary>The open forms of this thread (Application.OpenForms lists those of every thread).</summary>
        static Form[] OwnForms() => Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed && !x.InvokeRequired).ToArray();

        void AnswerDialogs()
        {
            foreach (var box in OwnForms().Where(x => x.GetType().Namespace == "System.Windows.Forms"))
            {
                var texts = box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box)).Where(x => !string.IsNullOrEmpty(x));
                Dialogs.Add(box.Text + ": " + string.Join(" ", texts));
                var button = Answer == null ? null : box.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == Answer);
                if (button != null)
                    button.PerformClick();
                else
                    box.Close();
            }
        }

        public void Dispose()
        {
            try
            {
                Invoke(() =>
                {
                    foreach (var form in OwnForms())
                        form.Close();
                });
                // Closing one form can end a modal loop and show another (the login window after the main one): a
                // window left open on this thread would keep the next test's windows disabled.
                for (var end = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < end && Invoke(() => OwnForms().Any(x => x.Visible || x.Modal)); Thread.Sleep(50))
                    Invoke(() =>
                    {
                        foreach (var form in OwnForms().Where(x => x.Visible || x.Modal))
                            form.Close();
                    });
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            stopping = true;
            thread.Join(5000);
            InvokeControl?.SetValue(null, previousInvokeControl);
        }
    }
}
