using System;
using System.Linq;
using System.Windows.Forms;

namespace ALVARIO.PasswordManager.Shared.EntryFormMethods
{
	/// <summary>
	/// Fills the entry form's target-window and RDP-host boxes from the window watcher while the
	/// form is open; Dispose stops listening.
	/// </summary>
	internal class AutoTypeWindow : IDisposable
	{
		private Label windowLoading;
		private Label rdpLoading;
		private ComboBox windows;
		private ComboBox rdpHosts;

		public void PopulateAutoTypeBoxes(Label windowLoading, Label rdpLoading, ComboBox windows, ComboBox rdpHosts)
		{
			this.windowLoading = windowLoading;
			this.rdpLoading = rdpLoading;
			this.windows = windows;
			this.rdpHosts = rdpHosts;

			// Subscribing switches the watcher to fast polling; the list it already holds is shown
			// at once once the boxes have a handle.
			AutoTypeWindowWatcher.OnChanged += AutoTypeWindowWatcher_OnChanged;
			windows.HandleCreated += (sender, e) => Populate();
		}

		private void AutoTypeWindowWatcher_OnChanged(object sender, EventArgs e)
		{
			Populate();
		}

		private void Populate()
		{
			ComboBox target = windows;
			ComboBox hostTarget = rdpHosts;
			Label windowLabel = windowLoading;
			Label rdpLabel = rdpLoading;
			if (target == null || target.IsDisposed || !target.IsHandleCreated)
			{
				return;
			}

			var list = AutoTypeWindowWatcher.GetWindows();
			string[] titles = list.Select(x => x.Title).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x).ToArray();
			string[] hosts = list.Select(x => x.AdditionalInfo).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x).ToArray();

			try
			{
				target.BeginInvoke((MethodInvoker)(() =>
				{
					Fill(target, titles);
					Fill(hostTarget, hosts);
					windowLabel.Visible = false;
					rdpLabel.Visible = false;
				}));
			}
			catch (InvalidOperationException) { }
		}

		/// <summary>
		/// Replacing the items keeps what the user typed.
		/// </summary>
		private static void Fill(ComboBox comboBox, string[] items)
		{
			if (comboBox == null || comboBox.IsDisposed)
			{
				return;
			}

			string text = comboBox.Text;
			comboBox.BeginUpdate();
			comboBox.Items.Clear();
			comboBox.Items.AddRange(items);
			comboBox.EndUpdate();
			comboBox.Text = text;
		}

		public void Dispose()
		{
			AutoTypeWindowWatcher.OnChanged -= AutoTypeWindowWatcher_OnChanged;
			windows = null;
			rdpHosts = null;
		}
	}
}
