namespace ALVARIO.Forms
{
    partial class ALVARIOExportImportForm
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere rilasciate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabExport = new System.Windows.Forms.TabPage();
            this.buttonCancelExport = new System.Windows.Forms.Button();
            this.buttonExport = new System.Windows.Forms.Button();
            this.buttonShowPasswordExport = new System.Windows.Forms.Button();
            this.labelExportTitle = new System.Windows.Forms.Label();
            this.buttonGeneratePassword = new System.Windows.Forms.Button();
            this.labelFileExport = new System.Windows.Forms.Label();
            this.labelRepeatExport = new System.Windows.Forms.Label();
            this.textBoxFileExport = new System.Windows.Forms.TextBox();
            this.labelPasswordExport = new System.Windows.Forms.Label();
            this.buttonFileExport = new System.Windows.Forms.Button();
            this.labelPasswordStrength = new System.Windows.Forms.Label();
            this.textBoxPasswordExport = new System.Windows.Forms.TextBox();
            this.progressBarPasswordStrength = new ALVARIO.Forms.Controls.ProgressBarWithBrush();
            this.textBoxRepeatExport = new System.Windows.Forms.TextBox();
            this.tabImport = new System.Windows.Forms.TabPage();
            this.buttonShowPasswordImport = new System.Windows.Forms.Button();
            this.buttonCancelImport = new System.Windows.Forms.Button();
            this.buttonImport = new System.Windows.Forms.Button();
            this.labelPasswordImport = new System.Windows.Forms.Label();
            this.textBoxPasswordImport = new System.Windows.Forms.TextBox();
            this.buttonFileImport = new System.Windows.Forms.Button();
            this.textBoxFileImport = new System.Windows.Forms.TextBox();
            this.labelImportTitle = new System.Windows.Forms.Label();
            this.labelFileImport = new System.Windows.Forms.Label();
            this.labelFormTitle = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.errorProviderFileExport = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderPasswordExport = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderRepeatExport = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderFileImport = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderPasswordImport = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabControl1.SuspendLayout();
            this.tabExport.SuspendLayout();
            this.tabImport.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderFileExport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderPasswordExport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderRepeatExport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderFileImport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderPasswordImport)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabExport);
            this.tabControl1.Controls.Add(this.tabImport);
            this.tabControl1.Location = new System.Drawing.Point(12, 50);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(541, 268);
            this.tabControl1.TabIndex = 1;
            // 
            // tabExport
            // 
            this.tabExport.Controls.Add(this.buttonCancelExport);
            this.tabExport.Controls.Add(this.buttonExport);
            this.tabExport.Controls.Add(this.buttonShowPasswordExport);
            this.tabExport.Controls.Add(this.labelExportTitle);
            this.tabExport.Controls.Add(this.buttonGeneratePassword);
            this.tabExport.Controls.Add(this.labelFileExport);
            this.tabExport.Controls.Add(this.labelRepeatExport);
            this.tabExport.Controls.Add(this.textBoxFileExport);
            this.tabExport.Controls.Add(this.labelPasswordExport);
            this.tabExport.Controls.Add(this.buttonFileExport);
            this.tabExport.Controls.Add(this.labelPasswordStrength);
            this.tabExport.Controls.Add(this.textBoxPasswordExport);
            this.tabExport.Controls.Add(this.progressBarPasswordStrength);
            this.tabExport.Controls.Add(this.textBoxRepeatExport);
            this.tabExport.Location = new System.Drawing.Point(4, 22);
            this.tabExport.Name = "tabExport";
            this.tabExport.Padding = new System.Windows.Forms.Padding(3);
            this.tabExport.Size = new System.Drawing.Size(533, 242);
            this.tabExport.TabIndex = 0;
            this.tabExport.Text = "Export";
            this.tabExport.UseVisualStyleBackColor = true;
            // 
            // buttonCancelExport
            // 
            this.buttonCancelExport.CausesValidation = false;
            this.buttonCancelExport.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancelExport.Location = new System.Drawing.Point(382, 190);
            this.buttonCancelExport.Name = "buttonCancelExport";
            this.buttonCancelExport.Size = new System.Drawing.Size(120, 30);
            this.buttonCancelExport.TabIndex = 9;
            this.buttonCancelExport.Text = "Cancel";
            this.buttonCancelExport.UseVisualStyleBackColor = true;
            this.buttonCancelExport.Click += new System.EventHandler(this.ButtonCancelExport_Click);
            // 
            // buttonExport
            // 
            this.buttonExport.Location = new System.Drawing.Point(256, 190);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(120, 30);
            this.buttonExport.TabIndex = 8;
            this.buttonExport.Text = "Export";
            this.buttonExport.UseVisualStyleBackColor = true;
            this.buttonExport.Click += new System.EventHandler(this.ButtonExport_Click);
            // 
            // buttonShowPasswordExport
            // 
            this.buttonShowPasswordExport.Location = new System.Drawing.Point(428, 94);
            this.buttonShowPasswordExport.Name = "buttonShowPasswordExport";
            this.buttonShowPasswordExport.Size = new System.Drawing.Size(30, 22);
            this.buttonShowPasswordExport.TabIndex = 6;
            this.buttonShowPasswordExport.UseVisualStyleBackColor = true;
            this.buttonShowPasswordExport.Click += new System.EventHandler(this.ButtonShowPasswordExport_Click);
            // 
            // labelExportTitle
            // 
            this.labelExportTitle.AutoSize = true;
            this.labelExportTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelExportTitle.Location = new System.Drawing.Point(24, 20);
            this.labelExportTitle.Name = "labelExportTitle";
            this.labelExportTitle.Size = new System.Drawing.Size(45, 16);
            this.labelExportTitle.TabIndex = 34;
            this.labelExportTitle.Text = "Export";
            // 
            // buttonGeneratePassword
            // 
            this.buttonGeneratePassword.Location = new System.Drawing.Point(428, 122);
            this.buttonGeneratePassword.Name = "buttonGeneratePassword";
            this.buttonGeneratePassword.Size = new System.Drawing.Size(30, 22);
            this.buttonGeneratePassword.TabIndex = 7;
            this.buttonGeneratePassword.UseVisualStyleBackColor = true;
            this.buttonGeneratePassword.Click += new System.EventHandler(this.ButtonGeneratePasswordExport_Click);
            // 
            // labelFileExport
            // 
            this.labelFileExport.AutoSize = true;
            this.labelFileExport.Location = new System.Drawing.Point(28, 68);
            this.labelFileExport.Name = "labelFileExport";
            this.labelFileExport.Size = new System.Drawing.Size(50, 13);
            this.labelFileExport.TabIndex = 35;
            this.labelFileExport.Text = "File path:";
            // 
            // labelRepeatExport
            // 
            this.labelRepeatExport.AutoSize = true;
            this.labelRepeatExport.Location = new System.Drawing.Point(28, 126);
            this.labelRepeatExport.Name = "labelRepeatExport";
            this.labelRepeatExport.Size = new System.Drawing.Size(45, 13);
            this.labelRepeatExport.TabIndex = 45;
            this.labelRepeatExport.Text = "Repeat:";
            // 
            // textBoxFileExport
            // 
            this.textBoxFileExport.Location = new System.Drawing.Point(155, 65);
            this.textBoxFileExport.MaxLength = 512;
            this.textBoxFileExport.Name = "textBoxFileExport";
            this.textBoxFileExport.Size = new System.Drawing.Size(266, 20);
            this.textBoxFileExport.TabIndex = 2;
            // 
            // labelPasswordExport
            // 
            this.labelPasswordExport.AutoSize = true;
            this.labelPasswordExport.Location = new System.Drawing.Point(28, 99);
            this.labelPasswordExport.Name = "labelPasswordExport";
            this.labelPasswordExport.Size = new System.Drawing.Size(56, 13);
            this.labelPasswordExport.TabIndex = 44;
            this.labelPasswordExport.Text = "Password:";
            // 
            // buttonFileExport
            // 
            this.buttonFileExport.Location = new System.Drawing.Point(427, 63);
            this.buttonFileExport.Name = "buttonFileExport";
            this.buttonFileExport.Size = new System.Drawing.Size(75, 23);
            this.buttonFileExport.TabIndex = 3;
            this.buttonFileExport.Text = "Select file";
            this.buttonFileExport.UseVisualStyleBackColor = true;
            this.buttonFileExport.Click += new System.EventHandler(this.ButtonFileExport_Click);
            // 
            // labelPasswordStrength
            // 
            this.labelPasswordStrength.AutoSize = true;
            this.labelPasswordStrength.Location = new System.Drawing.Point(339, 149);
            this.labelPasswordStrength.Name = "labelPasswordStrength";
            this.labelPasswordStrength.Size = new System.Drawing.Size(36, 13);
            this.labelPasswordStrength.TabIndex = 43;
            this.labelPasswordStrength.Text = "Weak";
            // 
            // textBoxPasswordExport
            // 
            this.textBoxPasswordExport.Location = new System.Drawing.Point(155, 95);
            this.textBoxPasswordExport.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxPasswordExport.MaxLength = 50;
            this.textBoxPasswordExport.Name = "textBoxPasswordExport";
            this.textBoxPasswordExport.Size = new System.Drawing.Size(266, 20);
            this.textBoxPasswordExport.TabIndex = 4;
            this.textBoxPasswordExport.UseSystemPasswordChar = true;
            // 
            // progressBarPasswordStrength
            // 
            this.progressBarPasswordStrength.Location = new System.Drawing.Point(155, 150);
            this.progressBarPasswordStrength.Maximum = 4;
            this.progressBarPasswordStrength.Name = "progressBarPasswordStrength";
            this.progressBarPasswordStrength.ProgressBarBrush = null;
            this.progressBarPasswordStrength.Size = new System.Drawing.Size(181, 10);
            this.progressBarPasswordStrength.Step = 1;
            this.progressBarPasswordStrength.TabIndex = 42;
            // 
            // textBoxRepeatExport
            // 
            this.textBoxRepeatExport.Location = new System.Drawing.Point(155, 123);
            this.textBoxRepeatExport.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxRepeatExport.MaxLength = 50;
            this.textBoxRepeatExport.Name = "textBoxRepeatExport";
            this.textBoxRepeatExport.Size = new System.Drawing.Size(266, 20);
            this.textBoxRepeatExport.TabIndex = 5;
            this.textBoxRepeatExport.UseSystemPasswordChar = true;
            // 
            // tabImport
            // 
            this.tabImport.Controls.Add(this.buttonShowPasswordImport);
            this.tabImport.Controls.Add(this.buttonCancelImport);
            this.tabImport.Controls.Add(this.buttonImport);
            this.tabImport.Controls.Add(this.labelPasswordImport);
            this.tabImport.Controls.Add(this.textBoxPasswordImport);
            this.tabImport.Controls.Add(this.buttonFileImport);
            this.tabImport.Controls.Add(this.textBoxFileImport);
            this.tabImport.Controls.Add(this.labelImportTitle);
            this.tabImport.Controls.Add(this.labelFileImport);
            this.tabImport.Location = new System.Drawing.Point(4, 22);
            this.tabImport.Name = "tabImport";
            this.tabImport.Padding = new System.Windows.Forms.Padding(3);
            this.tabImport.Size = new System.Drawing.Size(533, 242);
            this.tabImport.TabIndex = 1;
            this.tabImport.Text = "Import";
            this.tabImport.UseVisualStyleBackColor = true;
            // 
            // buttonShowPasswordImport
            // 
            this.buttonShowPasswordImport.Location = new System.Drawing.Point(427, 94);
            this.buttonShowPasswordImport.Name = "buttonShowPasswordImport";
            this.buttonShowPasswordImport.Size = new System.Drawing.Size(30, 22);
            this.buttonShowPasswordImport.TabIndex = 13;
            this.buttonShowPasswordImport.UseVisualStyleBackColor = true;
            this.buttonShowPasswordImport.Click += new System.EventHandler(this.ButtonShowPasswordImport_Click);
            // 
            // buttonCancelImport
            // 
            this.buttonCancelImport.CausesValidation = false;
            this.buttonCancelImport.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancelImport.Location = new System.Drawing.Point(382, 190);
            this.buttonCancelImport.Name = "buttonCancelImport";
            this.buttonCancelImport.Size = new System.Drawing.Size(120, 30);
            this.buttonCancelImport.TabIndex = 15;
            this.buttonCancelImport.Text = "Cancel";
            this.buttonCancelImport.UseVisualStyleBackColor = true;
            this.buttonCancelImport.Click += new System.EventHandler(this.ButtonCancelImport_Click);
            // 
            // buttonImport
            // 
            this.buttonImport.Location = new System.Drawing.Point(256, 190);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(120, 30);
            this.buttonImport.TabIndex = 14;
            this.buttonImport.Text = "Import";
            this.buttonImport.UseVisualStyleBackColor = true;
            this.buttonImport.Click += new System.EventHandler(this.ButtonImport_Click);
            // 
            // labelPasswordImport
            // 
            this.labelPasswordImport.AutoSize = true;
            this.labelPasswordImport.Location = new System.Drawing.Point(28, 99);
            this.labelPasswordImport.Name = "labelPasswordImport";
            this.labelPasswordImport.Size = new System.Drawing.Size(56, 13);
            this.labelPasswordImport.TabIndex = 53;
            this.labelPasswordImport.Text = "Password:";
            // 
            // textBoxPasswordImport
            // 
            this.textBoxPasswordImport.Location = new System.Drawing.Point(155, 95);
            this.textBoxPasswordImport.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxPasswordImport.MaxLength = 50;
            this.textBoxPasswordImport.Name = "textBoxPasswordImport";
            this.textBoxPasswordImport.Size = new System.Drawing.Size(266, 20);
            this.textBoxPasswordImport.TabIndex = 12;
            this.textBoxPasswordImport.UseSystemPasswordChar = true;
            // 
            // buttonFileImport
            // 
            this.buttonFileImport.Location = new System.Drawing.Point(427, 63);
            this.buttonFileImport.Name = "buttonFileImport";
            this.buttonFileImport.Size = new System.Drawing.Size(75, 23);
            this.buttonFileImport.TabIndex = 11;
            this.buttonFileImport.Text = "Select file";
            this.buttonFileImport.UseVisualStyleBackColor = true;
            this.buttonFileImport.Click += new System.EventHandler(this.ButtonSelectFileImport_Click);
            // 
            // textBoxFileImport
            // 
            this.textBoxFileImport.Location = new System.Drawing.Point(155, 65);
            this.textBoxFileImport.MaxLength = 512;
            this.textBoxFileImport.Name = "textBoxFileImport";
            this.textBoxFileImport.Size = new System.Drawing.Size(266, 20);
            this.textBoxFileImport.TabIndex = 10;
            // 
            // labelImportTitle
            // 
            this.labelImportTitle.AutoSize = true;
            this.labelImportTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelImportTitle.Location = new System.Drawing.Point(24, 20);
            this.labelImportTitle.Name = "labelImportTitle";
            this.labelImportTitle.Size = new System.Drawing.Size(44, 16);
            this.labelImportTitle.TabIndex = 52;
            this.labelImportTitle.Text = "Import";
            // 
            // labelFileImport
            // 
            this.labelFileImport.AutoSize = true;
            this.labelFileImport.Location = new System.Drawing.Point(28, 68);
            this.labelFileImport.Name = "labelFileImport";
            this.labelFileImport.Size = new System.Drawing.Size(50, 13);
            this.labelFileImport.TabIndex = 51;
            this.labelFileImport.Text = "File path:";
            // 
            // labelFormTitle
            // 
            this.labelFormTitle.AutoSize = true;
            this.labelFormTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelFormTitle.Location = new System.Drawing.Point(16, 17);
            this.labelFormTitle.Name = "labelFormTitle";
            this.labelFormTitle.Size = new System.Drawing.Size(92, 16);
            this.labelFormTitle.TabIndex = 1;
            this.labelFormTitle.Text = "Export / Import";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // errorProviderFileExport
            // 
            this.errorProviderFileExport.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderFileExport.ContainerControl = this;
            // 
            // errorProviderPasswordExport
            // 
            this.errorProviderPasswordExport.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderPasswordExport.ContainerControl = this;
            // 
            // errorProviderRepeatExport
            // 
            this.errorProviderRepeatExport.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderRepeatExport.ContainerControl = this;
            // 
            // errorProviderFileImport
            // 
            this.errorProviderFileImport.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderFileImport.ContainerControl = this;
            // 
            // errorProviderPasswordImport
            // 
            this.errorProviderPasswordImport.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderPasswordImport.ContainerControl = this;
            // 
            // ALVARIOExportImportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(565, 330);
            this.Controls.Add(this.labelFormTitle);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ALVARIOExportImportForm";
            this.Text = "ALVARIOExportImportForm";
            this.tabControl1.ResumeLayout(false);
            this.tabExport.ResumeLayout(false);
            this.tabExport.PerformLayout();
            this.tabImport.ResumeLayout(false);
            this.tabImport.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderFileExport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderPasswordExport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderRepeatExport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderFileImport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderPasswordImport)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabExport;
        private System.Windows.Forms.TabPage tabImport;
        private System.Windows.Forms.Label labelFormTitle;
        private System.Windows.Forms.Button buttonShowPasswordExport;
        private System.Windows.Forms.Label labelExportTitle;
        private System.Windows.Forms.Button buttonGeneratePassword;
        private System.Windows.Forms.Label labelFileExport;
        private System.Windows.Forms.Label labelRepeatExport;
        private System.Windows.Forms.TextBox textBoxFileExport;
        private System.Windows.Forms.Label labelPasswordExport;
        private System.Windows.Forms.Button buttonFileExport;
        private System.Windows.Forms.Label labelPasswordStrength;
        private System.Windows.Forms.TextBox textBoxPasswordExport;
        private Controls.ProgressBarWithBrush progressBarPasswordStrength;
        private System.Windows.Forms.TextBox textBoxRepeatExport;
        private System.Windows.Forms.Button buttonCancelExport;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.Button buttonShowPasswordImport;
        private System.Windows.Forms.Button buttonCancelImport;
        private System.Windows.Forms.Button buttonImport;
        private System.Windows.Forms.Label labelPasswordImport;
        private System.Windows.Forms.TextBox textBoxPasswordImport;
        private System.Windows.Forms.Button buttonFileImport;
        private System.Windows.Forms.TextBox textBoxFileImport;
        private System.Windows.Forms.Label labelImportTitle;
        private System.Windows.Forms.Label labelFileImport;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ErrorProvider errorProviderFileExport;
        private System.Windows.Forms.ErrorProvider errorProviderPasswordExport;
        private System.Windows.Forms.ErrorProvider errorProviderRepeatExport;
        private System.Windows.Forms.ErrorProvider errorProviderFileImport;
        private System.Windows.Forms.ErrorProvider errorProviderPasswordImport;
    }
}
