/*
 * Lists the license activations held by other machines and lets the operator deactivate any of
 * them. The constructor checks that the local license is active, non-trial and includes the
 * "Server" module; if it fails, it only sets a flag, and OnActivated then closes the form.
 * Otherwise OnActivated loads the data once. LoadData asks the license server for the license,
 * drops this machine's own activation, fills the count labels and rebuilds the grid sorted by
 * whichever column shows a sort glyph. Header clicks and successful deactivations both reload
 * through LoadData, and the activations list stays index-aligned with the grid rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LCS.Models;
using LCS.Server.LicenseProvider.SQL.Utils;
using ALVARIO.License;
using ALVARIO.Server.Resources;
using ALVARIO.Server.Shared;
using ALVARIO.Utils.Cryptography;
using LCS.Enums;

namespace ALVARIO.Server
{
    public partial class LicensedClientsForm : Form
    {
        /// <summary>
        /// Supplies the local license, its code, its modules and this machine's hardware stamp. It
        /// is used both for the startup check and for every server request.
        /// </summary>
        private readonly ILicenseInfo licenseInfo;
        private readonly ClientLicenses clientLicenses;
        /// <summary>
        /// Row i of the grid is built from activations[i], so this list must be replaced together
        /// with the rows. The button handler looks activations up by row index.
        /// </summary>
        IList<LicenseActivation> activations = new List<LicenseActivation>();
        /// <summary>
        /// Set on first activation so LoadData runs once from OnActivated and FilterData does
        /// nothing before that.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Set by a failed license check so the next activation closes the form.
        /// </summary>
        private bool close;

        public LicensedClientsForm()
        {
            InitializeComponent();
            InitializeResources();

            licenseInfo = new LicenseInfo();
            clientLicenses = new ClientLicenses();
            dataGridView1.ColumnHeaderMouseClick += this.DataGridView1_ColumnHeaderMouseClick;
            // The HardwareInfo column starts with a descending glyph, so the first load is sorted
            // by it.
            dataGridView1.Columns[0].HeaderCell.SortGlyphDirection = SortOrder.Descending;
            dataGridView1.CellContentClick += DataGridView1_CellContentClick;

            Cursor.Current = Cursors.WaitCursor;
            if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server") || licenseInfo.IsLicenseTrial())
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(Errors.LicenseFeatureNotAvailable, Errors.LicenseErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Closing is deferred to OnActivated, which runs once the form is shown and can
                // close itself.
                close = true;
                return;
            }
            Cursor.Current = Cursors.Default;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // OnActivated runs each time the form regains focus. These flags make it act only on
            // the first activation.
            if (close)
            {
                this.Close();
                return;
            }

            if (!initialized)
            {
                initialized = true;
                LoadData();
            }
        }

        private void DataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A negative index means the row-header column, which has no data column to sort.
            if (e.ColumnIndex < 0) return;
            var newColumn = dataGridView1.Columns[e.ColumnIndex];
            // Only the three text columns use Programmatic sorting. The button column keeps its
            // default mode, so clicks on its header are ignored here.
            if (newColumn.SortMode != DataGridViewColumnSortMode.Programmatic) return;

            // Clearing the other glyphs leaves at most one column with a direction, which is the
            // one LoadData sorts by.
            for (int i = 0; i < dataGridView1.Columns.Count; i++)
            {
                if (i == e.ColumnIndex) continue;
                dataGridView1.Columns[i].HeaderCell.SortGlyphDirection = SortOrder.None;
            }

            // A column clicked for the first time goes Ascending. Clicking it again flips between
            // Ascending and Descending.
            if(newColumn.HeaderCell.SortGlyphDirection == SortOrder.Ascending)
            {
                newColumn.HeaderCell.SortGlyphDirection = SortOrder.Descending;
            }
            else
            {
                newColumn.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
            }

            FilterData();
        }

        private void DataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // The button column is the only column that triggers deactivation. Clicks on the
            // header row (RowIndex -1) are ignored.
            if (sender is DataGridView dgv &&
                dgv.Columns[e.ColumnIndex] is DataGridViewButtonColumn &&
                e.RowIndex >= 0 && activations != null)
            {
                // This works because LoadData adds rows in list order and the user cannot reorder
                // rows.
                var activation = activations[e.RowIndex];

                var crypto = new HashProvider();
                var code = licenseInfo.GetLicenseCode();
                crypto.ComputeHash(code);

                DialogResult result = MessageBox.Show(
                    LicensedClients.ConfirmDeactivateDescription,
                    LicensedClients.ConfirmDeactivate,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                if (result == DialogResult.Yes)
                {
                    var messageForm = new CommunicationForm();
                    messageForm.Show();

                    var hardwareInfo = activation.HardwareInfo;
                    var hardwareStamp = activation.HardwareStamp;
                    // The call runs on a pool thread and the UI thread blocks on Result. That way
                    // the awaited continuations do not need the blocked UI thread.
                    var t = Task.Run(async () => {
                        return await LicenseInfo.DeactivateAsync(code, hardwareStamp, hardwareInfo, false);
                    });
                    var msg = t.Result;
                    messageForm.Close();
                    
                    // A null or empty message counts as success. The grid is then reloaded so the
                    // removed activation disappears.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        MessageBox.Show(msg, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        this.LoadData();
                    }
                }
            }
        }

        private void InitializeResources()
        {
            Icon = Assets.ALVARIO;
            Text = Global.AppTitle;
            // Columns are looked up by their designer Name, so renaming a column in the designer
            // breaks these lookups.
            dataGridView1.Columns["ColumnHardwareInfo"].HeaderText = LicensedClients.ColHardwareInfo;
            dataGridView1.Columns["ColumnActivated"].HeaderText = LicensedClients.ColActivated;
            dataGridView1.Columns["ColumnLastAliveReport"].HeaderText = LicensedClients.ColLastAliveReport;
            dataGridView1.Columns["ColumnAction"].HeaderText = LicensedClients.ColAction;
        }

        private void LoadData()
        {
            Cursor.Current = Cursors.WaitCursor;

            // The rows and the list are cleared together to keep the row-to-activation mapping. If
            // the request fails, both stay empty.
            dataGridView1.Rows.Clear();
            activations = new List<LicenseActivation>();

            // The labels show "-" until a successful response replaces them, so missing data stays
            // visible as a dash.
            labelLicensesTotal.Text = LicensedClients.CntTotal + ": -";
            labelLicensesUsed.Text = LicensedClients.CntUsed + ": -";
            labelLicensesLeft.Text = LicensedClients.CntLeft + ": -";

            if (licenseInfo.License != null && licenseInfo.License.Status == LicenseResponseStatus.Success)
            {
                var code = licenseInfo.License.LicenseCode;
                // Same blocking pattern as deactivation: the UI freezes behind the wait cursor
                // until the server answers.
                var t = Task.Run(async () => {
                    return await LicenseInfo.InfoAsync(code);
                });
                var result = t.Result;

                if (result.Status == ResponseStatus.Success)
                {
                    var response = new LicenseResponse(result.LicenseData);

                    if (response.Status == LicenseResponseStatus.Success)
                    {
                        activations = response.Activations;

                        var hwStamp = licenseInfo.GetHardwareStamp();
                        // This machine's own activation is excluded from both the grid and the
                        // used count.
                        activations = activations.Where(x => x.HardwareStamp != hwStamp).ToList();

                        var clientData = new CustomResponseData();
                        // If the custom data is absent or its JSON cannot be parsed, LicenseCount
                        // stays empty. Total and left then keep their "-" placeholders.
                        if (!string.IsNullOrEmpty(response.CustomResponseData))
                        {
                            try
                            {
                                clientData = response.CustomResponseData.DeserializeFromJSON<CustomResponseData>();
                            }
                            catch
                            {
                                // ignored
                            }
                        }

                        labelLicensesUsed.Text = LicensedClients.CntUsed + ": " + activations.Count.ToString();
                        if (clientData.LicenseCount.HasValue)
                        {
                            labelLicensesTotal.Text = LicensedClients.CntTotal + ": " + clientData.LicenseCount.Value.ToString();
                            // For example, a LicenseCount of 5 with 3 other activations gives 2
                            // left. With 7 activations the result would be -2, which is clamped to
                            // 0.
                            var licensesLeft = clientData.LicenseCount.Value - activations.Count;
                            if (licensesLeft < 0)
                            {
                                licensesLeft = 0;
                            }
                            labelLicensesLeft.Text = LicensedClients.CntLeft + ": " + licensesLeft.ToString();
                        }
                    }
                    else
                    {
                        MessageBox.Show(response.Message + "\n" + response.LocalizedMessage, LicensedClients.StatusError);
                    }
                }
                else
                {
                    MessageBox.Show(result.Message, LicensedClients.StatusException, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Guards against the server response supplying a null activation list.
            if (activations != null)
            {
                // Each switch replaces the list with a fresh sort. Only one header keeps a glyph
                // after a click, so in practice one ordering applies.
                switch (dataGridView1.Columns[0].HeaderCell.SortGlyphDirection)
                {
                    case SortOrder.Ascending:
                        activations = activations.OrderBy(x => x.HardwareInfo).ToList();
                        break;
                    case SortOrder.Descending:
                        activations = activations.OrderByDescending(x => x.HardwareInfo).ToList();
                        break;
                }

                switch (dataGridView1.Columns[1].HeaderCell.SortGlyphDirection)
                {
                    case SortOrder.Ascending:
                        activations = activations.OrderBy(x => x.Activated).ToList();
                        break;
                    case SortOrder.Descending:
                        activations = activations.OrderByDescending(x => x.Activated).ToList();
                        break;
                }

                switch (dataGridView1.Columns[2].HeaderCell.SortGlyphDirection)
                {
                    case SortOrder.Ascending:
                        activations = activations.OrderBy(x => x.LastRequest).ToList();
                        break;
                    case SortOrder.Descending:
                        activations = activations.OrderByDescending(x => x.LastRequest).ToList();
                        break;
                }

                foreach (var activation in activations)
                {
                    // The cell values follow the designer's column order. The last value is the
                    // caption on the deactivate button.
                    dataGridView1.Rows.Add(
                        activation.HardwareInfo,
                        activation.Activated,
                        activation.LastRequest,
                        LicensedClients.ActionDeactivate
                    );
                }
            }

            Cursor.Current = Cursors.Default;
        }

        private void FilterData()
        {
            // Prevents a header click from loading data before the form's first activation.
            if (initialized)
            {
                LoadData();
            }
        }
    }
}
