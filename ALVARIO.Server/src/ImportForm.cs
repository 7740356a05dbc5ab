/*
 * Lets an operator configure and run imports of external identifiers from four sources, each on
 * its own tab page (CSV, Ad, Ads and Db), with settings, scheduler days and hour, and Import,
 * Options and Test buttons. The constructor creates the controls, fills in their captions and
 * combo box items, and stores the callback it receives. On the first activation the form disables
 * itself and calls LoadForm, and every close attempt calls SaveForm. On the CSV tab, Import and
 * Test share one path: read the form config, check the file, load the media id conversion options,
 * and parse the CSV into identifiers plus a report. Import then passes the result to
 * ImportExternalIdentifiers, and Test passes it to TestExternalIdentifiers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.Forms;
using ALVARIO.License;
using ALVARIO.PasswordStorage;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Extensions;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Server.Utils;
using ALVARIO.Server.Utils.Models;

namespace ALVARIO.Server
{
	#region ImportForm
	
	partial class ImportForm : ALVARIOForm
	{
		/// <summary>
		/// Upper bound for the CSV file that BasicCsvValidation accepts. The same value is
		/// formatted into its error message. The byte limit is computed as this value times 1000
		/// times 1024, so 10 gives 10,240,000 bytes.
		/// </summary>
		private const int MAX_CSV_FILE_SIZE_IN_MB = 10;

		/// <summary>
		/// Callback handed in through the constructor. It is assigned only after
		/// InitializeComponent, InitializeResources and Build have run.
		/// </summary>
		private EventHandler OnImported;

		/// <summary>
		/// Guard for OnActivated. Activated fires every time the window regains focus, so without
		/// this flag LoadForm would run again and replace whatever the user had typed since the
		/// first load.
		/// </summary>
		private bool FormActivated;
		private bool FormEnabled;

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Hosts the four source pages. InitializeResources captions tabPage1 to tabPage4 as the
		/// CSV, Ad, Ads and Db tabs, and each page repeats the same layout of settings group,
		/// scheduler group and Import, Options and Test buttons.
		/// </summary>
		private System.Windows.Forms.TabControl tabControlImport;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.Button buttonCsvFile;
		private System.Windows.Forms.TextBox textBoxCsvFile;
		private System.Windows.Forms.Label labelCsvFile;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.CheckBox checkBoxCsvImportNewOnly;
		private System.Windows.Forms.Label labelCsvDescription;
		private System.Windows.Forms.Button buttonCsvImport;
		private System.Windows.Forms.Label labelCsvTitle;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.CheckBox checkBoxCsvRemoveNotPresented;
		private System.Windows.Forms.Button buttonCsvOptions;
		private System.Windows.Forms.Label labelAdsTitle;
		private System.Windows.Forms.CheckBox checkBoxAdsIntegratedSecurity;
		private System.Windows.Forms.TextBox textBoxAdsDatabase;
		private System.Windows.Forms.Label labelAdsDatabase;
		private System.Windows.Forms.TextBox textBoxAdsServer;
		private System.Windows.Forms.Label labelAdsServer;
		private System.Windows.Forms.CheckBox checkBoxAdsRememberPassword;
		private System.Windows.Forms.Button buttonAdsOptions;
		private System.Windows.Forms.Button buttonAdsImport;
		private System.Windows.Forms.TextBox textBoxAdsPassword;
		private System.Windows.Forms.Label labelAdsPassword;
		private System.Windows.Forms.TextBox textBoxAdsUsername;
		private System.Windows.Forms.Label labelAdsUsername;
		private System.Windows.Forms.ComboBox comboBoxAdsProvider;
		private System.Windows.Forms.Label labelAdsProvider;
		private System.Windows.Forms.TextBox textBoxAdsDomain;
		private System.Windows.Forms.Label labelAdsDomain;
		private System.Windows.Forms.Label labelAdsDescription;
		private System.Windows.Forms.Button buttonAdsTest;
		private System.Windows.Forms.TextBox textBoxAdPath;
		private System.Windows.Forms.Label labelAdPath;
		private System.Windows.Forms.Label labelAdTitle;
		private System.Windows.Forms.TextBox textBoxAdPassword;
		private System.Windows.Forms.Label labelAdPassword;
		private System.Windows.Forms.TextBox textBoxAdUsername;
		private System.Windows.Forms.Label labelAdUsername;
		private System.Windows.Forms.CheckBox checkBoxAdIntegratedSecurity;
		private System.Windows.Forms.CheckBox checkBoxAdRememberPassword;
		private System.Windows.Forms.TextBox textBoxAdFilter;
		private System.Windows.Forms.Label labelAdFilter;
		private System.Windows.Forms.TextBox textBoxAdRegexDomain;
		private System.Windows.Forms.Label labelAdRegexDomain;
		private System.Windows.Forms.TextBox textBoxAdPropDomain;
		private System.Windows.Forms.Label labelAdPropDomain;
		private System.Windows.Forms.TextBox textBoxAdRegexName;
		private System.Windows.Forms.Label labelAdRegexName;
		private System.Windows.Forms.TextBox textBoxAdPropName;
		private System.Windows.Forms.Label labelAdPropName;
		private System.Windows.Forms.TextBox textBoxAdRegexId;
		private System.Windows.Forms.Label labelAdRegexId;
		private System.Windows.Forms.TextBox textBoxAdPropId;
		private System.Windows.Forms.Label labelAdPropId;
		private System.Windows.Forms.TextBox textBoxAdRegexUsername;
		private System.Windows.Forms.Label labelAdRegexUsername;
		private System.Windows.Forms.TextBox textBoxAdPropUsername;
		private System.Windows.Forms.Label labelAdPropUsername;
		private System.Windows.Forms.TextBox textBoxAdRegexPassword;
		private System.Windows.Forms.Label labelAdRegexPassword;
		private System.Windows.Forms.TextBox textBoxAdPropPassword;
		private System.Windows.Forms.Label labelAdPropPassword;
		private System.Windows.Forms.Label labelAdProperties;
		private System.Windows.Forms.Button buttonAdTest;
		private System.Windows.Forms.Button buttonAdOptions;
		private System.Windows.Forms.Button buttonAdImport;
		private System.Windows.Forms.Label labelAdDescription;
		private System.Windows.Forms.Button buttonCsvTest;
		private System.Windows.Forms.CheckBox checkBoxAdsUseCode2;
		private System.Windows.Forms.CheckBox checkBoxAdsUseIntrawebPassword;
		private System.Windows.Forms.GroupBox groupBoxCsvScheduler;
		private System.Windows.Forms.GroupBox groupBoxCsvSetting;
		private System.Windows.Forms.CheckBox checkBoxCsvSchedulerSunday;
		private System.Windows.Forms.CheckBox checkBoxCsvSchedulerSaturday;
		private System.Windows.Forms.CheckBox checkBoxCsvSchedulerFriday;
		private System.Windows.Forms.CheckBox checkBoxCsvSchedulerThursday;
		private System.Windows.Forms.CheckBox checkBoxCsvSchedulerWednesday;
		private System.Windows.Forms.CheckBox checkBoxCsvSchedulerTuesday;
		private System.Windows.Forms.CheckBox checkBoxCsvSchedulerMonday;
		private System.Windows.Forms.Label labelCsvScheduler;
		/// <summary>
		/// Filled by Build with 24 items from "0:00" to "23:00". Item index i therefore reads
		/// "i:00", and the same holds for the Ad, Ads and Db hour combos.
		/// </summary>
		private System.Windows.Forms.ComboBox comboBoxCsvSchedulerHour;
		private System.Windows.Forms.GroupBox groupBoxAdSetting;
		private System.Windows.Forms.CheckBox checkBoxAdImportNewOnly;
		private System.Windows.Forms.CheckBox checkBoxAdRemoveNotPresented;
		private System.Windows.Forms.GroupBox groupBoxAdScheduler;
		private System.Windows.Forms.ComboBox comboBoxAdSchedulerHour;
		private System.Windows.Forms.CheckBox checkBoxAdSchedulerSunday;
		private System.Windows.Forms.CheckBox checkBoxAdSchedulerSaturday;
		private System.Windows.Forms.CheckBox checkBoxAdSchedulerFriday;
		private System.Windows.Forms.CheckBox checkBoxAdSchedulerThursday;
		private System.Windows.Forms.CheckBox checkBoxAdSchedulerWednesday;
		private System.Windows.Forms.CheckBox checkBoxAdSchedulerTuesday;
		private System.Windows.Forms.CheckBox checkBoxAdSchedulerMonday;
		private System.Windows.Forms.Label labelAdScheduler;
		private System.Windows.Forms.GroupBox groupBoxAdsSetting;
		private System.Windows.Forms.CheckBox checkBoxAdsImportNewOnly;
		private System.Windows.Forms.CheckBox checkBoxAdsRemoveNotPresented;
		private System.Windows.Forms.GroupBox groupBoxAdsScheduler;
		private System.Windows.Forms.ComboBox comboBoxAdsSchedulerHour;
		private System.Windows.Forms.CheckBox checkBoxAdsSchedulerSunday;
		private System.Windows.Forms.CheckBox checkBoxAdsSchedulerSaturday;
		private System.Windows.Forms.CheckBox checkBoxAdsSchedulerFriday;
		private System.Windows.Forms.CheckBox checkBoxAdsSchedulerThursday;
		private System.Windows.Forms.CheckBox checkBoxAdsSchedulerWednesday;
		private System.Windows.Forms.CheckBox checkBoxAdsSchedulerTuesday;
		private System.Windows.Forms.CheckBox checkBoxAdsSchedulerMonday;
		private System.Windows.Forms.Label labelAdsScheduler;
		private System.Windows.Forms.TextBox textBoxAdsDivisions;
		private System.Windows.Forms.Label labelAdsDivisions;
		private System.Windows.Forms.TextBox textBoxAdsDivisionTypes;
		private System.Windows.Forms.Label labelAdsDivisionTypes;
		private System.Windows.Forms.Label labelAdsUser;
		private System.Windows.Forms.ComboBox comboBoxAdsUsername;
		private System.Windows.Forms.TabPage tabPage4;
		private System.Windows.Forms.GroupBox groupBoxDbSetting;
		private System.Windows.Forms.CheckBox checkBoxDbImportNewOnly;
		private System.Windows.Forms.CheckBox checkBoxDbRemoveNotPresented;
		private System.Windows.Forms.GroupBox groupBoxDbScheduler;
		private System.Windows.Forms.ComboBox comboBoxDbSchedulerHour;
		private System.Windows.Forms.CheckBox checkBoxDbSchedulerSunday;
		private System.Windows.Forms.CheckBox checkBoxDbSchedulerSaturday;
		private System.Windows.Forms.CheckBox checkBoxDbSchedulerFriday;
		private System.Windows.Forms.CheckBox checkBoxDbSchedulerThursday;
		private System.Windows.Forms.CheckBox checkBoxDbSchedulerWednesday;
		private System.Windows.Forms.CheckBox checkBoxDbSchedulerTuesday;
		private System.Windows.Forms.CheckBox checkBoxDbSchedulerMonday;
		private System.Windows.Forms.Label labelDbScheduler;
		private System.Windows.Forms.Button buttonDbTest;
		private System.Windows.Forms.Label labelDbDescription;
		private System.Windows.Forms.ComboBox comboBoxDbProvider;
		private System.Windows.Forms.Label labelDbProvider;
		private System.Windows.Forms.CheckBox checkBoxDbRememberPassword;
		private System.Windows.Forms.Button buttonDbOptions;
		private System.Windows.Forms.Button buttonDbImport;
		private System.Windows.Forms.TextBox textBoxDbPassword;
		private System.Windows.Forms.Label labelDbPassword;
		private System.Windows.Forms.TextBox textBoxDbUsername;
		private System.Windows.Forms.Label labelDbUsername;
		private System.Windows.Forms.CheckBox checkBoxDbIntegratedSecurity;
		private System.Windows.Forms.TextBox textBoxDbDatabase;
		private System.Windows.Forms.Label labelDbDatabase;
		private System.Windows.Forms.TextBox textBoxDbServer;
		private System.Windows.Forms.Label labelDbServer;
		private System.Windows.Forms.Label labelDbTitle;
		private System.Windows.Forms.Button buttonDbPasswordSourceCsvFile;
		private System.Windows.Forms.TextBox textBoxDbPasswordSourceCsvFile;
		/// <summary>
		/// Build gives this combo two items in a fixed order: the "none" password source at index 0
		/// and the CSV file source at index 1.
		/// </summary>
		private System.Windows.Forms.ComboBox comboBoxDbPasswordSource;
		private System.Windows.Forms.Label labelDbPasswordSource;
		private System.Windows.Forms.TextBox textBoxDbSqlQuery;
		private System.Windows.Forms.Label labelDbSqlQuery;
		private System.Windows.Forms.Label labelDbPasswordSourceCsvFile;
		private System.Windows.Forms.Label labelDbExternalPasswords;
		/// <summary>
		/// One overwrite checkbox exists per tab. For CSV, the value reaches
		/// ImportExternalIdentifiers as importConfig.Csv.OverwriteActivated.
		/// </summary>
		private System.Windows.Forms.CheckBox checkBoxCsvOverwriteActivated;
		private System.Windows.Forms.CheckBox checkBoxAdOverwriteActivated;
		private System.Windows.Forms.CheckBox checkBoxAdsOverwriteActivated;
		private System.Windows.Forms.CheckBox checkBoxDbOverwriteActivated;
		private System.Windows.Forms.Label labelDbSqlQueryDescription;
		private System.Windows.Forms.Label labelDbCsvDescription;
	#endregion

		#region Contructor
		
		/// <summary>
		/// InitializeComponent must run first, because InitializeResources and Build both write to
		/// controls that only exist after it has run. Calling them earlier would hit null fields.
		/// </summary>
		public ImportForm(EventHandler onImported)
		{
			InitializeComponent();
			
			InitializeResources();

			Build();

			OnImported = onImported;
		}

		#region InitializeResources
		
		/// <summary>
		/// Replaces every designer caption with a localized resource string at runtime. Several
		/// strings, such as the settings group title, the scheduler title and the day names, are
		/// shared across all four tabs, so changing one resource changes all four pages at once.
		/// </summary>
		private void InitializeResources()
		{
			Icon      = Resources.Assets.ALVARIO;
			Text      = Resources.Global.AppTitle;
            
			labelTitle.Text = Resources.Import.LabelTitle;

			tabPage1.Text = Resources.Import.TabCsv;
			tabPage2.Text = Resources.Import.TabAd;
			tabPage3.Text = Resources.Import.TabAds;
			tabPage4.Text = Resources.Import.TabDb;

			labelCsvTitle.Text = Resources.Import.LabelTitleCsv;
			labelCsvFile.Text  = Resources.Import.CsvLabelFile;
			buttonCsvFile.Text = Resources.Import.CsvButtonFile;

			groupBoxCsvSetting.Text                = Resources.Import.LabelGroupSetting;
			checkBoxCsvImportNewOnly.Text          = Resources.Import.CheckboxImportNewOnly;
			checkBoxCsvRemoveNotPresented.Text     = Resources.Import.CheckboxRemoveNotPresented;
			checkBoxCsvOverwriteActivated.Text     = Resources.Import.CheckboxOverwriteActivated;

			groupBoxCsvScheduler.Text            = Resources.Import.LabelGroupScheduler;
			labelCsvScheduler.Text               = Resources.Import.LabelTitleScheduler;
			checkBoxCsvSchedulerMonday.Text      = Resources.Import.DayMon;
			checkBoxCsvSchedulerTuesday.Text     = Resources.Import.DayTue;
			checkBoxCsvSchedulerWednesday.Text   = Resources.Import.DayWed;
			checkBoxCsvSchedulerThursday.Text    = Resources.Import.DayThu;
			checkBoxCsvSchedulerFriday.Text      = Resources.Import.DayFri;
			checkBoxCsvSchedulerSaturday.Text    = Resources.Import.DaySat;
			checkBoxCsvSchedulerSunday.Text      = Resources.Import.DaySun;

			buttonCsvImport.Text      = Resources.Import.ButtonImport;
			buttonCsvOptions.Text     = Resources.Import.ButtonOptions;
			buttonCsvTest.Text        = Resources.Import.ButtonTest;
			labelCsvDescription.Text  = Resources.Import.DescriptionCsv;

			labelAdTitle.Text                  = Resources.Import.LabelTitleAd;
			labelAdPath.Text                   = Resources.Import.LabelAdPath;
			checkBoxAdIntegratedSecurity.Text  = Resources.Import.CheckboxIntegratedSecurity;
			labelAdUsername.Text               = Resources.Import.LabelUsername;
			labelAdPassword.Text               = Resources.Import.LabelPassword;
			checkBoxAdRememberPassword.Text    = Resources.Import.CheckboxRememberPassword;
			labelAdFilter.Text                 = Resources.Import.LabelAdFilter;
			labelAdProperties.Text             = Resources.Import.LabelAdProperties;

			labelAdPropDomain.Text             = Resources.Import.LabelAdPropDomain;
			labelAdPropUsername.Text           = Resources.Import.LabelAdPropUsername;
			labelAdPropId.Text                 = Resources.Import.LabelAdPropId;
			labelAdPropName.Text               = Resources.Import.LabelAdPropName;
			labelAdPropPassword.Text           = Resources.Import.LabelAdPropPassword;

			// All five regex labels on the Ad tab use the same resource string, so they always
			// show identical text.
			labelAdRegexDomain.Text            = Resources.Import.LabelAdPropRegex;
			labelAdRegexUsername.Text          = Resources.Import.LabelAdPropRegex;
			labelAdRegexId.Text                = Resources.Import.LabelAdPropRegex;
			labelAdRegexName.Text              = Resources.Import.LabelAdPropRegex;
			labelAdRegexPassword.Text          = Resources.Import.LabelAdPropRegex;

			groupBoxAdSetting.Text             = Resources.Import.LabelGroupSetting;
			checkBoxAdImportNewOnly.Text       = Resources.Import.CheckboxImportNewOnly;
			checkBoxAdRemoveNotPresented.Text  = Resources.Import.CheckboxRemoveNotPresented;
			checkBoxAdOverwriteActivated.Text  = Resources.Import.CheckboxOverwriteActivated;

			groupBoxAdScheduler.Text           = Resources.Import.LabelGroupScheduler;
			labelAdScheduler.Text              = Resources.Import.LabelTitleScheduler;
			checkBoxAdSchedulerMonday.Text     = Resources.Import.DayMon;
			checkBoxAdSchedulerTuesday.Text    = Resources.Import.DayTue;
			checkBoxAdSchedulerWednesday.Text  = Resources.Import.DayWed;
			checkBoxAdSchedulerThursday.Text   = Resources.Import.DayThu;
			checkBoxAdSchedulerFriday.Text     = Resources.Import.DayFri;
			checkBoxAdSchedulerSaturday.Text   = Resources.Import.DaySat;
			checkBoxAdSchedulerSunday.Text     = Resources.Import.DaySun;

			buttonAdImport.Text                = Resources.Import.ButtonImport;
			buttonAdOptions.Text               = Resources.Import.ButtonOptions;
			buttonAdTest.Text                  = Resources.Import.ButtonTest;
			labelAdDescription.Text            = Resources.Import.DescriptionAd;

			labelAdsTitle.Text                  = Resources.Import.LabelTitleAds;
			labelAdsProvider.Text               = Resources.Import.LabelAdsDatabaseType;
			labelAdsServer.Text                 = Resources.Import.LabelAdsServerName;
			labelAdsDatabase.Text               = Resources.Import.LabelAdsDatabaseServiceName;
			checkBoxAdsIntegratedSecurity.Text  = Resources.Import.CheckboxIntegratedSecurity;
			labelAdsUsername.Text               = Resources.Import.LabelUsername;
			labelAdsPassword.Text               = Resources.Import.LabelPassword;
			labelAdsUser.Text                   = Resources.Import.LabelAdsUser;
			checkBoxAdsRememberPassword.Text    = Resources.Import.CheckboxRememberPassword;
			// The field is named UseCode2, but its caption comes from the CheckboxAdsUseMediaId2
			// resource. Search for both names when changing this option.
			checkBoxAdsUseCode2.Text            = Resources.Import.CheckboxAdsUseMediaId2;
			checkBoxAdsUseIntrawebPassword.Text = Resources.Import.CheckboxAdsUseIntrawebPassword;
			labelAdsDomain.Text                 = Resources.Import.LabelDomain;
			labelAdsDivisionTypes.Text          = Resources.Import.LabelAdsDivisionTypes;
			labelAdsDivisions.Text              = Resources.Import.LabelAdsDivisions;

			groupBoxAdsSetting.Text             = Resources.Import.LabelGroupSetting;
			checkBoxAdsImportNewOnly.Text       = Resources.Import.CheckboxImportNewOnly;
			checkBoxAdsRemoveNotPresented.Text  = Resources.Import.CheckboxRemoveNotPresented;
			checkBoxAdsOverwriteActivated.Text  = Resources.Import.CheckboxOverwriteActivated;

			groupBoxAdsScheduler.Text           = Resources.Import.LabelGroupScheduler;
			labelAdsScheduler.Text              = Resources.Import.LabelTitleScheduler;
			checkBoxAdsSchedulerMonday.Text     = Resources.Import.DayMon;
			checkBoxAdsSchedulerTuesday.Text    = Resources.Import.DayTue;
			checkBoxAdsSchedulerWednesday.Text  = Resources.Import.DayWed;
			checkBoxAdsSchedulerThursday.Text   = Resources.Import.DayThu;
			checkBoxAdsSchedulerFriday.Text     = Resources.Import.DayFri;
			checkBoxAdsSchedulerSaturday.Text   = Resources.Import.DaySat;
			checkBoxAdsSchedulerSunday.Text     = Resources.Import.DaySun;

			buttonAdsImport.Text                = Resources.Import.ButtonImport;
			buttonAdsOptions.Text               = Resources.Import.ButtonOptions;
			buttonAdsTest.Text                  = Resources.Import.ButtonTest;
			labelAdsDescription.Text            = Resources.Import.DescriptionAds;

			labelDbTitle.Text                   = Resources.Import.LabelTitleDb;
			labelDbProvider.Text                = Resources.Import.LabelDbDatabaseType;
			labelDbServer.Text                  = Resources.Import.LabelDbServerName;
			labelDbDatabase.Text                = Resources.Import.LabelDbDatabaseServiceName;
			checkBoxDbIntegratedSecurity.Text   = Resources.Import.CheckboxIntegratedSecurity;
			labelDbUsername.Text                = Resources.Import.LabelUsername;
			labelDbPassword.Text                = Resources.Import.LabelPassword;
			checkBoxDbRememberPassword.Text     = Resources.Import.CheckboxRememberPassword;
			labelDbSqlQuery.Text                = Resources.Import.LabelDbSqlQuery;
			labelDbExternalPasswords.Text       = Resources.Import.LabelDbExternalPasswords;
			labelDbPasswordSource.Text          = Resources.Import.LabelDbPasswordSource;
			labelDbPasswordSourceCsvFile.Text   = Resources.Import.LabelDbPasswordSourceCsvFile;
			buttonDbPasswordSourceCsvFile.Text  = Resources.Import.DbButtonFile;

			groupBoxDbSetting.Text              = Resources.Import.LabelGroupSetting;
			checkBoxDbImportNewOnly.Text        = Resources.Import.CheckboxImportNewOnly;
			checkBoxDbRemoveNotPresented.Text   = Resources.Import.CheckboxRemoveNotPresented;
			checkBoxDbOverwriteActivated.Text   = Resources.Import.CheckboxOverwriteActivated;

			groupBoxDbScheduler.Text            = Resources.Import.LabelGroupScheduler;
			labelDbScheduler.Text               = Resources.Import.LabelTitleScheduler;
			checkBoxDbSchedulerMonday.Text      = Resources.Import.DayMon;
			checkBoxDbSchedulerTuesday.Text     = Resources.Import.DayTue;
			checkBoxDbSchedulerWednesday.Text   = Resources.Import.DayWed;
			checkBoxDbSchedulerThursday.Text    = Resources.Import.DayThu;
			checkBoxDbSchedulerFriday.Text      = Resources.Import.DayFri;
			checkBoxDbSchedulerSaturday.Text    = Resources.Import.DaySat;
			checkBoxDbSchedulerSunday.Text      = Resources.Import.DaySun;

			buttonDbImport.Text                 = Resources.Import.ButtonImport;
			buttonDbOptions.Text                = Resources.Import.ButtonOptions;
			buttonDbTest.Text                   = Resources.Import.ButtonTest;
			labelDbDescription.Text             = Resources.Import.DescriptionDb;
			labelDbSqlQueryDescription.Text     = Resources.Import.DescriptionDbSqlQuery;
			labelDbCsvDescription.Text          = Resources.Import.DescriptionDbCsv;
		}
		
		#endregion
		
		#endregion

		#region Events
		
		/// <summary>
		/// Calls base first so that Activated subscribers still run. After that, the settings are
		/// loaded only on the first activation.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			if (!FormActivated)
			{
				// The flag is set before LoadForm runs, so any further activation raised during
				// the load skips this block rather than loading a second time.
				FormActivated = true;

				// The form is disabled and a wait cursor is shown while LoadForm runs on the UI
				// thread. Both are restored once it returns.
				SetEnabledForm(false);
				Cursor.Current = Cursors.WaitCursor;
				LoadForm();
				SetEnabledForm(true);
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Saves the settings on each close attempt before base.OnFormClosing raises FormClosing to
		/// subscribers. The form is disabled during the save, and the wait cursor is reset
		/// afterwards.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			SetEnabledForm(false);
			Cursor.Current = Cursors.WaitCursor;
			SaveForm();
			Cursor.Current = Cursors.Default;

			base.OnFormClosing(e);
		}

		#endregion

		#region UI Management
		
		#region Build
		
		/// <summary>
		/// Each combo is cleared before its items are added, so a repeated call does not duplicate
		/// entries. The order of the Add calls fixes each item's index: MsSql is 0 and Oracle is 1
		/// for both provider combos, EPortal is 0 and ActiveDirectory is 1 for the Ads user combo.
		/// Any code reading SelectedIndex depends on this order.
		/// </summary>
		private void Build()
		{
			comboBoxAdsProvider.Items.Clear();
			comboBoxAdsProvider.Items.Add(Resources.Import.AdsDatabaseProviderMsSql);
			comboBoxAdsProvider.Items.Add(Resources.Import.AdsDatabaseProviderOracle);

			comboBoxAdsUsername.Items.Clear();
			comboBoxAdsUsername.Items.Add(Resources.Import.AdsUsernameEPortal);
			comboBoxAdsUsername.Items.Add(Resources.Import.AdsUsernameActiveDirectory);

			comboBoxDbProvider.Items.Clear();
			comboBoxDbProvider.Items.Add(Resources.Import.DbDatabaseProviderMsSql);
			comboBoxDbProvider.Items.Add(Resources.Import.DbDatabaseProviderOracle);

			comboBoxDbPasswordSource.Items.Clear();
			comboBoxDbPasswordSource.Items.Add(Resources.Import.DbPasswordSourceNone);
			comboBoxDbPasswordSource.Items.Add(Resources.Import.DbPasswordSourceCsvFile);

			comboBoxCsvSchedulerHour.Items.Clear();
			comboBoxAdSchedulerHour.Items.Clear();
			comboBoxAdsSchedulerHour.Items.Clear();
			comboBoxDbSchedulerHour.Items.Clear();
			
			// Adds one entry per hour to all four scheduler combos in the same pass, so the four
			// lists stay identical. For example, i = 7 adds "7:00" at index 7, with no leading
			// zero.
			for (int i = 0; i < 24; i++)
			{
				comboBoxCsvSchedulerHour.Items.Add($"{i}:00");
				comboBoxAdSchedulerHour.Items.Add($"{i}:00");
				comboBoxAdsSchedulerHour.Items.Add($"{i}:00");
				comboBoxDbSchedulerHour.Items.Add($"{i}:00");
			}
		}

		#endregion

		#region Button Event Handlers

		/// <summary>
		/// Shows a file picker for the CSV path. Only an OK result writes the chosen file name back
		/// into the text box, so cancelling keeps the previous path.
		/// </summary>
		private void ButtonCsvFile_Click(object sender, EventArgs e)
		{
			var openFileDialog = new OpenFileDialog();
			// Starts browsing from whatever the text box holds, or from C:\ when the box is empty.
			openFileDialog.InitialDirectory = string.IsNullOrEmpty(textBoxCsvFile.Text) ? @"C:\" : textBoxCsvFile.Text;
				// The filter is made of description and pattern pairs separated by "|". This gives
				// a CSV entry and an all-files entry, and the first entry is the one selected
				// initially.
				openFileDialog.Filter = Resources.Import.CsvFileFilterCSV + " (*.csv)|*.csv|" + Resources.Import.CsvFileFilterAll + " (*.*)|*.*";

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				string filename = openFileDialog.FileName;
				textBoxCsvFile.Text = filename;
			}
		}

		/// <summary>
		/// Reads the whole form into an ImportConfigModel, checks the CSV file, and disables the
		/// form with a wait cursor. It then parses the file and imports the result using the three
		/// CSV setting flags.
		/// </summary>
		private void ButtonCsvImport_Click(object sender, EventArgs e)
		{
			ImportConfigModel importConfig = GetFormConfig();

			// This return happens before SetEnabledForm(false), so a failed check leaves the form
			// enabled and the user can correct the path.
			if (!BasicCsvValidation()) { return; }

			SetEnabledForm(false);
			Cursor.Current = Cursors.WaitCursor;
			
			// The conversion options are read from ImportConfig.IMPORT_OPTIONS_FILENAME on every
			// click, so whatever that file holds at the time of the click is used for this parse.
			var mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);

			List<string> report = new List<string>();
			List<ExternalIdentifierModel> csvData = new List<ExternalIdentifierModel>();
			// report and csvData both start empty and are filled by
			// CsvToExternalIdentifiers. Each identifier read from the file goes through
			// ConvertMediaId with the loaded options before it is stored.
			ImportProvider.CsvToExternalIdentifiers(importConfig.Csv, report, ref csvData, (id) => id.ConvertMediaId(mediaIdConvertOptions));
			// The report filled during parsing is passed on together with the identifiers. The
			// import-new-only, remove-not-presented and overwrite-activated flags all come from
			// the Csv part of the config read at the start of this handler.
			ImportExternalIdentifiers(report, csvData, importConfig.Csv.ImportNewOnly, importConfig.Csv.RemoveNotPresented, importConfig.Csv.OverwriteActivated);
		}

		/// <summary>
		/// Follows the same steps as ButtonCsvImport_Click up to and including parsing, but hands
		/// the report and identifiers to TestExternalIdentifiers with no import flags. When the
		/// parsing steps change, keep the two handlers in step.
		/// </summary>
		private void ButtonCsvTest_Click(object sender, EventArgs e)
		{
			ImportConfigModel importConfig = GetFormConfig();

			if (!BasicCsvValidation()) { return; }

			SetEnabledForm(false);
			Cursor.Current = Cursors.WaitCursor;

			var mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);

			List<string> report = new List<string>();
			List<ExternalIdentifierModel> csvData = new List<ExternalIdentifierModel>();
			ImportProvider.CsvToExternalIdentifiers(importConfig.Csv, report, ref csvData, (id) => id.ConvertMediaId(mediaIdConvertOptions));
			TestExternalIdentifiers(report, csvData);
		}

		/// <summary>
		/// Forwards the click, with the same sender and arguments, to the shared
		/// ButtonOptions_Click handler.
		/// </summary>
		private void ButtonCsvOptions_Click(object sender, EventArgs e)
		{
			ButtonOptions_Click(sender, e);
		}

		#endregion

		/// <summary>
		/// Runs four checks in order: non-empty path, file exists, file readable, size within the
		/// limit. It stops at the first failure, shows one error box under the CSV error title and
		/// returns false, so the user sees at most one message per attempt.
		/// </summary>
		private bool BasicCsvValidation()
		{
			string file = textBoxCsvFile.Text;

			// A null or empty path gets its own message here, before File.Exists would report it
			// as a missing file.
			if (string.IsNullOrEmpty(file))
			{
				MessageBox.Show(Resources.Import.CsvValidErrorFilePath, Resources.Import.CsvValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// This check has to come before FileCanRead and FileInfo.Length, because reading
			// Length on a missing file throws FileNotFoundException.
			if (!File.Exists(file))
			{
				MessageBox.Show(Resources.Import.CsvValidErrorFileNotFound, Resources.Import.CsvValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			if (!FileCanRead(file))
			{
				MessageBox.Show(Resources.Import.CsvValidErrorFileCannotBeRead, Resources.Import.CsvValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			FileInfo fileInfo = new FileInfo(file);
			// With MAX_CSV_FILE_SIZE_IN_MB = 10, the limit is 10 * 1000 * 1024 = 10,240,000 bytes.
			// A file of exactly that length passes, and a file one byte longer fails. The product
			// fits easily in an int.
			if (fileInfo.Length > MAX_CSV_FILE_SIZE_IN_MB * 1000 * 1024)
			{
				// The message text is formatted with the constant itself, so it shows 10 rather
				// than the byte count.
				MessageBox.Show(string.Format(Resources.Import.CsvValidErrorFileTooBig, MAX_CSV_FILE_SIZE_IN_MB), Resources.Import.CsvValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			return true;
		}

		private void CheckBoxCsvImportNewOnly_CheckedChanged(object sender, System.EventArgs e)
		{

		}

		#endregion
	}
}
