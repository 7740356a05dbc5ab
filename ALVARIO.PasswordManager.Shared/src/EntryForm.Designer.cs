using System.Drawing;
using System.Windows.Forms;

namespace ALVARIO.PasswordManager.Shared {
    partial class EntryForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.textBoxNotes = new System.Windows.Forms.TextBox();
            this.labelNotes = new System.Windows.Forms.Label();
            this.textBoxTitle = new System.Windows.Forms.TextBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.errorProviderTitle = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.labelPasswordStrength = new System.Windows.Forms.Label();
            this.progressBarPasswordStrength = new ALVARIO.Forms.Controls.ProgressBarWithBrush();
            this.buttonShowPassword = new System.Windows.Forms.Button();
            this.buttonGeneratePassword = new System.Windows.Forms.Button();
            this.labelRepeat = new System.Windows.Forms.Label();
            this.textBoxRepeat = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelUsername = new System.Windows.Forms.Label();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.tabPageAutoType = new System.Windows.Forms.TabPage();
            this.radioButtonAutoTypeRDP = new System.Windows.Forms.RadioButton();
            this.radioButtonAutoTypeWindow = new System.Windows.Forms.RadioButton();
            this.tabAutoType = new ALVARIO.Forms.Controls.BorderlessTabControl();
            this.tabAutoTypeWindow = new System.Windows.Forms.TabPage();
            this.checkBoxAutoTypeKeypress = new System.Windows.Forms.CheckBox();
            this.linkSequenceBuilder = new System.Windows.Forms.LinkLabel();
            this.labelTargetWindowLoading = new System.Windows.Forms.Label();
            this.comboBoxAutoTypeSequence = new ALVARIO.Forms.Controls.ComboBoxWithPlaceholder();
            this.labelSimulatedKeypressHelp = new System.Windows.Forms.Label();
            this.labelAutoTypeSequence = new System.Windows.Forms.Label();
            this.comboBoxAutoTypeWindow = new ALVARIO.Forms.Controls.ComboBoxWithPlaceholder();
            this.labelTargetWindow = new System.Windows.Forms.Label();
            this.labelTargetWindowHelp = new System.Windows.Forms.Label();
            this.tabAutoTypeRDP = new System.Windows.Forms.TabPage();
            this.checkBoxRdpWindowsCredentials = new System.Windows.Forms.CheckBox();
            this.checkBoxRdpPasswordOnly = new System.Windows.Forms.CheckBox();
            this.labelRdpPasswordOnlyHelp = new System.Windows.Forms.Label();
            this.labelRdpHostLoading = new System.Windows.Forms.Label();
            this.comboBoxAutoTypeRdpHost = new ALVARIO.Forms.Controls.ComboBoxWithPlaceholder();
            this.labelRdpHost = new System.Windows.Forms.Label();
            this.checkBoxAutoTypeEnabled = new System.Windows.Forms.CheckBox();
            this.tabPageSharing = new System.Windows.Forms.TabPage();
            this.checkBoxAllowClipboard = new System.Windows.Forms.CheckBox();
            this.buttonUserRemove = new System.Windows.Forms.Button();
            this.buttonUserAdd = new System.Windows.Forms.Button();
            this.comboBoxUsers = new System.Windows.Forms.ComboBox();
            this.labelSharingTitle = new System.Windows.Forms.Label();
            this.listViewSharing = new System.Windows.Forms.ListView();
            this.labelFormTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderTitle)).BeginInit();
            this.tabMain.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.tabPageAutoType.SuspendLayout();
            this.tabAutoType.SuspendLayout();
            this.tabAutoTypeWindow.SuspendLayout();
            this.tabAutoTypeRDP.SuspendLayout();
            this.tabPageSharing.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxNotes
            // 
            this.textBoxNotes.Location = new System.Drawing.Point(134, 167);
            this.textBoxNotes.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxNotes.MaxLength = 255;
            this.textBoxNotes.Multiline = true;
            this.textBoxNotes.Name = "textBoxNotes";
            this.textBoxNotes.Size = new System.Drawing.Size(301, 118);
            this.textBoxNotes.TabIndex = 8;
            // 
            // labelNotes
            // 
            this.labelNotes.AutoSize = true;
            this.labelNotes.Location = new System.Drawing.Point(14, 167);
            this.labelNotes.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelNotes.Name = "labelNotes";
            this.labelNotes.Size = new System.Drawing.Size(38, 13);
            this.labelNotes.TabIndex = 15;
            this.labelNotes.Text = "Notes:";
            // 
            // textBoxTitle
            // 
            this.textBoxTitle.Location = new System.Drawing.Point(134, 15);
            this.textBoxTitle.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxTitle.MaxLength = 50;
            this.textBoxTitle.Name = "textBoxTitle";
            this.textBoxTitle.Size = new System.Drawing.Size(301, 20);
            this.textBoxTitle.TabIndex = 2;
            this.textBoxTitle.TextChanged += new System.EventHandler(this.TextBoxTitle_TextChanged);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(14, 18);
            this.labelTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(30, 13);
            this.labelTitle.TabIndex = 13;
            this.labelTitle.Text = "Title:";
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(348, 400);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(120, 30);
            this.buttonCancel.TabIndex = 24;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(222, 400);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(120, 30);
            this.buttonSave.TabIndex = 23;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // errorProviderTitle
            // 
            this.errorProviderTitle.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderTitle.ContainerControl = this;
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tabPageGeneral);
            this.tabMain.Controls.Add(this.tabPageAutoType);
            this.tabMain.Controls.Add(this.tabPageSharing);
            this.tabMain.Location = new System.Drawing.Point(12, 41);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(460, 353);
            this.tabMain.TabIndex = 1;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.labelPasswordStrength);
            this.tabPageGeneral.Controls.Add(this.progressBarPasswordStrength);
            this.tabPageGeneral.Controls.Add(this.buttonShowPassword);
            this.tabPageGeneral.Controls.Add(this.buttonGeneratePassword);
            this.tabPageGeneral.Controls.Add(this.labelRepeat);
            this.tabPageGeneral.Controls.Add(this.textBoxRepeat);
            this.tabPageGeneral.Controls.Add(this.labelPassword);
            this.tabPageGeneral.Controls.Add(this.textBoxPassword);
            this.tabPageGeneral.Controls.Add(this.labelUsername);
            this.tabPageGeneral.Controls.Add(this.textBoxUsername);
            this.tabPageGeneral.Controls.Add(this.labelNotes);
            this.tabPageGeneral.Controls.Add(this.textBoxNotes);
            this.tabPageGeneral.Controls.Add(this.labelTitle);
            this.tabPageGeneral.Controls.Add(this.textBoxTitle);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(452, 312);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // labelPasswordStrength
            // 
            this.labelPasswordStrength.AutoSize = true;
            this.labelPasswordStrength.Location = new System.Drawing.Point(318, 135);
            this.labelPasswordStrength.Name = "labelPasswordStrength";
            this.labelPasswordStrength.Size = new System.Drawing.Size(36, 13);
            this.labelPasswordStrength.TabIndex = 27;
            this.labelPasswordStrength.Text = "Weak";
            // 
            // progressBarPasswordStrength
            // 
            this.progressBarPasswordStrength.Location = new System.Drawing.Point(134, 136);
            this.progressBarPasswordStrength.Maximum = 4;
            this.progressBarPasswordStrength.Name = "progressBarPasswordStrength";
            this.progressBarPasswordStrength.ProgressBarBrush = null;
            this.progressBarPasswordStrength.Size = new System.Drawing.Size(181, 10);
            this.progressBarPasswordStrength.Step = 1;
            this.progressBarPasswordStrength.TabIndex = 26;
            // 
            // buttonShowPassword
            // 
            this.buttonShowPassword.Location = new System.Drawing.Point(405, 80);
            this.buttonShowPassword.Name = "buttonShowPassword";
            this.buttonShowPassword.Size = new System.Drawing.Size(30, 22);
            this.buttonShowPassword.TabIndex = 5;
            this.buttonShowPassword.UseVisualStyleBackColor = true;
            this.buttonShowPassword.Click += new System.EventHandler(this.ButtonShowPassword_Click);
            // 
            // buttonGeneratePassword
            // 
            this.buttonGeneratePassword.Location = new System.Drawing.Point(405, 108);
            this.buttonGeneratePassword.Name = "buttonGeneratePassword";
            this.buttonGeneratePassword.Size = new System.Drawing.Size(30, 22);
            this.buttonGeneratePassword.TabIndex = 7;
            this.buttonGeneratePassword.UseVisualStyleBackColor = true;
            this.buttonGeneratePassword.Click += new System.EventHandler(this.ButtonGeneratePassword_Click);
            // 
            // labelRepeat
            // 
            this.labelRepeat.AutoSize = true;
            this.labelRepeat.Location = new System.Drawing.Point(14, 112);
            this.labelRepeat.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelRepeat.Name = "labelRepeat";
            this.labelRepeat.Size = new System.Drawing.Size(45, 13);
            this.labelRepeat.TabIndex = 21;
            this.labelRepeat.Text = "Repeat:";
            // 
            // textBoxRepeat
            // 
            this.textBoxRepeat.Location = new System.Drawing.Point(134, 109);
            this.textBoxRepeat.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxRepeat.MaxLength = 50;
            this.textBoxRepeat.Name = "textBoxRepeat";
            this.textBoxRepeat.Size = new System.Drawing.Size(266, 20);
            this.textBoxRepeat.TabIndex = 6;
            this.textBoxRepeat.UseSystemPasswordChar = true;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(14, 84);
            this.labelPassword.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 19;
            this.labelPassword.Text = "Password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(134, 81);
            this.textBoxPassword.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxPassword.MaxLength = 50;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(266, 20);
            this.textBoxPassword.TabIndex = 4;
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // labelUsername
            // 
            this.labelUsername.AutoSize = true;
            this.labelUsername.Location = new System.Drawing.Point(14, 55);
            this.labelUsername.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(58, 13);
            this.labelUsername.TabIndex = 17;
            this.labelUsername.Text = "Username:";
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Location = new System.Drawing.Point(134, 52);
            this.textBoxUsername.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxUsername.MaxLength = 50;
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(301, 20);
            this.textBoxUsername.TabIndex = 3;
            // 
            // tabPageAutoType
            // 
            this.tabPageAutoType.Controls.Add(this.radioButtonAutoTypeRDP);
            this.tabPageAutoType.Controls.Add(this.radioButtonAutoTypeWindow);
            this.tabPageAutoType.Controls.Add(this.tabAutoType);
            this.tabPageAutoType.Controls.Add(this.checkBoxAutoTypeEnabled);
            this.tabPageAutoType.Location = new System.Drawing.Point(4, 22);
            this.tabPageAutoType.Name = "tabPageAutoType";
            this.tabPageAutoType.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageAutoType.Size = new System.Drawing.Size(452, 327);
            this.tabPageAutoType.TabIndex = 1;
            this.tabPageAutoType.Text = "Auto-Type";
            this.tabPageAutoType.UseVisualStyleBackColor = true;
            // 
            // radioButtonAutoTypeRDP
            // 
            this.radioButtonAutoTypeRDP.AutoSize = true;
            this.radioButtonAutoTypeRDP.Location = new System.Drawing.Point(179, 48);
            this.radioButtonAutoTypeRDP.Name = "radioButtonAutoTypeRDP";
            this.radioButtonAutoTypeRDP.Size = new System.Drawing.Size(103, 17);
            this.radioButtonAutoTypeRDP.TabIndex = 12;
            this.radioButtonAutoTypeRDP.TabStop = true;
            this.radioButtonAutoTypeRDP.Text = "Remote desktop";
            this.radioButtonAutoTypeRDP.UseVisualStyleBackColor = true;
            this.radioButtonAutoTypeRDP.CheckedChanged += new System.EventHandler(this.RadioButtonAutoTypeRDP_CheckedChanged);
            // 
            // radioButtonAutoTypeWindow
            // 
            this.radioButtonAutoTypeWindow.AutoSize = true;
            this.radioButtonAutoTypeWindow.Location = new System.Drawing.Point(35, 47);
            this.radioButtonAutoTypeWindow.Name = "radioButtonAutoTypeWindow";
            this.radioButtonAutoTypeWindow.Size = new System.Drawing.Size(64, 17);
            this.radioButtonAutoTypeWindow.TabIndex = 11;
            this.radioButtonAutoTypeWindow.TabStop = true;
            this.radioButtonAutoTypeWindow.Text = "Window";
            this.radioButtonAutoTypeWindow.UseVisualStyleBackColor = true;
            this.radioButtonAutoTypeWindow.CheckedChanged += new System.EventHandler(this.RadioButtonAutoTypeWindow_CheckedChanged);
            // 
            // tabAutoType
            // 
            this.tabAutoType.Controls.Add(this.tabAutoTypeWindow);
            this.tabAutoType.Controls.Add(this.tabAutoTypeRDP);
            this.tabAutoType.Location = new System.Drawing.Point(18, 66);
            this.tabAutoType.Name = "tabAutoType";
            this.tabAutoType.SelectedIndex = 0;
            this.tabAutoType.Size = new System.Drawing.Size(413, 243);
            this.tabAutoType.TabIndex = 10;
            // 
            // tabAutoTypeWindow
            // 
            this.tabAutoTypeWindow.Controls.Add(this.checkBoxAutoTypeKeypress);
            this.tabAutoTypeWindow.Controls.Add(this.linkSequenceBuilder);
            this.tabAutoTypeWindow.Controls.Add(this.labelTargetWindowLoading);
            this.tabAutoTypeWindow.Controls.Add(this.comboBoxAutoTypeSequence);
            this.tabAutoTypeWindow.Controls.Add(this.labelSimulatedKeypressHelp);
            this.tabAutoTypeWindow.Controls.Add(this.labelAutoTypeSequence);
            this.tabAutoTypeWindow.Controls.Add(this.comboBoxAutoTypeWindow);
            this.tabAutoTypeWindow.Controls.Add(this.labelTargetWindow);
            this.tabAutoTypeWindow.Controls.Add(this.labelTargetWindowHelp);
            this.tabAutoTypeWindow.Location = new System.Drawing.Point(0, 18);
            this.tabAutoTypeWindow.Name = "tabAutoTypeWindow";
            this.tabAutoTypeWindow.Padding = new System.Windows.Forms.Padding(3);
            this.tabAutoTypeWindow.Size = new System.Drawing.Size(413, 225);
            this.tabAutoTypeWindow.TabIndex = 0;
            this.tabAutoTypeWindow.Text = "Window";
            this.tabAutoTypeWindow.UseVisualStyleBackColor = true;
            // 
            // checkBoxAutoTypeKeypress
            // 
            this.checkBoxAutoTypeKeypress.AutoSize = true;
            this.checkBoxAutoTypeKeypress.Location = new System.Drawing.Point(20, 150);
            this.checkBoxAutoTypeKeypress.Name = "checkBoxAutoTypeKeypress";
            this.checkBoxAutoTypeKeypress.Size = new System.Drawing.Size(137, 17);
            this.checkBoxAutoTypeKeypress.TabIndex = 14;
            this.checkBoxAutoTypeKeypress.Text = "Use simulated keypress";
            this.checkBoxAutoTypeKeypress.UseVisualStyleBackColor = true;
            // 
            // linkSequenceBuilder
            // 
            this.linkSequenceBuilder.AutoSize = true;
            this.linkSequenceBuilder.Location = new System.Drawing.Point(184, 139);
            this.linkSequenceBuilder.MinimumSize = new System.Drawing.Size(200, 0);
            this.linkSequenceBuilder.Name = "linkSequenceBuilder";
            this.linkSequenceBuilder.Size = new System.Drawing.Size(200, 13);
            this.linkSequenceBuilder.TabIndex = 13;
            this.linkSequenceBuilder.TabStop = true;
            this.linkSequenceBuilder.Text = "Edit / Help";
            this.linkSequenceBuilder.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.linkSequenceBuilder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkSequenceBuilder_LinkClicked);
            // 
            // labelTargetWindowLoading
            // 
            this.labelTargetWindowLoading.AutoSize = true;
            this.labelTargetWindowLoading.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.labelTargetWindowLoading.Location = new System.Drawing.Point(184, 21);
            this.labelTargetWindowLoading.MaximumSize = new System.Drawing.Size(200, 13);
            this.labelTargetWindowLoading.MinimumSize = new System.Drawing.Size(200, 13);
            this.labelTargetWindowLoading.Name = "labelTargetWindowLoading";
            this.labelTargetWindowLoading.Size = new System.Drawing.Size(200, 13);
            this.labelTargetWindowLoading.TabIndex = 15;
            this.labelTargetWindowLoading.Text = "Loading ...";
            this.labelTargetWindowLoading.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboBoxAutoTypeSequence
            // 
            this.comboBoxAutoTypeSequence.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.comboBoxAutoTypeSequence.FormattingEnabled = true;
            this.comboBoxAutoTypeSequence.Location = new System.Drawing.Point(15, 114);
            this.comboBoxAutoTypeSequence.MaxLength = 255;
            this.comboBoxAutoTypeSequence.Name = "comboBoxAutoTypeSequence";
            this.comboBoxAutoTypeSequence.Placeholder = null;
            this.comboBoxAutoTypeSequence.Size = new System.Drawing.Size(369, 21);
            this.comboBoxAutoTypeSequence.TabIndex = 12;
            // 
            // labelSimulatedKeypressHelp
            // 
            this.labelSimulatedKeypressHelp.AutoSize = true;
            this.labelSimulatedKeypressHelp.ForeColor = System.Drawing.Color.Gray;
            this.labelSimulatedKeypressHelp.Location = new System.Drawing.Point(18, 173);
            this.labelSimulatedKeypressHelp.MaximumSize = new System.Drawing.Size(364, 30);
            this.labelSimulatedKeypressHelp.MinimumSize = new System.Drawing.Size(364, 30);
            this.labelSimulatedKeypressHelp.Name = "labelSimulatedKeypressHelp";
            this.labelSimulatedKeypressHelp.Size = new System.Drawing.Size(364, 30);
            this.labelSimulatedKeypressHelp.TabIndex = 14;
            this.labelSimulatedKeypressHelp.Text = "Simulated keypress help";
            // 
            // labelAutoTypeSequence
            // 
            this.labelAutoTypeSequence.AutoSize = true;
            this.labelAutoTypeSequence.Location = new System.Drawing.Point(15, 95);
            this.labelAutoTypeSequence.Name = "labelAutoTypeSequence";
            this.labelAutoTypeSequence.Size = new System.Drawing.Size(105, 13);
            this.labelAutoTypeSequence.TabIndex = 3;
            this.labelAutoTypeSequence.Text = "Auto-type sequence:";
            // 
            // comboBoxAutoTypeWindow
            // 
            this.comboBoxAutoTypeWindow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
            this.comboBoxAutoTypeWindow.FormattingEnabled = true;
            this.comboBoxAutoTypeWindow.Location = new System.Drawing.Point(15, 37);
            this.comboBoxAutoTypeWindow.MaxLength = 255;
            this.comboBoxAutoTypeWindow.Name = "comboBoxAutoTypeWindow";
            this.comboBoxAutoTypeWindow.Placeholder = null;
            this.comboBoxAutoTypeWindow.Size = new System.Drawing.Size(369, 21);
            this.comboBoxAutoTypeWindow.TabIndex = 11;
            // 
            // labelTargetWindow
            // 
            this.labelTargetWindow.AutoSize = true;
            this.labelTargetWindow.Location = new System.Drawing.Point(15, 18);
            this.labelTargetWindow.Name = "labelTargetWindow";
            this.labelTargetWindow.Size = new System.Drawing.Size(80, 13);
            this.labelTargetWindow.TabIndex = 2;
            this.labelTargetWindow.Text = "Target window:";
            // 
            // labelTargetWindowHelp
            // 
            this.labelTargetWindowHelp.AutoSize = true;
            this.labelTargetWindowHelp.ForeColor = System.Drawing.Color.Gray;
            this.labelTargetWindowHelp.Location = new System.Drawing.Point(18, 61);
            this.labelTargetWindowHelp.MaximumSize = new System.Drawing.Size(364, 30);
            this.labelTargetWindowHelp.MinimumSize = new System.Drawing.Size(364, 30);
            this.labelTargetWindowHelp.Name = "labelTargetWindowHelp";
            this.labelTargetWindowHelp.Size = new System.Drawing.Size(364, 30);
            this.labelTargetWindowHelp.TabIndex = 13;
            this.labelTargetWindowHelp.Text = "Target window help";
            // 
            // tabAutoTypeRDP
            // 
            this.tabAutoTypeRDP.Controls.Add(this.checkBoxRdpWindowsCredentials);
            this.tabAutoTypeRDP.Controls.Add(this.checkBoxRdpPasswordOnly);
            this.tabAutoTypeRDP.Controls.Add(this.labelRdpPasswordOnlyHelp);
            this.tabAutoTypeRDP.Controls.Add(this.labelRdpHostLoading);
            this.tabAutoTypeRDP.Controls.Add(this.comboBoxAutoTypeRdpHost);
            this.tabAutoTypeRDP.Controls.Add(this.labelRdpHost);
            this.tabAutoTypeRDP.Location = new System.Drawing.Point(0, 18);
            this.tabAutoTypeRDP.Name = "tabAutoTypeRDP";
            this.tabAutoTypeRDP.Padding = new System.Windows.Forms.Padding(3);
            this.tabAutoTypeRDP.Size = new System.Drawing.Size(413, 225);
            this.tabAutoTypeRDP.TabIndex = 1;
            this.tabAutoTypeRDP.Text = "Remote desktop";
            this.tabAutoTypeRDP.UseVisualStyleBackColor = true;
            // 
            // checkBoxRdpWindowsCredentials
            // 
            this.checkBoxRdpWindowsCredentials.AutoSize = true;
            this.checkBoxRdpWindowsCredentials.Location = new System.Drawing.Point(20, 73);
            this.checkBoxRdpWindowsCredentials.Name = "checkBoxRdpWindowsCredentials";
            this.checkBoxRdpWindowsCredentials.Size = new System.Drawing.Size(146, 17);
            this.checkBoxRdpWindowsCredentials.TabIndex = 16;
            this.checkBoxRdpWindowsCredentials.Text = "Use Windows credentials";
            this.checkBoxRdpWindowsCredentials.UseVisualStyleBackColor = true;
            // 
            // checkBoxRdpPasswordOnly
            // 
            this.checkBoxRdpPasswordOnly.AutoSize = true;
            this.checkBoxRdpPasswordOnly.Location = new System.Drawing.Point(20, 103);
            this.checkBoxRdpPasswordOnly.Name = "checkBoxRdpPasswordOnly";
            this.checkBoxRdpPasswordOnly.Size = new System.Drawing.Size(141, 17);
            this.checkBoxRdpPasswordOnly.TabIndex = 17;
            this.checkBoxRdpPasswordOnly.Text = "Auto-type password only";
            this.checkBoxRdpPasswordOnly.UseVisualStyleBackColor = true;
            // 
            // labelRdpPasswordOnlyHelp
            // 
            this.labelRdpPasswordOnlyHelp.AutoSize = true;
            this.labelRdpPasswordOnlyHelp.ForeColor = System.Drawing.Color.Gray;
            this.labelRdpPasswordOnlyHelp.Location = new System.Drawing.Point(18, 126);
            this.labelRdpPasswordOnlyHelp.MaximumSize = new System.Drawing.Size(364, 50);
            this.labelRdpPasswordOnlyHelp.MinimumSize = new System.Drawing.Size(364, 50);
            this.labelRdpPasswordOnlyHelp.Name = "labelRdpPasswordOnlyHelp";
            this.labelRdpPasswordOnlyHelp.Size = new System.Drawing.Size(364, 50);
            this.labelRdpPasswordOnlyHelp.TabIndex = 21;
            this.labelRdpPasswordOnlyHelp.Text = "Password only help";
            // 
            // labelRdpHostLoading
            // 
            this.labelRdpHostLoading.AutoSize = true;
            this.labelRdpHostLoading.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.labelRdpHostLoading.Location = new System.Drawing.Point(184, 21);
            this.labelRdpHostLoading.MaximumSize = new System.Drawing.Size(200, 13);
            this.labelRdpHostLoading.MinimumSize = new System.Drawing.Size(200, 13);
            this.labelRdpHostLoading.Name = "labelRdpHostLoading";
            this.labelRdpHostLoading.Size = new System.Drawing.Size(200, 13);
            this.labelRdpHostLoading.TabIndex = 19;
            this.labelRdpHostLoading.Text = "Loading ...";
            this.labelRdpHostLoading.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboBoxAutoTypeRdpHost
            // 
            this.comboBoxAutoTypeRdpHost.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
            this.comboBoxAutoTypeRdpHost.FormattingEnabled = true;
            this.comboBoxAutoTypeRdpHost.Location = new System.Drawing.Point(15, 37);
            this.comboBoxAutoTypeRdpHost.MaxLength = 255;
            this.comboBoxAutoTypeRdpHost.Name = "comboBoxAutoTypeRdpHost";
            this.comboBoxAutoTypeRdpHost.Placeholder = null;
            this.comboBoxAutoTypeRdpHost.Size = new System.Drawing.Size(369, 21);
            this.comboBoxAutoTypeRdpHost.TabIndex = 15;
            // 
            // labelRdpHost
            // 
            this.labelRdpHost.AutoSize = true;
            this.labelRdpHost.Location = new System.Drawing.Point(15, 18);
            this.labelRdpHost.Name = "labelRdpHost";
            this.labelRdpHost.Size = new System.Drawing.Size(97, 13);
            this.labelRdpHost.TabIndex = 16;
            this.labelRdpHost.Text = "Host or IP address:";
            // 
            // checkBoxAutoTypeEnabled
            // 
            this.checkBoxAutoTypeEnabled.AutoSize = true;
            this.checkBoxAutoTypeEnabled.Location = new System.Drawing.Point(18, 21);
            this.checkBoxAutoTypeEnabled.Name = "checkBoxAutoTypeEnabled";
            this.checkBoxAutoTypeEnabled.Size = new System.Drawing.Size(106, 17);
            this.checkBoxAutoTypeEnabled.TabIndex = 9;
            this.checkBoxAutoTypeEnabled.Text = "Enable auto-type";
            this.checkBoxAutoTypeEnabled.UseVisualStyleBackColor = true;
            // 
            // tabPageSharing
            // 
            this.tabPageSharing.Controls.Add(this.checkBoxAllowClipboard);
            this.tabPageSharing.Controls.Add(this.buttonUserRemove);
            this.tabPageSharing.Controls.Add(this.buttonUserAdd);
            this.tabPageSharing.Controls.Add(this.comboBoxUsers);
            this.tabPageSharing.Controls.Add(this.labelSharingTitle);
            this.tabPageSharing.Controls.Add(this.listViewSharing);
            this.tabPageSharing.Location = new System.Drawing.Point(4, 22);
            this.tabPageSharing.Name = "tabPageSharing";
            this.tabPageSharing.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSharing.Size = new System.Drawing.Size(452, 312);
            this.tabPageSharing.TabIndex = 2;
            this.tabPageSharing.Text = "Sharing";
            this.tabPageSharing.UseVisualStyleBackColor = true;
            // 
            // checkBoxAllowClipboard
            // 
            this.checkBoxAllowClipboard.AutoSize = true;
            this.checkBoxAllowClipboard.Location = new System.Drawing.Point(17, 277);
            this.checkBoxAllowClipboard.Name = "checkBoxAllowClipboard";
            this.checkBoxAllowClipboard.Size = new System.Drawing.Size(249, 17);
            this.checkBoxAllowClipboard.TabIndex = 22;
            this.checkBoxAllowClipboard.Text = "Allow users to copy the password into clipboard";
            this.checkBoxAllowClipboard.UseVisualStyleBackColor = true;
            // 
            // buttonUserRemove
            // 
            this.buttonUserRemove.Enabled = false;
            this.buttonUserRemove.Location = new System.Drawing.Point(16, 245);
            this.buttonUserRemove.Name = "buttonUserRemove";
            this.buttonUserRemove.Size = new System.Drawing.Size(83, 23);
            this.buttonUserRemove.TabIndex = 19;
            this.buttonUserRemove.Text = "Remove";
            this.buttonUserRemove.UseVisualStyleBackColor = true;
            this.buttonUserRemove.Click += new System.EventHandler(this.ButtonUserRemove_Click);
            // 
            // buttonUserAdd
            // 
            this.buttonUserAdd.Enabled = false;
            this.buttonUserAdd.Location = new System.Drawing.Point(352, 244);
            this.buttonUserAdd.Name = "buttonUserAdd";
            this.buttonUserAdd.Size = new System.Drawing.Size(83, 23);
            this.buttonUserAdd.TabIndex = 21;
            this.buttonUserAdd.Text = "Add";
            this.buttonUserAdd.UseVisualStyleBackColor = true;
            this.buttonUserAdd.Click += new System.EventHandler(this.ButtonUserAdd_Click);
            // 
            // comboBoxUsers
            // 
            this.comboBoxUsers.FormattingEnabled = true;
            this.comboBoxUsers.Location = new System.Drawing.Point(104, 245);
            this.comboBoxUsers.Name = "comboBoxUsers";
            this.comboBoxUsers.Size = new System.Drawing.Size(242, 21);
            this.comboBoxUsers.TabIndex = 20;
            this.comboBoxUsers.TextChanged += new System.EventHandler(this.ComboBoxUsers_TextChanged);
            // 
            // labelSharingTitle
            // 
            this.labelSharingTitle.AutoSize = true;
            this.labelSharingTitle.Location = new System.Drawing.Point(14, 16);
            this.labelSharingTitle.Name = "labelSharingTitle";
            this.labelSharingTitle.Size = new System.Drawing.Size(84, 13);
            this.labelSharingTitle.TabIndex = 8;
            this.labelSharingTitle.Text = "Shared to users:";
            // 
            // listViewSharing
            // 
            this.listViewSharing.HideSelection = false;
            this.listViewSharing.Location = new System.Drawing.Point(17, 37);
            this.listViewSharing.Name = "listViewSharing";
            this.listViewSharing.Size = new System.Drawing.Size(418, 201);
            this.listViewSharing.TabIndex = 18;
            this.listViewSharing.UseCompatibleStateImageBehavior = false;
            this.listViewSharing.View = System.Windows.Forms.View.Details;
            // 
            // labelFormTitle
            // 
            this.labelFormTitle.AutoSize = true;
            this.labelFormTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelFormTitle.Location = new System.Drawing.Point(12, 9);
            this.labelFormTitle.Name = "labelFormTitle";
            this.labelFormTitle.Size = new System.Drawing.Size(42, 18);
            this.labelFormTitle.TabIndex = 19;
            this.labelFormTitle.Text = "Entry";
            // 
            // EntryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(482, 453);
            this.Controls.Add(this.labelFormTitle);
            this.Controls.Add(this.tabMain);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "EntryForm";
            this.Text = "EntryForm";
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderTitle)).EndInit();
            this.tabMain.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.tabPageAutoType.ResumeLayout(false);
            this.tabPageAutoType.PerformLayout();
            this.tabAutoType.ResumeLayout(false);
            this.tabAutoTypeWindow.ResumeLayout(false);
            this.tabAutoTypeWindow.PerformLayout();
            this.tabAutoTypeRDP.ResumeLayout(false);
            this.tabAutoTypeRDP.PerformLayout();
            this.tabPageSharing.ResumeLayout(false);
            this.tabPageSharing.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TextBox textBoxNotes;
        private System.Windows.Forms.Label labelNotes;
        private System.Windows.Forms.TextBox textBoxTitle;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.ErrorProvider errorProviderTitle;
        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tabPageGeneral;
        private System.Windows.Forms.TabPage tabPageAutoType;
        private System.Windows.Forms.Label labelFormTitle;
        private System.Windows.Forms.Label labelUsername;
        private System.Windows.Forms.TextBox textBoxUsername;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label labelRepeat;
        private System.Windows.Forms.TextBox textBoxRepeat;
        private System.Windows.Forms.CheckBox checkBoxAutoTypeEnabled;
        private System.Windows.Forms.Label labelAutoTypeSequence;
        private System.Windows.Forms.Label labelTargetWindow;
        private Forms.Controls.ComboBoxWithPlaceholder comboBoxAutoTypeWindow;
        private System.Windows.Forms.CheckBox checkBoxAutoTypeKeypress;
        private System.Windows.Forms.Button buttonShowPassword;
        private System.Windows.Forms.Button buttonGeneratePassword;
        private Forms.Controls.ProgressBarWithBrush progressBarPasswordStrength;
        private System.Windows.Forms.Label labelPasswordStrength;
        private System.Windows.Forms.Label labelTargetWindowHelp;
        private Forms.Controls.ComboBoxWithPlaceholder comboBoxAutoTypeSequence;
        private System.Windows.Forms.Label labelSimulatedKeypressHelp;
        private System.Windows.Forms.LinkLabel linkSequenceBuilder;
        private System.Windows.Forms.TabPage tabPageSharing;
        private System.Windows.Forms.Button buttonUserRemove;
        private System.Windows.Forms.Button buttonUserAdd;
        private System.Windows.Forms.ComboBox comboBoxUsers;
        private System.Windows.Forms.Label labelSharingTitle;
        private System.Windows.Forms.ListView listViewSharing;
        private System.Windows.Forms.CheckBox checkBoxAllowClipboard;
        private System.Windows.Forms.Label labelTargetWindowLoading;
        private Forms.Controls.BorderlessTabControl tabAutoType;
        private System.Windows.Forms.TabPage tabAutoTypeWindow;
        private System.Windows.Forms.TabPage tabAutoTypeRDP;
        private System.Windows.Forms.CheckBox checkBoxRdpPasswordOnly;
        private System.Windows.Forms.Label labelRdpPasswordOnlyHelp;
        private System.Windows.Forms.Label labelRdpHostLoading;
        private Forms.Controls.ComboBoxWithPlaceholder comboBoxAutoTypeRdpHost;
        private System.Windows.Forms.Label labelRdpHost;
        private System.Windows.Forms.CheckBox checkBoxRdpWindowsCredentials;
        private System.Windows.Forms.RadioButton radioButtonAutoTypeRDP;
        private System.Windows.Forms.RadioButton radioButtonAutoTypeWindow;
    }
}
