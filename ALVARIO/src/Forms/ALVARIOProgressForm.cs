namespace ALVARIO.Forms
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using Forms.Resources;

	/// <summary>
	/// Form showing the progress of a running method.
	/// </summary>
	internal class ALVARIOProgressForm : ALVARIOForm
	{
		/// <summary>
		/// Callback for setting new progress value.
		/// </summary>
		/// <param name="percent">The new percent.</param>
		private delegate void SetProgressCallback(int percent);

		/// <summary>
		/// Callback for exitting the progress form.
		/// </summary>
		private delegate void ExitCallback();

		private bool activated;
		private Action method;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.ProgressBar progressBar1;

		/// <summary>
		/// Initializes a new instance of the <see cref="ALVARIOProgressForm"/> class.
		/// </summary>
		/// <param name="caption">Caption for form.</param>
		/// <param name="title">The description of the process.</param>
		/// <param name="progressMethod">The method to perform execution in.</param>
		public ALVARIOProgressForm(string caption, string title, Action progressMethod)
		{
			this.InitializeComponent();

			this.Icon = Resources.Assets.ALVARIO;

			this.Text = caption;
			this.labelTitle.Text = title;
			this.method = progressMethod;
		}

		/// <summary>
		/// Gets called from method to notify progress.
		/// </summary>
		/// <param name="percent">The percent.</param>
		public void SetProgress(int percent)
		{
			try
			{
				// Updates arriving before activation, or after closing has begun, are dropped.
				if (this.activated)
				{
					if (this.progressBar1.InvokeRequired)
					{
						var callback = new SetProgressCallback(this.SetProgress);
						// BeginInvoke does not block the calling thread. A value outside the bar's
						// range throws on the UI thread, where the same catch ignores it.
						this.progressBar1.BeginInvoke(callback, new object[] { percent });

						return;
					}
					else
					{
						this.progressBar1.Value = percent;
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// On activated event used to initialize method execution.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			if (!this.activated)
			{
				this.activated = true;

				// The method runs synchronously on the UI thread. Long work here blocks the
				// dialog, so it has to hand work elsewhere and later call Exit.
				this.method?.Invoke();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// This is cleared before the base call so that late SetProgress calls are ignored
			// while the form closes.
			this.activated = false;

			base.OnClosing(e);
		}

		/// <summary>
		/// Exits the dialog.
		/// </summary>
		public void Exit()
		{
			if (this.InvokeRequired)
			{
				var exit = new ExitCallback(this.Exit);
				// The caller does not wait for the form to close.
				this.BeginInvoke(exit);
			}
			else
			{
				this.Close();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.labelTitle = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.AutoSize = true;
			this.labelTitle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.labelTitle.Location = new System.Drawing.Point(11, 11);
			this.labelTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.labelTitle.MaximumSize = new System.Drawing.Size(345, 16);
			this.labelTitle.MinimumSize = new System.Drawing.Size(345, 16);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(345, 16);
			this.labelTitle.TabIndex = 1;
			this.labelTitle.Text = "Title";
			this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(15, 39);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(343, 23);
			this.progressBar1.TabIndex = 2;
			// 
			// ALVARIOProgressForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(370, 82);
			this.ControlBox = false;
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.labelTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ALVARIOProgressForm";
			this.Text = "ALVARIOProgressForm";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
