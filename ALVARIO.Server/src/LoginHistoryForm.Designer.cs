namespace ALVARIO.Server
{
  partial class LoginHistoryForm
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
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.panelStatus = new System.Windows.Forms.Panel();
      this.comboBoxStatus = new System.Windows.Forms.ComboBox();
      this.labelStatus = new System.Windows.Forms.Label();
      this.panelType = new System.Windows.Forms.Panel();
      this.comboBoxType = new System.Windows.Forms.ComboBox();
      this.labelType = new System.Windows.Forms.Label();
      this.panelIdentifier = new System.Windows.Forms.Panel();
      this.textBoxIdentifier = new System.Windows.Forms.TextBox();
      this.labelIdentifier = new System.Windows.Forms.Label();
      this.panelHost = new System.Windows.Forms.Panel();
      this.textBoxHost = new System.Windows.Forms.TextBox();
      this.labelHost = new System.Windows.Forms.Label();
      this.panelUser = new System.Windows.Forms.Panel();
      this.textBoxUser = new System.Windows.Forms.TextBox();
      this.labelUser = new System.Windows.Forms.Label();
      this.panelDomain = new System.Windows.Forms.Panel();
      this.textBoxDomain = new System.Windows.Forms.TextBox();
      this.labelDomain = new System.Windows.Forms.Label();
      this.panelTimeRange = new System.Windows.Forms.Panel();
      this.labelTimeRange = new System.Windows.Forms.Label();
      this.comboBoxTimeRange = new System.Windows.Forms.ComboBox();
      this.dataGridView1 = new System.Windows.Forms.DataGridView();
      this.ColumnStamp = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ColumnDomain = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ColumnUser = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ColumnHost = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ColumnIdentififier = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ColumnType = new System.Windows.Forms.DataGridViewImageColumn();
      this.ColumnStatus = new System.Windows.Forms.DataGridViewImageColumn();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.panelStatus.SuspendLayout();
      this.panelType.SuspendLayout();
      this.panelIdentifier.SuspendLayout();
      this.panelHost.SuspendLayout();
      this.panelUser.SuspendLayout();
      this.panelDomain.SuspendLayout();
      this.panelTimeRange.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
      this.SuspendLayout();
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
      this.splitContainer1.Location = new System.Drawing.Point(0, 0);
      this.splitContainer1.Name = "splitContainer1";
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.panelStatus);
      this.splitContainer1.Panel1.Controls.Add(this.panelType);
      this.splitContainer1.Panel1.Controls.Add(this.panelIdentifier);
      this.splitContainer1.Panel1.Controls.Add(this.panelHost);
      this.splitContainer1.Panel1.Controls.Add(this.panelUser);
      this.splitContainer1.Panel1.Controls.Add(this.panelDomain);
      this.splitContainer1.Panel1.Controls.Add(this.panelTimeRange);
      this.splitContainer1.Panel1MinSize = 200;
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.dataGridView1);
      this.splitContainer1.Panel2MinSize = 400;
      this.splitContainer1.Size = new System.Drawing.Size(1008, 601);
      this.splitContainer1.SplitterDistance = 243;
      this.splitContainer1.TabIndex = 1;
      // 
      // panelStatus
      // 
      this.panelStatus.Controls.Add(this.comboBoxStatus);
      this.panelStatus.Controls.Add(this.labelStatus);
      this.panelStatus.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelStatus.Location = new System.Drawing.Point(0, 360);
      this.panelStatus.Name = "panelStatus";
      this.panelStatus.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
      this.panelStatus.Size = new System.Drawing.Size(243, 60);
      this.panelStatus.TabIndex = 7;
      // 
      // comboBoxStatus
      // 
      this.comboBoxStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.comboBoxStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxStatus.FormattingEnabled = true;
      this.comboBoxStatus.Location = new System.Drawing.Point(20, 39);
      this.comboBoxStatus.Name = "comboBoxStatus";
      this.comboBoxStatus.Size = new System.Drawing.Size(203, 21);
      this.comboBoxStatus.TabIndex = 7;
      this.comboBoxStatus.SelectedIndexChanged += new System.EventHandler(this.ComboBoxStatus_SelectedIndexChanged);
      // 
      // labelStatus
      // 
      this.labelStatus.AutoSize = true;
      this.labelStatus.Location = new System.Drawing.Point(23, 20);
      this.labelStatus.Name = "labelStatus";
      this.labelStatus.Size = new System.Drawing.Size(37, 13);
      this.labelStatus.TabIndex = 1;
      this.labelStatus.Text = "Status";
      // 
      // panelType
      // 
      this.panelType.Controls.Add(this.comboBoxType);
      this.panelType.Controls.Add(this.labelType);
      this.panelType.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelType.Location = new System.Drawing.Point(0, 300);
      this.panelType.Name = "panelType";
      this.panelType.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
      this.panelType.Size = new System.Drawing.Size(243, 60);
      this.panelType.TabIndex = 6;
      // 
      // comboBoxType
      // 
      this.comboBoxType.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxType.FormattingEnabled = true;
      this.comboBoxType.Location = new System.Drawing.Point(20, 39);
      this.comboBoxType.Name = "comboBoxType";
      this.comboBoxType.Size = new System.Drawing.Size(203, 21);
      this.comboBoxType.TabIndex = 6;
      this.comboBoxType.SelectedIndexChanged += new System.EventHandler(this.ComboBoxType_SelectedIndexChanged);
      // 
      // labelType
      // 
      this.labelType.AutoSize = true;
      this.labelType.Location = new System.Drawing.Point(23, 20);
      this.labelType.Name = "labelType";
      this.labelType.Size = new System.Drawing.Size(31, 13);
      this.labelType.TabIndex = 1;
      this.labelType.Text = "Type";
      // 
      // panelIdentifier
      // 
      this.panelIdentifier.Controls.Add(this.textBoxIdentifier);
      this.panelIdentifier.Controls.Add(this.labelIdentifier);
      this.panelIdentifier.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelIdentifier.Location = new System.Drawing.Point(0, 240);
      this.panelIdentifier.Name = "panelIdentifier";
      this.panelIdentifier.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
      this.panelIdentifier.Size = new System.Drawing.Size(243, 60);
      this.panelIdentifier.TabIndex = 5;
      // 
      // textBoxIdentifier
      // 
      this.textBoxIdentifier.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.textBoxIdentifier.Location = new System.Drawing.Point(20, 40);
      this.textBoxIdentifier.Name = "textBoxIdentifier";
      this.textBoxIdentifier.Size = new System.Drawing.Size(203, 20);
      this.textBoxIdentifier.TabIndex = 5;
      this.textBoxIdentifier.TextChanged += new System.EventHandler(this.TextBoxIdentifier_TextChanged);
      // 
      // labelIdentifier
      // 
      this.labelIdentifier.AutoSize = true;
      this.labelIdentifier.Location = new System.Drawing.Point(23, 20);
      this.labelIdentifier.Name = "labelIdentifier";
      this.labelIdentifier.Size = new System.Drawing.Size(62, 13);
      this.labelIdentifier.TabIndex = 1;
      this.labelIdentifier.Text = "Identifier";
      // 
      // panelHost
      // 
      this.panelHost.Controls.Add(this.textBoxHost);
      this.panelHost.Controls.Add(this.labelHost);
      this.panelHost.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelHost.Location = new System.Drawing.Point(0, 180);
      this.panelHost.Name = "panelHost";
      this.panelHost.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
      this.panelHost.Size = new System.Drawing.Size(243, 60);
      this.panelHost.TabIndex = 4;
      // 
      // textBoxHost
      // 
      this.textBoxHost.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.textBoxHost.Location = new System.Drawing.Point(20, 40);
      this.textBoxHost.Name = "textBoxHost";
      this.textBoxHost.Size = new System.Drawing.Size(203, 20);
      this.textBoxHost.TabIndex = 4;
      this.textBoxHost.TextChanged += new System.EventHandler(this.TextBoxHost_TextChanged);
      // 
      // labelHost
      // 
      this.labelHost.AutoSize = true;
      this.labelHost.Location = new System.Drawing.Point(23, 20);
      this.labelHost.Name = "labelHost";
      this.labelHost.Size = new System.Drawing.Size(29, 13);
      this.labelHost.TabIndex = 1;
      this.labelHost.Text = "Host";
      // 
      // panelUser
      // 
      this.panelUser.Controls.Add(this.textBoxUser);
      this.panelUser.Controls.Add(this.labelUser);
      this.panelUser.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelUser.Location = new System.Drawing.Point(0, 120);
      this.panelUser.Name = "panelUser";
      this.panelUser.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
      this.panelUser.Size = new System.Drawing.Size(243, 60);
      this.panelUser.TabIndex = 3;
      // 
      // textBoxUser
      // 
      this.textBoxUser.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.textBoxUser.Location = new System.Drawing.Point(20, 40);
      this.textBoxUser.Name = "textBoxUser";
      this.textBoxUser.Size = new System.Drawing.Size(203, 20);
      this.textBoxUser.TabIndex = 3;
      this.textBoxUser.TextChanged += new System.EventHandler(this.TextBoxUser_TextChanged);
      // 
      // labelUser
      // 
      this.labelUser.AutoSize = true;
      this.labelUser.Location = new System.Drawing.Point(23, 20);
      this.labelUser.Name = "labelUser";
      this.labelUser.Size = new System.Drawing.Size(29, 13);
      this.labelUser.TabIndex = 1;
      this.labelUser.Text = "User";
      // 
      // panelDomain
      // 
      this.panelDomain.Controls.Add(this.textBoxDomain);
      this.panelDomain.Controls.Add(this.labelDomain);
      this.panelDomain.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelDomain.Location = new System.Drawing.Point(0, 60);
      this.panelDomain.Name = "panelDomain";
      this.panelDomain.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
      this.panelDomain.Size = new System.Drawing.Size(243, 60);
      this.panelDomain.TabIndex = 2;
      // 
      // textBoxDomain
      // 
      this.textBoxDomain.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.textBoxDomain.Location = new System.Drawing.Point(20, 40);
      this.textBoxDomain.Name = "textBoxDomain";
      this.textBoxDomain.Size = new System.Drawing.Size(203, 20);
      this.textBoxDomain.TabIndex = 2;
      this.textBoxDomain.TextChanged += new System.EventHandler(this.TextBoxDomain_TextChanged);
      // 
      // labelDomain
      // 
      this.labelDomain.AutoSize = true;
      this.labelDomain.Location = new System.Drawing.Point(23, 20);
      this.labelDomain.Name = "labelDomain";
      this.labelDomain.Size = new System.Drawing.Size(43, 13);
      this.labelDomain.TabIndex = 1;
      this.labelDomain.Text = "Domain";
      // 
      // panelTimeRange
      // 
      this.panelTimeRange.Controls.Add(this.labelTimeRange);
      this.panelTimeRange.Controls.Add(this.comboBoxTimeRange);
      this.panelTimeRange.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelTimeRange.Location = new System.Drawing.Point(0, 0);
      this.panelTimeRange.Name = "panelTimeRange";
      this.panelTimeRange.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
      this.panelTimeRange.Size = new System.Drawing.Size(243, 60);
      this.panelTimeRange.TabIndex = 1;
      // 
      // labelTimeRange
      // 
      this.labelTimeRange.AutoSize = true;
      this.labelTimeRange.Location = new System.Drawing.Point(23, 20);
      this.labelTimeRange.Name = "labelTimeRange";
      this.labelTimeRange.Size = new System.Drawing.Size(62, 13);
      this.labelTimeRange.TabIndex = 1;
      this.labelTimeRange.Text = "TimeRange";
      // 
      // comboBoxTimeRange
      // 
      this.comboBoxTimeRange.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.comboBoxTimeRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxTimeRange.FormattingEnabled = true;
      this.comboBoxTimeRange.Location = new System.Drawing.Point(20, 39);
      this.comboBoxTimeRange.Name = "comboBoxTimeRange";
      this.comboBoxTimeRange.Size = new System.Drawing.Size(203, 21);
      this.comboBoxTimeRange.TabIndex = 1;
      this.comboBoxTimeRange.SelectedIndexChanged += new System.EventHandler(this.ComboBoxTimeRange_SelectedIndexChanged);
      // 
      // dataGridView1
      // 
      this.dataGridView1.AllowUserToAddRows = false;
      this.dataGridView1.AllowUserToDeleteRows = false;
      this.dataGridView1.AllowUserToOrderColumns = true;
      this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnStamp,
            this.ColumnDomain,
            this.ColumnUser,
            this.ColumnHost,
            this.ColumnIdentififier,
            this.ColumnType,
            this.ColumnStatus});
      this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.dataGridView1.Location = new System.Drawing.Point(0, 0);
      this.dataGridView1.Name = "dataGridView1";
      this.dataGridView1.ReadOnly = true;
      this.dataGridView1.Size = new System.Drawing.Size(761, 601);
      this.dataGridView1.TabIndex = 0;
      // 
      // ColumnStamp
      // 
      this.ColumnStamp.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.ColumnStamp.FillWeight = 120F;
      this.ColumnStamp.HeaderText = "Stamp";
      this.ColumnStamp.Name = "ColumnStamp";
      this.ColumnStamp.ReadOnly = true;
      this.ColumnStamp.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
      // 
      // ColumnDomain
      // 
      this.ColumnDomain.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.ColumnDomain.HeaderText = "Domain";
      this.ColumnDomain.Name = "ColumnDomain";
      this.ColumnDomain.ReadOnly = true;
      this.ColumnDomain.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
      // 
      // ColumnUser
      // 
      this.ColumnUser.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.ColumnUser.HeaderText = "User";
      this.ColumnUser.Name = "ColumnUser";
      this.ColumnUser.ReadOnly = true;
      this.ColumnUser.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
      // 
      // ColumnHost
      // 
      this.ColumnHost.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.ColumnHost.HeaderText = "Host";
      this.ColumnHost.Name = "ColumnHost";
      this.ColumnHost.ReadOnly = true;
      this.ColumnHost.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
      // 
      // ColumnIdentififier
      // 
      this.ColumnIdentififier.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.ColumnIdentififier.FillWeight = 120F;
      this.ColumnIdentififier.HeaderText = "Identifier";
      this.ColumnIdentififier.Name = "ColumnIdentifier";
      this.ColumnIdentififier.ReadOnly = true;
      this.ColumnIdentififier.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
      // 
      // ColumnType
      // 
      this.ColumnType.FillWeight = 60F;
      this.ColumnType.HeaderText = "Type";
      this.ColumnType.Name = "ColumnType";
      this.ColumnType.ReadOnly = true;
      this.ColumnType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
      this.ColumnType.Width = 60;
      // 
      // ColumnStatus
      // 
      this.ColumnStatus.FillWeight = 60F;
      this.ColumnStatus.HeaderText = "Status";
      this.ColumnStatus.Name = "ColumnStatus";
      this.ColumnStatus.ReadOnly = true;
      this.ColumnStatus.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.ColumnStatus.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
      this.ColumnStatus.Width = 60;
      // 
      // LoginHistoryForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1008, 601);
      this.Controls.Add(this.splitContainer1);
      this.MinimumSize = new System.Drawing.Size(640, 480);
      this.Name = "LoginHistoryForm";
      this.Text = "LoginHistoryForm";
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      this.panelStatus.ResumeLayout(false);
      this.panelStatus.PerformLayout();
      this.panelType.ResumeLayout(false);
      this.panelType.PerformLayout();
      this.panelIdentifier.ResumeLayout(false);
      this.panelIdentifier.PerformLayout();
      this.panelHost.ResumeLayout(false);
      this.panelHost.PerformLayout();
      this.panelUser.ResumeLayout(false);
      this.panelUser.PerformLayout();
      this.panelDomain.ResumeLayout(false);
      this.panelDomain.PerformLayout();
      this.panelTimeRange.ResumeLayout(false);
      this.panelTimeRange.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.DataGridView dataGridView1;
    private System.Windows.Forms.Panel panelStatus;
    private System.Windows.Forms.Label labelStatus;
    private System.Windows.Forms.Panel panelType;
    private System.Windows.Forms.Label labelType;
    private System.Windows.Forms.Panel panelIdentifier;
    private System.Windows.Forms.TextBox textBoxIdentifier;
    private System.Windows.Forms.Label labelIdentifier;
    private System.Windows.Forms.Panel panelHost;
    private System.Windows.Forms.TextBox textBoxHost;
    private System.Windows.Forms.Label labelHost;
    private System.Windows.Forms.Panel panelUser;
    private System.Windows.Forms.TextBox textBoxUser;
    private System.Windows.Forms.Label labelUser;
    private System.Windows.Forms.Panel panelDomain;
    private System.Windows.Forms.TextBox textBoxDomain;
    private System.Windows.Forms.Label labelDomain;
    private System.Windows.Forms.Panel panelTimeRange;
    private System.Windows.Forms.Label labelTimeRange;
    private System.Windows.Forms.ComboBox comboBoxTimeRange;
    private System.Windows.Forms.ComboBox comboBoxType;
    private System.Windows.Forms.ComboBox comboBoxStatus;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnStamp;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnDomain;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnUser;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnHost;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnIdentififier;
    private System.Windows.Forms.DataGridViewImageColumn ColumnType;
    private System.Windows.Forms.DataGridViewImageColumn ColumnStatus;
  }
}
