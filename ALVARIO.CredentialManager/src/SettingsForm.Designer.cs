namespace ALVARIO.CredentialManager {
    using System.Windows.Forms;

    partial class SettingsForm {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox checkBoxAutoSignout;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Label labelNotice;
        private System.Windows.Forms.CheckBox checkBoxFullSignout;
        private System.Windows.Forms.GroupBox groupBoxLogout;
        private System.Windows.Forms.GroupBox groupBoxLogin;
        private System.Windows.Forms.Label labelCmdDescription;
        private System.Windows.Forms.Label labelCmd;
        private System.Windows.Forms.TextBox textBoxCmd;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            checkBoxAutoSignout = new CheckBox();
            buttonCancel = new Button();
            buttonSave = new Button();
            labelNotice = new Label();
            checkBoxFullSignout = new CheckBox();
            groupBoxLogout = new GroupBox();
            groupBoxLogin = new GroupBox();
            labelCmdDescription = new Label();
            labelCmd = new Label();
            textBoxCmd = new TextBox();
            groupBoxLogout.SuspendLayout();
            groupBoxLogin.SuspendLayout();
            SuspendLayout();
            // 
            // checkBoxAutoSignout
            // 
            checkBoxAutoSignout.AutoSize = true;
            checkBoxAutoSignout.Enabled = false;
            checkBoxAutoSignout.Location = new System.Drawing.Point(14, 31);
            checkBoxAutoSignout.MaximumSize = new System.Drawing.Size(330, 100);
            checkBoxAutoSignout.Name = "checkBoxAutoSignout";
            checkBoxAutoSignout.Size = new System.Drawing.Size(299, 17);
            checkBoxAutoSignout.TabIndex = 1;
            checkBoxAutoSignout.Text = "Lock workstation when the card is taken out of the reader";
            checkBoxAutoSignout.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            buttonCancel.CausesValidation = false;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(205, 308);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(120, 30);
            buttonCancel.TabIndex = 5;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += ButtonCancel_Click;
            // 
            // buttonSave
            // 
            buttonSave.Location = new System.Drawing.Point(79, 308);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new System.Drawing.Size(120, 30);
            buttonSave.TabIndex = 4;
            buttonSave.Text = "Save";
            buttonSave.UseVisualStyleBackColor = true;
            buttonSave.Click += ButtonSave_Click;
            // 
            // labelNotice
            // 
            labelNotice.AutoSize = true;
            labelNotice.ForeColor = System.Drawing.SystemColors.Highlight;
            labelNotice.Location = new System.Drawing.Point(11, 88);
            labelNotice.MaximumSize = new System.Drawing.Size(350, 0);
            labelNotice.MinimumSize = new System.Drawing.Size(350, 32);
            labelNotice.Name = "labelNotice";
            labelNotice.Size = new System.Drawing.Size(350, 32);
            labelNotice.TabIndex = 13;
            labelNotice.Text = "Properties are set on the server side by the administrator and cannot be changed.";
            labelNotice.Visible = false;
            // 
            // checkBoxFullSignout
            // 
            checkBoxFullSignout.AutoSize = true;
            checkBoxFullSignout.Enabled = false;
            checkBoxFullSignout.Location = new System.Drawing.Point(30, 58);
            checkBoxFullSignout.MaximumSize = new System.Drawing.Size(330, 100);
            checkBoxFullSignout.Name = "checkBoxFullSignout";
            checkBoxFullSignout.Size = new System.Drawing.Size(321, 17);
            checkBoxFullSignout.TabIndex = 2;
            checkBoxFullSignout.Text = "Instead of locking the workstation, perform a complete sign-out";
            checkBoxFullSignout.UseVisualStyleBackColor = true;
            // 
            // groupBoxLogout
            // 
            groupBoxLogout.Controls.Add(checkBoxAutoSignout);
            groupBoxLogout.Controls.Add(checkBoxFullSignout);
            groupBoxLogout.Controls.Add(labelNotice);
            groupBoxLogout.Location = new System.Drawing.Point(12, 12);
            groupBoxLogout.Name = "groupBoxLogout";
            groupBoxLogout.Size = new System.Drawing.Size(379, 143);
            groupBoxLogout.TabIndex = 14;
            groupBoxLogout.TabStop = false;
            groupBoxLogout.Text = "Logout";
            // 
            // groupBoxLogin
            // 
            groupBoxLogin.Controls.Add(labelCmdDescription);
            groupBoxLogin.Controls.Add(labelCmd);
            groupBoxLogin.Controls.Add(textBoxCmd);
            groupBoxLogin.Location = new System.Drawing.Point(12, 161);
            groupBoxLogin.Name = "groupBoxLogin";
            groupBoxLogin.Size = new System.Drawing.Size(379, 131);
            groupBoxLogin.TabIndex = 15;
            groupBoxLogin.TabStop = false;
            groupBoxLogin.Text = "Login";
            // 
            // labelCmdDescription
            // 
            labelCmdDescription.AutoSize = true;
            labelCmdDescription.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            labelCmdDescription.Location = new System.Drawing.Point(14, 72);
            labelCmdDescription.MaximumSize = new System.Drawing.Size(350, 0);
            labelCmdDescription.MinimumSize = new System.Drawing.Size(350, 32);
            labelCmdDescription.Name = "labelCmdDescription";
            labelCmdDescription.Size = new System.Drawing.Size(350, 39);
            labelCmdDescription.TabIndex = 14;
            labelCmdDescription.Text = "Specify the command exactly as you would enter it in the command prompt. Please note that only commands, scripts, or applications without a graphical user interface (GUI) are supported.";
            // 
            // labelCmd
            // 
            labelCmd.AutoSize = true;
            labelCmd.Location = new System.Drawing.Point(14, 24);
            labelCmd.Name = "labelCmd";
            labelCmd.Size = new System.Drawing.Size(117, 13);
            labelCmd.TabIndex = 1;
            labelCmd.Text = "On login command line:";
            // 
            // textBoxCmd
            // 
            textBoxCmd.Location = new System.Drawing.Point(17, 40);
            textBoxCmd.MaxLength = 1000;
            textBoxCmd.Name = "textBoxCmd";
            textBoxCmd.Size = new System.Drawing.Size(344, 20);
            textBoxCmd.TabIndex = 3;
            // 
            // SettingsForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(403, 352);
            Controls.Add(groupBoxLogin);
            Controls.Add(groupBoxLogout);
            Controls.Add(buttonCancel);
            Controls.Add(buttonSave);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "SettingsForm";
            Text = "SettingsForm";
            groupBoxLogout.ResumeLayout(false);
            groupBoxLogout.PerformLayout();
            groupBoxLogin.ResumeLayout(false);
            groupBoxLogin.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
