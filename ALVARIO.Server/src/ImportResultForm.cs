using ALVARIO.Forms;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ALVARIO.Server
{
    /// <summary>
    /// The report of an import, line by line, read-only, with OK.
    /// </summary>
    internal class ImportResultForm : ALVARIOForm
    {
        private readonly ListBox listBoxReport;
        private readonly Button buttonOk;

        public ImportResultForm(List<string> report)
        {
            this.listBoxReport = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true, SelectionMode = SelectionMode.None };
            this.listBoxReport.Items.AddRange(report.ToArray());

            this.buttonOk = new Button { Text = Resources.Buttons.Ok, DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };

            this.Controls.Add(this.listBoxReport);
            this.Controls.Add(this.buttonOk);
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonOk;

            this.Icon = Resources.Assets.ALVARIO;
            this.Text = Resources.Global.AppTitle;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
        }
    }
}
