namespace ALVARIO.CredentialManager
{
    partial class PasswordChangedForm
    {

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelTitle = new System.Windows.Forms.Label();
            this.radioButtonConvert = new System.Windows.Forms.RadioButton();
            this.radioButtonDelete = new System.Windows.Forms.RadioButton();
            this.labelConvert = new System.Windows.Forms.Label();
            this.labelDelete = new System.Windows.Forms.Label();
            this.textboxPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.buttonProceed = new System.Windows.Forms.Button();
            this.errorProviderPassword = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderPassword)).BeginInit();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(27, 19);
            this.labelTitle.MaximumSize = new System.Drawing.Size(314, 70);
            this.labelTitle.MinimumSize = new System.Drawing.Size(314, 70);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(314, 70);
            this.labelTitle.TabIndex = 8;
            this.labelTitle.Text = "Your password has probably changed. You can either convert yours credentials usi" +
    "ng your old password, or you can delete these and recreate.";
            // 
            // radioButtonConvert
            // 
            this.radioButtonConvert.AutoSize = true;
            this.radioButtonConvert.CausesValidation = false;
            this.radioButtonConvert.Location = new System.Drawing.Point(30, 94);
            this.radioButtonConvert.Name = "radioButtonConvert";
            this.radioButtonConvert.Size = new System.Drawing.Size(153, 21);
            this.radioButtonConvert.TabIndex = 1;
            this.radioButtonConvert.TabStop = true;
            this.radioButtonConvert.Text = global::ALVARIO.CredentialManager.Resources.PwdChanged.OptionConvert;
            this.radioButtonConvert.UseVisualStyleBackColor = true;
            this.radioButtonConvert.CheckedChanged += new System.EventHandler(this.RadioButtonConvert_CheckedChanged);
            // 
            // radioButtonDelete
            // 
            this.radioButtonDelete.AutoSize = true;
            this.radioButtonDelete.CausesValidation = false;
            this.radioButtonDelete.Location = new System.Drawing.Point(30, 244);
            this.radioButtonDelete.Name = "radioButtonDelete";
            this.radioButtonDelete.Size = new System.Drawing.Size(145, 21);
            this.radioButtonDelete.TabIndex = 3;
            this.radioButtonDelete.TabStop = true;
            this.radioButtonDelete.Text = global::ALVARIO.CredentialManager.Resources.PwdChanged.OptionDelete;
            this.radioButtonDelete.UseVisualStyleBackColor = true;
            this.radioButtonDelete.CheckedChanged += new System.EventHandler(this.RadioButtonDelete_CheckedChanged);
            // 
            // labelConvert
            // 
            this.labelConvert.AutoSize = true;
            this.labelConvert.Location = new System.Drawing.Point(51, 118);
            this.labelConvert.MaximumSize = new System.Drawing.Size(275, 55);
            this.labelConvert.MinimumSize = new System.Drawing.Size(275, 55);
            this.labelConvert.Name = "labelConvert";
            this.labelConvert.Size = new System.Drawing.Size(275, 55);
            this.labelConvert.TabIndex = 7;
            this.labelConvert.Text = "Use your old password to convert the credentials.";
            // 
            // labelDelete
            // 
            this.labelDelete.AutoSize = true;
            this.labelDelete.Location = new System.Drawing.Point(51, 268);
            this.labelDelete.MaximumSize = new System.Drawing.Size(275, 55);
            this.labelDelete.MinimumSize = new System.Drawing.Size(275, 55);
            this.labelDelete.Name = "labelDelete";
            this.labelDelete.Size = new System.Drawing.Size(275, 55);
            this.labelDelete.TabIndex = 6;
            this.labelDelete.Text = "All your credentials will be permanently deleted and you will need to recreate th" +
    "em.";
            // 
            // textboxPassword
            // 
            this.textboxPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.textboxPassword.Location = new System.Drawing.Point(54, 195);
            this.textboxPassword.MaxLength = 50;
            this.textboxPassword.Name = "textboxPassword";
            this.textboxPassword.Size = new System.Drawing.Size(268, 28);
            this.textboxPassword.TabIndex = 2;
            this.textboxPassword.UseSystemPasswordChar = true;
            this.textboxPassword.TextChanged += new System.EventHandler(this.TextboxPassword_TextChanged);
            this.textboxPassword.Validated += new System.EventHandler(this.TextboxPassword_Validated);
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(51, 175);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(125, 17);
            this.labelPassword.TabIndex = 5;
            this.labelPassword.Text = "Your old password";
            // 
            // buttonProceed
            // 
            this.buttonProceed.Location = new System.Drawing.Point(112, 343);
            this.buttonProceed.Margin = new System.Windows.Forms.Padding(4);
            this.buttonProceed.Name = "buttonProceed";
            this.buttonProceed.Size = new System.Drawing.Size(160, 37);
            this.buttonProceed.TabIndex = 4;
            this.buttonProceed.Text = "Proceed";
            this.buttonProceed.UseVisualStyleBackColor = true;
            this.buttonProceed.Click += new System.EventHandler(this.ButtonProceed_Click);
            // 
            // errorProviderPassword
            // 
            this.errorProviderPassword.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderPassword.ContainerControl = this;
            // 
            // PasswordChangedForm
            // 
            this.AcceptButton = this.buttonProceed;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(370, 401);
            this.Controls.Add(this.buttonProceed);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textboxPassword);
            this.Controls.Add(this.labelDelete);
            this.Controls.Add(this.labelConvert);
            this.Controls.Add(this.radioButtonDelete);
            this.Controls.Add(this.radioButtonConvert);
            this.Controls.Add(this.labelTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = global::ALVARIO.CredentialManager.Resources.Assets.ALVARIO;
            this.MaximizeBox = false;
            this.Name = "PasswordChangedForm";
            this.Text = "ALVARIO Credential Manager";
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderPassword)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.RadioButton radioButtonConvert;
        private System.Windows.Forms.RadioButton radioButtonDelete;
        private System.Windows.Forms.Label labelConvert;
        private System.Windows.Forms.Label labelDelete;
        private System.Windows.Forms.TextBox textboxPassword;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Button buttonProceed;
        private System.Windows.Forms.ErrorProvider errorProviderPassword;
    }
}
