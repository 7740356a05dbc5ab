/*
 * Keeps the import form's controls and the saved import settings in step for four import sources:
 * Csv, Ad, Ads and Db. GetFormConfig reads every control into one ImportConfigModel, turning each
 * source's seven weekday checkboxes into a mask with DayHelpers.DaysToMask. SetFormConfig does the
 * reverse, using DayHelpers.DaysFromMask. SaveForm writes that snapshot to the file named by
 * ImportConfig.IMPORT_CONFIG_FILENAME, and LoadForm reads it back and applies it. SetEnabledForm
 * locks or unlocks the whole form, and FileCanRead checks that a path can be opened for reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ALVARIO.App;
using ALVARIO.Forms;
using ALVARIO.Log;
using ALVARIO.Server.Db;
using ALVARIO.Server.Utils;
using ALVARIO.Server.Utils.Helpers;
using ALVARIO.Server.Utils.Models;

namespace ALVARIO.Server
{
    internal partial class ImportForm : ALVARIOForm
    {        
        #region Form
        /// <summary>
        /// Turns every input and button on all four tabs on or off as a group. Where a source has
        /// an integrated security option, its username, password and remember-password controls
        /// stay disabled while that checkbox is ticked, even when enabled is true. After each
        /// source's scheduler controls are set, that source's scheduler CheckedChanged handler is
        /// called again.
        /// </summary>
        private void SetEnabledForm(bool enabled)
        {
            // Stores the requested state in FormEnabled before any control is changed, so
            // FormEnabled already holds the new value while the control updates below run.
            this.FormEnabled = enabled;

            // Import
            this.tabControlImport.Enabled = enabled;

            // Csv
            this.textBoxCsvFile.Enabled = enabled;
            // The file picker button follows the same flag as the path text box, so a locked form
            // cannot start a new file selection.
            this.buttonCsvFile.Enabled = enabled;            
            // The three import-behaviour options and the scheduler controls follow the flag
            // directly, with no dependency on other checkboxes.
            this.checkBoxCsvImportNewOnly.Enabled = enabled;
            this.checkBoxCsvRemoveNotPresented.Enabled = enabled;
            this.checkBoxCsvOverwriteActivated.Enabled = enabled;
            this.checkBoxCsvSchedulerMonday.Enabled = enabled;
            this.checkBoxCsvSchedulerTuesday.Enabled = enabled;
            this.checkBoxCsvSchedulerWednesday.Enabled = enabled;
            this.checkBoxCsvSchedulerThursday.Enabled = enabled;
            this.checkBoxCsvSchedulerFriday.Enabled = enabled;
            this.checkBoxCsvSchedulerSaturday.Enabled = enabled;
            this.checkBoxCsvSchedulerSunday.Enabled = enabled;
            this.comboBoxCsvSchedulerHour.Enabled = enabled;
            this.buttonCsvImport.Enabled = enabled;
            this.buttonCsvOptions.Enabled = enabled;
            this.buttonCsvTest.Enabled = enabled;

            // Ad
            this.textBoxAdPath.Enabled = enabled;
            this.checkBoxAdIntegratedSecurity.Enabled = enabled;
            // Credential fields need both conditions: with enabled true and integrated security
            // ticked, the result is true && false, so the field stays disabled; with integrated
            // security unticked it follows enabled.
            this.textBoxAdUsername.Enabled = enabled && !this.checkBoxAdIntegratedSecurity.Checked;
            this.textBoxAdPassword.Enabled = enabled && !this.checkBoxAdIntegratedSecurity.Checked;
            this.checkBoxAdRememberPassword.Enabled = enabled && !this.checkBoxAdIntegratedSecurity.Checked;
            this.textBoxAdFilter.Enabled = enabled;
            this.textBoxAdPropDomain.Enabled = enabled;
            this.textBoxAdRegexDomain.Enabled = enabled;
            this.textBoxAdPropUsername.Enabled = enabled;
            this.textBoxAdRegexUsername.Enabled = enabled;
            this.textBoxAdPropId.Enabled = enabled;
            this.textBoxAdRegexId.Enabled = enabled;
            this.textBoxAdPropName.Enabled = enabled;
            this.textBoxAdRegexName.Enabled = enabled;
            this.textBoxAdPropPassword.Enabled = enabled;
            this.textBoxAdRegexPassword.Enabled = enabled;
            this.checkBoxAdImportNewOnly.Enabled = enabled;
            this.checkBoxAdRemoveNotPresented.Enabled = enabled;
            this.checkBoxAdOverwriteActivated.Enabled = enabled;
            this.checkBoxAdSchedulerMonday.Enabled = enabled;
            this.checkBoxAdSchedulerTuesday.Enabled = enabled;
            this.checkBoxAdSchedulerWednesday.Enabled = enabled;
            this.checkBoxAdSchedulerThursday.Enabled = enabled;
            this.checkBoxAdSchedulerFriday.Enabled = enabled;
            this.checkBoxAdSchedulerSaturday.Enabled = enabled;
            this.checkBoxAdSchedulerSunday.Enabled = enabled;
            this.comboBoxAdSchedulerHour.Enabled = enabled;
            // Calls the handler directly with a null sender and EventArgs.Empty, so whatever it
            // works out from the Ad scheduler checkboxes is applied again after the plain
            // assignments above. The handler must accept a null sender. Because it runs after the
            // hour combo box is set, it can override that control's Enabled value.
            this.CheckBoxAdScheduler_CheckedChanged(null, EventArgs.Empty);
            this.buttonAdImport.Enabled = enabled;
            this.buttonAdOptions.Enabled = enabled;
            this.buttonAdTest.Enabled = enabled;

            // Ads
            this.comboBoxAdsProvider.Enabled = enabled;
            // Ads connection fields use the same integrated-security rule as the Ad tab for
            // username, password and remember-password.
            this.textBoxAdsServer.Enabled = enabled;
            this.textBoxAdsDatabase.Enabled = enabled;
            this.checkBoxAdsIntegratedSecurity.Enabled = enabled;
            this.textBoxAdsUsername.Enabled = enabled && !this.checkBoxAdsIntegratedSecurity.Checked;
            this.textBoxAdsPassword.Enabled = enabled && !this.checkBoxAdsIntegratedSecurity.Checked;
            this.checkBoxAdsRememberPassword.Enabled = enabled && !this.checkBoxAdsIntegratedSecurity.Checked;
            // These Ads-specific options are enabled with the form and do not depend on any other
            // control here.
            this.checkBoxAdsUseCode2.Enabled = enabled;
            this.comboBoxAdsUsername.Enabled = enabled;
            this.checkBoxAdsUseIntrawebPassword.Enabled = enabled;
            this.textBoxAdsDivisionTypes.Enabled = enabled;
            this.textBoxAdsDivisions.Enabled = enabled;
            this.textBoxAdsDomain.Enabled = enabled;            
            this.checkBoxAdsImportNewOnly.Enabled = enabled;
            this.checkBoxAdsRemoveNotPresented.Enabled = enabled;
            this.checkBoxAdsOverwriteActivated.Enabled = enabled;
            this.checkBoxAdsSchedulerMonday.Enabled = enabled;
            this.checkBoxAdsSchedulerTuesday.Enabled = enabled;
            this.checkBoxAdsSchedulerWednesday.Enabled = enabled;
            this.checkBoxAdsSchedulerThursday.Enabled = enabled;
            this.checkBoxAdsSchedulerFriday.Enabled = enabled;
            this.checkBoxAdsSchedulerSaturday.Enabled = enabled;
            this.checkBoxAdsSchedulerSunday.Enabled = enabled;
            this.comboBoxAdsSchedulerHour.Enabled = enabled;
            // Reapplies the Ads scheduler handler for the same reason as on the Ad tab, after its
            // hour combo box has been set.
            this.CheckBoxAdsScheduler_CheckedChanged(null, EventArgs.Empty);
            this.buttonAdsImport.Enabled = enabled;
            this.buttonAdsOptions.Enabled = enabled;
            this.buttonAdsTest.Enabled = enabled;

            // Db
            this.comboBoxDbProvider.Enabled = enabled;
            this.textBoxDbServer.Enabled = enabled;
            this.textBoxDbDatabase.Enabled = enabled;
            this.checkBoxDbIntegratedSecurity.Enabled = enabled;
            // Db credentials follow the same rule: they are only enabled when the form is enabled
            // and integrated security is off.
            this.textBoxDbUsername.Enabled = enabled && !this.checkBoxDbIntegratedSecurity.Checked;
            this.textBoxDbPassword.Enabled = enabled && !this.checkBoxDbIntegratedSecurity.Checked;
            this.checkBoxDbRememberPassword.Enabled = enabled && !this.checkBoxDbIntegratedSecurity.Checked;
            this.textBoxDbSqlQuery.Enabled = enabled;
            // The password-source combo box and its CSV file controls are all enabled together,
            // whatever password source is currently selected.
            this.comboBoxDbPasswordSource.Enabled = enabled;
            this.textBoxDbPasswordSourceCsvFile.Enabled = enabled;
            this.buttonDbPasswordSourceCsvFile.Enabled = enabled;
            this.checkBoxDbImportNewOnly.Enabled = enabled;
            this.checkBoxDbRemoveNotPresented.Enabled = enabled;
            this.checkBoxDbOverwriteActivated.Enabled = enabled;
            this.checkBoxDbSchedulerMonday.Enabled = enabled;
            this.checkBoxDbSchedulerTuesday.Enabled = enabled;
            this.checkBoxDbSchedulerWednesday.Enabled = enabled;
            this.checkBoxDbSchedulerThursday.Enabled = enabled;
            this.checkBoxDbSchedulerFriday.Enabled = enabled;
            this.checkBoxDbSchedulerSaturday.Enabled = enabled;
            this.checkBoxDbSchedulerSunday.Enabled = enabled;
            this.comboBoxDbSchedulerHour.Enabled = enabled;
            // Reapplies the Db scheduler handler after its controls are set, as on the other tabs.
            this.CheckBoxDbScheduler_CheckedChanged(null, EventArgs.Empty);
            this.buttonDbImport.Enabled = enabled;
            this.buttonDbOptions.Enabled = enabled;
            this.buttonDbTest.Enabled = enabled;
        }

        /// <summary>
        /// Builds a new ImportConfigModel from the current state of the controls, without reading
        /// the saved file. Combo boxes are stored by SelectedIndex, so a combo box with nothing
        /// selected gives -1. Password text is copied whatever RememberPassword is set to; it is
        /// SetFormConfig that leaves it out on restore when that flag is off.
        /// </summary>
        private ImportConfigModel GetFormConfig()
        {
            // Weekdays are added in Monday-to-Sunday order. For example, with only Monday and
            // Friday ticked, the list is [Monday, Friday], and that list is what DaysToMask turns
            // into ScheduleDays. With no day ticked, the list is empty.
            var csvScheduleDays = new List<Day>();
            if (this.checkBoxCsvSchedulerMonday.Checked) csvScheduleDays.Add(Day.Monday);
            if (this.checkBoxCsvSchedulerTuesday.Checked) csvScheduleDays.Add(Day.Tuesday);
            if (this.checkBoxCsvSchedulerWednesday.Checked) csvScheduleDays.Add(Day.Wednesday);
            if (this.checkBoxCsvSchedulerThursday.Checked) csvScheduleDays.Add(Day.Thursday);
            if (this.checkBoxCsvSchedulerFriday.Checked) csvScheduleDays.Add(Day.Friday);
            if (this.checkBoxCsvSchedulerSaturday.Checked) csvScheduleDays.Add(Day.Saturday);
            if (this.checkBoxCsvSchedulerSunday.Checked) csvScheduleDays.Add(Day.Sunday);

            // The Ad, Ads and Db day lists below are built the same way from their own tabs'
            // checkboxes.
            var adScheduleDays = new List<Day>();
            if (this.checkBoxAdSchedulerMonday.Checked) adScheduleDays.Add(Day.Monday);
            if (this.checkBoxAdSchedulerTuesday.Checked) adScheduleDays.Add(Day.Tuesday);
            if (this.checkBoxAdSchedulerWednesday.Checked) adScheduleDays.Add(Day.Wednesday);
            if (this.checkBoxAdSchedulerThursday.Checked) adScheduleDays.Add(Day.Thursday);
            if (this.checkBoxAdSchedulerFriday.Checked) adScheduleDays.Add(Day.Friday);
            if (this.checkBoxAdSchedulerSaturday.Checked) adScheduleDays.Add(Day.Saturday);
            if (this.checkBoxAdSchedulerSunday.Checked) adScheduleDays.Add(Day.Sunday);

            var adsScheduleDays = new List<Day>();
            if (this.checkBoxAdsSchedulerMonday.Checked) adsScheduleDays.Add(Day.Monday);
            if (this.checkBoxAdsSchedulerTuesday.Checked) adsScheduleDays.Add(Day.Tuesday);
            if (this.checkBoxAdsSchedulerWednesday.Checked) adsScheduleDays.Add(Day.Wednesday);
            if (this.checkBoxAdsSchedulerThursday.Checked) adsScheduleDays.Add(Day.Thursday);
            if (this.checkBoxAdsSchedulerFriday.Checked) adsScheduleDays.Add(Day.Friday);
            if (this.checkBoxAdsSchedulerSaturday.Checked) adsScheduleDays.Add(Day.Saturday);
            if (this.checkBoxAdsSchedulerSunday.Checked) adsScheduleDays.Add(Day.Sunday);

            var dbScheduleDays = new List<Day>();
            if (this.checkBoxDbSchedulerMonday.Checked) dbScheduleDays.Add(Day.Monday);
            if (this.checkBoxDbSchedulerTuesday.Checked) dbScheduleDays.Add(Day.Tuesday);
            if (this.checkBoxDbSchedulerWednesday.Checked) dbScheduleDays.Add(Day.Wednesday);
            if (this.checkBoxDbSchedulerThursday.Checked) dbScheduleDays.Add(Day.Thursday);
            if (this.checkBoxDbSchedulerFriday.Checked) dbScheduleDays.Add(Day.Friday);
            if (this.checkBoxDbSchedulerSaturday.Checked) dbScheduleDays.Add(Day.Saturday);
            if (this.checkBoxDbSchedulerSunday.Checked) dbScheduleDays.Add(Day.Sunday);

            // Tab records which import tab is selected, so a later SetFormConfig reopens the form
            // on that tab. Provider, LoginUsername, PasswordSource and ScheduleHour are stored as
            // list positions, not as item text, so they only restore correctly while the combo box
            // items stay in the same order.
            var config = new ImportConfigModel
            {
                Tab = this.tabControlImport.SelectedIndex,
                Csv = new ImportConfigCsvModel
                {
                    FilePath = this.textBoxCsvFile.Text,
                    ImportNewOnly = this.checkBoxCsvImportNewOnly.Checked,
                    RemoveNotPresented = this.checkBoxCsvRemoveNotPresented.Checked,
                    OverwriteActivated = this.checkBoxCsvOverwriteActivated.Checked,
                    ScheduleHour = this.comboBoxCsvSchedulerHour.SelectedIndex,
                    ScheduleDays = DayHelpers.DaysToMask(csvScheduleDays)
                },
                Ad = new ImportConfigAdModel
                {
                    Path = this.textBoxAdPath.Text,
                    IntegratedSecurity = this.checkBoxAdIntegratedSecurity.Checked,
                    Username = this.textBoxAdUsername.Text,
                    Password = this.textBoxAdPassword.Text,
                    RememberPassword = this.checkBoxAdRememberPassword.Checked,
                    Filter = this.textBoxAdFilter.Text,
                    PropDomain = this.textBoxAdPropDomain.Text,
                    RegexDomain = this.textBoxAdRegexDomain.Text,
                    PropUsername = this.textBoxAdPropUsername.Text,
                    RegexUsername = this.textBoxAdRegexUsername.Text,
                    PropId = this.textBoxAdPropId.Text,
                    RegexId = this.textBoxAdRegexId.Text,
                    PropName = this.textBoxAdPropName.Text,
                    RegexName = this.textBoxAdRegexName.Text,
                    PropPassword = this.textBoxAdPropPassword.Text,
                    RegexPassword = this.textBoxAdRegexPassword.Text,
                    ImportNewOnly = this.checkBoxAdImportNewOnly.Checked,
                    RemoveNotPresented = this.checkBoxAdRemoveNotPresented.Checked,
                    OverwriteActivated = this.checkBoxAdOverwriteActivated.Checked,
                    ScheduleHour = this.comboBoxAdSchedulerHour.SelectedIndex,
                    ScheduleDays = DayHelpers.DaysToMask(adScheduleDays)
                },
                Ads = new ImportConfigAdsModel
                {
                    Provider = this.comboBoxAdsProvider.SelectedIndex,
                    Server = this.textBoxAdsServer.Text,
                    Database = this.textBoxAdsDatabase.Text,
                    IntegratedSecurity = this.checkBoxAdsIntegratedSecurity.Checked,
                    Username = this.textBoxAdsUsername.Text,
                    Password = this.textBoxAdsPassword.Text,
                    RememberPassword = this.checkBoxAdsRememberPassword.Checked,
                    UseCode2 = this.checkBoxAdsUseCode2.Checked,
                    LoginUsername = this.comboBoxAdsUsername.SelectedIndex,
                    UseIntrawebPassword = this.checkBoxAdsUseIntrawebPassword.Checked,
                    DivisionTypes = this.textBoxAdsDivisionTypes.Text,
                    Divisions = this.textBoxAdsDivisions.Text,
                    Domain = this.textBoxAdsDomain.Text,                    
                    ImportNewOnly = this.checkBoxAdsImportNewOnly.Checked,
                    RemoveNotPresented = this.checkBoxAdsRemoveNotPresented.Checked,
                    OverwriteActivated = this.checkBoxAdsOverwriteActivated.Checked,
                    ScheduleHour = this.comboBoxAdsSchedulerHour.SelectedIndex,
                    ScheduleDays = DayHelpers.DaysToMask(adsScheduleDays)
                },
                Db = new ImportConfigDbModel
                {
                    Provider = this.comboBoxDbProvider.SelectedIndex,
                    Server = this.textBoxDbServer.Text,
                    Database = this.textBoxDbDatabase.Text,
                    IntegratedSecurity = this.checkBoxDbIntegratedSecurity.Checked,
                    Username = this.textBoxDbUsername.Text,
                    Password = this.textBoxDbPassword.Text,
                    RememberPassword = this.checkBoxDbRememberPassword.Checked,
                    ImportNewOnly = this.checkBoxDbImportNewOnly.Checked,
                    RemoveNotPresented = this.checkBoxDbRemoveNotPresented.Checked,
                    OverwriteActivated = this.checkBoxDbOverwriteActivated.Checked,
                    SqlQuery = this.textBoxDbSqlQuery.Text,
                    PasswordSource = this.comboBoxDbPasswordSource.SelectedIndex,
                    PasswordSourceCsvFile = this.textBoxDbPasswordSourceCsvFile.Text,
                    ScheduleHour = this.comboBoxDbSchedulerHour.SelectedIndex,
                    ScheduleDays = DayHelpers.DaysToMask(dbScheduleDays)
                }
            };
            // Returns a new object on each call; nothing in the form keeps a reference to it.
            return config;
        }

        /// <summary>
        /// Copies a saved configuration into the controls, one tab after another. The whole body is
        /// inside a try block with an empty catch, so any exception stops the copy where it
        /// happens, with no message. Controls set before that point keep their new values, and
        /// later ones keep their old values. Examples are a missing section (a null Csv, Ad, Ads or
        /// Db) or a SelectedIndex outside -1 to Count-1, which makes ComboBox throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void SetFormConfig(ImportConfigModel config)
        {
            try
            {
                // The tab is restored first, so it is still applied if a later step throws.
                this.tabControlImport.SelectedIndex = config.Tab;

                // Csv
                this.textBoxCsvFile.Text = config.Csv.FilePath ?? string.Empty;
                // Null strings are replaced with empty text throughout, so a section with unset
                // string properties still fills its text boxes.
                this.checkBoxCsvImportNewOnly.Checked = config.Csv.ImportNewOnly;
                this.checkBoxCsvRemoveNotPresented.Checked = config.Csv.RemoveNotPresented;
                this.checkBoxCsvOverwriteActivated.Checked = config.Csv.OverwriteActivated;
                // Decodes the mask once into a day list, then ticks each weekday checkbox if that
                // day is in the list. A mask that decodes to no days unticks all seven.
                var csvScheduleDays = DayHelpers.DaysFromMask(config.Csv.ScheduleDays);
                this.checkBoxCsvSchedulerMonday.Checked = csvScheduleDays.Contains(Day.Monday);
                this.checkBoxCsvSchedulerTuesday.Checked = csvScheduleDays.Contains(Day.Tuesday);
                this.checkBoxCsvSchedulerWednesday.Checked = csvScheduleDays.Contains(Day.Wednesday);
                this.checkBoxCsvSchedulerThursday.Checked = csvScheduleDays.Contains(Day.Thursday);
                this.checkBoxCsvSchedulerFriday.Checked = csvScheduleDays.Contains(Day.Friday);
                this.checkBoxCsvSchedulerSaturday.Checked = csvScheduleDays.Contains(Day.Saturday);
                this.checkBoxCsvSchedulerSunday.Checked = csvScheduleDays.Contains(Day.Sunday);
                // The hour combo box is set by position, so it gets the same index that
                // GetFormConfig saved.
                this.comboBoxCsvSchedulerHour.SelectedIndex = config.Csv.ScheduleHour;

                // Ad
                this.textBoxAdPath.Text = config.Ad.Path ?? string.Empty;
                // Integrated security is restored before the credential fields. The credentials
                // are filled in whether or not they end up enabled.
                this.checkBoxAdIntegratedSecurity.Checked = config.Ad.IntegratedSecurity;
                this.textBoxAdUsername.Text = config.Ad.Username ?? string.Empty;
                // Reads as RememberPassword ? (Password ?? "") : "". For example, RememberPassword
                // false with Password "x" gives an empty box, and RememberPassword true with a
                // null Password also gives an empty box.
                this.textBoxAdPassword.Text = config.Ad.RememberPassword ? config.Ad.Password ?? string.Empty : string.Empty;
                this.checkBoxAdRememberPassword.Checked = config.Ad.RememberPassword;
                this.textBoxAdFilter.Text = config.Ad.Filter ?? string.Empty;
                this.textBoxAdPropDomain.Text = config.Ad.PropDomain ?? string.Empty;
                this.textBoxAdRegexDomain.Text = config.Ad.RegexDomain ?? string.Empty;
                this.textBoxAdPropUsername.Text = config.Ad.PropUsername ?? string.Empty;
                this.textBoxAdRegexUsername.Text = config.Ad.RegexUsername ?? string.Empty;
                this.textBoxAdPropId.Text = config.Ad.PropId ?? string.Empty;
                this.textBoxAdRegexId.Text = config.Ad.RegexId ?? string.Empty;
                this.textBoxAdPropName.Text = config.Ad.PropName ?? string.Empty;
                this.textBoxAdRegexName.Text = config.Ad.RegexName ?? string.Empty;
                this.textBoxAdPropPassword.Text = config.Ad.PropPassword ?? string.Empty;
                this.textBoxAdRegexPassword.Text = config.Ad.RegexPassword ?? string.Empty;
                this.checkBoxAdImportNewOnly.Checked = config.Ad.ImportNewOnly;
                this.checkBoxAdRemoveNotPresented.Checked = config.Ad.RemoveNotPresented;
                this.checkBoxAdOverwriteActivated.Checked = config.Ad.OverwriteActivated;
                // The Ad schedule is decoded the same way as the Csv one.
                var adScheduleDays = DayHelpers.DaysFromMask(config.Ad.ScheduleDays);
                this.checkBoxAdSchedulerMonday.Checked = adScheduleDays.Contains(Day.Monday);
                this.checkBoxAdSchedulerTuesday.Checked = adScheduleDays.Contains(Day.Tuesday);
                this.checkBoxAdSchedulerWednesday.Checked = adScheduleDays.Contains(Day.Wednesday);
                this.checkBoxAdSchedulerThursday.Checked = adScheduleDays.Contains(Day.Thursday);
                this.checkBoxAdSchedulerFriday.Checked = adScheduleDays.Contains(Day.Friday);
                this.checkBoxAdSchedulerSaturday.Checked = adScheduleDays.Contains(Day.Saturday);
                this.checkBoxAdSchedulerSunday.Checked = adScheduleDays.Contains(Day.Sunday);
                this.comboBoxAdSchedulerHour.SelectedIndex = config.Ad.ScheduleHour;

                // Ads
                this.comboBoxAdsProvider.SelectedIndex = config.Ads.Provider;
                // The Ads provider index has already been restored on the line above, before these
                // connection fields.
                this.textBoxAdsServer.Text = config.Ads.Server ?? string.Empty;
                this.textBoxAdsDatabase.Text = config.Ads.Database ?? string.Empty;
                this.checkBoxAdsIntegratedSecurity.Checked = config.Ads.IntegratedSecurity;
                this.textBoxAdsUsername.Text = config.Ads.Username ?? string.Empty;
                // Same remember-password rule as on the Ad tab: the stored password is shown only
                // when RememberPassword is true.
                this.textBoxAdsPassword.Text = config.Ads.RememberPassword ? config.Ads.Password ?? string.Empty : string.Empty;
                this.checkBoxAdsRememberPassword.Checked = config.Ads.RememberPassword;
                this.checkBoxAdsUseCode2.Checked = config.Ads.UseCode2;
                // LoginUsername is restored as a position in comboBoxAdsUsername, matching how
                // GetFormConfig saved it.
                this.comboBoxAdsUsername.SelectedIndex = config.Ads.LoginUsername;
                this.checkBoxAdsUseIntrawebPassword.Checked = config.Ads.UseIntrawebPassword;
                this.textBoxAdsDivisionTypes.Text = config.Ads.DivisionTypes ?? string.Empty;
                this.textBoxAdsDivisions.Text = config.Ads.Divisions ?? string.Empty;
                this.textBoxAdsDomain.Text = config.Ads.Domain ?? string.Empty;
                this.checkBoxAdsImportNewOnly.Checked = config.Ads.ImportNewOnly;
                this.checkBoxAdsRemoveNotPresented.Checked = config.Ads.RemoveNotPresented;
                this.checkBoxAdsOverwriteActivated.Checked = config.Ads.OverwriteActivated;
                // The Ads schedule is decoded the same way as the Csv one.
                var adsScheduleDays = DayHelpers.DaysFromMask(config.Ads.ScheduleDays);
                this.checkBoxAdsSchedulerMonday.Checked = adsScheduleDays.Contains(Day.Monday);
                this.checkBoxAdsSchedulerTuesday.Checked = adsScheduleDays.Contains(Day.Tuesday);
                this.checkBoxAdsSchedulerWednesday.Checked = adsScheduleDays.Contains(Day.Wednesday);
                this.checkBoxAdsSchedulerThursday.Checked = adsScheduleDays.Contains(Day.Thursday);
                this.checkBoxAdsSchedulerFriday.Checked = adsScheduleDays.Contains(Day.Friday);
                this.checkBoxAdsSchedulerSaturday.Checked = adsScheduleDays.Contains(Day.Saturday);
                this.checkBoxAdsSchedulerSunday.Checked = adsScheduleDays.Contains(Day.Sunday);
                this.comboBoxAdsSchedulerHour.SelectedIndex = config.Ads.ScheduleHour;

                // Db                
                this.comboBoxDbProvider.SelectedIndex = config.Db.Provider;
                // The Db provider index has already been restored on the line above, before these
                // connection fields.
                this.textBoxDbServer.Text = config.Db.Server ?? string.Empty;
                this.textBoxDbDatabase.Text = config.Db.Database ?? string.Empty;
                this.checkBoxDbIntegratedSecurity.Checked = config.Db.IntegratedSecurity;
                this.textBoxDbUsername.Text = config.Db.Username ?? string.Empty;
                // Same remember-password rule as on the other tabs, applied to the Db password.
                this.textBoxDbPassword.Text = config.Db.RememberPassword ? config.Db.Password ?? string.Empty : string.Empty;
                this.checkBoxDbRememberPassword.Checked = config.Db.RememberPassword;
                this.checkBoxDbImportNewOnly.Checked = config.Db.ImportNewOnly;
                this.checkBoxDbRemoveNotPresented.Checked = config.Db.RemoveNotPresented;
                this.checkBoxDbOverwriteActivated.Checked = config.Db.OverwriteActivated;
                this.textBoxDbSqlQuery.Text = config.Db.SqlQuery ?? string.Empty;
                // PasswordSource is restored by position. The CSV path on the next line is filled
                // in whatever source is selected.
                this.comboBoxDbPasswordSource.SelectedIndex = config.Db.PasswordSource;
                this.textBoxDbPasswordSourceCsvFile.Text = config.Db.PasswordSourceCsvFile ?? string.Empty;
                // The Db schedule is decoded the same way as the Csv one.
                var dbScheduleDays = DayHelpers.DaysFromMask(config.Db.ScheduleDays);
                this.checkBoxDbSchedulerMonday.Checked = dbScheduleDays.Contains(Day.Monday);
                this.checkBoxDbSchedulerTuesday.Checked = dbScheduleDays.Contains(Day.Tuesday);
                this.checkBoxDbSchedulerWednesday.Checked = dbScheduleDays.Contains(Day.Wednesday);
                this.checkBoxDbSchedulerThursday.Checked = dbScheduleDays.Contains(Day.Thursday);
                this.checkBoxDbSchedulerFriday.Checked = dbScheduleDays.Contains(Day.Friday);
                this.checkBoxDbSchedulerSaturday.Checked = dbScheduleDays.Contains(Day.Saturday);
                this.checkBoxDbSchedulerSunday.Checked = dbScheduleDays.Contains(Day.Sunday);
                // The last assignment in the block, so it is the first step skipped if anything
                // earlier throws.
                this.comboBoxDbSchedulerHour.SelectedIndex = config.Db.ScheduleHour;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the saved configuration from the file named by ImportConfig.IMPORT_CONFIG_FILENAME
        /// and applies it with SetFormConfig.
        /// </summary>
        private void LoadForm()
        {
            var config = ALVARIO.Server.Utils.BaseXmlSerializable<ImportConfigModel>.LoadFromXml(ImportConfig.IMPORT_CONFIG_FILENAME);
            // When LoadFromXml returns null, the controls keep their current values.
            if (config != null) this.SetFormConfig(config);
        }

        /// <summary>
        /// Saves the current state of the controls by building a fresh snapshot with GetFormConfig
        /// and passing it straight to SaveToXml with the same file name that LoadForm reads. No
        /// other copy of the settings is kept in memory.
        /// </summary>
        private void SaveForm()
        {
            ALVARIO.Server.Utils.BaseXmlSerializable<ImportConfigModel>.SaveToXml(this.GetFormConfig(), ImportConfig.IMPORT_CONFIG_FILENAME);
        }

        /// <summary>
        /// Reports whether the file at path can be opened for reading right now. It does this by
        /// actually opening it with FileMode.Open and disposing the stream straight away. Any
        /// exception gives false: a missing file, a null or empty path, no permission, or a sharing
        /// conflict. File.Open with these arguments asks for FileShare.None, so a file that another
        /// handle already has open also gives false.
        /// </summary>
        private bool FileCanRead(string path)
        {
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.Read))
                {
                    // Returning from inside the using block still disposes the stream, so no
                    // handle stays open after the check.
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        #endregion        

        /// <summary>
        /// Standard form disposal: the designer's components container is released only on an
        /// explicit Dispose call where components is not null, and base.Dispose is called
        /// afterwards in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
