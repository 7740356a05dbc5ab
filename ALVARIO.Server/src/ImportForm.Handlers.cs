/*
 * Event handlers for the import form's three sources (Ad, Ads and Db), plus shared colour and day
 * toggles for the CSV controls. The Import and Test buttons of every source follow the same path.
 * They read the form into an ImportConfigModel, validate that source's text boxes, disable the
 * form with a wait cursor, load media id conversion options from
 * ImportConfig.IMPORT_OPTIONS_FILENAME, and let ImportProvider fill a report list and a list of
 * ExternalIdentifierModel. Import then passes both lists to ImportExternalIdentifiers, which
 * writes, logs and shows the report; Test only counts the identifiers. Per source, the
 * integrated-security and scheduler-day check boxes together decide which credential controls can
 * be used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ALVARIO.Log;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Extensions;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Server.Resources;
using ALVARIO.Server.Utils;
using ALVARIO.Server.Utils.Models;
using MediaIdConvertorForm = ALVARIO.Forms.MediaIdConvertorForm;

namespace ALVARIO.Server
{
    internal partial class ImportForm
    {
        #region import -> common events

        /// <summary>
        /// Colours the CSV remove-not-presented option red while it is checked and black otherwise;
        /// the Ad, Ads and Db tabs repeat this pattern for their own remove and overwrite options.
        /// </summary>
        private void CheckBoxCsvRemoveNotPresented_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxCsvRemoveNotPresented.ForeColor = (checkBoxCsvRemoveNotPresented.Checked) ? Color.Red : Color.Black;
        }

        private void CheckBoxCsvOverwriteActivated_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxCsvOverwriteActivated.ForeColor = (checkBoxCsvOverwriteActivated.Checked) ? Color.Red : Color.Black;
        }

        /// <summary>
        /// Each of the seven CSV day check boxes forwards to the shared
        /// CheckBoxCsvScheduler_CheckedChanged, so any per-day reaction needs to be written only
        /// once, in that method.
        /// </summary>
        private void CheckBoxCsvSchedulerMonday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxCsvScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxCsvSchedulerTuesday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxCsvScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxCsvSchedulerWednesday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxCsvScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxCsvSchedulerThursday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxCsvScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxCsvSchedulerFriday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxCsvScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxCsvSchedulerSaturday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxCsvScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxCsvSchedulerSunday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxCsvScheduler_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Shared target of all seven CSV day handlers; its body is empty, so toggling a CSV day
        /// currently changes no other control.
        /// </summary>
        private void CheckBoxCsvScheduler_CheckedChanged(object sender, EventArgs e)
        {
        }

        #endregion

        #region import -> ad -> form events

        /// <summary>
        /// Keeps the Ad credential controls consistent with integrated security. When it is turned
        /// on, the typed username and password are discarded and remember-password is cleared. The
        /// scheduler rule is then applied again, because it depends on this box.
        /// </summary>
        private void CheckBoxAdIntegratedSecurity_CheckedChanged(object sender, EventArgs e)
        {
            bool integratedSecurity = checkBoxAdIntegratedSecurity.Checked;
            // The boxes are cleared only when integrated security is switched on; switching it off
            // leaves the empty boxes for the user to fill.
            if (integratedSecurity)
            {
                textBoxAdUsername.Clear();
                textBoxAdPassword.Clear();
                checkBoxAdRememberPassword.Checked = false;
            }
            // Enabled states are only changed while FormEnabled is true, so this toggle never
            // re-enables controls on a form that is disabled for a running import or test.
            if (FormEnabled)
            {
                textBoxAdUsername.Enabled = !integratedSecurity;
                textBoxAdPassword.Enabled = !integratedSecurity;
                checkBoxAdRememberPassword.Enabled = !integratedSecurity;
            }
            // Runs the scheduler rule last. For example, if Monday is checked and integrated
            // security is switched off, remember-password is forced on and locked straight away.
            CheckBoxAdScheduler_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Runs a real Ad import. The config is read before validation, but validation reads the
        /// text boxes directly, so a failed check returns before anything is disabled or loaded.
        /// </summary>
        private void ButtonAdImport_Click(object sender, EventArgs e)
        {
            ImportConfigModel importConfig = GetFormConfig();

            if (!BasicAdValidation())
            {
                return;
            }

            // The form stays disabled until ImportExternalIdentifiers re-enables it at the end of
            // the shared import path.
            SetEnabledForm(false);
            Cursor.Current = Cursors.WaitCursor;

            // The conversion options are loaded from file on every click, so changes saved in the
            // options dialog (same file name, see ButtonOptions_Click) apply to the next import
            // without reopening this form.
            MediaIdConvertorModel mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);
            var report = new List<string>();
            var externalIdentifiers = new List<ExternalIdentifierModel>();
            // The provider appends messages to report and fills externalIdentifiers; the list is
            // passed by ref, so the provider may replace it, and the variable is only read after
            // the call. Each raw id goes through ConvertMediaId with the loaded options.
            ImportProvider.AdToExternalIdentifiers(importConfig.Ad, report, ref externalIdentifiers, id => id.ConvertMediaId(mediaIdConvertOptions));
            // The three Ad options are passed in the order importNewOnly, removeNotPresented,
            // overwriteActivated; ImportExternalIdentifiers reorders them for the provider.
            ImportExternalIdentifiers(report, externalIdentifiers, importConfig.Ad.ImportNewOnly, importConfig.Ad.RemoveNotPresented, importConfig.Ad.OverwriteActivated);
        }

        /// <summary>
        /// Same gathering as ButtonAdImport_Click, but it ends in TestExternalIdentifiers: nothing
        /// is written, logged or shown beyond a count.
        /// </summary>
        private void ButtonAdTest_Click(object sender, EventArgs e)
        {
            ImportConfigModel importConfig = GetFormConfig();

            if (!BasicAdValidation())
            {
                return;
            }

            SetEnabledForm(false);
            Cursor.Current = Cursors.WaitCursor;

            MediaIdConvertorModel mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);
            var report = new List<string>();
            var externalIdentifiers = new List<ExternalIdentifierModel>();
            ImportProvider.AdToExternalIdentifiers(importConfig.Ad, report, ref externalIdentifiers, id => id.ConvertMediaId(mediaIdConvertOptions));
            TestExternalIdentifiers(report, externalIdentifiers);
        }

        private void ButtonAdOptions_Click(object sender, EventArgs e)
        {
            // Every source's Options button opens the same media id options dialog.
            ButtonOptions_Click(sender, e);
        }

        /// <summary>
        /// Checks the four required Ad fields in order and stops at the first blank or
        /// whitespace-only one, showing its own message. A path and domain filled in with an empty
        /// username property therefore shows only the username error.
        /// </summary>
        private bool BasicAdValidation()
        {
            if (string.IsNullOrWhiteSpace(textBoxAdPath.Text))
            {
                MessageBox.Show(Import.AdValidErrorServer, Import.AdValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (string.IsNullOrWhiteSpace(textBoxAdPropDomain.Text))
            {
                MessageBox.Show(Import.AdValidErrorPropDomain, Import.AdValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (string.IsNullOrWhiteSpace(textBoxAdPropUsername.Text))
            {
                MessageBox.Show(Import.AdValidErrorPropUsername, Import.AdValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (string.IsNullOrWhiteSpace(textBoxAdPropId.Text))
            {
                MessageBox.Show(Import.AdValidErrorPropId, Import.AdValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        #endregion

        #region import -> ad -> form events

        private void CheckBoxAdImportNewOnly_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Red while checked, black otherwise, the same as the CSV option.
        /// </summary>
        private void CheckBoxAdRemoveNotPresented_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxAdRemoveNotPresented.ForeColor = (checkBoxAdRemoveNotPresented.Checked) ? Color.Red : Color.Black;
        }

        private void CheckBoxAdOverwriteActivated_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxAdOverwriteActivated.ForeColor = (checkBoxAdOverwriteActivated.Checked) ? Color.Red : Color.Black;
        }

        private void CheckBoxAdSchedulerMonday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdSchedulerTuesday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdSchedulerWednesday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdSchedulerThursday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdSchedulerFriday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdSchedulerSaturday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdSchedulerSunday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdScheduler_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Ties remember-password to scheduling for Ad. If at least one day is checked,
        /// remember-password is forced on and locked. If no day is checked, the box is unlocked
        /// again, but only while FormEnabled.
        /// </summary>
        private void CheckBoxAdScheduler_CheckedChanged(object sender, EventArgs e)
        {
            // With integrated security on, remember-password stays cleared and disabled as set by
            // CheckBoxAdIntegratedSecurity_CheckedChanged, so the day rule is skipped.
            if (checkBoxAdIntegratedSecurity.Checked)
            {
                return;
            }
            // True if any of the seven days is checked; e.g. only Saturday checked gives true.
            bool scheduledDays = checkBoxAdSchedulerMonday.Checked || checkBoxAdSchedulerTuesday.Checked || checkBoxAdSchedulerWednesday.Checked || checkBoxAdSchedulerThursday.Checked || checkBoxAdSchedulerFriday.Checked || checkBoxAdSchedulerSaturday.Checked || checkBoxAdSchedulerSunday.Checked;
            if (scheduledDays)
            {
                checkBoxAdRememberPassword.Checked = true;
                checkBoxAdRememberPassword.Enabled = false;
            }
            else
            {
                // Unchecking the last day unlocks the box but leaves its checked value as it was,
                // so a password remembered earlier stays remembered until the user clears it.
                if (FormEnabled)
                {
                    checkBoxAdRememberPassword.Enabled = true;
                }
            }
        }

        #endregion

        #region import -> ads -> form events

        /// <summary>
        /// Same rule as the Ad integrated-security handler, applied to the Ads credential controls
        /// and followed by the Ads scheduler rule.
        /// </summary>
        private void CheckBoxAdsIntegratedSecurity_CheckedChanged(object sender, EventArgs e)
        {
            bool integratedSecurity = checkBoxAdsIntegratedSecurity.Checked;
            if (integratedSecurity)
            {
                textBoxAdsUsername.Clear();
                textBoxAdsPassword.Clear();
                checkBoxAdsRememberPassword.Checked = false;
            }
            if (FormEnabled)
            {
                textBoxAdsUsername.Enabled = !integratedSecurity;
                textBoxAdsPassword.Enabled = !integratedSecurity;
                checkBoxAdsRememberPassword.Enabled = !integratedSecurity;
            }
            CheckBoxAdsScheduler_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Ads import, following the same steps as the Ad import but with importConfig.Ads,
        /// AdsToExternalIdentifiers and BasicAdsValidation.
        /// </summary>
        private void ButtonAdsImport_Click(object sender, EventArgs e)
        {
            ImportConfigModel importConfig = GetFormConfig();

            if (!BasicAdsValidation())
            {
                return;
            }

            SetEnabledForm(false);
            Cursor.Current = Cursors.WaitCursor;

            MediaIdConvertorModel mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);
            var report = new List<string>();
            var externalIdentifiers = new List<ExternalIdentifierModel>();
            ImportProvider.AdsToExternalIdentifiers(importConfig.Ads, report, ref externalIdentifiers, id => id.ConvertMediaId(mediaIdConvertOptions));
            ImportExternalIdentifiers(report, externalIdentifiers, importConfig.Ads.ImportNewOnly, importConfig.Ads.RemoveNotPresented, importConfig.Ads.OverwriteActivated);
        }

        /// <summary>
        /// Ads test: gathers identifiers the same way as the Ads import and only reports how many
        /// were found.
        /// </summary>
        private void ButtonAdsTest_Click(object sender, EventArgs e)
        {
            ImportConfigModel importConfig = GetFormConfig();

            if (!BasicAdsValidation())
            {
                return;
            }

            SetEnabledForm(false);
            Cursor.Current = Cursors.WaitCursor;

            MediaIdConvertorModel mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);
            var report = new List<string>();
            var externalIdentifiers = new List<ExternalIdentifierModel>();
            ImportProvider.AdsToExternalIdentifiers(importConfig.Ads, report, ref externalIdentifiers, id => id.ConvertMediaId(mediaIdConvertOptions));
            TestExternalIdentifiers(report, externalIdentifiers);
        }

        private void ButtonAdsOptions_Click(object sender, EventArgs e)
        {
            ButtonOptions_Click(sender, e);
        }

        /// <summary>
        /// Server and database must be non-blank and free of ';' and '='; for example "srv;x=1" is
        /// refused with the server-name message before the database is checked.
        /// </summary>
        private bool BasicAdsValidation()
        {
            if (string.IsNullOrWhiteSpace(textBoxAdsServer.Text) || textBoxAdsServer.Text.Contains(";") || textBoxAdsServer.Text.Contains("="))
            {
                MessageBox.Show(Import.AdsValidErrorServerName, Import.AdsValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (string.IsNullOrWhiteSpace(textBoxAdsDatabase.Text) || textBoxAdsDatabase.Text.Contains(";") || textBoxAdsDatabase.Text.Contains("="))
            {
                MessageBox.Show(Import.AdsValidErrorDatabaseServiceName, Import.AdsValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        #endregion

        #region import -> ads -> form events

        private void CheckBoxAdsImportNewOnly_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Red while checked, black otherwise.
        /// </summary>
        private void CheckBoxAdsRemoveNotPresented_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxAdsRemoveNotPresented.ForeColor = (checkBoxAdsRemoveNotPresented.Checked) ? Color.Red : Color.Black;
        }

        private void CheckBoxAdsOverwriteActivated_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxAdsOverwriteActivated.ForeColor = (checkBoxAdsOverwriteActivated.Checked) ? Color.Red : Color.Black;
        }

        private void CheckBoxAdsSchedulerMonday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdsScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdsSchedulerTuesday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdsScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdsSchedulerWednesday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdsScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdsSchedulerThursday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdsScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdsSchedulerFriday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdsScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdsSchedulerSaturday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdsScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxAdsSchedulerSunday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxAdsScheduler_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Same day rule as CheckBoxAdScheduler_CheckedChanged, applied to the Ads controls and
        /// skipped while Ads integrated security is on.
        /// </summary>
        private void CheckBoxAdsScheduler_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxAdsIntegratedSecurity.Checked)
            {
                return;
            }
            bool scheduledDays = checkBoxAdsSchedulerMonday.Checked || checkBoxAdsSchedulerTuesday.Checked || checkBoxAdsSchedulerWednesday.Checked || checkBoxAdsSchedulerThursday.Checked || checkBoxAdsSchedulerFriday.Checked || checkBoxAdsSchedulerSaturday.Checked || checkBoxAdsSchedulerSunday.Checked;
            if (scheduledDays)
            {
                checkBoxAdsRememberPassword.Checked = true;
                checkBoxAdsRememberPassword.Enabled = false;
            }
            else
            {
                if (FormEnabled)
                {
                    checkBoxAdsRememberPassword.Enabled = true;
                }
            }
        }

        #endregion

        #region import -> db -> form events

        /// <summary>
        /// Same integrated-security rule as for Ad, applied to the Db credential controls and
        /// followed by the Db scheduler rule.
        /// </summary>
        private void CheckBoxDbIntegratedSecurity_CheckedChanged(object sender, EventArgs e)
        {
            bool integratedSecurity = checkBoxDbIntegratedSecurity.Checked;
            if (integratedSecurity)
            {
                textBoxDbUsername.Clear();
                textBoxDbPassword.Clear();
                checkBoxDbRememberPassword.Checked = false;
            }
            if (FormEnabled)
            {
                textBoxDbUsername.Enabled = !integratedSecurity;
                textBoxDbPassword.Enabled = !integratedSecurity;
                checkBoxDbRememberPassword.Enabled = !integratedSecurity;
            }
            CheckBoxDbScheduler_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Lets the user pick the CSV file used when the Db password source is index 1; cancelling
        /// the dialog leaves the current path unchanged.
        /// </summary>
        private void ButtonDbPasswordSourceCsvFile_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            // Starts browsing from the text already in the box, or from C:\ when the box is empty.
            openFileDialog.InitialDirectory = string.IsNullOrEmpty(textBoxDbPasswordSourceCsvFile.Text) ? @"C:\" : textBoxDbPasswordSourceCsvFile.Text;
            openFileDialog.Filter = $@"{Import.CsvFileFilterCSV} (*.csv)|*.csv|{Import.CsvFileFilterAll} (*.*)|*.*";
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string filename = openFileDialog.FileName;
            textBoxDbPasswordSourceCsvFile.Text = filename;
        }

        /// <summary>
        /// Db import: the same steps as the other sources, using importConfig.Db and
        /// BasicDbValidation, which also checks the password CSV file.
        /// </summary>
        private void ButtonDbImport_Click(object sender, EventArgs e)
        {
            ImportConfigModel importConfig = GetFormConfig();

            if (!BasicDbValidation())
            {
                return;
            }

            SetEnabledForm(false);
            Cursor.Current = Cursors.WaitCursor;

            MediaIdConvertorModel mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);
            var report = new List<string>();
            var externalIdentifiers = new List<ExternalIdentifierModel>();
            ImportProvider.DbToExternalIdentifiers(importConfig.Db, report, ref externalIdentifiers, id => id.ConvertMediaId(mediaIdConvertOptions));
            ImportExternalIdentifiers(report, externalIdentifiers, importConfig.Db.ImportNewOnly, importConfig.Db.RemoveNotPresented, importConfig.Db.OverwriteActivated);
        }

        /// <summary>
        /// Db test: gathers identifiers like the Db import and only shows the count.
        /// </summary>
        private void ButtonDbTest_Click(object sender, EventArgs e)
        {
            ImportConfigModel importConfig = GetFormConfig();

            if (!BasicDbValidation())
            {
                return;
            }

            SetEnabledForm(false);
            Cursor.Current = Cursors.WaitCursor;

            MediaIdConvertorModel mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);
            var report = new List<string>();
            var externalIdentifiers = new List<ExternalIdentifierModel>();
            ImportProvider.DbToExternalIdentifiers(importConfig.Db, report, ref externalIdentifiers, id => id.ConvertMediaId(mediaIdConvertOptions));
            TestExternalIdentifiers(report, externalIdentifiers);
        }

        private void ButtonDbOptions_Click(object sender, EventArgs e)
        {
            ButtonOptions_Click(sender, e);
        }

        /// <summary>
        /// Checks server, database and SQL query in order, then, only for password source index 1,
        /// the CSV file. The first failure shows its message and returns false.
        /// </summary>
        private bool BasicDbValidation()
        {
            if (string.IsNullOrWhiteSpace(textBoxDbServer.Text) || textBoxDbServer.Text.Contains(";") || textBoxDbServer.Text.Contains("="))
            {
                MessageBox.Show(Import.DbValidErrorServerName, Import.DbValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (string.IsNullOrWhiteSpace(textBoxDbDatabase.Text) || textBoxDbDatabase.Text.Contains(";") || textBoxDbDatabase.Text.Contains("="))
            {
                MessageBox.Show(Import.DbValidErrorDatabaseServiceName, Import.DbValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (string.IsNullOrWhiteSpace(textBoxDbSqlQuery.Text))
            {
                MessageBox.Show(Import.DbValidErrorSqlQuery, Import.DbValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // Index 1 is the choice that shows the CSV file controls in
            // ComboBoxDbPasswordSource_SelectedIndexChanged; other indexes skip every file check.
            if (comboBoxDbPasswordSource.SelectedIndex == 1)
            {
                string csvFile = textBoxDbPasswordSourceCsvFile.Text;
                if (string.IsNullOrEmpty(csvFile))
                {
                    MessageBox.Show(Import.CsvValidErrorFilePath, Import.CsvValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (!File.Exists(csvFile))
                {
                    MessageBox.Show(Import.CsvValidErrorFileNotFound, Import.CsvValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // The file must exist and must also pass FileCanRead; each case has its own
                // message.
                if (!FileCanRead(csvFile))
                {
                    MessageBox.Show(Import.CsvValidErrorFileCannotBeRead, Import.CsvValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                var fileInfo = new FileInfo(csvFile);
                // The limit is MAX_CSV_FILE_SIZE_IN_MB * 1024 * 1000 bytes; for example a value of
                // 5 allows up to 5,120,000 bytes, and a file of 5,120,001 bytes is refused with
                // the limit shown in the message.
                if (fileInfo.Length > (MAX_CSV_FILE_SIZE_IN_MB * 1024 * 1000))
                {
                    MessageBox.Show(string.Format(Import.CsvValidErrorFileTooBig, MAX_CSV_FILE_SIZE_IN_MB), Import.CsvValidErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the CSV file label, box, browse button and description only while index 1 is
        /// selected and hides them for every other index; the path already typed is kept.
        /// </summary>
        private void ComboBoxDbPasswordSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = comboBoxDbPasswordSource.SelectedIndex;
            labelDbPasswordSourceCsvFile.Visible = (index == 1);
            textBoxDbPasswordSourceCsvFile.Visible = (index == 1);
            buttonDbPasswordSourceCsvFile.Visible = (index == 1);
            labelDbCsvDescription.Visible = (index == 1);
        }

        #endregion

        #region import -> db -> form events

        private void CheckBoxDbImportNewOnly_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Red while checked, black otherwise.
        /// </summary>
        private void CheckBoxDbRemoveNotPresented_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxDbRemoveNotPresented.ForeColor = (checkBoxDbRemoveNotPresented.Checked) ? Color.Red : Color.Black;
        }

        private void CheckBoxDbOverwriteActivated_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxDbOverwriteActivated.ForeColor = (checkBoxDbOverwriteActivated.Checked) ? Color.Red : Color.Black;
        }

        private void CheckBoxDbSchedulerMonday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxDbScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxDbSchedulerTuesday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxDbScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxDbSchedulerWednesday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxDbScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxDbSchedulerThursday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxDbScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxDbSchedulerFriday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxDbScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxDbSchedulerSaturday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxDbScheduler_CheckedChanged(sender, e);
        }

        private void CheckBoxDbSchedulerSunday_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxDbScheduler_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Same day rule as for Ad, applied to the Db controls and skipped while Db integrated
        /// security is on.
        /// </summary>
        private void CheckBoxDbScheduler_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxDbIntegratedSecurity.Checked)
            {
                return;
            }
            bool scheduledDays = checkBoxDbSchedulerMonday.Checked || checkBoxDbSchedulerTuesday.Checked || checkBoxDbSchedulerWednesday.Checked || checkBoxDbSchedulerThursday.Checked || checkBoxDbSchedulerFriday.Checked || checkBoxDbSchedulerSaturday.Checked || checkBoxDbSchedulerSunday.Checked;
            if (scheduledDays)
            {
                checkBoxDbRememberPassword.Checked = true;
                checkBoxDbRememberPassword.Enabled = false;
            }
            else
            {
                if (FormEnabled)
                {
                    checkBoxDbRememberPassword.Enabled = true;
                }
            }
        }

        #endregion

        #region import

        /// <summary>
        /// Shared end of every Import button: writes the identifiers through ImportProvider, raises
        /// OnImported, re-enables the form, appends the report to the import log, then shows it in
        /// a modal ImportResultForm.
        /// </summary>
        private void ImportExternalIdentifiers(List<string> report, List<ExternalIdentifierModel> externalIdentifiers, bool importNewOnly, bool removeNotPresented, bool overwriteActivated)
        {
            // The form option means "only add new", while the provider takes "override existing",
            // so the flag is inverted: ImportNewOnly = true gives overrideExisting = false.
            bool overrideExisting = !importNewOnly;
            // The provider takes overwriteActivated before removeNotPresented, the reverse of this
            // method's parameters, so the two must not be passed positionally in this method's
            // order.
            ImportProvider.ImportExternalIdentifiers(report, externalIdentifiers, overrideExisting, overwriteActivated, removeNotPresented);

            // OnImported is raised only if someone subscribed, and before the form is re-enabled
            // or the report is shown.
            OnImported?.Invoke(this, EventArgs.Empty);

            // Re-enables the form that the Import click disabled and restores the default cursor.
            SetEnabledForm(true);
            Cursor.Current = Cursors.Default;

            // Each log entry is a header line with the current short date and time, then every
            // report line, then an empty line that separates it from the next entry.
            DateTime now = DateTime.Now;
            Logs.LogToFile(Logs.LOG_FILE_IMPORT_REPORT, $"--- {string.Format(Import.ReportManualImport, now.ToShortDateString(), now.ToShortTimeString())} -------------------------");
            Logs.LogToFile(Logs.LOG_FILE_IMPORT_REPORT, report);
            Logs.LogToFile(Logs.LOG_FILE_IMPORT_REPORT, string.Empty);

            // The result form gets the same report list that was just logged, and it is shown
            // modally after the form has been re-enabled.
            var importResultForm = new ImportResultForm(report);
            importResultForm.ShowDialog();
        }

        /// <summary>
        /// Shared end of every Test button: re-enables the form and shows how many identifiers were
        /// found. The report is neither logged nor displayed.
        /// </summary>
        private void TestExternalIdentifiers(List<string> report, List<ExternalIdentifierModel> externalIdentifiers)
        {
            SetEnabledForm(true);
            Cursor.Current = Cursors.Default;

            // A positive count gives an information message with the number (e.g. 42); an empty
            // list gives a warning instead.
            if (externalIdentifiers.Count > 0)
            {
                MessageBox.Show(string.Format(Import.GlobalCheckMessageSuccess, externalIdentifiers.Count), Import.GlobalCheckMessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(Import.GlobalCheckMessageNoIdentifierFound, Import.GlobalCheckMessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion

        #region page -> import -> common events

        /// <summary>
        /// Opens the media id conversion options dialog on the same file that the Import and Test
        /// buttons load their conversion options from.
        /// </summary>
        private void ButtonOptions_Click(object sender, EventArgs e)
        {
            var options = new MediaIdConvertorForm(Assets.ALVARIO, Global.AppTitle, ImportConfig.IMPORT_OPTIONS_FILENAME, null);
            options.ShowDialog();
        }

        #endregion
    }
}
