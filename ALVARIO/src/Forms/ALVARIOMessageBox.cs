/*
 * Shows a fixed-size dialog with an optional title, a description that may carry one clickable
 * link, an optional checkbox and up to three buttons, all filled from an ALVARIOMessageBoxContent.
 * The constructor builds the designer layout. On the first activation, InitializeContent hides
 * unused controls and shifts the controls below them, and the form height, by the space removed or
 * added. A button click stores which button was pressed in MessageBoxResult and closes the form,
 * after which the caller reads that result and MessageCheckboxChecked.
 */
namespace ALVARIO.Forms
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Custom message box form.
	/// </summary>
	internal class ALVARIOMessageBox : ALVARIOForm
	{
		/// <summary>
		/// These are the baseline sizes the layout code measures against. A description taller than
		/// 20 pixels pushes the checkbox and buttons down by the difference, while a hidden
		/// checkbox or an empty button row pulls them up by 17 or 40.
		/// </summary>
		private const int DEFAULT_DESCRIPTION_HEIGHT = 20;
		private const int DEFAULT_CHECKBOX_HEIGHT = 17;
		private const int DEFAULT_BUTTONS_HEIGHT = 40;

		/// <summary>
		/// Activated fires each time the form regains focus, so this flag lets InitializeContent
		/// run only once. This keeps the link handler from being subscribed twice and the offsets
		/// from being applied twice.
		/// </summary>
		private bool activated;
		/// <summary>
		/// May be null, in which case the designer layout stays, with all buttons and the checkbox
		/// hidden.
		/// </summary>
		private readonly ALVARIOMessageBoxContent content;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonLeft;
		private System.Windows.Forms.Button buttonMiddle;
		private System.Windows.Forms.Button buttonRight;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.LinkLabel linkLabelDescription;
		private CheckBox checkBox1;

		/// <summary>
		/// Messagebox result.
		/// </summary>
		public ALVARIOMessageBoxResults MessageBoxResult { get; set; }

		/// <summary>
		/// Messagebox checkbox state.
		/// </summary>
		public bool MessageCheckboxChecked
		{
			get
			{
				return this.checkBox1.Checked;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ALVARIOMessageBox"/> class.
		/// </summary>
		/// <param name="content">An instance of <see cref="ALVARIOMessageBoxContent"/>.</param>
		public ALVARIOMessageBox(ALVARIOMessageBoxContent content = null)
		{
			this.content = content;

			this.InitializeComponent();

			// Mono's LinkLabel keeps the index of its focused link when its links are cleared and then fails on each
			// focus change, so there the description starts without a link; InitializeContent adds one where there is.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				this.linkLabelDescription.LinkArea = new LinkArea(0, 0);
			}
		}

		/// <summary>
		/// On activated event used to initialize content.
		/// </summary>
		/// <param name="e">Arguments for the OnActivated event.</param>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			if (!this.activated)
			{
				this.activated = true;

				this.InitializeContent();
			}
		}

		/// <summary>
		/// Sets texts and icons.
		/// </summary>
		private void InitializeContent()
		{
			if (this.content != null)
			{
				// The designer positions (title 12, description 37, checkbox 69, buttons 91) are
				// the baseline that every offset below is added to.
				var titleTop = this.labelTitle.Top;
				var descriptionTop = this.linkLabelDescription.Top;
				var buttonTop = this.buttonLeft.Top;
				var checkboxTop = this.checkBox1.Top;
				var checkboxHeightAdd = 0;
				var height = this.Height;

				if (this.content.Icon != null)
				{
					this.Icon = this.content.Icon;
					this.ShowIcon = true;
				}
				else
				{
					this.ShowIcon = false;
				}

				if (!string.IsNullOrEmpty(this.content.Caption))
				{
					this.Text = this.content.Caption;
				}
				else
				{
					this.Text = string.Empty;
				}

				if (!string.IsNullOrEmpty(this.content.Title))
				{
					this.labelTitle.Text = this.content.Title;
				}
				else
				{
					this.labelTitle.Visible = false;

					// This is the gap between the title and description tops, 37 - 12 = 25 in the
					// designer layout, so the description moves up to 12 and everything below it,
					// plus the form height, shrinks by 25.
					var descriptionMove = (descriptionTop - titleTop);

					descriptionTop -= descriptionMove;
					buttonTop -= descriptionMove;
					checkboxTop -= descriptionMove;
					height -= descriptionMove;
				}

				if (!string.IsNullOrEmpty(this.content.Description))
				{
					this.linkLabelDescription.Top = descriptionTop;
					this.linkLabelDescription.Text = this.content.Description;
					this.linkLabelDescription.TextAlign = this.content.DescriptionAlign.HasValue ? this.content.DescriptionAlign.Value : ContentAlignment.MiddleCenter;

					// A link is made only when both its character range and its URL are given;
					// otherwise LinkArea(0, 0) leaves the whole text plain.
					if (this.content.DescriptionLinkArea.HasValue && !string.IsNullOrEmpty(this.content.DescriptionLinkUrl))
					{
						this.linkLabelDescription.LinkArea = this.content.DescriptionLinkArea.Value;
						this.linkLabelDescription.LinkClicked += LinkLabelDescription_LinkClicked;
					}
					else
					{
						this.linkLabelDescription.LinkArea = new LinkArea(0, 0);
					}
				}
				else
				{
					this.linkLabelDescription.Visible = false;
				}

				if (string.IsNullOrEmpty(this.content.Checkbox))
				{
					this.checkBox1.Visible = false;
				}
				else
				{
					// Auto-size has already sized the description for its new text, so a
					// description 52 pixels high places the checkbox 32 pixels below its base
					// position.
					this.checkBox1.Top = checkboxTop + this.linkLabelDescription.Height - DEFAULT_DESCRIPTION_HEIGHT;
					this.checkBox1.Text = this.content.Checkbox;
					this.checkBox1.Visible = true;

					// A shown checkbox is fixed at 17 pixels by its minimum and maximum size,
					// which cancels DEFAULT_CHECKBOX_HEIGHT and leaves the buttons in place; a
					// hidden one leaves this at 0 and lifts them by 17.
					checkboxHeightAdd = this.checkBox1.Height;
				}

				// The label's height is used here even when the description was hidden above.
				buttonTop += this.linkLabelDescription.Height - DEFAULT_DESCRIPTION_HEIGHT;
				height += this.linkLabelDescription.Height - DEFAULT_DESCRIPTION_HEIGHT;

				buttonTop += checkboxHeightAdd - DEFAULT_CHECKBOX_HEIGHT;
				height += checkboxHeightAdd - DEFAULT_CHECKBOX_HEIGHT;

				if (!string.IsNullOrEmpty(this.content.LeftButton))
				{
					this.buttonLeft.Visible = true;
					this.buttonLeft.Text = this.content.LeftButton;
					this.buttonLeft.Top = buttonTop;
				}
				else
				{
					this.buttonLeft.Visible = false;
				}

				if (!string.IsNullOrEmpty(this.content.MiddleButton))
				{
					this.buttonMiddle.Visible = true;
					this.buttonMiddle.Text = this.content.MiddleButton;
					this.buttonMiddle.Top = buttonTop;
				}
				else
				{
					this.buttonMiddle.Visible = false;
				}

				if (!string.IsNullOrEmpty(this.content.RightButton))
				{
					this.buttonRight.Visible = true;
					this.buttonRight.Text = this.content.RightButton;
					this.buttonRight.Top = buttonTop;
				}
				else
				{
					this.buttonRight.Visible = false;
				}

				if (string.IsNullOrEmpty(this.content.LeftButton) && string.IsNullOrEmpty(this.content.MiddleButton) && string.IsNullOrEmpty(this.content.RightButton))
				{
					height -= DEFAULT_BUTTONS_HEIGHT;
				}

				// The height is set once, after all offsets have been summed.
				this.Height = height;
			}
		}

		/// <summary>
		/// If the form is closed some other way, MessageBoxResult keeps whatever value it had.
		/// </summary>
		private void ButtonLeft_Click(object sender, EventArgs e)
		{
			this.MessageBoxResult = ALVARIOMessageBoxResults.LeftButton;
			this.Close();
		}

		private void ButtonMiddle_Click(object sender, EventArgs e)
		{
			this.MessageBoxResult = ALVARIOMessageBoxResults.MiddleButton;
			this.Close();
		}

		private void ButtonRight_Click(object sender, EventArgs e)
		{
			this.MessageBoxResult = ALVARIOMessageBoxResults.RightButton;
			this.Close();
		}

		private void LinkLabelDescription_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Any failure to open the URL is swallowed, so the dialog stays open.
				System.Diagnostics.Process.Start(this.content.DescriptionLinkUrl);
			}
			catch { }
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
			this.buttonLeft = new System.Windows.Forms.Button();
			this.buttonMiddle = new System.Windows.Forms.Button();
			this.buttonRight = new System.Windows.Forms.Button();
			this.labelTitle = new System.Windows.Forms.Label();
			this.linkLabelDescription = new System.Windows.Forms.LinkLabel();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// buttonLeft
			// 
			this.buttonLeft.CausesValidation = false;
			this.buttonLeft.Location = new System.Drawing.Point(10, 91);
			this.buttonLeft.Name = "buttonLeft";
			this.buttonLeft.Size = new System.Drawing.Size(112, 32);
			this.buttonLeft.TabIndex = 1;
			this.buttonLeft.Text = "Left";
			this.buttonLeft.UseVisualStyleBackColor = true;
			this.buttonLeft.Visible = false;
			this.buttonLeft.Click += new System.EventHandler(this.ButtonLeft_Click);
			// 
			// buttonMiddle
			// 
			this.buttonMiddle.CausesValidation = false;
			this.buttonMiddle.Location = new System.Drawing.Point(128, 91);
			this.buttonMiddle.Name = "buttonMiddle";
			this.buttonMiddle.Size = new System.Drawing.Size(112, 32);
			this.buttonMiddle.TabIndex = 2;
			this.buttonMiddle.Text = "Middle";
			this.buttonMiddle.UseVisualStyleBackColor = true;
			this.buttonMiddle.Visible = false;
			this.buttonMiddle.Click += new System.EventHandler(this.ButtonMiddle_Click);
			// 
			// buttonRight
			// 
			this.buttonRight.CausesValidation = false;
			this.buttonRight.Location = new System.Drawing.Point(247, 91);
			this.buttonRight.Name = "buttonRight";
			this.buttonRight.Size = new System.Drawing.Size(112, 32);
			this.buttonRight.TabIndex = 3;
			this.buttonRight.Text = "Right";
			this.buttonRight.UseVisualStyleBackColor = true;
			this.buttonRight.Visible = false;
			this.buttonRight.Click += new System.EventHandler(this.ButtonRight_Click);
			// 
			// labelTitle
			// 
			this.labelTitle.AutoSize = true;
			this.labelTitle.Font = new Font("Microsoft Sans Serif", 10.2F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.labelTitle.Location = new System.Drawing.Point(11, 12);
			this.labelTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.labelTitle.MaximumSize = new System.Drawing.Size(345, 16);
			this.labelTitle.MinimumSize = new System.Drawing.Size(345, 16);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(345, 16);
			this.labelTitle.TabIndex = 0;
			this.labelTitle.Text = "Title";
			this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// linkLabelDescription
			// 
			this.linkLabelDescription.AutoSize = true;
			this.linkLabelDescription.Location = new System.Drawing.Point(11, 37);
			this.linkLabelDescription.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.linkLabelDescription.MaximumSize = new System.Drawing.Size(345, 244);
			this.linkLabelDescription.MinimumSize = new System.Drawing.Size(345, 16);
			this.linkLabelDescription.Name = "linkLabelDescription";
			this.linkLabelDescription.Size = new System.Drawing.Size(345, 16);
			this.linkLabelDescription.TabIndex = 0;
			this.linkLabelDescription.TabStop = true;
			this.linkLabelDescription.Text = "Description";
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(14, 69);
			this.checkBox1.MaximumSize = new System.Drawing.Size(340, 17);
			this.checkBox1.MinimumSize = new System.Drawing.Size(340, 17);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(340, 17);
			this.checkBox1.TabIndex = 4;
			this.checkBox1.Text = "Option";
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.Visible = false;
			// 
			// ALVARIOMessageBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CausesValidation = false;
			this.ClientSize = new System.Drawing.Size(369, 136);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.linkLabelDescription);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.buttonRight);
			this.Controls.Add(this.buttonMiddle);
			this.Controls.Add(this.buttonLeft);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Margin = new System.Windows.Forms.Padding(2);
			this.MaximizeBox = false;
			this.Name = "ALVARIOMessageBox";
			this.Text = "ALVARIOMessageBox";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
