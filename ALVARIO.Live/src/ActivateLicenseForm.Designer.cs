using System;
using System.Windows.Forms;

namespace ALVARIO.Live
{
    /// <summary>
    /// Represents the form for activating a license by a license code.
    /// </summary>
    internal class ActivateLicenseForm : ActivationForm
    {
        #region Private Fields

        /// <summary>
        /// Specifies whether the activation requires name and email input or sets them as optional.
        /// </summary>
        private const bool NAME_AND_EMAIL_OPTIONAL = true;

        private System.ComponentModel.IContainer components;
        private Button buttonSubmit;
        private Button buttonCancel;
        private TextBox textboxName;
        private Label labelName;
        private Label labelEmail;
        private TextBox textboxEmail;
        private Label labelLicenseCode;
        private TextBox textboxLicenseCode;
        private ErrorProvider errorProviderName;
        private ErrorProvider errorProviderEmail;
        private ErrorProvider errorProviderLicenseCode;
        private LinkLabel linkGDPR;
        private PictureBox pictureBoxGDPR;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivateLicenseForm"/> class.
        /// </summary>
        public ActivateLicenseForm() : base()
        {
            InitializeComponent();
            InitializeResources();
            using (License.LicenseInfo license = new License.LicenseInfo(false, null))
            {
                var data = license.GetCustomResponseData();
                textboxName.Text = data.Name;
                textboxEmail.Text = data.Email;
            }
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

            buttonSubmit.Text = Resources.Buttons.SubmitLicense;
            buttonCancel.Text = Resources.Buttons.Cancel;

            labelName.Text = Resources.Labels.ActivationName;
            labelEmail.Text = Resources.Labels.ActivationEmail;
            labelLicenseCode.Text = Resources.Labels.EnterLicenseCode;
            linkGDPR.Text = Resources.Labels.GDPR;
            pictureBoxGDPR.Image = Resources.Assets.UserPrivacy;
        }

        /// <summary>
        /// Handles the click event for a cancel button. This event will close the current window and not
        /// continue to activation/validation of license.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClose_Click(object sender, EventArgs e)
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
                string licenseCode = textboxLicenseCode.Text;

                LicenseCodeEventArgs licenseEventArgs = new LicenseCodeEventArgs(name, email, licenseCode);
                OnActivateClick?.Invoke(sender, licenseEventArgs);
            }
        }

        /// <summary>
        /// When the application becomes an active window on the screen this method is called
        /// It highlights either the Name or License Code textbox, depending if name or email were
        /// prefilled from the stored license data
        /// </summary>
        /// <param name="e">An object that contains the event data</param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (string.IsNullOrEmpty(textboxName.Text) &&
                string.IsNullOrEmpty(textboxEmail.Text))
            {
                textboxName.Focus();
            }
            else
            {
                textboxLicenseCode.Focus();
            }
        }

        /// <summary>
        /// Validates the form. The aim is to show any potential errors to the user to signalize that the license activation
        /// will not go through.
        /// </summary>
        private void ValidateForm()
        {
            TextboxName_Validated(null, EventArgs.Empty);
            TextboxEmail_Validated(null, EventArgs.Empty);
            TextboxLicenseCode_Validated(null, EventArgs.Empty);
        }

        /// <summary>
        /// Checks if the form is valid. Return true if it's valid, otherwise it returns false.
        /// </summary>
        /// <returns>true if form is valid, false otherwise</returns>
        private bool IsFormValid()
        {
            string ignore;
            return LicenseFormHelpers.IsNameValid(textboxName.Text, NAME_AND_EMAIL_OPTIONAL, out ignore) &&
                LicenseFormHelpers.IsEmailValid(textboxEmail.Text, NAME_AND_EMAIL_OPTIONAL, out ignore) &&
                LicenseFormHelpers.IsLicenseCodeValid(textboxLicenseCode.Text, out ignore);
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

        private void TextboxLicenseCode_TextChanged(object sender, EventArgs e)
        {
            // validate only if some text was already validated
            if (!string.IsNullOrEmpty(errorProviderLicenseCode.GetError(labelLicenseCode)))
            {
                TextboxLicenseCode_Validated(sender, e);
            }
        }

        private void TextboxLicenseCode_Validated(object sender, EventArgs e)
        {
            string errorMessage;
            if (!LicenseFormHelpers.IsLicenseCodeValid(textboxLicenseCode.Text, out errorMessage))
            {
                errorProviderLicenseCode.SetError(labelLicenseCode, errorMessage);
            }
            else
            {
                errorProviderLicenseCode.SetError(labelLicenseCode, string.Empty);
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

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonSubmit = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textboxName = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.labelEmail = new System.Windows.Forms.Label();
            this.textboxEmail = new System.Windows.Forms.TextBox();
            this.labelLicenseCode = new System.Windows.Forms.Label();
            this.textboxLicenseCode = new System.Windows.Forms.TextBox();
            this.errorProviderName = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderEmail = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderLicenseCode = new System.Windows.Forms.ErrorProvider(this.components);
            this.linkGDPR = new System.Windows.Forms.LinkLabel();
            this.pictureBoxGDPR = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderEmail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderLicenseCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGDPR)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonSubmit
            // 
            this.buttonSubmit.Location = new System.Drawing.Point(80, 204);
            this.buttonSubmit.Name = "buttonSubmit";
            this.buttonSubmit.Size = new System.Drawing.Size(116, 30);
            this.buttonSubmit.TabIndex = 4;
            this.buttonSubmit.Text = "Submit";
            this.buttonSubmit.UseVisualStyleBackColor = true;
            this.buttonSubmit.Click += new System.EventHandler(this.ButtonSubmit_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(206, 204);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(116, 30);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonClose_Click);
            // 
            // textboxName
            // 
            this.textboxName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.textboxName.Location = new System.Drawing.Point(23, 31);
            this.textboxName.MaxLength = 250;
            this.textboxName.Name = "textboxName";
            this.textboxName.Size = new System.Drawing.Size(355, 24);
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
            this.labelName.TabIndex = 5;
            this.labelName.Text = "Name / Organization";
            // 
            // labelEmail
            // 
            this.labelEmail.AutoSize = true;
            this.labelEmail.Location = new System.Drawing.Point(20, 62);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Size = new System.Drawing.Size(73, 13);
            this.labelEmail.TabIndex = 4;
            this.labelEmail.Text = "Email Address";
            // 
            // textboxEmail
            // 
            this.textboxEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.textboxEmail.Location = new System.Drawing.Point(23, 82);
            this.textboxEmail.MaxLength = 250;
            this.textboxEmail.Name = "textboxEmail";
            this.textboxEmail.Size = new System.Drawing.Size(355, 24);
            this.textboxEmail.TabIndex = 2;
            this.textboxEmail.TextChanged += new System.EventHandler(this.TextboxEmail_TextChanged);
            this.textboxEmail.Validated += new System.EventHandler(this.TextboxEmail_Validated);
            // 
            // labelLicenseCode
            // 
            this.labelLicenseCode.AutoSize = true;
            this.labelLicenseCode.Location = new System.Drawing.Point(20, 115);
            this.labelLicenseCode.Name = "labelLicenseCode";
            this.labelLicenseCode.Size = new System.Drawing.Size(100, 13);
            this.labelLicenseCode.TabIndex = 0;
            this.labelLicenseCode.Text = "Enter License Code";
            // 
            // textboxLicenseCode
            // 
            this.textboxLicenseCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.textboxLicenseCode.Location = new System.Drawing.Point(23, 135);
            this.textboxLicenseCode.MaxLength = 50;
            this.textboxLicenseCode.Name = "textboxLicenseCode";
            this.textboxLicenseCode.Size = new System.Drawing.Size(355, 24);
            this.textboxLicenseCode.TabIndex = 3;
            this.textboxLicenseCode.TextChanged += new System.EventHandler(this.TextboxLicenseCode_TextChanged);
            this.textboxLicenseCode.Validated += new System.EventHandler(this.TextboxLicenseCode_Validated);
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
            // errorProviderLicenseCode
            // 
            this.errorProviderLicenseCode.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderLicenseCode.ContainerControl = this;
            // 
            // linkGDPR
            // 
            this.linkGDPR.AutoSize = true;
            this.linkGDPR.Location = new System.Drawing.Point(42, 177);
            this.linkGDPR.Name = "linkGDPR";
            this.linkGDPR.Size = new System.Drawing.Size(166, 13);
            this.linkGDPR.TabIndex = 8;
            this.linkGDPR.TabStop = true;
            this.linkGDPR.Text = "Data privacy protection statement";
            this.linkGDPR.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkGDPR_LinkClicked);
            // 
            // pictureBoxGDPR
            // 
            this.pictureBoxGDPR.Location = new System.Drawing.Point(22, 174);
            this.pictureBoxGDPR.Name = "pictureBoxGDPR";
            this.pictureBoxGDPR.Size = new System.Drawing.Size(18, 18);
            this.pictureBoxGDPR.TabIndex = 7;
            this.pictureBoxGDPR.TabStop = false;
            // 
            // ActivateLicenseForm
            // 
            this.AcceptButton = this.buttonSubmit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(405, 251);
            this.Controls.Add(this.linkGDPR);
            this.Controls.Add(this.pictureBoxGDPR);
            this.Controls.Add(this.labelLicenseCode);
            this.Controls.Add(this.textboxLicenseCode);
            this.Controls.Add(this.labelEmail);
            this.Controls.Add(this.textboxEmail);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textboxName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSubmit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ALVARIO.Live.Resources.Assets.ALVARIO;
            this.MaximizeBox = false;
            this.Name = "ActivateLicenseForm";
            this.Text = "ALVARIO Live";
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderEmail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderLicenseCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGDPR)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion Private Methods
    }
}
