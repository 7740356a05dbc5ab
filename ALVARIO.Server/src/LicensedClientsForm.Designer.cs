namespace ALVARIO.Server
{
    partial class LicensedClientsForm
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
            base.Dispose( disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.labelLicensesLeft = new System.Windows.Forms.Label();
            this.labelLicensesUsed = new System.Windows.Forms.Label();
            this.labelLicensesTotal = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.ColumnHardwareInfo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnActivated = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnLastAliveReport = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnAction = new System.Windows.Forms.DataGridViewButtonColumn();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.labelLicensesLeft);
            this.splitContainer1.Panel1.Controls.Add(this.labelLicensesUsed);
            this.splitContainer1.Panel1.Controls.Add(this.labelLicensesTotal);
            this.splitContainer1.Panel1MinSize = 50;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.dataGridView1);
            this.splitContainer1.Panel2MinSize = 300;
            this.splitContainer1.Size = new System.Drawing.Size(787, 441);
            this.splitContainer1.SplitterDistance = 60;
            this.splitContainer1.TabIndex = 2;
            // 
            // labelLicensesLeft
            // 
            this.labelLicensesLeft.AutoSize = true;
            this.labelLicensesLeft.Location = new System.Drawing.Point(504, 18);
            this.labelLicensesLeft.Name = "labelLicensesLeft";
            this.labelLicensesLeft.Size = new System.Drawing.Size(69, 13);
            this.labelLicensesLeft.TabIndex = 3;
            this.labelLicensesLeft.Text = "Licenses left:";
            // 
            // labelLicensesUsed
            // 
            this.labelLicensesUsed.AutoSize = true;
            this.labelLicensesUsed.Location = new System.Drawing.Point(269, 18);
            this.labelLicensesUsed.Name = "labelLicensesUsed";
            this.labelLicensesUsed.Size = new System.Drawing.Size(78, 13);
            this.labelLicensesUsed.TabIndex = 2;
            this.labelLicensesUsed.Text = "Licenses used:";
            // 
            // labelLicensesTotal
            // 
            this.labelLicensesTotal.AutoSize = true;
            this.labelLicensesTotal.Location = new System.Drawing.Point(30, 18);
            this.labelLicensesTotal.Name = "labelLicensesTotal";
            this.labelLicensesTotal.Size = new System.Drawing.Size(100, 13);
            this.labelLicensesTotal.TabIndex = 1;
            this.labelLicensesTotal.Text = "Number of licenses:";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnHardwareInfo,
            this.ColumnActivated,
            this.ColumnLastAliveReport,
            this.ColumnAction});
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.Size = new System.Drawing.Size(787, 377);
            this.dataGridView1.TabIndex = 1;
            // 
            // ColumnHardwareInfo
            // 
            this.ColumnHardwareInfo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColumnHardwareInfo.FillWeight = 30F;
            this.ColumnHardwareInfo.HeaderText = "HardwareInfo";
            this.ColumnHardwareInfo.Name = "ColumnHardwareInfo";
            this.ColumnHardwareInfo.ReadOnly = true;
            this.ColumnHardwareInfo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // ColumnActivated
            // 
            this.ColumnActivated.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColumnActivated.FillWeight = 25F;
            this.ColumnActivated.HeaderText = "Activated";
            this.ColumnActivated.Name = "ColumnActivated";
            this.ColumnActivated.ReadOnly = true;
            this.ColumnActivated.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // ColumnLastAliveReport
            // 
            this.ColumnLastAliveReport.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColumnLastAliveReport.FillWeight = 25F;
            this.ColumnLastAliveReport.HeaderText = "LastAliveReport";
            this.ColumnLastAliveReport.Name = "ColumnLastAliveReport";
            this.ColumnLastAliveReport.ReadOnly = true;
            this.ColumnLastAliveReport.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // ColumnAction
            // 
            this.ColumnAction.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColumnAction.FillWeight = 25F;
            this.ColumnAction.HeaderText = "Action";
            this.ColumnAction.Name = "ColumnAction";
            this.ColumnAction.ReadOnly = true;
            this.ColumnAction.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // LicensedClientsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(787, 441);
            this.Controls.Add(this.splitContainer1);
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "LicensedClientsForm";
            this.Text = "LoginHistoryForm";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnIdentififier;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Label labelLicensesLeft;
        private System.Windows.Forms.Label labelLicensesUsed;
        private System.Windows.Forms.Label labelLicensesTotal;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnHardwareInfo;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnActivated;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnLastAliveReport;
        private System.Windows.Forms.DataGridViewButtonColumn ColumnAction;
    }
}
