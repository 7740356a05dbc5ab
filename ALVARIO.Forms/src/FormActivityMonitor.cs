/*
 * Reports user activity in one or more forms by calling a single callback. It subscribes to key,
 * mouse, activation and resize events on each attached form and, recursively, on every control the
 * form holds when it is attached. It also subclasses the first attached form's window handle so
 * that WndProc can catch four further window messages. Every signal goes through
 * ProlongInactivity, which swallows exceptions from the callback. Detaching removes the handlers
 * and releases the handle once no form is left; Dispose detaches every form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

// Source: https://stackoverflow.com/questions/24981184/detecting-user-activity-inside-an-application/24981582#24981582

namespace ALVARIO.Forms
{
    internal class FormActivityMonitor : NativeWindow, IDisposable
    {
        /// <summary>
        /// Called on every activity signal; it may be null, in which case signals are dropped.
        /// </summary>
        private readonly Action action;

        private bool disposed = false;

        /// <summary>
        /// Holds the attached forms with no duplicates; the first form added supplies the
        /// subclassed window handle.
        /// </summary>
        private readonly List<Form> forms = new List<Form>();

        public FormActivityMonitor(Action action)
        {
            this.action = action;
        }

        public FormActivityMonitor(Form form, Action action) : this(action)
        {
            AttachForm(form);
        }

        public void AttachForm(Form form)
        {
            // Null, disposed and already attached forms are ignored, so handlers are never added
            // twice and the callback fires once per event source.
            if (form == null || form.IsDisposed)
                return;

            if (forms.Contains(form))
                return;

            // A NativeWindow holds one handle, so only the first form is subclassed; later forms
            // are watched through their events only. Reading form.Handle creates the window if it
            // does not exist yet.
            if (forms.Count == 0)
            {
                try
                {
                    var handle = form.Handle;
                    if(handle != IntPtr.Zero)
                        AssignHandle(handle);
                }
                catch
                {
                    // ignored
                }
            }

            forms.Add(form);

            try
            {
                // KeyPreview makes the form's KeyDown fire before the focused control's, so one
                // keystroke in a child control can invoke the callback twice, once through each
                // handler.
                form.KeyPreview = true;
                form.KeyDown += Form_KeyDown;
                form.MouseDown += Form_MouseDown;
                form.Activated += Form_Activated;
                form.Resize += Form_Resize;
                // Only controls present at this moment are hooked; controls added to the form
                // later are not watched.
                RegisterEventsForAllControls(form);
            }
            catch
            {
                // ignored
            }
        }

        public void DetachForm(Form form)
        {
            if (form == null)
                return;

            if (!forms.Contains(form))
                return;

            try
            {
                form.KeyDown -= Form_KeyDown;
                form.MouseDown -= Form_MouseDown;
                form.Activated -= Form_Activated;
                form.Resize -= Form_Resize;
                UnregisterEventsForAllControls(form);
            }
            catch
            {
                // ignored
            }

            forms.Remove(form);

            // The handle is released only when the last form goes, so it stays assigned while any
            // other form remains attached.
            if (forms.Count == 0)
            {
                try
                {
                    ReleaseHandle();
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void RegisterEventsForAllControls(Control parent)
        {
            if (parent == null || parent.IsDisposed)
                return;

            try
            {
                foreach (Control control in parent.Controls)
                {
                    if (control != null && !control.IsDisposed)
                    {
                        control.MouseDown += Control_MouseDown;
                        control.KeyDown += Control_KeyDown;
                        control.Enter += Control_Enter;
                        control.DoubleClick += Control_DoubleClick;

                        // Recurses into containers such as panels and group boxes so that nested
                        // controls are hooked as well.
                        if(control.HasChildren)
                            RegisterEventsForAllControls(control);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Unlike registration, disposed children are still visited here; removing a handler that
        /// is not subscribed has no effect.
        /// </summary>
        private void UnregisterEventsForAllControls(Control parent)
        {
            if (parent == null || parent.IsDisposed)
                return;

            try
            {
                foreach (Control control in parent.Controls)
                {
                    if (control != null)
                    {
                        try
                        {
                            control.MouseDown -= Control_MouseDown;
                            control.KeyDown -= Control_KeyDown;
                            control.Enter -= Control_Enter;
                            control.DoubleClick -= Control_DoubleClick;
                        }
                        catch
                        {
                            // ignored
                        }

                        if (control.HasChildren)
                            UnregisterEventsForAllControls(control);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            ProlongInactivity();
        }

        private void Form_MouseDown(object sender, MouseEventArgs e)
        {
            ProlongInactivity();
        }

        private void Form_Activated(object sender, EventArgs e)
        {
            ProlongInactivity();
        }

        private void Form_Resize(object sender, EventArgs e)
        {
            Form form = sender as Form;
            // Only a resize that leaves the window in Normal state counts, so minimizing or
            // maximizing does not invoke the callback, while restoring does.
            if (form != null && form.WindowState == FormWindowState.Normal)
                ProlongInactivity();
        }

        private void Control_KeyDown(object sender, KeyEventArgs e)
        {
            ProlongInactivity();
        }

        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            ProlongInactivity();
        }

        private void Control_Enter(object sender, EventArgs e)
        {
            ProlongInactivity();
        }

        private void Control_DoubleClick(object sender, EventArgs e)
        {
            ProlongInactivity();
        }

        protected override void WndProc(ref Message m)
        {
            // Any of these four message ids invokes the callback; the message is passed on to the
            // base either way, so the form keeps its normal behaviour.
            if(m.Msg == 0x00A1 || m.Msg == 0x00A4 || m.Msg == 0x00A7 || m.Msg == 0x00A3)
                ProlongInactivity();

            base.WndProc(ref m);
        }

        private void ProlongInactivity()
        {
            try
            {
                action?.Invoke();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. The loop walks a copy of the list
        /// because DetachForm removes entries from forms.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;

            disposed = true;

            foreach (Form form in new List<Form>(forms))
            {
                try
                {
                    DetachForm(form);
                }
                catch
                {
                    // ignored
                }
            }

            GC.SuppressFinalize(this);
        }
    }
}
