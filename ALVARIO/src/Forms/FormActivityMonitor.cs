/*
 * Calls one callback whenever the user interacts with an attached form. It covers key presses,
 * mouse downs, activation, a resize that ends in the Normal state, and mouse, key, focus and
 * double-click events on the nested controls present when the form is attached. It also catches
 * title-bar and border clicks by subclassing the first attached form's window handle. Attaching
 * subscribes the handlers, detaching removes them, and the handle is released once no form is
 * left. Dispose detaches every remaining form, and exceptions from wiring or from the callback are
 * swallowed.
 */
using ALVARIO.Forms;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;


namespace ALVARIO.Forms
{
    internal class FormActivityMonitor : NativeWindow, IDisposable
    {
        private readonly Action action;
        private bool disposed;
        /// <summary>
        /// Attached forms in attach order; its count going from 0 to 1 assigns the window handle
        /// and going from 1 to 0 releases it.
        /// </summary>
        private readonly List<System.Windows.Forms.Form> forms = new List<System.Windows.Forms.Form>();
        public FormActivityMonitor(Action action)
        {
            this.action = action;
        }
        public FormActivityMonitor(System.Windows.Forms.Form form, Action action) : this(action)
        {
            AttachForm(form);
        }
        /// <summary>
        /// Ignores null, disposed or already attached forms, so attaching the same form twice never
        /// doubles its handlers.
        /// </summary>
        public void AttachForm(System.Windows.Forms.Form form)
        {
            if (form == null || form.IsDisposed) return;
            if (forms.Contains(form)) return;

            // Only the first attached form's handle is subclassed, so WndProc sees non-client
            // clicks of that window alone; reading Handle creates the window if needed, and a
            // failure is swallowed so the form is still tracked.
            if (forms.Count == 0)
            {
                try
                {
                    IntPtr h = form.Handle;
                    if (h != IntPtr.Zero)
                    {
                        AssignHandle(h);
                    }
                }
                catch { }
            }

            forms.Add(form);

            try
            {

                // KeyPreview lets the form see keys before the focused child, so a key typed into
                // a child can raise both Form_KeyDown and Control_KeyDown and call the callback
                // twice.
                form.KeyPreview = true;
                form.KeyDown += Form_KeyDown;
                form.MouseDown += Form_MouseDown;
                form.Activated += Form_Activated;
                form.Resize += Form_Resize;

                // Hooks only the controls that exist now; controls added to the form later get no
                // handlers.
                RegisterEventsForAllControls(form);
            }
            catch { }
        }

        /// <summary>
        /// Unhooks the same handlers AttachForm added, then removes the form and releases the
        /// handle once the list is empty; KeyPreview stays true.
        /// </summary>
        public void DetachForm(System.Windows.Forms.Form form)
        {
            if (form == null) return;
            if (!forms.Contains(form)) return;

            try
            {
                form.KeyDown -= Form_KeyDown;
                form.MouseDown -= Form_MouseDown;
                form.Activated -= Form_Activated;
                form.Resize -= Form_Resize;

                UnregisterEventsForAllControls(form);
            }
            catch { }

            forms.Remove(form);

            if (forms.Count == 0)
            {
                try { ReleaseHandle(); } catch { }
            }
        }
        /// <summary>
        /// Depth-first walk of the control tree; because one try wraps the whole loop, a throw on
        /// one control stops the remaining siblings at that level and below.
        /// </summary>
        private void RegisterEventsForAllControls(System.Windows.Forms.Control parent)
        {
            if (parent == null || parent.IsDisposed)
                return;

            try
            {
                foreach (System.Windows.Forms.Control ctrl in parent.Controls)
                {
                    if (ctrl == null || ctrl.IsDisposed) continue;

                    ctrl.MouseDown += Control_MouseDown;
                    ctrl.KeyDown += Control_KeyDown;
                    ctrl.Enter += Control_Enter;
                    ctrl.DoubleClick += Control_DoubleClick;

                    if (ctrl.HasChildren)
                        RegisterEventsForAllControls(ctrl);
                }
            }
            catch { }
        }
        /// <summary>
        /// Unlike registration, disposed children are still unhooked, and each control has its own
        /// try so one failure does not skip its siblings.
        /// </summary>
        private void UnregisterEventsForAllControls(System.Windows.Forms.Control parent)
        {
            if (parent == null || parent.IsDisposed)
                return;

            try
            {
                foreach (System.Windows.Forms.Control ctrl in parent.Controls)
                {
                    if (ctrl == null) continue;

                    try
                    {
                        ctrl.MouseDown -= Control_MouseDown;
                        ctrl.KeyDown -= Control_KeyDown;
                        ctrl.Enter -= Control_Enter;
                        ctrl.DoubleClick -= Control_DoubleClick;
                    }
                    catch { }

                    if (ctrl.HasChildren)
                        UnregisterEventsForAllControls(ctrl);
                }
            }
            catch { }
        }
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            ProlongInactivity();
        }
        private void Form_MouseDown(object sender, MouseEventArgs e)
        {
            ProlongInactivity();
        }
        private void Form_Activated(object sender, System.EventArgs e)
        {
            ProlongInactivity();
        }
        private void Form_Resize(object sender, System.EventArgs e)
        {
            var f = sender as System.Windows.Forms.Form;
            // Counts only a resize that leaves the form Normal, so minimizing or maximizing is not
            // activity, while restoring or dragging the border is.
            if (f != null && f.WindowState == FormWindowState.Normal)
            {
                ProlongInactivity();
            }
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
        /// <summary>
        /// Title bar and border clicks raise no form MouseDown, so they are caught here from the
        /// raw messages; every message is still passed to base so dragging, menus and closing keep
        /// working.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const int WM_NCLBUTTONDOWN = 0xA1;
            const int WM_NCRBUTTONDOWN = 0xA4;
            const int WM_NCMBUTTONDOWN = 0xA7;
            const int WM_NCLBUTTONDBLCLK = 0xA3;

            if (m.Msg == WM_NCLBUTTONDOWN ||
                m.Msg == WM_NCRBUTTONDOWN ||
                m.Msg == WM_NCMBUTTONDOWN ||
                m.Msg == WM_NCLBUTTONDBLCLK)
            {
                ProlongInactivity();
            }

            base.WndProc(ref m);
        }
        /// <summary>
        /// Every handler ends here, and exceptions from the callback are swallowed so they never
        /// escape a UI event.
        /// </summary>
        private void ProlongInactivity()
        {
            try
            {
                action?.Invoke();
            }
            catch { }
        }

        public void Dispose()
        {
            // The flag makes repeat calls do nothing.
            if (disposed) return;
            disposed = true;

            // Iterates a copy because DetachForm removes items from forms, which would break
            // enumeration of the list itself.
            foreach (var form in new List<System.Windows.Forms.Form>(forms))
            {
                try { DetachForm(form); } catch { }
            }

            GC.SuppressFinalize(this);
        }
    }
}
