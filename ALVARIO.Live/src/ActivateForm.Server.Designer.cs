using System;
using System.Windows.Forms;

namespace ALVARIO.Live
{
    /// <summary>
    /// Represents the form offering the license activation options.
    /// </summary>
    internal class ActivateForm : Forms.ALVARIOForm
    {
        #region Public Fields

        /// <summary>
        /// Handles the event "ActivateLicenseClick"
        /// </summary>
        public System.EventHandler OnActivateLicenseClick;

        /// <summary>
        /// Handles the event "ActivateTrialClick"
        /// </summary>
        public System.EventHandler OnActivateTrialClick;

        public System.EventHandler OnActivateToolsClick;
        public System.EventHandler OnActivateServerClick;

        #endregion Public Fields

        #region Private Fields

        private System.ComponentModel.IContainer components;
        private Button buttonActivateTrial;
        private Button buttonActivateLicense;
        private Button buttonExit;
        private Button buttonActivateTools;
        private Button buttonActivateServer;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivateForm"/> class.
        /// </summary>
        public ActivateForm() : base()
        {
            InitializeComponent();
            InitializeResources();
            buttonActivateTools.Visible = false;
            buttonActivateServer.Visible = false;
            Height -= 50;
            buttonExit.Top -= 50;
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Initializes the resources such as text to be displayed on buttons, labels etc.
        /// </summary>
        private void InitializeResources()
        {
            Icon = Resources.Assets.ALVARIO;
            Text = Resources.Global.AppTitleServer;

            buttonActivateLicense.Text = Resources.Buttons.ActivateLicense;
            buttonActivateTrial.Text = Resources.Buttons.ActivateTrial;
            buttonActivateTools.Text = Resources.Buttons.ActivateTools;
            buttonActivateServer.Text = Resources.Buttons.ActivateServer;
            buttonExit.Text = Resources.Buttons.Exit;
        }

        /// <summary>
        /// Handles the click event for the exit button. This event will close the current window and
        /// exit the application.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the click event for the button to activate license. This event will fire the 'OnActivateLicenseClick'
        /// event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonActivateLicense_Click(object sender, EventArgs e)
        {
            OnActivateLicenseClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Handles the click event for the button to activate trial license. This event will fire the 'OnActivateTrialClick'
        /// event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonActivateTrial_Click(object sender, EventArgs e)
        {
            Close();
            OnActivateTrialClick?.Invoke(sender, e);
        }


        private void ButtonActivateTools_Click(object sender, EventArgs e)
        {
            Close();
            OnActivateToolsClick?.Invoke(sender, e);
        }


        private void ButtonActiveServer_Click(object sender, EventArgs e)
        {
            Close();
            OnActivateServerClick?.Invoke(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Private Methods

        private void InitializeComponent()
        {
            this.buttonActivateTrial = new System.Windows.Forms.Button();
            this.buttonActivateLicense = new System.Windows.Forms.Button();
            this.buttonExit = new System.Windows.Forms.Button();
            this.buttonActivateTools = new System.Windows.Forms.Button();
            this.buttonActivateServer = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonActivateTrial
            // 
            this.buttonActivateTrial.CausesValidation = false;
            this.buttonActivateTrial.Location = new System.Drawing.Point(157, 22);
            this.buttonActivateTrial.Name = "buttonActivateTrial";
            this.buttonActivateTrial.Size = new System.Drawing.Size(133, 43);
            this.buttonActivateTrial.TabIndex = 2;
            this.buttonActivateTrial.Text = "Activate Trial";
            this.buttonActivateTrial.UseVisualStyleBackColor = true;
            this.buttonActivateTrial.Click += new System.EventHandler(this.ButtonActivateTrial_Click);
            // 
            // buttonActivateLicense
            // 
            this.buttonActivateLicense.CausesValidation = false;
            this.buttonActivateLicense.Location = new System.Drawing.Point(19, 22);
            this.buttonActivateLicense.Name = "buttonActivateLicense";
            this.buttonActivateLicense.Size = new System.Drawing.Size(133, 43);
            this.buttonActivateLicense.TabIndex = 1;
            this.buttonActivateLicense.Text = "Activate License";
            this.buttonActivateLicense.UseVisualStyleBackColor = true;
            this.buttonActivateLicense.Click += new System.EventHandler(this.ButtonActivateLicense_Click);
            // 
            // buttonExit
            // 
            this.buttonExit.CausesValidation = false;
            this.buttonExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonExit.Location = new System.Drawing.Point(87, 129);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(133, 30);
            this.buttonExit.TabIndex = 5;
            this.buttonExit.Text = "Exit";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.ButtonExit_Click);
            // 
            // buttonActivateTools
            // 
            this.buttonActivateTools.CausesValidation = false;
            this.buttonActivateTools.Location = new System.Drawing.Point(19, 71);
            this.buttonActivateTools.Name = "buttonActivateTools";
            this.buttonActivateTools.Size = new System.Drawing.Size(133, 43);
            this.buttonActivateTools.TabIndex = 3;
            this.buttonActivateTools.Text = "Activate Tools";
            this.buttonActivateTools.UseVisualStyleBackColor = true;
            this.buttonActivateTools.Click += new System.EventHandler(this.ButtonActivateTools_Click);
            // 
            // buttonActivateServer
            // 
            this.buttonActivateServer.CausesValidation = false;
            this.buttonActivateServer.Location = new System.Drawing.Point(157, 71);
            this.buttonActivateServer.Name = "buttonActivateServer";
            this.buttonActivateServer.Size = new System.Drawing.Size(133, 43);
            this.buttonActivateServer.TabIndex = 4;
            this.buttonActivateServer.Text = "Activate by Server";
            this.buttonActivateServer.UseVisualStyleBackColor = true;
            this.buttonActivateServer.Click += new System.EventHandler(this.ButtonActiveServer_Click);
            // 
            // ActivateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonExit;
            this.ClientSize = new System.Drawing.Size(314, 179);
            this.Controls.Add(this.buttonActivateServer);
            this.Controls.Add(this.buttonActivateTools);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.buttonActivateTrial);
            this.Controls.Add(this.buttonActivateLicense);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ALVARIO.Live.Resources.Assets.ALVARIO;
            this.MaximizeBox = false;
            this.Name = "ActivateForm";
            this.Text = "ALVARIO Live";
            this.ResumeLayout(false);
        }
    }
}
