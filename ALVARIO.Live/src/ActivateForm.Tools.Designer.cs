using System;
using System.Windows.Forms;

namespace ALVARIO.Live
{
    /// <summary>
    /// Represents the form for activating the tools license.
    /// </summary>
    internal class ActivateToolsForm : ActivationForm
    {
        #region Private Fields

        /// <summary>
        /// Specifies whether the activation requires name and email input or sets them as optional.
        /// </summary>
        private const bool NAME_AND_EMAIL_OPTIONAL = false;

        private System.ComponentModel.IContainer components;
        private Button buttonSubmit;
        private Button buttonCancel;
        private TextBox textboxName;
        private Label labelName;
        private Label labelEmail;
        private TextBox textboxEmail;
        private ErrorProvider errorProviderName;
        private ErrorProvider errorProviderEmail;
        private LinkLabel linkGDPR;
        private PictureBox pictureBoxGDPR;

        #endregion Private Fields

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Protected Methods

        /// <summary>
        /// The licence code this form activates.
        /// </summary>
        protected virtual string LicenseCode => License.Configuration.TOOLS_LICENSE_CODE;

        #region Private Methods

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonSubmit = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textboxName = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.labelEmail = new System.Windows.Forms.Label();
            this.textboxEmail = new System.Windows.Forms.TextBox();
            this.errorProviderName = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderEmail = new System.Windows.Forms.ErrorProvider(this.components);
            this.pictureBoxGDPR = new System.Windows.Forms.PictureBox();
            this.linkGDPR = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderEmail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGDPR)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonSubmit
            // 
            this.buttonSubmit.Location = new System.Drawing.Point(23, 151);
            this.buttonSubmit.Name = "buttonSubmit";
            this.buttonSubmit.Size = new System.Drawing.Size(116, 30);
            this.buttonSubmit.TabIndex = 3;
            this.buttonSubmit.Text = "Submit";
            this.buttonSubmit.UseVisualStyleBackColor = true;
            this.buttonSubmit.Click += new System.EventHandler(this.ButtonSubmit_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(149, 151);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(116, 30);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // textboxName
            // 
            this.textboxName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.textboxName.Location = new System.Drawing.Point(23, 31);
            this.textboxName.MaxLength = 250;
            this.textboxName.Name = "textboxName";
            this.textboxName.Size = new System.Drawing.Size(242, 24);
            this.textboxName.TabIndex = 1;
            this.textboxName.TextChanged += new System.EventHandler(this.TextboxName_TextChanged);
            this.textboxName.Validated += new System.EventHandler(this.TextboxName_Validated);
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(20, 11);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(105, 13);
            this.labelName.TabIndex = 3;
            this.labelName.Text = "Name / Organization";
            // 
            // labelEmail
            // 
            this.labelEmail.AutoSize = true;
            this.labelEmail.Location = new System.Drawing.Point(20, 62);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Size = new System.Drawing.Size(73, 13);
            this.labelEmail.TabIndex = 0;
            this.labelEmail.Text = "Email Address";
            // 
            // textboxEmail
            // 
            this.textboxEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.textboxEmail.Location = new System.Drawing.Point(23, 82);
            this.textboxEmail.MaxLength = 250;
            this.textboxEmail.Name = "textboxEmail";
            this.textboxEmail.Size = new System.Drawing.Size(242, 24);
            this.textboxEmail.TabIndex = 2;
            this.textboxEmail.TextChanged += new System.EventHandler(this.TextboxEmail_TextChanged);
            this.textboxEmail.Validated += new System.EventHandler(this.TextboxEmail_Validated);
            // 
            // errorProviderName
            // 
            this.errorProviderName.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderName.ContainerControl = this;
            // 
            // errorProviderEmail
            // 
            this.errorProviderEmail.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderEmail.ContainerControl = this;
            // 
            // pictureBoxGDPR
            // 
            this.pictureBoxGDPR.Location = new System.Drawing.Point(23, 121);
            this.pictureBoxGDPR.Name = "pictureBoxGDPR";
            this.pictureBoxGDPR.Size = new System.Drawing.Size(18, 18);
            this.pictureBoxGDPR.TabIndex = 5;
            this.pictureBoxGDPR.TabStop = false;
            // 
            // linkGDPR
            // 
            this.linkGDPR.AutoSize = true;
            this.linkGDPR.Location = new System.Drawing.Point(43, 124);
            this.linkGDPR.Name = "linkGDPR";
            this.linkGDPR.Size = new System.Drawing.Size(166, 13);
            this.linkGDPR.TabIndex = 6;
            this.linkGDPR.TabStop = true;
            this.linkGDPR.Text = "Data privacy protection statement";
            this.linkGDPR.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkGDPR_LinkClicked);
            // 
            // ActivateToolsForm
            // 
            this.AcceptButton = this.buttonSubmit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(286, 197);
            this.Controls.Add(this.linkGDPR);
            this.Controls.Add(this.pictureBoxGDPR);
            this.Controls.Add(this.labelEmail);
            this.Controls.Add(this.textboxEmail);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textboxName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSubmit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ALVARIO.Live.Resources.Assets.ALVARIO;
            this.MaximizeBox = false;
            this.Name = "ActivateTrialForm";
            this.Text = "ALVARIO Live";
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderEmail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGDPR)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivateToolsForm"/> class.
        /// </summary>
        public ActivateToolsForm() : base()
        {
            InitializeComponent();
            InitializeResources();
        }

        /// <summary>
        /// Initializes the resources such as text to be displayed on buttons, labels etc.
        /// </summary>
        private void InitializeResources()
        {
            Icon = Resources.Assets.ALVARIO;
            Text = Resources.Global.AppTitleServer;

            buttonSubmit.Text = Resources.Buttons.SubmitLicense;
            buttonCancel.Text = Resources.Buttons.Cancel;

            labelName.Text = Resources.Labels.ActivationName;
            labelEmail.Text = Resources.Labels.ActivationEmail;
            linkGDPR.Text = Resources.Labels.GDPR;
            pictureBoxGDPR.Image = Resources.Assets.UserPrivacy;
        }

        /// <summary>
        /// Handles the click event for a cancel button. This event will close the current window and not
        /// continue to activation/validation of license.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ButtonSubmit_Click(object sender, EventArgs e)
        {
            ValidateForm();

            if (IsFormValid())
            {
                string name = textboxName.Text;
                string email = textboxEmail.Text;
                string licenseCode = LicenseCode;

                LicenseCodeEventArgs licenseEventArgs = new LicenseCodeEventArgs(name, email, licenseCode);
                OnActivateClick?.Invoke(sender, licenseEventArgs);
            }
        }

        /// <summary>
        /// When the application becomes an active window on the screen this method is called.
        /// It focuses the Name textbox.
        /// </summary>
        /// <param name="e">An object that contains the event data</param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            textboxName.Focus();
        }

        /// <summary>
        /// Validates the form. The aim is to show any potential errors to the user to signalize that the license activation
        /// will not go through.
        /// </summary>
        private void ValidateForm()
        {
            TextboxName_Validated(null, EventArgs.Empty);
            TextboxEmail_Validated(null, EventArgs.Empty);
        }

        /// <summary>
        /// Checks if the form is valid. Return true if it's valid, otherwise it returns false.
        /// </summary>
        /// <returns>true if form is valid, false otherwise</returns>
        private bool IsFormValid()
        {
            string ignore;
            return LicenseFormHelpers.IsNameValid(textboxName.Text, NAME_AND_EMAIL_OPTIONAL, out ignore) &&
            LicenseFormHelpers.IsEmailValid(textboxEmail.Text, NAME_AND_EMAIL_OPTIONAL, out ignore);
        }

        private void TextboxName_TextChanged(object sender, EventArgs e)
        {
            // validate only if some text was already validated
            if (!string.IsNullOrEmpty(errorProviderName.GetError(labelName)))
            {
                TextboxName_Validated(sender, e);
            }
        }

        private void TextboxName_Validated(object sender, EventArgs e)
        {
            string errorMessage;
            if (!LicenseFormHelpers.IsNameValid(textboxName.Text, NAME_AND_EMAIL_OPTIONAL, out errorMessage))
            {
                errorProviderName.SetError(labelName, errorMessage);
            }
            else
            {
                errorProviderName.SetError(labelName, string.Empty);
            }
        }

        private void TextboxEmail_TextChanged(object sender, EventArgs e)
        {
            // validate only if some text was already validated
            if (!string.IsNullOrEmpty(errorProviderEmail.GetError(labelEmail)))
            {
                TextboxEmail_Validated(sender, e);
            }
        }

        private void TextboxEmail_Validated(object sender, EventArgs e)
        {
            string errorMessage;
            if (!LicenseFormHelpers.IsEmailValid(textboxEmail.Text, NAME_AND_EMAIL_OPTIONAL, out errorMessage))
            {
                errorProviderEmail.SetError(labelEmail, errorMessage);
            }
            else
            {
                errorProviderEmail.SetError(labelEmail, string.Empty);
            }
        }

        private void linkGDPR_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/privacy");
            }
            catch
            {
            }
        }
        #endregion Private Methods
    }
}
