namespace ALVARIO.PasswordManager.Shared
{
    partial class GroupForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.errorProviderName = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.labelNotes = new System.Windows.Forms.Label();
            this.textBoxNotes = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.tabPageSharing = new System.Windows.Forms.TabPage();
            this.buttonUserRemove = new System.Windows.Forms.Button();
            this.buttonUserAdd = new System.Windows.Forms.Button();
            this.comboBoxUsers = new System.Windows.Forms.ComboBox();
            this.labelSharingTitle = new System.Windows.Forms.Label();
            this.listViewSharing = new System.Windows.Forms.ListView();
            this.labelFormTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderName)).BeginInit();
            this.tabMain.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.tabPageSharing.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(348, 247);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(120, 30);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(222, 247);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(120, 30);
            this.buttonSave.TabIndex = 8;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // errorProviderName
            // 
            this.errorProviderName.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderName.ContainerControl = this;
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tabPageGeneral);
            this.tabMain.Controls.Add(this.tabPageSharing);
            this.tabMain.Location = new System.Drawing.Point(12, 42);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(460, 197);
            this.tabMain.TabIndex = 1;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.labelNotes);
            this.tabPageGeneral.Controls.Add(this.textBoxNotes);
            this.tabPageGeneral.Controls.Add(this.labelName);
            this.tabPageGeneral.Controls.Add(this.textBoxName);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(452, 171);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // labelNotes
            // 
            this.labelNotes.AutoSize = true;
            this.labelNotes.Location = new System.Drawing.Point(17, 56);
            this.labelNotes.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelNotes.Name = "labelNotes";
            this.labelNotes.Size = new System.Drawing.Size(38, 13);
            this.labelNotes.TabIndex = 19;
            this.labelNotes.Text = "Notes:";
            // 
            // textBoxNotes
            // 
            this.textBoxNotes.Location = new System.Drawing.Point(133, 56);
            this.textBoxNotes.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxNotes.MaxLength = 255;
            this.textBoxNotes.Multiline = true;
            this.textBoxNotes.Name = "textBoxNotes";
            this.textBoxNotes.Size = new System.Drawing.Size(301, 98);
            this.textBoxNotes.TabIndex = 3;
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(17, 18);
            this.labelName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(80, 13);
            this.labelName.TabIndex = 18;
            this.labelName.Text = "Name of group:";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(133, 15);
            this.textBoxName.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxName.MaxLength = 50;
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(301, 20);
            this.textBoxName.TabIndex = 2;
            this.textBoxName.TextChanged += new System.EventHandler(this.TextBoxTitle_TextChanged);
            // 
            // tabPageSharing
            // 
            this.tabPageSharing.Controls.Add(this.buttonUserRemove);
            this.tabPageSharing.Controls.Add(this.buttonUserAdd);
            this.tabPageSharing.Controls.Add(this.comboBoxUsers);
            this.tabPageSharing.Controls.Add(this.labelSharingTitle);
            this.tabPageSharing.Controls.Add(this.listViewSharing);
            this.tabPageSharing.Location = new System.Drawing.Point(4, 22);
            this.tabPageSharing.Name = "tabPageSharing";
            this.tabPageSharing.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSharing.Size = new System.Drawing.Size(452, 171);
            this.tabPageSharing.TabIndex = 1;
            this.tabPageSharing.Text = "Sharing";
            this.tabPageSharing.UseVisualStyleBackColor = true;
            // 
            // buttonUserRemove
            // 
            this.buttonUserRemove.Enabled = false;
            this.buttonUserRemove.Location = new System.Drawing.Point(14, 128);
            this.buttonUserRemove.Name = "buttonUserRemove";
            this.buttonUserRemove.Size = new System.Drawing.Size(83, 23);
            this.buttonUserRemove.TabIndex = 5;
            this.buttonUserRemove.Text = "Remove";
            this.buttonUserRemove.UseVisualStyleBackColor = true;
            this.buttonUserRemove.Click += new System.EventHandler(this.ButtonUserRemove_Click);
            // 
            // buttonUserAdd
            // 
            this.buttonUserAdd.Enabled = false;
            this.buttonUserAdd.Location = new System.Drawing.Point(350, 127);
            this.buttonUserAdd.Name = "buttonUserAdd";
            this.buttonUserAdd.Size = new System.Drawing.Size(83, 23);
            this.buttonUserAdd.TabIndex = 7;
            this.buttonUserAdd.Text = "Add";
            this.buttonUserAdd.UseVisualStyleBackColor = true;
            this.buttonUserAdd.Click += new System.EventHandler(this.ButtonUserAdd_Click);
            // 
            // comboBoxUsers
            // 
            this.comboBoxUsers.FormattingEnabled = true;
            this.comboBoxUsers.Location = new System.Drawing.Point(102, 128);
            this.comboBoxUsers.Name = "comboBoxUsers";
            this.comboBoxUsers.Size = new System.Drawing.Size(242, 21);
            this.comboBoxUsers.TabIndex = 6;
            this.comboBoxUsers.TextChanged += new System.EventHandler(this.ComboBoxUsers_TextChanged);
            // 
            // labelSharingTitle
            // 
            this.labelSharingTitle.AutoSize = true;
            this.labelSharingTitle.Location = new System.Drawing.Point(12, 13);
            this.labelSharingTitle.Name = "labelSharingTitle";
            this.labelSharingTitle.Size = new System.Drawing.Size(84, 13);
            this.labelSharingTitle.TabIndex = 1;
            this.labelSharingTitle.Text = "Shared to users:";
            // 
            // listViewSharing
            // 
            this.listViewSharing.HideSelection = false;
            this.listViewSharing.Location = new System.Drawing.Point(15, 34);
            this.listViewSharing.Name = "listViewSharing";
            this.listViewSharing.Size = new System.Drawing.Size(418, 87);
            this.listViewSharing.TabIndex = 4;
            this.listViewSharing.UseCompatibleStateImageBehavior = false;
            this.listViewSharing.View = System.Windows.Forms.View.Details;
            // 
            // labelFormTitle
            // 
            this.labelFormTitle.AutoSize = true;
            this.labelFormTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelFormTitle.Location = new System.Drawing.Point(13, 13);
            this.labelFormTitle.Name = "labelFormTitle";
            this.labelFormTitle.Size = new System.Drawing.Size(50, 18);
            this.labelFormTitle.TabIndex = 18;
            this.labelFormTitle.Text = "Group";
            // 
            // GroupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(483, 294);
            this.Controls.Add(this.labelFormTitle);
            this.Controls.Add(this.tabMain);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "GroupForm";
            this.Text = "GroupForm";
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderName)).EndInit();
            this.tabMain.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.tabPageSharing.ResumeLayout(false);
            this.tabPageSharing.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.ErrorProvider errorProviderName;
        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tabPageGeneral;
        private System.Windows.Forms.Label labelFormTitle;
        private System.Windows.Forms.Label labelNotes;
        private System.Windows.Forms.TextBox textBoxNotes;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.TabPage tabPageSharing;
        private System.Windows.Forms.Label labelSharingTitle;
        private System.Windows.Forms.ListView listViewSharing;
        private System.Windows.Forms.Button buttonUserRemove;
        private System.Windows.Forms.Button buttonUserAdd;
        private System.Windows.Forms.ComboBox comboBoxUsers;
    }
}
