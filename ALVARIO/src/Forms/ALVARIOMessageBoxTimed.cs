namespace ALVARIO.Forms
{
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows.Forms;

	/// <summary>
	/// Message form that closes itself after a countdown.
	/// </summary>
	[ComVisible(false)]
	public class ALVARIOMessageBoxTimed : Form
	{
		/// <summary>
		/// Callback invoked on every timer tick.
		/// <para>Return true to close the message right away.</para>
		/// </summary>
		/// <returns>Return true to close the message.</returns>
		public delegate bool CloseCallback();
		private delegate void PerformCloseCallback();
		private delegate void SetTextsCallback(int milliseconds);

		private DateTime start;
		private System.Threading.Timer timer;
		private readonly object timerLock = new object();
		private bool closing;
		private int time;
		private bool activated;
		private string captionText;
		private string messageText;
		private string buttonText;
		private CloseCallback closeCallback;
		private IContainer components;
		private Button buttonOK;
		private Label labelMessage;

		/// <summary>
		/// Initializes a new instance of the <see cref="ALVARIOMessageBoxTimed"/> class.
		/// </summary>
		/// <param name="caption">The caption for the message.</param>
		/// <param name="message">The text of and message.</param>
		/// <param name="button">The text for the button. Should contain "{0}" format for seconds display.</param>
		/// <param name="seconds">How many seconds to display message for.</param>
		/// <param name="closeCallback">Callback invoked on every timer tick.</param>
		public ALVARIOMessageBoxTimed(string caption, string message, string button, int seconds, CloseCallback closeCallback)
		{
			this.InitializeComponent();

			this.captionText = caption;
			this.messageText = message;
			this.buttonText = button;
			// The product must fit in an int, so seconds must stay below about 2,147,483.
			this.time = (seconds * 1000);
			this.closeCallback = closeCallback;
		}

		/// <summary>
		/// On activated event used to initialize timer.
		/// </summary>
		/// <param name="e">Arguments for the OnActivated event.</param>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			if (!this.activated)
			{
				this.activated = true;

				// The countdown starts at the first activation, not at construction.
				this.start = DateTime.Now;
				// This is a one-shot timer (period Infinite) that is re-armed after each tick.
				// Ticks therefore never overlap.
				this.timer = new System.Threading.Timer(Timer_Ended, null, 1000, Timeout.Infinite);

				// The texts show the full time before the first tick.
				SetTexts();
			}
		}

		/// <summary>
		/// Handles when timer has ended.
		/// </summary>
		/// <param name="state">The user state object.</param>
		private void Timer_Ended(object state)
		{
			// This runs on a thread-pool thread. The UI work is marshalled through SetTexts and
			// PerformClose.
			this.timer?.Dispose();
			this.timer = null;

			// Remaining time comes from the clock, not from counting ticks. Late callbacks
			// therefore do not add up to a longer display.
			int remainingMilliseconds = this.SetTexts();
			// The callback runs on the thread-pool thread, not the UI thread.
			if (this.closeCallback?.Invoke() == true)
			{
				// Let callback close the message early.
				remainingMilliseconds = 0;
			}

			if (remainingMilliseconds <= 0)
			{
				this.PerformClose();
			}
			else
			{
				lock (this.timerLock)
				{
					if (!this.closing)
					{
						this.timer = new System.Threading.Timer(Timer_Ended, null, 1000, Timeout.Infinite);
					}
				}
			}
		}

		/// <summary>
		/// Updates the text of the controls to reflect the time.
		/// </summary>
		/// <returns>The number of remaining milliseconds.</returns>
		private int SetTexts()
		{
			double value = time;
			var timeElapsed = (DateTime.Now - this.start);
			int remainingMilliseconds = (int)(value - timeElapsed.TotalMilliseconds);
			if (remainingMilliseconds < 0)
			{
				remainingMilliseconds = 0;
			}

			SetTexts(remainingMilliseconds);

			return remainingMilliseconds;
		}

		/// <summary>
		/// Updates the text of the controls to reflect the time.
		/// </summary>
		/// <param name="milliseconds"></param>
		private void SetTexts(int milliseconds)
		{
			// Invoke is synchronous, so the UI texts are updated before the caller gets the
			// remaining time.
			if (InvokeRequired)
			{
				var callback = new SetTextsCallback(SetTexts);
				// If called :
				// - on different thread : Invoke.
				// - on same thread : does work fine.
				Invoke(callback, new object[] { milliseconds });
			}
			else
			{
				// Caption, message and button are format strings whose {0} receives m:ss. Any
				// higher placeholder index or a lone brace throws FormatException.
				Text = string.Format(this.captionText, GetCurrentTimeString(milliseconds));
				this.labelMessage.Text = string.Format(this.messageText, GetCurrentTimeString(milliseconds));
				this.buttonOK.Text = string.Format(this.buttonText, GetCurrentTimeString(milliseconds));
			}
		}

		/// <summary>
		/// Returns seconds as minutes:seconds, like 1:05 for 65 seconds.
		/// </summary>
		/// <param name="milliseconds">The milliseconds.</param>
		/// <returns>The time string.</returns>
		private string GetCurrentTimeString(int milliseconds)
		{
			// Integer division truncates. For example, 65999 ms shows "1:05", and the last partial
			// second shows "0:00".
			int sec = milliseconds / 1000;
			int min = sec / 60;
			int rem = sec % 60;

			return string.Format("{0}:{1:D2}", min, rem);
		}

		/// <summary>
		/// Performs closing on this form, on the UI thread.
		/// </summary>
		private void PerformClose()
		{
			if (InvokeRequired)
			{
				var callback = new PerformCloseCallback(PerformClose);
				// If called :
				// - on different thread : Invoke.
				// - on same thread : does work fine.
				Invoke(callback);
			}
			else
			{
				Close();
			}
		}

		private void ButtonOK_Click(object sender, EventArgs e)
		{
			PerformClose();
		}

		/// <summary>
		/// Stops the timer when the form is closing.
		/// </summary>
		/// <param name="e">Arguments for the OnClosing event.</param>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			// Disposing the timer here stops further ticks once the form starts closing.
			lock (this.timerLock)
			{
				this.closing = true;
				this.timer?.Dispose();
				this.timer = null;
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

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOK = new System.Windows.Forms.Button();
			this.labelMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.CausesValidation = false;
			this.buttonOK.Location = new System.Drawing.Point(125, 78);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(112, 32);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.ButtonOK_Click);
			// 
			// labelMessage
			// 
			this.labelMessage.AutoSize = true;
			this.labelMessage.Location = new System.Drawing.Point(13, 13);
			this.labelMessage.MaximumSize = new System.Drawing.Size(320, 50);
			this.labelMessage.MinimumSize = new System.Drawing.Size(320, 50);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(320, 50);
			this.labelMessage.TabIndex = 4;
			this.labelMessage.Text = "Message";
			// 
			// ALVARIOMessageBoxTimed
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(349, 119);
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ALVARIOMessageBoxTimed";
			this.Text = "ALVARIOMessageBoxTimed";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
