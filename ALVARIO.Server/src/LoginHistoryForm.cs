/*
 * Shows login history records in a virtual-mode grid that can be filtered by time range, domain,
 * user, host, identifier, type and status, and sorted by a clicked column. The constructor fills
 * the filter combo boxes, pre-fills the domain and user boxes, and shows a modal progress form
 * whose action calls LoadData. LoadData reads the filter on the UI thread and fetches records in a
 * background task. PutRecordsIntoGridview then runs on the UI thread, closes the progress form and
 * refills boundRecords, from which grid cells are read on demand. Combo box changes reload at
 * once, while text changes reload after a short restartable delay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ALVARIO.Forms;
using ALVARIO.Server.Db;
using ALVARIO.Server.Db.Models;
using ALVARIO.Server.Resources;
using ALVARIO.Services.Shared;
using ALVARIO.Utils;
using SortOrder = System.Windows.Forms.SortOrder;
using ComboBoxItem = ALVARIO.PasswordManager.Shared.ComboBoxItem;

namespace ALVARIO.Server
{
  public partial class LoginHistoryForm : Form
  {
    /// <summary>
    /// Created in the constructor and disposed in OnClosing.
    /// </summary>
    readonly LoginHistoryDatabase loginHistory;

    /// <summary>
    /// Stays false until the first modal load returns, so the change events fired while the
    /// constructor sets up the controls do not start extra loads.
    /// </summary>
    bool initialized = false;
    /// <summary>
    /// Backing list for the virtual grid: grid row i shows boundRecords[i], and RowCount is kept
    /// equal to its Count.
    /// </summary>
    BindingList<LoginHistoryModel> boundRecords;

    /// <summary>
    /// Debounce delay in milliseconds for the text box filters.
    /// </summary>
    const int FILTER_DATA_DELAY = 200;
    System.Windows.Forms.Timer filterTimer = null;

    /// <summary>
    /// Non-null only until the first result reaches PutRecordsIntoGridview, which closes it and
    /// clears this field so later reloads skip it.
    /// </summary>
    ALVARIOProgressForm progressForm = null;
    
    /// <summary>
    /// Arguments pre-fill the domain and user filter boxes, so the first load is already narrowed
    /// to them.
    /// </summary>
    public LoginHistoryForm(string domain = "", string username = "")
    {
      InitializeComponent();
      this.InitializeResources();

      this.loginHistory = new LoginHistoryDatabase();

      this.boundRecords = new BindingList<LoginHistoryModel>();

      // Must run before the text boxes are set and before LoadData, because BuildFilter casts each
      // combo's SelectedItem and needs Build to have selected index 0.
      this.Build();

      this.textBoxDomain.Text = domain;
      this.textBoxUser.Text = username;

      // In virtual mode the grid stores no values; each visible cell is requested through
      // CellValueNeeded.
      this.dataGridView1.VirtualMode = true;
      this.dataGridView1.CellValueNeeded += DataGridView1_CellValueNeeded;
      this.dataGridView1.ColumnHeaderMouseClick += DataGridView1_ColumnHeaderMouseClick;
      // Marks Stamp as sorted descending, matching the default that BuildFilter uses when no
      // column has a glyph.
      this.dataGridView1.Columns[0].HeaderCell.SortGlyphDirection = SortOrder.Descending;


      this.progressForm = new ALVARIOProgressForm(
        Global.AppTitle,
        LoginHistory.LoadingHistory,
        () => this.LoadData((object sender, ProgressEventArgs eventArgs) => this.ProgressFormEventHandler(sender, eventArgs)));
      // Blocks until the progress form exits, which PutRecordsIntoGridview does once the records
      // arrive.
      this.progressForm.ShowDialog();

      this.initialized = true;
    }

    #region Event Handlers

    /// <summary>
    /// Forwards the percentage reported by the database load to the progress form.
    /// </summary>
    void ProgressFormEventHandler(object sender, ProgressEventArgs eventArgs)
    {
      this.progressForm.SetProgress(eventArgs.Percent);
    }

    void DataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
      // Guards against rows requested while boundRecords is being cleared or refilled.
      if (e.RowIndex >= 0 && e.RowIndex < this.boundRecords.Count)
      {
        var record = this.boundRecords[e.RowIndex];
        // Case numbers follow the column collection order set in the designer.
        switch (e.ColumnIndex)
        {
          // The stamp is converted to local time for display only.
          case 0: e.Value = record.Stamp.ToLocalTime(); break;
          case 1: e.Value = record.Domain; break;
          case 2: e.Value = record.User; break;
          case 3: e.Value = record.Host; break;
          case 4: e.Value = record.Identifier; break;
          case 5: e.Value = this.GetBitmapType(record.Type, record.Status); break;
          case 6: e.Value = this.GetBitmapStatus(record.Type, record.Status); break;
        }
      }
    }

    /// <summary>
    /// Negative column indexes are ignored; this only toggles glyphs and reloads, so the database
    /// does the sorting.
    /// </summary>
    void DataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
      if (e.ColumnIndex < 0)
      {
        return;
      }

      var column = this.dataGridView1.Columns[e.ColumnIndex];
      if (column.SortMode != DataGridViewColumnSortMode.Programmatic)
      {
        return;
      }

      // Only one column keeps a glyph, because BuildFilter uses the first column it finds with
      // one.
      for (var i = 0; i < this.dataGridView1.Columns.Count; i++)
      {
        if (i != e.ColumnIndex)
        {
          this.dataGridView1.Columns[i].HeaderCell.SortGlyphDirection = SortOrder.None;
        }
      }

      // Any state other than Ascending becomes Ascending, so the first click on Stamp (initially
      // Descending) gives Ascending, and a second click gives Descending.
      if (column.HeaderCell.SortGlyphDirection == SortOrder.Ascending)
      {
        column.HeaderCell.SortGlyphDirection = SortOrder.Descending;
      }
      else
      {
        column.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
      }

      this.FilterData();
    }

    #endregion


    #region Private Helper Methods

    void InitializeResources()
    {
      this.Icon = Resources.Assets.ALVARIO;
      this.Text = Global.AppTitle;

      // Columns are looked up by Name, so ColumnIdentififier is found as "ColumnIdentifier".
      this.dataGridView1.Columns["ColumnStamp"].HeaderText = LoginHistory.ColStamp;
      this.dataGridView1.Columns["ColumnDomain"].HeaderText = LoginHistory.ColDomain;
      this.dataGridView1.Columns["ColumnUser"].HeaderText = LoginHistory.ColUser;
      this.dataGridView1.Columns["ColumnHost"].HeaderText = LoginHistory.ColHost;
      this.dataGridView1.Columns["ColumnIdentifier"].HeaderText = LoginHistory.ColIdentifier;
      this.dataGridView1.Columns["ColumnType"].HeaderText = LoginHistory.ColType;
      this.dataGridView1.Columns["ColumnStatus"].HeaderText = LoginHistory.ColStatus;

      this.labelTimeRange.Text = LoginHistory.LabelTimeRange;
      this.labelDomain.Text = LoginHistory.LabelDomain;
      this.labelUser.Text = LoginHistory.LabelUser;
      this.labelHost.Text = LoginHistory.LabelHost;
      this.labelIdentifier.Text = LoginHistory.LabelIdentifier;
      this.labelType.Text = LoginHistory.LabelType;
      this.labelStatus.Text = LoginHistory.LabelStatus;
    }

    void Build()
    {
      this.comboBoxTimeRange.Items.Clear();
      this.comboBoxTimeRange.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterTimeRange.ThisMonth, Text = LoginHistory.TimeRangeThisMonth });
      this.comboBoxTimeRange.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterTimeRange.LastMonth, Text = LoginHistory.TimeRangeLastMonth });
      this.comboBoxTimeRange.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterTimeRange.ThisYear, Text = LoginHistory.TimeRangeThisYear });
      this.comboBoxTimeRange.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterTimeRange.LastYear, Text = LoginHistory.TimeRangeLastYear });
      this.comboBoxTimeRange.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterTimeRange.AllTime, Text = LoginHistory.TimeRangeAllTime });
      this.comboBoxTimeRange.SelectedIndex = 0;

      this.comboBoxType.Items.Clear();
      this.comboBoxType.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterType.All, Text = LoginHistory.TypeAll });
      this.comboBoxType.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterType.Card, Text = LoginHistory.TypeCard });
      this.comboBoxType.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterType.Fingerprint, Text = LoginHistory.TypeFingerprint });
      this.comboBoxType.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterType.Certificate, Text = LoginHistory.TypeCertificate });
      this.comboBoxType.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterType.Other, Text = LoginHistory.TypeOther });
      this.comboBoxType.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterType.Logout, Text = LoginHistory.TypeLogout });
      this.comboBoxType.SelectedIndex = 0;

      this.comboBoxStatus.Items.Clear();
      this.comboBoxStatus.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterStatus.All, Text = LoginHistory.StatusAll });
      this.comboBoxStatus.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterStatus.Success, Text = LoginHistory.StatusSuccess });
      this.comboBoxStatus.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterStatus.Error, Text = LoginHistory.StatusError });
      this.comboBoxStatus.Items.Add(new ComboBoxItem { Value = LoginHistoryFilterStatus.InvalidCredentials, Text = LoginHistory.StatusInvalidCredentials });
      this.comboBoxStatus.SelectedIndex = 0;
    }

    /// <summary>
    /// Card, Fingerprint, Certificate and Other have their own icons; any other type gets the
    /// generic icon.
    /// </summary>
    Bitmap GetBitmapType(LoginHistoryType type, LoginHistoryStatus status)
    {
      switch (type)
      {
        case LoginHistoryType.Card: return Resources.Assets.Card16;
        case LoginHistoryType.Fingerprint: return Resources.Assets.Finger16;
        case LoginHistoryType.Certificate: return Resources.Assets.Certificate16;
        case LoginHistoryType.Other: return Resources.Assets.Other16;
      }
      return Resources.Assets.Unknown16;
    }

    /// <summary>
    /// Success splits by type: both logout types show the sign-out icon and every other type shows
    /// the sign-in icon.
    /// </summary>
    Bitmap GetBitmapStatus(LoginHistoryType type, LoginHistoryStatus status)
    {
      switch (status)
      {
        case LoginHistoryStatus.Success:
          switch (type)
          {
            case LoginHistoryType.Logout:
            case LoginHistoryType.LogoutAuto:
              return Resources.Assets.SignOut16;
            default: return Resources.Assets.SignIn16;
          }
        case LoginHistoryStatus.InvalidCredentials: return Resources.Assets.Lock16;
        case LoginHistoryStatus.Error: return Resources.Assets.Key16;
      }
      return Resources.Assets.Unknown16;
    }

    /// <summary>
    /// Returns as soon as the task is queued; results come back through PutRecordsIntoGridview.
    /// </summary>
    void LoadData(EventHandler<ProgressEventArgs> progressEventHandler = null)
    {
      Cursor.Current = Cursors.WaitCursor;

      // Built here on the UI thread, because it reads control values that the background task must
      // not touch.
      LoginHistoryFilter filter = this.BuildFilter();

      Task.Run(async () =>
      {
        IEnumerable<LoginHistoryModel> records = await  this.loginHistory.GetRecordsAsync(filter, progressEventHandler);
        this.PutRecordsIntoGridview(records);
      });
    }

    delegate void PutRecordsIntoGridviewCallback(IEnumerable<LoginHistoryModel> records);
    /// <summary>
    /// Can be called from the background task; if so, it re-posts itself to the grid's UI thread
    /// with BeginInvoke and returns.
    /// </summary>
    internal void PutRecordsIntoGridview(IEnumerable<LoginHistoryModel> records)
    {
      if (this.dataGridView1.InvokeRequired)
      {
        PutRecordsIntoGridviewCallback callback = new PutRecordsIntoGridviewCallback(this.PutRecordsIntoGridview);
        this.dataGridView1.BeginInvoke(callback, new object[] { records });
      }
      else
      {
        if (this.progressForm != null)
        {
          try
          {
            // Any exception from closing the progress form is swallowed, so the grid is still
            // filled.
            this.progressForm.Exit();
            this.progressForm = null;

          }
          catch (Exception) { }
        }

        // A null result leaves the previous rows in place; only the wait cursor is reset.
        if (records != null)
        {
          this.dataGridView1.Rows.Clear();
          this.boundRecords.Clear();
          foreach (LoginHistoryModel record in records)
          {
            this.boundRecords.Add(record);
          }
          // Setting RowCount makes the virtual grid request the visible cells through
          // CellValueNeeded.
          this.dataGridView1.RowCount = this.boundRecords.Count;

        }
        Cursor.Current = Cursors.Default;
      }
    }

    void FilterData()
    {
      if (this.initialized)
      {
        this.LoadData();
      }
    }

    /// <summary>
    /// Each call throws away the pending timer and starts a new one. For example, typing three
    /// characters 100 ms apart gives a single reload 200 ms after the last one.
    /// </summary>
    void FilterDataPostponed()
    {
      if (this.filterTimer != null)
      {
        this.filterTimer.Dispose();
        this.filterTimer = null;
      }

      this.filterTimer = new System.Windows.Forms.Timer();
      this.filterTimer.Tick += this.FilterTimer_Tick;
      this.filterTimer.Interval = LoginHistoryForm.FILTER_DATA_DELAY;
      this.filterTimer.Enabled = true;
      this.filterTimer.Start();
    }

    /// <summary>
    /// The timer is disposed before reloading, so each timer fires at most once.
    /// </summary>
    void FilterTimer_Tick(object sender, EventArgs e)
    {
      if (this.filterTimer != null)
      {
        this.filterTimer.Dispose();
        this.filterTimer = null;
      }
      this.FilterData();
    }

    /// <summary>
    /// Collects the current control values and the sort column into a filter for the database
    /// query.
    /// </summary>
    LoginHistoryFilter BuildFilter()
    {
      LoginHistoryFilter filter = new LoginHistoryFilter();

      filter.TimeRange = (LoginHistoryFilterTimeRange)(((ComboBoxItem)this.comboBoxTimeRange.SelectedItem).Value);
      filter.Domain = this.textBoxDomain.Text;
      filter.User = this.textBoxUser.Text;
      filter.Host = this.textBoxHost.Text;
      filter.Identifier = this.textBoxIdentifier.Text;
      filter.Type = (LoginHistoryFilterType)(((ComboBoxItem)this.comboBoxType.SelectedItem).Value);
      filter.Status = (LoginHistoryFilterStatus)(((ComboBoxItem)this.comboBoxStatus.SelectedItem).Value);

      // Stamp descending is used when no column header shows a glyph.
      filter.Sort = LoginHistoryFilterSortColumn.Stamp;
      filter.Order = Db.Models.SortOrder.Descending;
      for (var i = 0; i < this.dataGridView1.Columns.Count; i++)
      {
        if (this.dataGridView1.Columns[i].HeaderCell.SortGlyphDirection != SortOrder.None)
        {
          if (this.dataGridView1.Columns[i].HeaderCell.SortGlyphDirection == SortOrder.Ascending)
          {
            // The sort column is cast straight from the column's index in the Columns collection.
            // That index does not change when the user drags columns, so the designer's column
            // order must match the LoginHistoryFilterSortColumn values.
            filter.Sort = (LoginHistoryFilterSortColumn)(i);
            filter.Order = Db.Models.SortOrder.Ascending;
            break;
          }
          else if (this.dataGridView1.Columns[i].HeaderCell.SortGlyphDirection == SortOrder.Descending)
          {
            filter.Sort = (LoginHistoryFilterSortColumn)(i);
            filter.Order = Db.Models.SortOrder.Descending;
            break;
          }
        }
      }

      return filter;
    }
    #endregion

    #region Filter Changed Event Handlers

    /// <summary>
    /// Combo box changes reload at once, because a selection is a single discrete event.
    /// </summary>
    void ComboBoxTimeRange_SelectedIndexChanged(object sender, EventArgs e)
    {
      this.FilterData();
    }

    /// <summary>
    /// Text changes are debounced, so the database is not queried on every keystroke.
    /// </summary>
    void TextBoxDomain_TextChanged(object sender, EventArgs e)
    {
      this.FilterDataPostponed();
    }

    void TextBoxUser_TextChanged(object sender, EventArgs e)
    {
      this.FilterDataPostponed();
    }

    void TextBoxHost_TextChanged(object sender, EventArgs e)
    {
      this.FilterDataPostponed();
    }

    void TextBoxIdentifier_TextChanged(object sender, EventArgs e)
    {
      this.FilterDataPostponed();
    }

    void ComboBoxType_SelectedIndexChanged(object sender, EventArgs e)
    {
      this.FilterData();
    }

    void ComboBoxStatus_SelectedIndexChanged(object sender, EventArgs e)
    {
      this.FilterData();
    }
    #endregion

    /// <summary>
    /// Disposes the history database after the base class has raised the Closing event.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);

      if (this.loginHistory != null)
      {
        this.loginHistory.Dispose();
      }
    }
  }
}
