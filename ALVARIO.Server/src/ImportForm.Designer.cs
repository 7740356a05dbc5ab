using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using ALVARIO.Forms;
using ALVARIO.Services.Shared;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Utils;
using ALVARIO.Server.Db;
using ALVARIO.PasswordManager.Shared;
using ALVARIO.PasswordStorage.Entities;

namespace ALVARIO.Server {
	partial class ImportForm : ALVARIOForm {
		/// <summary>
		/// Builds the four import tabs (CSV file, AD / LDAP, ADS / APS, SQL DB) with the same
		/// layout pattern: connection fields at the top, a "Setting" group with three import rules,
		/// a "Scheduler" group with seven day boxes and an hour list, then Check, Options and
		/// Import buttons in a row. Event handlers wired here must exist in the other part of this
		/// partial class, or the form will not compile.
		/// </summary>
		void InitializeComponent () {
						this.tabControlImport = new System.Windows.Forms.TabControl();
						this.tabPage1 = new System.Windows.Forms.TabPage();
						this.groupBoxCsvSetting = new System.Windows.Forms.GroupBox();
						this.checkBoxCsvOverwriteActivated = new System.Windows.Forms.CheckBox();
						this.checkBoxCsvImportNewOnly = new System.Windows.Forms.CheckBox();
						this.checkBoxCsvRemoveNotPresented = new System.Windows.Forms.CheckBox();
						this.groupBoxCsvScheduler = new System.Windows.Forms.GroupBox();
						this.comboBoxCsvSchedulerHour = new System.Windows.Forms.ComboBox();
						this.checkBoxCsvSchedulerSunday = new System.Windows.Forms.CheckBox();
						this.checkBoxCsvSchedulerSaturday = new System.Windows.Forms.CheckBox();
						this.checkBoxCsvSchedulerFriday = new System.Windows.Forms.CheckBox();
						this.checkBoxCsvSchedulerThursday = new System.Windows.Forms.CheckBox();
						this.checkBoxCsvSchedulerWednesday = new System.Windows.Forms.CheckBox();
						this.checkBoxCsvSchedulerTuesday = new System.Windows.Forms.CheckBox();
						this.checkBoxCsvSchedulerMonday = new System.Windows.Forms.CheckBox();
						this.labelCsvScheduler = new System.Windows.Forms.Label();
						this.buttonCsvTest = new System.Windows.Forms.Button();
						this.buttonCsvOptions = new System.Windows.Forms.Button();
						this.labelCsvTitle = new System.Windows.Forms.Label();
						this.buttonCsvImport = new System.Windows.Forms.Button();
						this.labelCsvDescription = new System.Windows.Forms.Label();
						this.buttonCsvFile = new System.Windows.Forms.Button();
						this.textBoxCsvFile = new System.Windows.Forms.TextBox();
						this.labelCsvFile = new System.Windows.Forms.Label();
						this.tabPage2 = new System.Windows.Forms.TabPage();
						this.groupBoxAdSetting = new System.Windows.Forms.GroupBox();
						this.checkBoxAdOverwriteActivated = new System.Windows.Forms.CheckBox();
						this.checkBoxAdImportNewOnly = new System.Windows.Forms.CheckBox();
						this.checkBoxAdRemoveNotPresented = new System.Windows.Forms.CheckBox();
						this.groupBoxAdScheduler = new System.Windows.Forms.GroupBox();
						this.comboBoxAdSchedulerHour = new System.Windows.Forms.ComboBox();
						this.checkBoxAdSchedulerSunday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdSchedulerSaturday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdSchedulerFriday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdSchedulerThursday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdSchedulerWednesday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdSchedulerTuesday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdSchedulerMonday = new System.Windows.Forms.CheckBox();
						this.labelAdScheduler = new System.Windows.Forms.Label();
						this.labelAdDescription = new System.Windows.Forms.Label();
						this.buttonAdTest = new System.Windows.Forms.Button();
						this.buttonAdOptions = new System.Windows.Forms.Button();
						this.buttonAdImport = new System.Windows.Forms.Button();
						this.labelAdProperties = new System.Windows.Forms.Label();
						this.textBoxAdRegexPassword = new System.Windows.Forms.TextBox();
						this.labelAdRegexPassword = new System.Windows.Forms.Label();
						this.textBoxAdPropPassword = new System.Windows.Forms.TextBox();
						this.labelAdPropPassword = new System.Windows.Forms.Label();
						this.textBoxAdRegexName = new System.Windows.Forms.TextBox();
						this.labelAdRegexName = new System.Windows.Forms.Label();
						this.textBoxAdPropName = new System.Windows.Forms.TextBox();
						this.labelAdPropName = new System.Windows.Forms.Label();
						this.textBoxAdRegexId = new System.Windows.Forms.TextBox();
						this.labelAdRegexId = new System.Windows.Forms.Label();
						this.textBoxAdPropId = new System.Windows.Forms.TextBox();
						this.labelAdPropId = new System.Windows.Forms.Label();
						this.textBoxAdRegexUsername = new System.Windows.Forms.TextBox();
						this.labelAdRegexUsername = new System.Windows.Forms.Label();
						this.textBoxAdPropUsername = new System.Windows.Forms.TextBox();
						this.labelAdPropUsername = new System.Windows.Forms.Label();
						this.textBoxAdRegexDomain = new System.Windows.Forms.TextBox();
						this.labelAdRegexDomain = new System.Windows.Forms.Label();
						this.textBoxAdPropDomain = new System.Windows.Forms.TextBox();
						this.labelAdPropDomain = new System.Windows.Forms.Label();
						this.textBoxAdFilter = new System.Windows.Forms.TextBox();
						this.labelAdFilter = new System.Windows.Forms.Label();
						this.checkBoxAdRememberPassword = new System.Windows.Forms.CheckBox();
						this.textBoxAdPassword = new System.Windows.Forms.TextBox();
						this.labelAdPassword = new System.Windows.Forms.Label();
						this.textBoxAdUsername = new System.Windows.Forms.TextBox();
						this.labelAdUsername = new System.Windows.Forms.Label();
						this.checkBoxAdIntegratedSecurity = new System.Windows.Forms.CheckBox();
						this.textBoxAdPath = new System.Windows.Forms.TextBox();
						this.labelAdPath = new System.Windows.Forms.Label();
						this.labelAdTitle = new System.Windows.Forms.Label();
						this.tabPage3 = new System.Windows.Forms.TabPage();
						this.comboBoxAdsUsername = new System.Windows.Forms.ComboBox();
						this.labelAdsUser = new System.Windows.Forms.Label();
						this.textBoxAdsDivisions = new System.Windows.Forms.TextBox();
						this.labelAdsDivisions = new System.Windows.Forms.Label();
						this.textBoxAdsDivisionTypes = new System.Windows.Forms.TextBox();
						this.labelAdsDivisionTypes = new System.Windows.Forms.Label();
						this.groupBoxAdsSetting = new System.Windows.Forms.GroupBox();
						this.checkBoxAdsOverwriteActivated = new System.Windows.Forms.CheckBox();
						this.checkBoxAdsImportNewOnly = new System.Windows.Forms.CheckBox();
						this.checkBoxAdsRemoveNotPresented = new System.Windows.Forms.CheckBox();
						this.groupBoxAdsScheduler = new System.Windows.Forms.GroupBox();
						this.comboBoxAdsSchedulerHour = new System.Windows.Forms.ComboBox();
						this.checkBoxAdsSchedulerSunday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdsSchedulerSaturday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdsSchedulerFriday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdsSchedulerThursday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdsSchedulerWednesday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdsSchedulerTuesday = new System.Windows.Forms.CheckBox();
						this.checkBoxAdsSchedulerMonday = new System.Windows.Forms.CheckBox();
						this.labelAdsScheduler = new System.Windows.Forms.Label();
						this.checkBoxAdsUseIntrawebPassword = new System.Windows.Forms.CheckBox();
						this.checkBoxAdsUseCode2 = new System.Windows.Forms.CheckBox();
						this.buttonAdsTest = new System.Windows.Forms.Button();
						this.labelAdsDescription = new System.Windows.Forms.Label();
						this.textBoxAdsDomain = new System.Windows.Forms.TextBox();
						this.labelAdsDomain = new System.Windows.Forms.Label();
						this.comboBoxAdsProvider = new System.Windows.Forms.ComboBox();
						this.labelAdsProvider = new System.Windows.Forms.Label();
						this.checkBoxAdsRememberPassword = new System.Windows.Forms.CheckBox();
						this.buttonAdsOptions = new System.Windows.Forms.Button();
						this.buttonAdsImport = new System.Windows.Forms.Button();
						this.textBoxAdsPassword = new System.Windows.Forms.TextBox();
						this.labelAdsPassword = new System.Windows.Forms.Label();
						this.textBoxAdsUsername = new System.Windows.Forms.TextBox();
						this.labelAdsUsername = new System.Windows.Forms.Label();
						this.checkBoxAdsIntegratedSecurity = new System.Windows.Forms.CheckBox();
						this.textBoxAdsDatabase = new System.Windows.Forms.TextBox();
						this.labelAdsDatabase = new System.Windows.Forms.Label();
						this.textBoxAdsServer = new System.Windows.Forms.TextBox();
						this.labelAdsServer = new System.Windows.Forms.Label();
						this.labelAdsTitle = new System.Windows.Forms.Label();
						this.tabPage4 = new System.Windows.Forms.TabPage();
						this.labelDbSqlQueryDescription = new System.Windows.Forms.Label();
						this.labelDbExternalPasswords = new System.Windows.Forms.Label();
						this.labelDbPasswordSourceCsvFile = new System.Windows.Forms.Label();
						this.buttonDbPasswordSourceCsvFile = new System.Windows.Forms.Button();
						this.textBoxDbPasswordSourceCsvFile = new System.Windows.Forms.TextBox();
						this.comboBoxDbPasswordSource = new System.Windows.Forms.ComboBox();
						this.labelDbPasswordSource = new System.Windows.Forms.Label();
						this.textBoxDbSqlQuery = new System.Windows.Forms.TextBox();
						this.labelDbSqlQuery = new System.Windows.Forms.Label();
						this.groupBoxDbSetting = new System.Windows.Forms.GroupBox();
						this.checkBoxDbOverwriteActivated = new System.Windows.Forms.CheckBox();
						this.checkBoxDbImportNewOnly = new System.Windows.Forms.CheckBox();
						this.checkBoxDbRemoveNotPresented = new System.Windows.Forms.CheckBox();
						this.groupBoxDbScheduler = new System.Windows.Forms.GroupBox();
						this.comboBoxDbSchedulerHour = new System.Windows.Forms.ComboBox();
						this.checkBoxDbSchedulerSunday = new System.Windows.Forms.CheckBox();
						this.checkBoxDbSchedulerSaturday = new System.Windows.Forms.CheckBox();
						this.checkBoxDbSchedulerFriday = new System.Windows.Forms.CheckBox();
						this.checkBoxDbSchedulerThursday = new System.Windows.Forms.CheckBox();
						this.checkBoxDbSchedulerWednesday = new System.Windows.Forms.CheckBox();
						this.checkBoxDbSchedulerTuesday = new System.Windows.Forms.CheckBox();
						this.checkBoxDbSchedulerMonday = new System.Windows.Forms.CheckBox();
						this.labelDbScheduler = new System.Windows.Forms.Label();
						this.buttonDbTest = new System.Windows.Forms.Button();
						this.labelDbDescription = new System.Windows.Forms.Label();
						this.comboBoxDbProvider = new System.Windows.Forms.ComboBox();
						this.labelDbProvider = new System.Windows.Forms.Label();
						this.checkBoxDbRememberPassword = new System.Windows.Forms.CheckBox();
						this.buttonDbOptions = new System.Windows.Forms.Button();
						this.buttonDbImport = new System.Windows.Forms.Button();
						this.textBoxDbPassword = new System.Windows.Forms.TextBox();
						this.labelDbPassword = new System.Windows.Forms.Label();
						this.textBoxDbUsername = new System.Windows.Forms.TextBox();
						this.labelDbUsername = new System.Windows.Forms.Label();
						this.checkBoxDbIntegratedSecurity = new System.Windows.Forms.CheckBox();
						this.textBoxDbDatabase = new System.Windows.Forms.TextBox();
						this.labelDbDatabase = new System.Windows.Forms.Label();
						this.textBoxDbServer = new System.Windows.Forms.TextBox();
						this.labelDbServer = new System.Windows.Forms.Label();
						this.labelDbTitle = new System.Windows.Forms.Label();
						this.labelTitle = new System.Windows.Forms.Label();
						this.labelDbCsvDescription = new System.Windows.Forms.Label();
						// Layout is suspended on every container before children are added, so the
						// many Location and Size assignments below do not each trigger a relayout;
						// every SuspendLayout here is matched by a ResumeLayout at the end.
						this.tabControlImport.SuspendLayout();
						this.tabPage1.SuspendLayout();
						this.groupBoxCsvSetting.SuspendLayout();
						this.groupBoxCsvScheduler.SuspendLayout();
						this.tabPage2.SuspendLayout();
						this.groupBoxAdSetting.SuspendLayout();
						this.groupBoxAdScheduler.SuspendLayout();
						this.tabPage3.SuspendLayout();
						this.groupBoxAdsSetting.SuspendLayout();
						this.groupBoxAdsScheduler.SuspendLayout();
						this.tabPage4.SuspendLayout();
						this.groupBoxDbSetting.SuspendLayout();
						this.groupBoxDbScheduler.SuspendLayout();
						// The form itself is suspended last and resumed last, so child containers
						// finish their own layout before the form lays them out.
						this.SuspendLayout();
						// tabControlImport
						this.tabControlImport.Controls.Add(this.tabPage1);
						this.tabControlImport.Controls.Add(this.tabPage2);
						this.tabControlImport.Controls.Add(this.tabPage3);
						this.tabControlImport.Controls.Add(this.tabPage4);
						this.tabControlImport.Location = new System.Drawing.Point(13, 40);
						this.tabControlImport.Name = "tabControlImport";
						this.tabControlImport.SelectedIndex = 0;
						// The tab control is 799 pixels tall inside a client area 851 pixels tall,
						// leaving room above it for labelTitle at y 15 and the control starting at
						// y 40.
						this.tabControlImport.Size = new System.Drawing.Size(557, 799);
						this.tabControlImport.TabIndex = 0;
						// tabPage1
						this.tabPage1.Controls.Add(this.groupBoxCsvSetting);
						this.tabPage1.Controls.Add(this.groupBoxCsvScheduler);
						this.tabPage1.Controls.Add(this.buttonCsvTest);
						this.tabPage1.Controls.Add(this.buttonCsvOptions);
						this.tabPage1.Controls.Add(this.labelCsvTitle);
						this.tabPage1.Controls.Add(this.buttonCsvImport);
						this.tabPage1.Controls.Add(this.labelCsvDescription);
						this.tabPage1.Controls.Add(this.buttonCsvFile);
						this.tabPage1.Controls.Add(this.textBoxCsvFile);
						this.tabPage1.Controls.Add(this.labelCsvFile);
						this.tabPage1.Location = new System.Drawing.Point(4, 22);
						this.tabPage1.Name = "tabPage1";
						this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
						this.tabPage1.Size = new System.Drawing.Size(549, 773);
						this.tabPage1.TabIndex = 0;
						this.tabPage1.Text = "CSV file";
						this.tabPage1.UseVisualStyleBackColor = true;
						// groupBoxCsvSetting
						this.groupBoxCsvSetting.Controls.Add(this.checkBoxCsvOverwriteActivated);
						this.groupBoxCsvSetting.Controls.Add(this.checkBoxCsvImportNewOnly);
						this.groupBoxCsvSetting.Controls.Add(this.checkBoxCsvRemoveNotPresented);
						this.groupBoxCsvSetting.Location = new System.Drawing.Point(25, 119);
						this.groupBoxCsvSetting.Name = "groupBoxCsvSetting";
						this.groupBoxCsvSetting.Size = new System.Drawing.Size(497, 88);
						this.groupBoxCsvSetting.TabIndex = 9;
						this.groupBoxCsvSetting.TabStop = false;
						this.groupBoxCsvSetting.Text = "Setting";
						// checkBoxCsvOverwriteActivated
						this.checkBoxCsvOverwriteActivated.AutoSize = true;
						this.checkBoxCsvOverwriteActivated.Location = new System.Drawing.Point(253, 53);
						this.checkBoxCsvOverwriteActivated.Name = "checkBoxCsvOverwriteActivated";
						this.checkBoxCsvOverwriteActivated.Size = new System.Drawing.Size(214, 17);
						this.checkBoxCsvOverwriteActivated.TabIndex = 5;
						this.checkBoxCsvOverwriteActivated.Text = "Remove / overwrite activated identifiers";
						this.checkBoxCsvOverwriteActivated.UseVisualStyleBackColor = true;
						// Each of the three import rule boxes has its own CheckedChanged handler,
						// so the rules can react to one another; the handlers decide which
						// combinations are allowed.
						this.checkBoxCsvOverwriteActivated.CheckedChanged += new System.EventHandler(this.CheckBoxCsvOverwriteActivated_CheckedChanged);
						// checkBoxCsvImportNewOnly
						this.checkBoxCsvImportNewOnly.AutoSize = true;
						// "Import new only" starts checked on every tab, while the other two rules
						// start unchecked, so a fresh form never removes or overwrites identifiers
						// until the user opts in.
						this.checkBoxCsvImportNewOnly.Checked = true;
						// Checked and CheckState are both set to the same value; if one is changed
						// here, the other must match, or the designer's state and the runtime
						// state will disagree.
						this.checkBoxCsvImportNewOnly.CheckState = System.Windows.Forms.CheckState.Checked;
						this.checkBoxCsvImportNewOnly.Location = new System.Drawing.Point(25, 28);
						this.checkBoxCsvImportNewOnly.Name = "checkBoxCsvImportNewOnly";
						this.checkBoxCsvImportNewOnly.Size = new System.Drawing.Size(100, 17);
						this.checkBoxCsvImportNewOnly.TabIndex = 3;
						this.checkBoxCsvImportNewOnly.Text = "Import new only";
						this.checkBoxCsvImportNewOnly.UseVisualStyleBackColor = true;
						this.checkBoxCsvImportNewOnly.CheckedChanged += new System.EventHandler(this.CheckBoxCsvImportNewOnly_CheckedChanged);
						// checkBoxCsvRemoveNotPresented
						this.checkBoxCsvRemoveNotPresented.AutoSize = true;
						this.checkBoxCsvRemoveNotPresented.Location = new System.Drawing.Point(25, 53);
						this.checkBoxCsvRemoveNotPresented.Name = "checkBoxCsvRemoveNotPresented";
						this.checkBoxCsvRemoveNotPresented.Size = new System.Drawing.Size(134, 17);
						this.checkBoxCsvRemoveNotPresented.TabIndex = 4;
						this.checkBoxCsvRemoveNotPresented.Text = "Remove not presented";
						this.checkBoxCsvRemoveNotPresented.UseVisualStyleBackColor = true;
						this.checkBoxCsvRemoveNotPresented.CheckedChanged += new System.EventHandler(this.CheckBoxCsvRemoveNotPresented_CheckedChanged);
						// groupBoxCsvScheduler
						this.groupBoxCsvScheduler.Controls.Add(this.comboBoxCsvSchedulerHour);
						this.groupBoxCsvScheduler.Controls.Add(this.checkBoxCsvSchedulerSunday);
						this.groupBoxCsvScheduler.Controls.Add(this.checkBoxCsvSchedulerSaturday);
						this.groupBoxCsvScheduler.Controls.Add(this.checkBoxCsvSchedulerFriday);
						this.groupBoxCsvScheduler.Controls.Add(this.checkBoxCsvSchedulerThursday);
						this.groupBoxCsvScheduler.Controls.Add(this.checkBoxCsvSchedulerWednesday);
						this.groupBoxCsvScheduler.Controls.Add(this.checkBoxCsvSchedulerTuesday);
						this.groupBoxCsvScheduler.Controls.Add(this.checkBoxCsvSchedulerMonday);
						this.groupBoxCsvScheduler.Controls.Add(this.labelCsvScheduler);
						this.groupBoxCsvScheduler.Location = new System.Drawing.Point(25, 213);
						this.groupBoxCsvScheduler.Name = "groupBoxCsvScheduler";
						this.groupBoxCsvScheduler.Size = new System.Drawing.Size(497, 87);
						this.groupBoxCsvScheduler.TabIndex = 8;
						this.groupBoxCsvScheduler.TabStop = false;
						this.groupBoxCsvScheduler.Text = "Scheduler";
						// comboBoxCsvSchedulerHour
						this.comboBoxCsvSchedulerHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
						this.comboBoxCsvSchedulerHour.FormattingEnabled = true;
						this.comboBoxCsvSchedulerHour.Location = new System.Drawing.Point(371, 47);
						this.comboBoxCsvSchedulerHour.Name = "comboBoxCsvSchedulerHour";
						this.comboBoxCsvSchedulerHour.Size = new System.Drawing.Size(96, 21);
						this.comboBoxCsvSchedulerHour.TabIndex = 13;
						// checkBoxCsvSchedulerSunday
						this.checkBoxCsvSchedulerSunday.AutoSize = true;
						this.checkBoxCsvSchedulerSunday.Location = new System.Drawing.Point(307, 50);
						this.checkBoxCsvSchedulerSunday.Name = "checkBoxCsvSchedulerSunday";
						this.checkBoxCsvSchedulerSunday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxCsvSchedulerSunday.TabIndex = 12;
						this.checkBoxCsvSchedulerSunday.Text = "Su";
						this.checkBoxCsvSchedulerSunday.UseVisualStyleBackColor = true;
						// Every day box has its own CheckedChanged handler, one per day and per
						// tab, giving 28 scheduler handlers in all across the four tabs.
						this.checkBoxCsvSchedulerSunday.CheckedChanged += new System.EventHandler(this.CheckBoxCsvSchedulerSunday_CheckedChanged);
						// checkBoxCsvSchedulerSaturday
						this.checkBoxCsvSchedulerSaturday.AutoSize = true;
						this.checkBoxCsvSchedulerSaturday.Location = new System.Drawing.Point(260, 50);
						this.checkBoxCsvSchedulerSaturday.Name = "checkBoxCsvSchedulerSaturday";
						this.checkBoxCsvSchedulerSaturday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxCsvSchedulerSaturday.TabIndex = 11;
						this.checkBoxCsvSchedulerSaturday.Text = "Sa";
						this.checkBoxCsvSchedulerSaturday.UseVisualStyleBackColor = true;
						this.checkBoxCsvSchedulerSaturday.CheckedChanged += new System.EventHandler(this.CheckBoxCsvSchedulerSaturday_CheckedChanged);
						// checkBoxCsvSchedulerFriday
						this.checkBoxCsvSchedulerFriday.AutoSize = true;
						this.checkBoxCsvSchedulerFriday.Location = new System.Drawing.Point(213, 50);
						this.checkBoxCsvSchedulerFriday.Name = "checkBoxCsvSchedulerFriday";
						this.checkBoxCsvSchedulerFriday.Size = new System.Drawing.Size(35, 17);
						this.checkBoxCsvSchedulerFriday.TabIndex = 10;
						this.checkBoxCsvSchedulerFriday.Text = "Fr";
						this.checkBoxCsvSchedulerFriday.UseVisualStyleBackColor = true;
						this.checkBoxCsvSchedulerFriday.CheckedChanged += new System.EventHandler(this.CheckBoxCsvSchedulerFriday_CheckedChanged);
						// checkBoxCsvSchedulerThursday
						this.checkBoxCsvSchedulerThursday.AutoSize = true;
						this.checkBoxCsvSchedulerThursday.Location = new System.Drawing.Point(166, 50);
						this.checkBoxCsvSchedulerThursday.Name = "checkBoxCsvSchedulerThursday";
						this.checkBoxCsvSchedulerThursday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxCsvSchedulerThursday.TabIndex = 9;
						this.checkBoxCsvSchedulerThursday.Text = "Th";
						this.checkBoxCsvSchedulerThursday.UseVisualStyleBackColor = true;
						this.checkBoxCsvSchedulerThursday.CheckedChanged += new System.EventHandler(this.CheckBoxCsvSchedulerThursday_CheckedChanged);
						// checkBoxCsvSchedulerWednesday
						this.checkBoxCsvSchedulerWednesday.AutoSize = true;
						this.checkBoxCsvSchedulerWednesday.Location = new System.Drawing.Point(119, 50);
						this.checkBoxCsvSchedulerWednesday.Name = "checkBoxCsvSchedulerWednesday";
						this.checkBoxCsvSchedulerWednesday.Size = new System.Drawing.Size(43, 17);
						this.checkBoxCsvSchedulerWednesday.TabIndex = 8;
						this.checkBoxCsvSchedulerWednesday.Text = "We";
						this.checkBoxCsvSchedulerWednesday.UseVisualStyleBackColor = true;
						this.checkBoxCsvSchedulerWednesday.CheckedChanged += new System.EventHandler(this.CheckBoxCsvSchedulerWednesday_CheckedChanged);
						// checkBoxCsvSchedulerTuesday
						this.checkBoxCsvSchedulerTuesday.AutoSize = true;
						this.checkBoxCsvSchedulerTuesday.Location = new System.Drawing.Point(72, 50);
						this.checkBoxCsvSchedulerTuesday.Name = "checkBoxCsvSchedulerTuesday";
						this.checkBoxCsvSchedulerTuesday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxCsvSchedulerTuesday.TabIndex = 7;
						this.checkBoxCsvSchedulerTuesday.Text = "Tu";
						this.checkBoxCsvSchedulerTuesday.UseVisualStyleBackColor = true;
						this.checkBoxCsvSchedulerTuesday.CheckedChanged += new System.EventHandler(this.CheckBoxCsvSchedulerTuesday_CheckedChanged);
						// checkBoxCsvSchedulerMonday
						this.checkBoxCsvSchedulerMonday.AutoSize = true;
						this.checkBoxCsvSchedulerMonday.Location = new System.Drawing.Point(25, 50);
						this.checkBoxCsvSchedulerMonday.Name = "checkBoxCsvSchedulerMonday";
						this.checkBoxCsvSchedulerMonday.Size = new System.Drawing.Size(41, 17);
						this.checkBoxCsvSchedulerMonday.TabIndex = 6;
						this.checkBoxCsvSchedulerMonday.Text = "Mo";
						this.checkBoxCsvSchedulerMonday.UseVisualStyleBackColor = true;
						this.checkBoxCsvSchedulerMonday.CheckedChanged += new System.EventHandler(this.CheckBoxCsvSchedulerMonday_CheckedChanged);
						// labelCsvScheduler
						this.labelCsvScheduler.AutoSize = true;
						this.labelCsvScheduler.Location = new System.Drawing.Point(25, 24);
						this.labelCsvScheduler.Name = "labelCsvScheduler";
						this.labelCsvScheduler.Size = new System.Drawing.Size(240, 13);
						this.labelCsvScheduler.TabIndex = 0;
						// This label gets TabIndex 0 like the other labels; labels do not take
						// focus, so the shared value does not affect keyboard order.
						this.labelCsvScheduler.Text = "Select days and hour to perform automatic import:";
						// buttonCsvTest
						this.buttonCsvTest.Location = new System.Drawing.Point(25, 310);
						this.buttonCsvTest.Name = "buttonCsvTest";
						this.buttonCsvTest.Size = new System.Drawing.Size(75, 23);
						this.buttonCsvTest.TabIndex = 14;
						this.buttonCsvTest.Text = "Check";
						this.buttonCsvTest.UseVisualStyleBackColor = true;
						// The Check, Options and Import buttons sit 81 pixels apart (x 25, 106,
						// 187) with width 75, leaving a 6 pixel gap; the other three tabs use the
						// same spacing.
						this.buttonCsvTest.Click += new System.EventHandler(this.ButtonCsvTest_Click);
						// buttonCsvOptions
						this.buttonCsvOptions.Location = new System.Drawing.Point(106, 310);
						this.buttonCsvOptions.Name = "buttonCsvOptions";
						this.buttonCsvOptions.Size = new System.Drawing.Size(75, 23);
						this.buttonCsvOptions.TabIndex = 15;
						this.buttonCsvOptions.Text = "Options";
						this.buttonCsvOptions.UseVisualStyleBackColor = true;
						this.buttonCsvOptions.Click += new System.EventHandler(this.ButtonCsvOptions_Click);
						// labelCsvTitle
						this.labelCsvTitle.AutoSize = true;
						this.labelCsvTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelCsvTitle.ForeColor = System.Drawing.SystemColors.ControlText;
						this.labelCsvTitle.Location = new System.Drawing.Point(22, 20);
						this.labelCsvTitle.Name = "labelCsvTitle";
						this.labelCsvTitle.Size = new System.Drawing.Size(215, 16);
						this.labelCsvTitle.TabIndex = 6;
						this.labelCsvTitle.Text = "Import identifiers from CSV file";
						// buttonCsvImport
						this.buttonCsvImport.Location = new System.Drawing.Point(187, 310);
						this.buttonCsvImport.Name = "buttonCsvImport";
						this.buttonCsvImport.Size = new System.Drawing.Size(75, 23);
						this.buttonCsvImport.TabIndex = 16;
						this.buttonCsvImport.Text = "Import";
						this.buttonCsvImport.UseVisualStyleBackColor = true;
						this.buttonCsvImport.Click += new System.EventHandler(this.ButtonCsvImport_Click);
						// labelCsvDescription
						this.labelCsvDescription.AutoSize = true;
						this.labelCsvDescription.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
						this.labelCsvDescription.Location = new System.Drawing.Point(22, 357);
						// Maximum and minimum size are equal, so with AutoSize on the description
						// label stays fixed at 500 by 140 whatever text is set at run time; longer
						// text is clipped, not grown.
						this.labelCsvDescription.MaximumSize = new System.Drawing.Size(500, 140);
						this.labelCsvDescription.MinimumSize = new System.Drawing.Size(500, 140);
						this.labelCsvDescription.Name = "labelCsvDescription";
						this.labelCsvDescription.Size = new System.Drawing.Size(500, 140);
						this.labelCsvDescription.TabIndex = 5;
						this.labelCsvDescription.Text = "Description ...";
						// buttonCsvFile
						this.buttonCsvFile.Location = new System.Drawing.Point(326, 76);
						this.buttonCsvFile.Name = "buttonCsvFile";
						this.buttonCsvFile.Size = new System.Drawing.Size(75, 23);
						this.buttonCsvFile.TabIndex = 2;
						this.buttonCsvFile.Text = "Select file";
						this.buttonCsvFile.UseVisualStyleBackColor = true;
						this.buttonCsvFile.Click += new System.EventHandler(this.ButtonCsvFile_Click);
						// textBoxCsvFile
						this.textBoxCsvFile.Location = new System.Drawing.Point(25, 77);
						// The CSV path is limited to 256 characters in the box; a longer path from
						// the file dialog would be cut by this limit when placed in the text.
						this.textBoxCsvFile.MaxLength = 256;
						this.textBoxCsvFile.Name = "textBoxCsvFile";
						this.textBoxCsvFile.Size = new System.Drawing.Size(294, 20);
						this.textBoxCsvFile.TabIndex = 1;
						// labelCsvFile
						this.labelCsvFile.AutoSize = true;
						// Bold labels mark the fields the import needs; the same bold font appears
						// on the LDAP server, domain, username and media ID labels and on the
						// server, database and SQL query labels of the database tabs.
						this.labelCsvFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelCsvFile.Location = new System.Drawing.Point(22, 51);
						this.labelCsvFile.Name = "labelCsvFile";
						this.labelCsvFile.Size = new System.Drawing.Size(56, 13);
						this.labelCsvFile.TabIndex = 0;
						this.labelCsvFile.Text = "CSV file:";
						// tabPage2
						this.tabPage2.Controls.Add(this.groupBoxAdSetting);
						this.tabPage2.Controls.Add(this.groupBoxAdScheduler);
						this.tabPage2.Controls.Add(this.labelAdDescription);
						this.tabPage2.Controls.Add(this.buttonAdTest);
						this.tabPage2.Controls.Add(this.buttonAdOptions);
						this.tabPage2.Controls.Add(this.buttonAdImport);
						this.tabPage2.Controls.Add(this.labelAdProperties);
						this.tabPage2.Controls.Add(this.textBoxAdRegexPassword);
						this.tabPage2.Controls.Add(this.labelAdRegexPassword);
						this.tabPage2.Controls.Add(this.textBoxAdPropPassword);
						this.tabPage2.Controls.Add(this.labelAdPropPassword);
						this.tabPage2.Controls.Add(this.textBoxAdRegexName);
						this.tabPage2.Controls.Add(this.labelAdRegexName);
						this.tabPage2.Controls.Add(this.textBoxAdPropName);
						this.tabPage2.Controls.Add(this.labelAdPropName);
						this.tabPage2.Controls.Add(this.textBoxAdRegexId);
						this.tabPage2.Controls.Add(this.labelAdRegexId);
						this.tabPage2.Controls.Add(this.textBoxAdPropId);
						this.tabPage2.Controls.Add(this.labelAdPropId);
						this.tabPage2.Controls.Add(this.textBoxAdRegexUsername);
						this.tabPage2.Controls.Add(this.labelAdRegexUsername);
						this.tabPage2.Controls.Add(this.textBoxAdPropUsername);
						this.tabPage2.Controls.Add(this.labelAdPropUsername);
						this.tabPage2.Controls.Add(this.textBoxAdRegexDomain);
						this.tabPage2.Controls.Add(this.labelAdRegexDomain);
						this.tabPage2.Controls.Add(this.textBoxAdPropDomain);
						this.tabPage2.Controls.Add(this.labelAdPropDomain);
						this.tabPage2.Controls.Add(this.textBoxAdFilter);
						this.tabPage2.Controls.Add(this.labelAdFilter);
						this.tabPage2.Controls.Add(this.checkBoxAdRememberPassword);
						this.tabPage2.Controls.Add(this.textBoxAdPassword);
						this.tabPage2.Controls.Add(this.labelAdPassword);
						this.tabPage2.Controls.Add(this.textBoxAdUsername);
						this.tabPage2.Controls.Add(this.labelAdUsername);
						this.tabPage2.Controls.Add(this.checkBoxAdIntegratedSecurity);
						this.tabPage2.Controls.Add(this.textBoxAdPath);
						this.tabPage2.Controls.Add(this.labelAdPath);
						this.tabPage2.Controls.Add(this.labelAdTitle);
						this.tabPage2.Location = new System.Drawing.Point(4, 22);
						this.tabPage2.Name = "tabPage2";
						this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
						this.tabPage2.Size = new System.Drawing.Size(549, 773);
						this.tabPage2.TabIndex = 1;
						this.tabPage2.Text = "AD / LDAP";
						this.tabPage2.UseVisualStyleBackColor = true;
						// groupBoxAdSetting
						this.groupBoxAdSetting.Controls.Add(this.checkBoxAdOverwriteActivated);
						this.groupBoxAdSetting.Controls.Add(this.checkBoxAdImportNewOnly);
						this.groupBoxAdSetting.Controls.Add(this.checkBoxAdRemoveNotPresented);
						this.groupBoxAdSetting.Location = new System.Drawing.Point(25, 406);
						this.groupBoxAdSetting.Name = "groupBoxAdSetting";
						this.groupBoxAdSetting.Size = new System.Drawing.Size(497, 88);
						// The group boxes on this tab have TabIndex values (50 and 49) higher than
						// the controls above them, so keyboard focus reaches the connection and
						// property fields before the rules and scheduler.
						this.groupBoxAdSetting.TabIndex = 50;
						this.groupBoxAdSetting.TabStop = false;
						this.groupBoxAdSetting.Text = "Setting";
						// checkBoxAdOverwriteActivated
						this.checkBoxAdOverwriteActivated.AutoSize = true;
						this.checkBoxAdOverwriteActivated.Location = new System.Drawing.Point(253, 53);
						this.checkBoxAdOverwriteActivated.Name = "checkBoxAdOverwriteActivated";
						this.checkBoxAdOverwriteActivated.Size = new System.Drawing.Size(214, 17);
						this.checkBoxAdOverwriteActivated.TabIndex = 19;
						this.checkBoxAdOverwriteActivated.Text = "Remove / overwrite activated identifiers";
						this.checkBoxAdOverwriteActivated.UseVisualStyleBackColor = true;
						this.checkBoxAdOverwriteActivated.CheckedChanged += new System.EventHandler(this.CheckBoxAdOverwriteActivated_CheckedChanged);
						// checkBoxAdImportNewOnly
						this.checkBoxAdImportNewOnly.AutoSize = true;
						this.checkBoxAdImportNewOnly.Checked = true;
						this.checkBoxAdImportNewOnly.CheckState = System.Windows.Forms.CheckState.Checked;
						this.checkBoxAdImportNewOnly.Location = new System.Drawing.Point(25, 28);
						this.checkBoxAdImportNewOnly.Name = "checkBoxAdImportNewOnly";
						this.checkBoxAdImportNewOnly.Size = new System.Drawing.Size(100, 17);
						this.checkBoxAdImportNewOnly.TabIndex = 17;
						this.checkBoxAdImportNewOnly.Text = "Import new only";
						this.checkBoxAdImportNewOnly.UseVisualStyleBackColor = true;
						this.checkBoxAdImportNewOnly.CheckedChanged += new System.EventHandler(this.CheckBoxAdImportNewOnly_CheckedChanged);
						// checkBoxAdRemoveNotPresented
						this.checkBoxAdRemoveNotPresented.AutoSize = true;
						this.checkBoxAdRemoveNotPresented.Location = new System.Drawing.Point(25, 53);
						this.checkBoxAdRemoveNotPresented.Name = "checkBoxAdRemoveNotPresented";
						this.checkBoxAdRemoveNotPresented.Size = new System.Drawing.Size(134, 17);
						this.checkBoxAdRemoveNotPresented.TabIndex = 18;
						this.checkBoxAdRemoveNotPresented.Text = "Remove not presented";
						this.checkBoxAdRemoveNotPresented.UseVisualStyleBackColor = true;
						this.checkBoxAdRemoveNotPresented.CheckedChanged += new System.EventHandler(this.CheckBoxAdRemoveNotPresented_CheckedChanged);
						// groupBoxAdScheduler
						this.groupBoxAdScheduler.Controls.Add(this.comboBoxAdSchedulerHour);
						this.groupBoxAdScheduler.Controls.Add(this.checkBoxAdSchedulerSunday);
						this.groupBoxAdScheduler.Controls.Add(this.checkBoxAdSchedulerSaturday);
						this.groupBoxAdScheduler.Controls.Add(this.checkBoxAdSchedulerFriday);
						this.groupBoxAdScheduler.Controls.Add(this.checkBoxAdSchedulerThursday);
						this.groupBoxAdScheduler.Controls.Add(this.checkBoxAdSchedulerWednesday);
						this.groupBoxAdScheduler.Controls.Add(this.checkBoxAdSchedulerTuesday);
						this.groupBoxAdScheduler.Controls.Add(this.checkBoxAdSchedulerMonday);
						this.groupBoxAdScheduler.Controls.Add(this.labelAdScheduler);
						this.groupBoxAdScheduler.Location = new System.Drawing.Point(25, 500);
						this.groupBoxAdScheduler.Name = "groupBoxAdScheduler";
						this.groupBoxAdScheduler.Size = new System.Drawing.Size(497, 87);
						this.groupBoxAdScheduler.TabIndex = 49;
						this.groupBoxAdScheduler.TabStop = false;
						this.groupBoxAdScheduler.Text = "Scheduler";
						// comboBoxAdSchedulerHour
						this.comboBoxAdSchedulerHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
						this.comboBoxAdSchedulerHour.FormattingEnabled = true;
						this.comboBoxAdSchedulerHour.Location = new System.Drawing.Point(371, 47);
						this.comboBoxAdSchedulerHour.Name = "comboBoxAdSchedulerHour";
						this.comboBoxAdSchedulerHour.Size = new System.Drawing.Size(96, 21);
						this.comboBoxAdSchedulerHour.TabIndex = 27;
						// checkBoxAdSchedulerSunday
						this.checkBoxAdSchedulerSunday.AutoSize = true;
						this.checkBoxAdSchedulerSunday.Location = new System.Drawing.Point(307, 50);
						this.checkBoxAdSchedulerSunday.Name = "checkBoxAdSchedulerSunday";
						this.checkBoxAdSchedulerSunday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxAdSchedulerSunday.TabIndex = 26;
						this.checkBoxAdSchedulerSunday.Text = "Su";
						this.checkBoxAdSchedulerSunday.UseVisualStyleBackColor = true;
						this.checkBoxAdSchedulerSunday.CheckedChanged += new System.EventHandler(this.CheckBoxAdSchedulerSunday_CheckedChanged);
						// checkBoxAdSchedulerSaturday
						this.checkBoxAdSchedulerSaturday.AutoSize = true;
						this.checkBoxAdSchedulerSaturday.Location = new System.Drawing.Point(260, 50);
						this.checkBoxAdSchedulerSaturday.Name = "checkBoxAdSchedulerSaturday";
						this.checkBoxAdSchedulerSaturday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxAdSchedulerSaturday.TabIndex = 25;
						this.checkBoxAdSchedulerSaturday.Text = "Sa";
						this.checkBoxAdSchedulerSaturday.UseVisualStyleBackColor = true;
						this.checkBoxAdSchedulerSaturday.CheckedChanged += new System.EventHandler(this.CheckBoxAdSchedulerSaturday_CheckedChanged);
						// checkBoxAdSchedulerFriday
						this.checkBoxAdSchedulerFriday.AutoSize = true;
						this.checkBoxAdSchedulerFriday.Location = new System.Drawing.Point(213, 50);
						this.checkBoxAdSchedulerFriday.Name = "checkBoxAdSchedulerFriday";
						this.checkBoxAdSchedulerFriday.Size = new System.Drawing.Size(35, 17);
						this.checkBoxAdSchedulerFriday.TabIndex = 24;
						this.checkBoxAdSchedulerFriday.Text = "Fr";
						this.checkBoxAdSchedulerFriday.UseVisualStyleBackColor = true;
						this.checkBoxAdSchedulerFriday.CheckedChanged += new System.EventHandler(this.CheckBoxAdSchedulerFriday_CheckedChanged);
						// checkBoxAdSchedulerThursday
						this.checkBoxAdSchedulerThursday.AutoSize = true;
						this.checkBoxAdSchedulerThursday.Location = new System.Drawing.Point(166, 50);
						this.checkBoxAdSchedulerThursday.Name = "checkBoxAdSchedulerThursday";
						this.checkBoxAdSchedulerThursday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxAdSchedulerThursday.TabIndex = 23;
						this.checkBoxAdSchedulerThursday.Text = "Th";
						this.checkBoxAdSchedulerThursday.UseVisualStyleBackColor = true;
						this.checkBoxAdSchedulerThursday.CheckedChanged += new System.EventHandler(this.CheckBoxAdSchedulerThursday_CheckedChanged);
						// checkBoxAdSchedulerWednesday
						this.checkBoxAdSchedulerWednesday.AutoSize = true;
						this.checkBoxAdSchedulerWednesday.Location = new System.Drawing.Point(119, 50);
						this.checkBoxAdSchedulerWednesday.Name = "checkBoxAdSchedulerWednesday";
						this.checkBoxAdSchedulerWednesday.Size = new System.Drawing.Size(43, 17);
						this.checkBoxAdSchedulerWednesday.TabIndex = 22;
						this.checkBoxAdSchedulerWednesday.Text = "We";
						this.checkBoxAdSchedulerWednesday.UseVisualStyleBackColor = true;
						this.checkBoxAdSchedulerWednesday.CheckedChanged += new System.EventHandler(this.CheckBoxAdSchedulerWednesday_CheckedChanged);
						// checkBoxAdSchedulerTuesday
						this.checkBoxAdSchedulerTuesday.AutoSize = true;
						this.checkBoxAdSchedulerTuesday.Location = new System.Drawing.Point(72, 50);
						this.checkBoxAdSchedulerTuesday.Name = "checkBoxAdSchedulerTuesday";
						this.checkBoxAdSchedulerTuesday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxAdSchedulerTuesday.TabIndex = 21;
						this.checkBoxAdSchedulerTuesday.Text = "Tu";
						this.checkBoxAdSchedulerTuesday.UseVisualStyleBackColor = true;
						this.checkBoxAdSchedulerTuesday.CheckedChanged += new System.EventHandler(this.CheckBoxAdSchedulerTuesday_CheckedChanged);
						// checkBoxAdSchedulerMonday
						this.checkBoxAdSchedulerMonday.AutoSize = true;
						this.checkBoxAdSchedulerMonday.Location = new System.Drawing.Point(25, 50);
						this.checkBoxAdSchedulerMonday.Name = "checkBoxAdSchedulerMonday";
						this.checkBoxAdSchedulerMonday.Size = new System.Drawing.Size(41, 17);
						this.checkBoxAdSchedulerMonday.TabIndex = 20;
						this.checkBoxAdSchedulerMonday.Text = "Mo";
						this.checkBoxAdSchedulerMonday.UseVisualStyleBackColor = true;
						this.checkBoxAdSchedulerMonday.CheckedChanged += new System.EventHandler(this.CheckBoxAdSchedulerMonday_CheckedChanged);
						// labelAdScheduler
						this.labelAdScheduler.AutoSize = true;
						this.labelAdScheduler.Location = new System.Drawing.Point(25, 24);
						this.labelAdScheduler.Name = "labelAdScheduler";
						this.labelAdScheduler.Size = new System.Drawing.Size(240, 13);
						this.labelAdScheduler.TabIndex = 0;
						this.labelAdScheduler.Text = "Select days and hour to perform automatic import:";
						// labelAdDescription
						this.labelAdDescription.AutoSize = true;
						this.labelAdDescription.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
						this.labelAdDescription.Location = new System.Drawing.Point(22, 640);
						// The AD, ADS and SQL DB description labels are fixed at 500 by 70, half
						// the height of the CSV one, because these pages use more space for
						// connection fields.
						this.labelAdDescription.MaximumSize = new System.Drawing.Size(500, 70);
						this.labelAdDescription.MinimumSize = new System.Drawing.Size(500, 70);
						this.labelAdDescription.Name = "labelAdDescription";
						this.labelAdDescription.Size = new System.Drawing.Size(500, 70);
						this.labelAdDescription.TabIndex = 48;
						this.labelAdDescription.Text = "Description ...";
						// buttonAdTest
						this.buttonAdTest.Location = new System.Drawing.Point(25, 597);
						this.buttonAdTest.Name = "buttonAdTest";
						this.buttonAdTest.Size = new System.Drawing.Size(75, 23);
						this.buttonAdTest.TabIndex = 28;
						this.buttonAdTest.Text = "Check";
						this.buttonAdTest.UseVisualStyleBackColor = true;
						this.buttonAdTest.Click += new System.EventHandler(this.ButtonAdTest_Click);
						// buttonAdOptions
						this.buttonAdOptions.Location = new System.Drawing.Point(106, 597);
						this.buttonAdOptions.Name = "buttonAdOptions";
						this.buttonAdOptions.Size = new System.Drawing.Size(75, 23);
						this.buttonAdOptions.TabIndex = 29;
						this.buttonAdOptions.Text = "Options";
						this.buttonAdOptions.UseVisualStyleBackColor = true;
						this.buttonAdOptions.Click += new System.EventHandler(this.ButtonAdOptions_Click);
						// buttonAdImport
						this.buttonAdImport.Location = new System.Drawing.Point(187, 597);
						this.buttonAdImport.Name = "buttonAdImport";
						this.buttonAdImport.Size = new System.Drawing.Size(75, 23);
						this.buttonAdImport.TabIndex = 30;
						this.buttonAdImport.Text = "Import";
						this.buttonAdImport.UseVisualStyleBackColor = true;
						this.buttonAdImport.Click += new System.EventHandler(this.ButtonAdImport_Click);
						// labelAdProperties
						this.labelAdProperties.AutoSize = true;
						this.labelAdProperties.Location = new System.Drawing.Point(22, 244);
						this.labelAdProperties.Name = "labelAdProperties";
						this.labelAdProperties.Size = new System.Drawing.Size(87, 13);
						this.labelAdProperties.TabIndex = 44;
						this.labelAdProperties.Text = "LDAP properties:";
						// textBoxAdRegexPassword
						this.textBoxAdRegexPassword.Location = new System.Drawing.Point(354, 370);
						// Each LDAP property (up to 100 characters) has a paired regular
						// expression box allowing up to 512 characters, placed in the same row at
						// x 354.
						this.textBoxAdRegexPassword.MaxLength = 512;
						this.textBoxAdRegexPassword.Name = "textBoxAdRegexPassword";
						this.textBoxAdRegexPassword.Size = new System.Drawing.Size(160, 20);
						this.textBoxAdRegexPassword.TabIndex = 16;
						// labelAdRegexPassword
						this.labelAdRegexPassword.AutoSize = true;
						this.labelAdRegexPassword.Location = new System.Drawing.Point(309, 373);
						this.labelAdRegexPassword.Name = "labelAdRegexPassword";
						this.labelAdRegexPassword.Size = new System.Drawing.Size(42, 13);
						this.labelAdRegexPassword.TabIndex = 42;
						this.labelAdRegexPassword.Text = "RegEx:";
						// textBoxAdPropPassword
						this.textBoxAdPropPassword.Location = new System.Drawing.Point(151, 370);
						this.textBoxAdPropPassword.MaxLength = 100;
						this.textBoxAdPropPassword.Name = "textBoxAdPropPassword";
						this.textBoxAdPropPassword.Size = new System.Drawing.Size(136, 20);
						this.textBoxAdPropPassword.TabIndex = 15;
						// labelAdPropPassword
						this.labelAdPropPassword.AutoSize = true;
						this.labelAdPropPassword.Location = new System.Drawing.Point(22, 373);
						this.labelAdPropPassword.Name = "labelAdPropPassword";
						this.labelAdPropPassword.Size = new System.Drawing.Size(56, 13);
						this.labelAdPropPassword.TabIndex = 41;
						this.labelAdPropPassword.Text = "Password:";
						// textBoxAdRegexName
						this.textBoxAdRegexName.Location = new System.Drawing.Point(354, 344);
						this.textBoxAdRegexName.MaxLength = 512;
						this.textBoxAdRegexName.Name = "textBoxAdRegexName";
						this.textBoxAdRegexName.Size = new System.Drawing.Size(160, 20);
						this.textBoxAdRegexName.TabIndex = 14;
						// labelAdRegexName
						this.labelAdRegexName.AutoSize = true;
						this.labelAdRegexName.Location = new System.Drawing.Point(309, 347);
						this.labelAdRegexName.Name = "labelAdRegexName";
						this.labelAdRegexName.Size = new System.Drawing.Size(42, 13);
						this.labelAdRegexName.TabIndex = 38;
						this.labelAdRegexName.Text = "RegEx:";
						// textBoxAdPropName
						this.textBoxAdPropName.Location = new System.Drawing.Point(151, 344);
						this.textBoxAdPropName.MaxLength = 100;
						this.textBoxAdPropName.Name = "textBoxAdPropName";
						this.textBoxAdPropName.Size = new System.Drawing.Size(136, 20);
						this.textBoxAdPropName.TabIndex = 13;
						// labelAdPropName
						this.labelAdPropName.AutoSize = true;
						this.labelAdPropName.Location = new System.Drawing.Point(22, 347);
						this.labelAdPropName.Name = "labelAdPropName";
						this.labelAdPropName.Size = new System.Drawing.Size(68, 13);
						this.labelAdPropName.TabIndex = 37;
						this.labelAdPropName.Text = "Media name:";
						// textBoxAdRegexId
						this.textBoxAdRegexId.Location = new System.Drawing.Point(354, 318);
						this.textBoxAdRegexId.MaxLength = 512;
						this.textBoxAdRegexId.Name = "textBoxAdRegexId";
						this.textBoxAdRegexId.Size = new System.Drawing.Size(160, 20);
						this.textBoxAdRegexId.TabIndex = 12;
						// labelAdRegexId
						this.labelAdRegexId.AutoSize = true;
						this.labelAdRegexId.Location = new System.Drawing.Point(309, 321);
						this.labelAdRegexId.Name = "labelAdRegexId";
						this.labelAdRegexId.Size = new System.Drawing.Size(42, 13);
						this.labelAdRegexId.TabIndex = 34;
						this.labelAdRegexId.Text = "RegEx:";
						// textBoxAdPropId
						this.textBoxAdPropId.Location = new System.Drawing.Point(151, 318);
						this.textBoxAdPropId.MaxLength = 100;
						this.textBoxAdPropId.Name = "textBoxAdPropId";
						this.textBoxAdPropId.Size = new System.Drawing.Size(136, 20);
						this.textBoxAdPropId.TabIndex = 11;
						// labelAdPropId
						this.labelAdPropId.AutoSize = true;
						// Domain, Username and Media ID are shown bold, while Media name and
						// Password are not, marking the first three as the properties the import
						// needs.
						this.labelAdPropId.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelAdPropId.Location = new System.Drawing.Point(22, 321);
						this.labelAdPropId.Name = "labelAdPropId";
						this.labelAdPropId.Size = new System.Drawing.Size(62, 13);
						this.labelAdPropId.TabIndex = 33;
						this.labelAdPropId.Text = "Media ID:";
						// textBoxAdRegexUsername
						this.textBoxAdRegexUsername.Location = new System.Drawing.Point(354, 292);
						this.textBoxAdRegexUsername.MaxLength = 512;
						this.textBoxAdRegexUsername.Name = "textBoxAdRegexUsername";
						this.textBoxAdRegexUsername.Size = new System.Drawing.Size(160, 20);
						this.textBoxAdRegexUsername.TabIndex = 10;
						// labelAdRegexUsername
						this.labelAdRegexUsername.AutoSize = true;
						this.labelAdRegexUsername.Location = new System.Drawing.Point(309, 295);
						this.labelAdRegexUsername.Name = "labelAdRegexUsername";
						this.labelAdRegexUsername.Size = new System.Drawing.Size(42, 13);
						this.labelAdRegexUsername.TabIndex = 30;
						this.labelAdRegexUsername.Text = "RegEx:";
						// textBoxAdPropUsername
						this.textBoxAdPropUsername.Location = new System.Drawing.Point(151, 292);
						this.textBoxAdPropUsername.MaxLength = 100;
						this.textBoxAdPropUsername.Name = "textBoxAdPropUsername";
						this.textBoxAdPropUsername.Size = new System.Drawing.Size(136, 20);
						this.textBoxAdPropUsername.TabIndex = 9;
						// labelAdPropUsername
						this.labelAdPropUsername.AutoSize = true;
						this.labelAdPropUsername.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelAdPropUsername.Location = new System.Drawing.Point(22, 295);
						this.labelAdPropUsername.Name = "labelAdPropUsername";
						this.labelAdPropUsername.Size = new System.Drawing.Size(67, 13);
						this.labelAdPropUsername.TabIndex = 29;
						this.labelAdPropUsername.Text = "Username:";
						// textBoxAdRegexDomain
						this.textBoxAdRegexDomain.Location = new System.Drawing.Point(354, 266);
						this.textBoxAdRegexDomain.MaxLength = 512;
						this.textBoxAdRegexDomain.Name = "textBoxAdRegexDomain";
						this.textBoxAdRegexDomain.Size = new System.Drawing.Size(160, 20);
						this.textBoxAdRegexDomain.TabIndex = 8;
						// labelAdRegexDomain
						this.labelAdRegexDomain.AutoSize = true;
						this.labelAdRegexDomain.Location = new System.Drawing.Point(309, 269);
						this.labelAdRegexDomain.Name = "labelAdRegexDomain";
						this.labelAdRegexDomain.Size = new System.Drawing.Size(42, 13);
						this.labelAdRegexDomain.TabIndex = 26;
						this.labelAdRegexDomain.Text = "RegEx:";
						// textBoxAdPropDomain
						this.textBoxAdPropDomain.Location = new System.Drawing.Point(151, 266);
						this.textBoxAdPropDomain.MaxLength = 100;
						this.textBoxAdPropDomain.Name = "textBoxAdPropDomain";
						this.textBoxAdPropDomain.Size = new System.Drawing.Size(136, 20);
						this.textBoxAdPropDomain.TabIndex = 7;
						// labelAdPropDomain
						this.labelAdPropDomain.AutoSize = true;
						this.labelAdPropDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelAdPropDomain.Location = new System.Drawing.Point(22, 269);
						this.labelAdPropDomain.Name = "labelAdPropDomain";
						this.labelAdPropDomain.Size = new System.Drawing.Size(53, 13);
						this.labelAdPropDomain.TabIndex = 24;
						this.labelAdPropDomain.Text = "Domain:";
						// textBoxAdFilter
						this.textBoxAdFilter.Location = new System.Drawing.Point(151, 205);
						this.textBoxAdFilter.MaxLength = 512;
						this.textBoxAdFilter.Name = "textBoxAdFilter";
						this.textBoxAdFilter.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdFilter.TabIndex = 6;
						// labelAdFilter
						this.labelAdFilter.AutoSize = true;
						this.labelAdFilter.Location = new System.Drawing.Point(22, 208);
						this.labelAdFilter.Name = "labelAdFilter";
						this.labelAdFilter.Size = new System.Drawing.Size(60, 13);
						this.labelAdFilter.TabIndex = 22;
						this.labelAdFilter.Text = "LDAP filter:";
						// checkBoxAdRememberPassword
						this.checkBoxAdRememberPassword.AutoSize = true;
						this.checkBoxAdRememberPassword.Location = new System.Drawing.Point(151, 170);
						this.checkBoxAdRememberPassword.Name = "checkBoxAdRememberPassword";
						this.checkBoxAdRememberPassword.Size = new System.Drawing.Size(125, 17);
						this.checkBoxAdRememberPassword.TabIndex = 5;
						this.checkBoxAdRememberPassword.Text = "Remember password";
						this.checkBoxAdRememberPassword.UseVisualStyleBackColor = true;
						// textBoxAdPassword
						this.textBoxAdPassword.Location = new System.Drawing.Point(151, 144);
						this.textBoxAdPassword.MaxLength = 100;
						this.textBoxAdPassword.Name = "textBoxAdPassword";
						this.textBoxAdPassword.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdPassword.TabIndex = 4;
						// UseSystemPasswordChar masks the typed text with the system password
						// character; the text is still held in plain form in the Text property.
						this.textBoxAdPassword.UseSystemPasswordChar = true;
						// labelAdPassword
						this.labelAdPassword.AutoSize = true;
						this.labelAdPassword.Location = new System.Drawing.Point(22, 147);
						this.labelAdPassword.Name = "labelAdPassword";
						this.labelAdPassword.Size = new System.Drawing.Size(56, 13);
						this.labelAdPassword.TabIndex = 20;
						this.labelAdPassword.Text = "Password:";
						// textBoxAdUsername
						this.textBoxAdUsername.Location = new System.Drawing.Point(151, 112);
						this.textBoxAdUsername.MaxLength = 100;
						this.textBoxAdUsername.Name = "textBoxAdUsername";
						this.textBoxAdUsername.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdUsername.TabIndex = 3;
						// labelAdUsername
						this.labelAdUsername.AutoSize = true;
						this.labelAdUsername.Location = new System.Drawing.Point(22, 115);
						this.labelAdUsername.Name = "labelAdUsername";
						this.labelAdUsername.Size = new System.Drawing.Size(58, 13);
						this.labelAdUsername.TabIndex = 19;
						this.labelAdUsername.Text = "Username:";
						// checkBoxAdIntegratedSecurity
						this.checkBoxAdIntegratedSecurity.AutoSize = true;
						this.checkBoxAdIntegratedSecurity.Location = new System.Drawing.Point(151, 81);
						this.checkBoxAdIntegratedSecurity.Name = "checkBoxAdIntegratedSecurity";
						this.checkBoxAdIntegratedSecurity.Size = new System.Drawing.Size(113, 17);
						this.checkBoxAdIntegratedSecurity.TabIndex = 2;
						this.checkBoxAdIntegratedSecurity.Text = "Integrated security";
						this.checkBoxAdIntegratedSecurity.UseVisualStyleBackColor = true;
						// Integrated security has a handler, so toggling it can change the
						// username and password fields; the same pattern is used on the ADS and
						// SQL DB tabs.
						this.checkBoxAdIntegratedSecurity.CheckedChanged += new System.EventHandler(this.CheckBoxAdIntegratedSecurity_CheckedChanged);
						// textBoxAdPath
						this.textBoxAdPath.Location = new System.Drawing.Point(151, 55);
						this.textBoxAdPath.MaxLength = 256;
						this.textBoxAdPath.Name = "textBoxAdPath";
						this.textBoxAdPath.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdPath.TabIndex = 1;
						// labelAdPath
						this.labelAdPath.AutoSize = true;
						this.labelAdPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelAdPath.Location = new System.Drawing.Point(22, 60);
						this.labelAdPath.Name = "labelAdPath";
						this.labelAdPath.Size = new System.Drawing.Size(82, 13);
						this.labelAdPath.TabIndex = 10;
						this.labelAdPath.Text = "LDAP server:";
						// labelAdTitle
						this.labelAdTitle.AutoSize = true;
						this.labelAdTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelAdTitle.Location = new System.Drawing.Point(22, 20);
						this.labelAdTitle.Name = "labelAdTitle";
						this.labelAdTitle.Size = new System.Drawing.Size(322, 16);
						this.labelAdTitle.TabIndex = 8;
						this.labelAdTitle.Text = "Import identifiers from Active Directory / LDAP";
						// tabPage3
						this.tabPage3.Controls.Add(this.comboBoxAdsUsername);
						this.tabPage3.Controls.Add(this.labelAdsUser);
						this.tabPage3.Controls.Add(this.textBoxAdsDivisions);
						this.tabPage3.Controls.Add(this.labelAdsDivisions);
						this.tabPage3.Controls.Add(this.textBoxAdsDivisionTypes);
						this.tabPage3.Controls.Add(this.labelAdsDivisionTypes);
						this.tabPage3.Controls.Add(this.groupBoxAdsSetting);
						this.tabPage3.Controls.Add(this.groupBoxAdsScheduler);
						this.tabPage3.Controls.Add(this.checkBoxAdsUseIntrawebPassword);
						this.tabPage3.Controls.Add(this.checkBoxAdsUseCode2);
						this.tabPage3.Controls.Add(this.buttonAdsTest);
						this.tabPage3.Controls.Add(this.labelAdsDescription);
						this.tabPage3.Controls.Add(this.textBoxAdsDomain);
						this.tabPage3.Controls.Add(this.labelAdsDomain);
						this.tabPage3.Controls.Add(this.comboBoxAdsProvider);
						this.tabPage3.Controls.Add(this.labelAdsProvider);
						this.tabPage3.Controls.Add(this.checkBoxAdsRememberPassword);
						this.tabPage3.Controls.Add(this.buttonAdsOptions);
						this.tabPage3.Controls.Add(this.buttonAdsImport);
						this.tabPage3.Controls.Add(this.textBoxAdsPassword);
						this.tabPage3.Controls.Add(this.labelAdsPassword);
						this.tabPage3.Controls.Add(this.textBoxAdsUsername);
						this.tabPage3.Controls.Add(this.labelAdsUsername);
						this.tabPage3.Controls.Add(this.checkBoxAdsIntegratedSecurity);
						this.tabPage3.Controls.Add(this.textBoxAdsDatabase);
						this.tabPage3.Controls.Add(this.labelAdsDatabase);
						this.tabPage3.Controls.Add(this.textBoxAdsServer);
						this.tabPage3.Controls.Add(this.labelAdsServer);
						this.tabPage3.Controls.Add(this.labelAdsTitle);
						this.tabPage3.Location = new System.Drawing.Point(4, 22);
						this.tabPage3.Name = "tabPage3";
						this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
						this.tabPage3.Size = new System.Drawing.Size(549, 773);
						this.tabPage3.TabIndex = 2;
						this.tabPage3.Text = "ADS / APS";
						this.tabPage3.UseVisualStyleBackColor = true;
						// comboBoxAdsUsername
						this.comboBoxAdsUsername.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
						this.comboBoxAdsUsername.FormattingEnabled = true;
						this.comboBoxAdsUsername.Location = new System.Drawing.Point(151, 301);
						this.comboBoxAdsUsername.Name = "comboBoxAdsUsername";
						this.comboBoxAdsUsername.Size = new System.Drawing.Size(294, 21);
						this.comboBoxAdsUsername.TabIndex = 9;
						// labelAdsUser
						this.labelAdsUser.AutoSize = true;
						this.labelAdsUser.Location = new System.Drawing.Point(22, 303);
						this.labelAdsUser.Name = "labelAdsUser";
						this.labelAdsUser.Size = new System.Drawing.Size(85, 13);
						this.labelAdsUser.TabIndex = 57;
						this.labelAdsUser.Text = "Login username:";
						// textBoxAdsDivisions
						this.textBoxAdsDivisions.Location = new System.Drawing.Point(151, 386);
						this.textBoxAdsDivisions.MaxLength = 100;
						this.textBoxAdsDivisions.Name = "textBoxAdsDivisions";
						this.textBoxAdsDivisions.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdsDivisions.TabIndex = 12;
						// labelAdsDivisions
						this.labelAdsDivisions.AutoSize = true;
						this.labelAdsDivisions.Location = new System.Drawing.Point(22, 389);
						this.labelAdsDivisions.Name = "labelAdsDivisions";
						this.labelAdsDivisions.Size = new System.Drawing.Size(52, 13);
						this.labelAdsDivisions.TabIndex = 56;
						this.labelAdsDivisions.Text = "Divisions:";
						// textBoxAdsDivisionTypes
						this.textBoxAdsDivisionTypes.Location = new System.Drawing.Point(151, 357);
						this.textBoxAdsDivisionTypes.MaxLength = 100;
						this.textBoxAdsDivisionTypes.Name = "textBoxAdsDivisionTypes";
						this.textBoxAdsDivisionTypes.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdsDivisionTypes.TabIndex = 11;
						// labelAdsDivisionTypes
						this.labelAdsDivisionTypes.AutoSize = true;
						this.labelAdsDivisionTypes.Location = new System.Drawing.Point(22, 360);
						this.labelAdsDivisionTypes.Name = "labelAdsDivisionTypes";
						this.labelAdsDivisionTypes.Size = new System.Drawing.Size(75, 13);
						this.labelAdsDivisionTypes.TabIndex = 54;
						this.labelAdsDivisionTypes.Text = "Division types:";
						// groupBoxAdsSetting
						this.groupBoxAdsSetting.Controls.Add(this.checkBoxAdsOverwriteActivated);
						this.groupBoxAdsSetting.Controls.Add(this.checkBoxAdsImportNewOnly);
						this.groupBoxAdsSetting.Controls.Add(this.checkBoxAdsRemoveNotPresented);
						this.groupBoxAdsSetting.Location = new System.Drawing.Point(25, 448);
						this.groupBoxAdsSetting.Name = "groupBoxAdsSetting";
						this.groupBoxAdsSetting.Size = new System.Drawing.Size(497, 88);
						this.groupBoxAdsSetting.TabIndex = 52;
						this.groupBoxAdsSetting.TabStop = false;
						this.groupBoxAdsSetting.Text = "Setting";
						// checkBoxAdsOverwriteActivated
						this.checkBoxAdsOverwriteActivated.AutoSize = true;
						this.checkBoxAdsOverwriteActivated.Location = new System.Drawing.Point(253, 53);
						this.checkBoxAdsOverwriteActivated.Name = "checkBoxAdsOverwriteActivated";
						this.checkBoxAdsOverwriteActivated.Size = new System.Drawing.Size(214, 17);
						this.checkBoxAdsOverwriteActivated.TabIndex = 16;
						this.checkBoxAdsOverwriteActivated.Text = "Remove / overwrite activated identifiers";
						this.checkBoxAdsOverwriteActivated.UseVisualStyleBackColor = true;
						this.checkBoxAdsOverwriteActivated.CheckedChanged += new System.EventHandler(this.CheckBoxAdsOverwriteActivated_CheckedChanged);
						// checkBoxAdsImportNewOnly
						this.checkBoxAdsImportNewOnly.AutoSize = true;
						this.checkBoxAdsImportNewOnly.Checked = true;
						this.checkBoxAdsImportNewOnly.CheckState = System.Windows.Forms.CheckState.Checked;
						this.checkBoxAdsImportNewOnly.Location = new System.Drawing.Point(25, 28);
						this.checkBoxAdsImportNewOnly.Name = "checkBoxAdsImportNewOnly";
						this.checkBoxAdsImportNewOnly.Size = new System.Drawing.Size(100, 17);
						this.checkBoxAdsImportNewOnly.TabIndex = 14;
						this.checkBoxAdsImportNewOnly.Text = "Import new only";
						this.checkBoxAdsImportNewOnly.UseVisualStyleBackColor = true;
						this.checkBoxAdsImportNewOnly.CheckedChanged += new System.EventHandler(this.CheckBoxAdsImportNewOnly_CheckedChanged);
						// checkBoxAdsRemoveNotPresented
						this.checkBoxAdsRemoveNotPresented.AutoSize = true;
						this.checkBoxAdsRemoveNotPresented.Location = new System.Drawing.Point(25, 53);
						this.checkBoxAdsRemoveNotPresented.Name = "checkBoxAdsRemoveNotPresented";
						this.checkBoxAdsRemoveNotPresented.Size = new System.Drawing.Size(134, 17);
						this.checkBoxAdsRemoveNotPresented.TabIndex = 15;
						this.checkBoxAdsRemoveNotPresented.Text = "Remove not presented";
						this.checkBoxAdsRemoveNotPresented.UseVisualStyleBackColor = true;
						this.checkBoxAdsRemoveNotPresented.CheckedChanged += new System.EventHandler(this.CheckBoxAdsRemoveNotPresented_CheckedChanged);
						// groupBoxAdsScheduler
						this.groupBoxAdsScheduler.Controls.Add(this.comboBoxAdsSchedulerHour);
						this.groupBoxAdsScheduler.Controls.Add(this.checkBoxAdsSchedulerSunday);
						this.groupBoxAdsScheduler.Controls.Add(this.checkBoxAdsSchedulerSaturday);
						this.groupBoxAdsScheduler.Controls.Add(this.checkBoxAdsSchedulerFriday);
						this.groupBoxAdsScheduler.Controls.Add(this.checkBoxAdsSchedulerThursday);
						this.groupBoxAdsScheduler.Controls.Add(this.checkBoxAdsSchedulerWednesday);
						this.groupBoxAdsScheduler.Controls.Add(this.checkBoxAdsSchedulerTuesday);
						this.groupBoxAdsScheduler.Controls.Add(this.checkBoxAdsSchedulerMonday);
						this.groupBoxAdsScheduler.Controls.Add(this.labelAdsScheduler);
						this.groupBoxAdsScheduler.Location = new System.Drawing.Point(25, 542);
						this.groupBoxAdsScheduler.Name = "groupBoxAdsScheduler";
						this.groupBoxAdsScheduler.Size = new System.Drawing.Size(497, 87);
						this.groupBoxAdsScheduler.TabIndex = 51;
						this.groupBoxAdsScheduler.TabStop = false;
						this.groupBoxAdsScheduler.Text = "Scheduler";
						// comboBoxAdsSchedulerHour
						this.comboBoxAdsSchedulerHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
						this.comboBoxAdsSchedulerHour.FormattingEnabled = true;
						this.comboBoxAdsSchedulerHour.Location = new System.Drawing.Point(371, 47);
						this.comboBoxAdsSchedulerHour.Name = "comboBoxAdsSchedulerHour";
						this.comboBoxAdsSchedulerHour.Size = new System.Drawing.Size(96, 21);
						this.comboBoxAdsSchedulerHour.TabIndex = 24;
						// checkBoxAdsSchedulerSunday
						this.checkBoxAdsSchedulerSunday.AutoSize = true;
						this.checkBoxAdsSchedulerSunday.Location = new System.Drawing.Point(307, 50);
						this.checkBoxAdsSchedulerSunday.Name = "checkBoxAdsSchedulerSunday";
						this.checkBoxAdsSchedulerSunday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxAdsSchedulerSunday.TabIndex = 23;
						this.checkBoxAdsSchedulerSunday.Text = "Su";
						this.checkBoxAdsSchedulerSunday.UseVisualStyleBackColor = true;
						this.checkBoxAdsSchedulerSunday.CheckedChanged += new System.EventHandler(this.CheckBoxAdsSchedulerSunday_CheckedChanged);
						// checkBoxAdsSchedulerSaturday
						this.checkBoxAdsSchedulerSaturday.AutoSize = true;
						this.checkBoxAdsSchedulerSaturday.Location = new System.Drawing.Point(260, 50);
						this.checkBoxAdsSchedulerSaturday.Name = "checkBoxAdsSchedulerSaturday";
						this.checkBoxAdsSchedulerSaturday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxAdsSchedulerSaturday.TabIndex = 22;
						this.checkBoxAdsSchedulerSaturday.Text = "Sa";
						this.checkBoxAdsSchedulerSaturday.UseVisualStyleBackColor = true;
						this.checkBoxAdsSchedulerSaturday.CheckedChanged += new System.EventHandler(this.CheckBoxAdsSchedulerSaturday_CheckedChanged);
						// checkBoxAdsSchedulerFriday
						this.checkBoxAdsSchedulerFriday.AutoSize = true;
						this.checkBoxAdsSchedulerFriday.Location = new System.Drawing.Point(213, 50);
						this.checkBoxAdsSchedulerFriday.Name = "checkBoxAdsSchedulerFriday";
						this.checkBoxAdsSchedulerFriday.Size = new System.Drawing.Size(35, 17);
						this.checkBoxAdsSchedulerFriday.TabIndex = 21;
						this.checkBoxAdsSchedulerFriday.Text = "Fr";
						this.checkBoxAdsSchedulerFriday.UseVisualStyleBackColor = true;
						this.checkBoxAdsSchedulerFriday.CheckedChanged += new System.EventHandler(this.CheckBoxAdsSchedulerFriday_CheckedChanged);
						// checkBoxAdsSchedulerThursday
						this.checkBoxAdsSchedulerThursday.AutoSize = true;
						this.checkBoxAdsSchedulerThursday.Location = new System.Drawing.Point(166, 50);
						this.checkBoxAdsSchedulerThursday.Name = "checkBoxAdsSchedulerThursday";
						this.checkBoxAdsSchedulerThursday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxAdsSchedulerThursday.TabIndex = 20;
						this.checkBoxAdsSchedulerThursday.Text = "Th";
						this.checkBoxAdsSchedulerThursday.UseVisualStyleBackColor = true;
						this.checkBoxAdsSchedulerThursday.CheckedChanged += new System.EventHandler(this.CheckBoxAdsSchedulerThursday_CheckedChanged);
						// checkBoxAdsSchedulerWednesday
						this.checkBoxAdsSchedulerWednesday.AutoSize = true;
						this.checkBoxAdsSchedulerWednesday.Location = new System.Drawing.Point(119, 50);
						this.checkBoxAdsSchedulerWednesday.Name = "checkBoxAdsSchedulerWednesday";
						this.checkBoxAdsSchedulerWednesday.Size = new System.Drawing.Size(43, 17);
						this.checkBoxAdsSchedulerWednesday.TabIndex = 19;
						this.checkBoxAdsSchedulerWednesday.Text = "We";
						this.checkBoxAdsSchedulerWednesday.UseVisualStyleBackColor = true;
						this.checkBoxAdsSchedulerWednesday.CheckedChanged += new System.EventHandler(this.CheckBoxAdsSchedulerWednesday_CheckedChanged);
						// checkBoxAdsSchedulerTuesday
						this.checkBoxAdsSchedulerTuesday.AutoSize = true;
						this.checkBoxAdsSchedulerTuesday.Location = new System.Drawing.Point(72, 50);
						this.checkBoxAdsSchedulerTuesday.Name = "checkBoxAdsSchedulerTuesday";
						this.checkBoxAdsSchedulerTuesday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxAdsSchedulerTuesday.TabIndex = 18;
						this.checkBoxAdsSchedulerTuesday.Text = "Tu";
						this.checkBoxAdsSchedulerTuesday.UseVisualStyleBackColor = true;
						this.checkBoxAdsSchedulerTuesday.CheckedChanged += new System.EventHandler(this.CheckBoxAdsSchedulerTuesday_CheckedChanged);
						// checkBoxAdsSchedulerMonday
						this.checkBoxAdsSchedulerMonday.AutoSize = true;
						this.checkBoxAdsSchedulerMonday.Location = new System.Drawing.Point(25, 50);
						this.checkBoxAdsSchedulerMonday.Name = "checkBoxAdsSchedulerMonday";
						this.checkBoxAdsSchedulerMonday.Size = new System.Drawing.Size(41, 17);
						this.checkBoxAdsSchedulerMonday.TabIndex = 17;
						this.checkBoxAdsSchedulerMonday.Text = "Mo";
						this.checkBoxAdsSchedulerMonday.UseVisualStyleBackColor = true;
						this.checkBoxAdsSchedulerMonday.CheckedChanged += new System.EventHandler(this.CheckBoxAdsSchedulerMonday_CheckedChanged);
						// labelAdsScheduler
						this.labelAdsScheduler.AutoSize = true;
						this.labelAdsScheduler.Location = new System.Drawing.Point(25, 24);
						this.labelAdsScheduler.Name = "labelAdsScheduler";
						this.labelAdsScheduler.Size = new System.Drawing.Size(240, 13);
						this.labelAdsScheduler.TabIndex = 0;
						this.labelAdsScheduler.Text = "Select days and hour to perform automatic import:";
						// checkBoxAdsUseIntrawebPassword
						this.checkBoxAdsUseIntrawebPassword.AutoSize = true;
						this.checkBoxAdsUseIntrawebPassword.Location = new System.Drawing.Point(151, 332);
						this.checkBoxAdsUseIntrawebPassword.Name = "checkBoxAdsUseIntrawebPassword";
						this.checkBoxAdsUseIntrawebPassword.Size = new System.Drawing.Size(137, 17);
						this.checkBoxAdsUseIntrawebPassword.TabIndex = 10;
						this.checkBoxAdsUseIntrawebPassword.Text = "Use Intraweb password";
						this.checkBoxAdsUseIntrawebPassword.UseVisualStyleBackColor = true;
						// checkBoxAdsUseCode2
						this.checkBoxAdsUseCode2.AutoSize = true;
						this.checkBoxAdsUseCode2.Location = new System.Drawing.Point(151, 276);
						this.checkBoxAdsUseCode2.Name = "checkBoxAdsUseCode2";
						this.checkBoxAdsUseCode2.Size = new System.Drawing.Size(107, 17);
						this.checkBoxAdsUseCode2.TabIndex = 8;
						// The check box text says "Media ID #2" while its name says Code2; the
						// name is what the code uses, so renaming the text alone changes nothing
						// in logic.
						this.checkBoxAdsUseCode2.Text = "Use Media ID #2";
						this.checkBoxAdsUseCode2.UseVisualStyleBackColor = true;
						// buttonAdsTest
						this.buttonAdsTest.Location = new System.Drawing.Point(25, 639);
						this.buttonAdsTest.Name = "buttonAdsTest";
						this.buttonAdsTest.Size = new System.Drawing.Size(75, 23);
						this.buttonAdsTest.TabIndex = 25;
						this.buttonAdsTest.Text = "Check";
						this.buttonAdsTest.UseVisualStyleBackColor = true;
						this.buttonAdsTest.Click += new System.EventHandler(this.ButtonAdsTest_Click);
						// labelAdsDescription
						this.labelAdsDescription.AutoSize = true;
						this.labelAdsDescription.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
						this.labelAdsDescription.Location = new System.Drawing.Point(22, 679);
						this.labelAdsDescription.MaximumSize = new System.Drawing.Size(500, 70);
						this.labelAdsDescription.MinimumSize = new System.Drawing.Size(500, 70);
						this.labelAdsDescription.Name = "labelAdsDescription";
						this.labelAdsDescription.Size = new System.Drawing.Size(500, 70);
						this.labelAdsDescription.TabIndex = 23;
						this.labelAdsDescription.Text = "Description ...";
						// textBoxAdsDomain
						this.textBoxAdsDomain.Location = new System.Drawing.Point(151, 415);
						this.textBoxAdsDomain.MaxLength = 100;
						this.textBoxAdsDomain.Name = "textBoxAdsDomain";
						this.textBoxAdsDomain.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdsDomain.TabIndex = 13;
						// labelAdsDomain
						this.labelAdsDomain.AutoSize = true;
						// This Domain label is set to Regular style, unlike the bold required
						// fields, so on this tab the domain is shown as optional.
						this.labelAdsDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelAdsDomain.Location = new System.Drawing.Point(22, 418);
						this.labelAdsDomain.Name = "labelAdsDomain";
						this.labelAdsDomain.Size = new System.Drawing.Size(46, 13);
						this.labelAdsDomain.TabIndex = 22;
						this.labelAdsDomain.Text = "Domain:";
						// comboBoxAdsProvider
						this.comboBoxAdsProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
						this.comboBoxAdsProvider.FormattingEnabled = true;
						this.comboBoxAdsProvider.Location = new System.Drawing.Point(151, 55);
						this.comboBoxAdsProvider.Name = "comboBoxAdsProvider";
						this.comboBoxAdsProvider.Size = new System.Drawing.Size(294, 21);
						this.comboBoxAdsProvider.TabIndex = 1;
						// labelAdsProvider
						this.labelAdsProvider.AutoSize = true;
						this.labelAdsProvider.Location = new System.Drawing.Point(22, 60);
						this.labelAdsProvider.Name = "labelAdsProvider";
						this.labelAdsProvider.Size = new System.Drawing.Size(79, 13);
						this.labelAdsProvider.TabIndex = 19;
						this.labelAdsProvider.Text = "Database type:";
						// checkBoxAdsRememberPassword
						this.checkBoxAdsRememberPassword.AutoSize = true;
						this.checkBoxAdsRememberPassword.Location = new System.Drawing.Point(151, 238);
						this.checkBoxAdsRememberPassword.Name = "checkBoxAdsRememberPassword";
						this.checkBoxAdsRememberPassword.Size = new System.Drawing.Size(125, 17);
						this.checkBoxAdsRememberPassword.TabIndex = 7;
						this.checkBoxAdsRememberPassword.Text = "Remember password";
						this.checkBoxAdsRememberPassword.UseVisualStyleBackColor = true;
						// buttonAdsOptions
						this.buttonAdsOptions.Location = new System.Drawing.Point(106, 639);
						this.buttonAdsOptions.Name = "buttonAdsOptions";
						this.buttonAdsOptions.Size = new System.Drawing.Size(75, 23);
						this.buttonAdsOptions.TabIndex = 26;
						this.buttonAdsOptions.Text = "Options";
						this.buttonAdsOptions.UseVisualStyleBackColor = true;
						this.buttonAdsOptions.Click += new System.EventHandler(this.ButtonAdsOptions_Click);
						// buttonAdsImport
						this.buttonAdsImport.Location = new System.Drawing.Point(187, 639);
						this.buttonAdsImport.Name = "buttonAdsImport";
						this.buttonAdsImport.Size = new System.Drawing.Size(75, 23);
						this.buttonAdsImport.TabIndex = 27;
						this.buttonAdsImport.Text = "Import";
						this.buttonAdsImport.UseVisualStyleBackColor = true;
						this.buttonAdsImport.Click += new System.EventHandler(this.ButtonAdsImport_Click);
						// textBoxAdsPassword
						this.textBoxAdsPassword.Location = new System.Drawing.Point(151, 210);
						this.textBoxAdsPassword.MaxLength = 100;
						this.textBoxAdsPassword.Name = "textBoxAdsPassword";
						this.textBoxAdsPassword.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdsPassword.TabIndex = 6;
						this.textBoxAdsPassword.UseSystemPasswordChar = true;
						// labelAdsPassword
						this.labelAdsPassword.AutoSize = true;
						this.labelAdsPassword.Location = new System.Drawing.Point(22, 213);
						this.labelAdsPassword.Name = "labelAdsPassword";
						this.labelAdsPassword.Size = new System.Drawing.Size(56, 13);
						this.labelAdsPassword.TabIndex = 15;
						this.labelAdsPassword.Text = "Password:";
						// textBoxAdsUsername
						this.textBoxAdsUsername.Location = new System.Drawing.Point(151, 178);
						this.textBoxAdsUsername.MaxLength = 100;
						this.textBoxAdsUsername.Name = "textBoxAdsUsername";
						this.textBoxAdsUsername.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdsUsername.TabIndex = 5;
						// labelAdsUsername
						this.labelAdsUsername.AutoSize = true;
						this.labelAdsUsername.Location = new System.Drawing.Point(22, 181);
						this.labelAdsUsername.Name = "labelAdsUsername";
						this.labelAdsUsername.Size = new System.Drawing.Size(58, 13);
						this.labelAdsUsername.TabIndex = 13;
						this.labelAdsUsername.Text = "Username:";
						// checkBoxAdsIntegratedSecurity
						this.checkBoxAdsIntegratedSecurity.AutoSize = true;
						this.checkBoxAdsIntegratedSecurity.Location = new System.Drawing.Point(151, 147);
						this.checkBoxAdsIntegratedSecurity.Name = "checkBoxAdsIntegratedSecurity";
						this.checkBoxAdsIntegratedSecurity.Size = new System.Drawing.Size(113, 17);
						this.checkBoxAdsIntegratedSecurity.TabIndex = 4;
						this.checkBoxAdsIntegratedSecurity.Text = "Integrated security";
						this.checkBoxAdsIntegratedSecurity.UseVisualStyleBackColor = true;
						this.checkBoxAdsIntegratedSecurity.CheckedChanged += new System.EventHandler(this.CheckBoxAdsIntegratedSecurity_CheckedChanged);
						// textBoxAdsDatabase
						this.textBoxAdsDatabase.Location = new System.Drawing.Point(151, 119);
						this.textBoxAdsDatabase.MaxLength = 100;
						this.textBoxAdsDatabase.Name = "textBoxAdsDatabase";
						this.textBoxAdsDatabase.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdsDatabase.TabIndex = 3;
						// labelAdsDatabase
						this.labelAdsDatabase.AutoSize = true;
						this.labelAdsDatabase.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelAdsDatabase.Location = new System.Drawing.Point(22, 124);
						this.labelAdsDatabase.Name = "labelAdsDatabase";
						this.labelAdsDatabase.Size = new System.Drawing.Size(112, 13);
						this.labelAdsDatabase.TabIndex = 10;
						this.labelAdsDatabase.Text = "Database/service:";
						// textBoxAdsServer
						this.textBoxAdsServer.Location = new System.Drawing.Point(151, 87);
						this.textBoxAdsServer.MaxLength = 100;
						this.textBoxAdsServer.Name = "textBoxAdsServer";
						this.textBoxAdsServer.Size = new System.Drawing.Size(294, 20);
						this.textBoxAdsServer.TabIndex = 2;
						// labelAdsServer
						this.labelAdsServer.AutoSize = true;
						this.labelAdsServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelAdsServer.Location = new System.Drawing.Point(22, 92);
						this.labelAdsServer.Name = "labelAdsServer";
						this.labelAdsServer.Size = new System.Drawing.Size(82, 13);
						this.labelAdsServer.TabIndex = 8;
						this.labelAdsServer.Text = "Server name:";
						// labelAdsTitle
						this.labelAdsTitle.AutoSize = true;
						this.labelAdsTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelAdsTitle.Location = new System.Drawing.Point(22, 20);
						this.labelAdsTitle.Name = "labelAdsTitle";
						this.labelAdsTitle.Size = new System.Drawing.Size(315, 16);
						this.labelAdsTitle.TabIndex = 7;
						this.labelAdsTitle.Text = "Import identifiers from application ADS / APS";
						// tabPage4
						this.tabPage4.Controls.Add(this.labelDbCsvDescription);
						this.tabPage4.Controls.Add(this.labelDbSqlQueryDescription);
						this.tabPage4.Controls.Add(this.labelDbExternalPasswords);
						this.tabPage4.Controls.Add(this.labelDbPasswordSourceCsvFile);
						this.tabPage4.Controls.Add(this.buttonDbPasswordSourceCsvFile);
						this.tabPage4.Controls.Add(this.textBoxDbPasswordSourceCsvFile);
						this.tabPage4.Controls.Add(this.comboBoxDbPasswordSource);
						this.tabPage4.Controls.Add(this.labelDbPasswordSource);
						this.tabPage4.Controls.Add(this.textBoxDbSqlQuery);
						this.tabPage4.Controls.Add(this.labelDbSqlQuery);
						this.tabPage4.Controls.Add(this.groupBoxDbSetting);
						this.tabPage4.Controls.Add(this.groupBoxDbScheduler);
						this.tabPage4.Controls.Add(this.buttonDbTest);
						this.tabPage4.Controls.Add(this.labelDbDescription);
						this.tabPage4.Controls.Add(this.comboBoxDbProvider);
						this.tabPage4.Controls.Add(this.labelDbProvider);
						this.tabPage4.Controls.Add(this.checkBoxDbRememberPassword);
						this.tabPage4.Controls.Add(this.buttonDbOptions);
						this.tabPage4.Controls.Add(this.buttonDbImport);
						this.tabPage4.Controls.Add(this.textBoxDbPassword);
						this.tabPage4.Controls.Add(this.labelDbPassword);
						this.tabPage4.Controls.Add(this.textBoxDbUsername);
						this.tabPage4.Controls.Add(this.labelDbUsername);
						this.tabPage4.Controls.Add(this.checkBoxDbIntegratedSecurity);
						this.tabPage4.Controls.Add(this.textBoxDbDatabase);
						this.tabPage4.Controls.Add(this.labelDbDatabase);
						this.tabPage4.Controls.Add(this.textBoxDbServer);
						this.tabPage4.Controls.Add(this.labelDbServer);
						this.tabPage4.Controls.Add(this.labelDbTitle);
						this.tabPage4.Location = new System.Drawing.Point(4, 22);
						this.tabPage4.Name = "tabPage4";
						this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
						this.tabPage4.Size = new System.Drawing.Size(549, 773);
						this.tabPage4.TabIndex = 3;
						this.tabPage4.Text = "SQL DB";
						this.tabPage4.UseVisualStyleBackColor = true;
						// labelDbSqlQueryDescription
						this.labelDbSqlQueryDescription.AutoSize = true;
						this.labelDbSqlQueryDescription.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
						this.labelDbSqlQueryDescription.Location = new System.Drawing.Point(148, 322);
						this.labelDbSqlQueryDescription.Name = "labelDbSqlQueryDescription";
						this.labelDbSqlQueryDescription.Size = new System.Drawing.Size(123, 13);
						this.labelDbSqlQueryDescription.TabIndex = 92;
						this.labelDbSqlQueryDescription.Text = "SQL query description ...";
						// labelDbExternalPasswords
						this.labelDbExternalPasswords.AutoSize = true;
						this.labelDbExternalPasswords.Location = new System.Drawing.Point(22, 348);
						this.labelDbExternalPasswords.Name = "labelDbExternalPasswords";
						this.labelDbExternalPasswords.Size = new System.Drawing.Size(148, 13);
						this.labelDbExternalPasswords.TabIndex = 91;
						this.labelDbExternalPasswords.Text = "External source of passwords:";
						// labelDbPasswordSourceCsvFile
						this.labelDbPasswordSourceCsvFile.AutoSize = true;
						this.labelDbPasswordSourceCsvFile.Location = new System.Drawing.Point(22, 407);
						this.labelDbPasswordSourceCsvFile.Name = "labelDbPasswordSourceCsvFile";
						this.labelDbPasswordSourceCsvFile.Size = new System.Drawing.Size(47, 13);
						this.labelDbPasswordSourceCsvFile.TabIndex = 90;
						this.labelDbPasswordSourceCsvFile.Text = "CSV file:";
						// The label, box, button and description for a password CSV file all start
						// hidden; the password source list's SelectedIndexChanged handler is the
						// only wired place that can show them.
						this.labelDbPasswordSourceCsvFile.Visible = false;
						// buttonDbPasswordSourceCsvFile
						this.buttonDbPasswordSourceCsvFile.Location = new System.Drawing.Point(452, 405);
						this.buttonDbPasswordSourceCsvFile.Name = "buttonDbPasswordSourceCsvFile";
						this.buttonDbPasswordSourceCsvFile.Size = new System.Drawing.Size(70, 23);
						this.buttonDbPasswordSourceCsvFile.TabIndex = 11;
						this.buttonDbPasswordSourceCsvFile.Text = "Select file";
						this.buttonDbPasswordSourceCsvFile.UseVisualStyleBackColor = true;
						this.buttonDbPasswordSourceCsvFile.Visible = false;
						this.buttonDbPasswordSourceCsvFile.Click += new System.EventHandler(this.ButtonDbPasswordSourceCsvFile_Click);
						// textBoxDbPasswordSourceCsvFile
						this.textBoxDbPasswordSourceCsvFile.Location = new System.Drawing.Point(151, 403);
						this.textBoxDbPasswordSourceCsvFile.MaxLength = 256;
						this.textBoxDbPasswordSourceCsvFile.Name = "textBoxDbPasswordSourceCsvFile";
						this.textBoxDbPasswordSourceCsvFile.Size = new System.Drawing.Size(294, 20);
						this.textBoxDbPasswordSourceCsvFile.TabIndex = 10;
						this.textBoxDbPasswordSourceCsvFile.Visible = false;
						// comboBoxDbPasswordSource
						this.comboBoxDbPasswordSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
						this.comboBoxDbPasswordSource.FormattingEnabled = true;
						this.comboBoxDbPasswordSource.Location = new System.Drawing.Point(151, 370);
						this.comboBoxDbPasswordSource.Name = "comboBoxDbPasswordSource";
						this.comboBoxDbPasswordSource.Size = new System.Drawing.Size(294, 21);
						this.comboBoxDbPasswordSource.TabIndex = 9;
						// Choosing a password source raises this event, which is expected to
						// toggle the four hidden CSV controls above; without it they would stay
						// hidden.
						this.comboBoxDbPasswordSource.SelectedIndexChanged += new System.EventHandler(this.ComboBoxDbPasswordSource_SelectedIndexChanged);
						// labelDbPasswordSource
						this.labelDbPasswordSource.AutoSize = true;
						this.labelDbPasswordSource.Location = new System.Drawing.Point(22, 375);
						this.labelDbPasswordSource.Name = "labelDbPasswordSource";
						this.labelDbPasswordSource.Size = new System.Drawing.Size(109, 13);
						this.labelDbPasswordSource.TabIndex = 87;
						this.labelDbPasswordSource.Text = "Source of passwords:";
						// textBoxDbSqlQuery
						this.textBoxDbSqlQuery.Location = new System.Drawing.Point(151, 266);
						// The SQL query box is multiline and accepts up to 5000 characters, far
						// more than the 100 to 512 allowed in the other fields.
						this.textBoxDbSqlQuery.MaxLength = 5000;
						this.textBoxDbSqlQuery.Multiline = true;
						this.textBoxDbSqlQuery.Name = "textBoxDbSqlQuery";
						this.textBoxDbSqlQuery.Size = new System.Drawing.Size(371, 53);
						this.textBoxDbSqlQuery.TabIndex = 8;
						// labelDbSqlQuery
						this.labelDbSqlQuery.AutoSize = true;
						this.labelDbSqlQuery.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelDbSqlQuery.Location = new System.Drawing.Point(22, 271);
						this.labelDbSqlQuery.Name = "labelDbSqlQuery";
						this.labelDbSqlQuery.Size = new System.Drawing.Size(70, 13);
						this.labelDbSqlQuery.TabIndex = 85;
						this.labelDbSqlQuery.Text = "SQL query:";
						// groupBoxDbSetting
						this.groupBoxDbSetting.Controls.Add(this.checkBoxDbOverwriteActivated);
						this.groupBoxDbSetting.Controls.Add(this.checkBoxDbImportNewOnly);
						this.groupBoxDbSetting.Controls.Add(this.checkBoxDbRemoveNotPresented);
						this.groupBoxDbSetting.Location = new System.Drawing.Point(25, 448);
						this.groupBoxDbSetting.Name = "groupBoxDbSetting";
						this.groupBoxDbSetting.Size = new System.Drawing.Size(497, 88);
						this.groupBoxDbSetting.TabIndex = 83;
						this.groupBoxDbSetting.TabStop = false;
						this.groupBoxDbSetting.Text = "Setting";
						// checkBoxDbOverwriteActivated
						this.checkBoxDbOverwriteActivated.AutoSize = true;
						this.checkBoxDbOverwriteActivated.Location = new System.Drawing.Point(253, 53);
						this.checkBoxDbOverwriteActivated.Name = "checkBoxDbOverwriteActivated";
						this.checkBoxDbOverwriteActivated.Size = new System.Drawing.Size(214, 17);
						this.checkBoxDbOverwriteActivated.TabIndex = 14;
						this.checkBoxDbOverwriteActivated.Text = "Remove / overwrite activated identifiers";
						this.checkBoxDbOverwriteActivated.UseVisualStyleBackColor = true;
						this.checkBoxDbOverwriteActivated.CheckedChanged += new System.EventHandler(this.CheckBoxDbOverwriteActivated_CheckedChanged);
						// checkBoxDbImportNewOnly
						this.checkBoxDbImportNewOnly.AutoSize = true;
						this.checkBoxDbImportNewOnly.Checked = true;
						this.checkBoxDbImportNewOnly.CheckState = System.Windows.Forms.CheckState.Checked;
						this.checkBoxDbImportNewOnly.Location = new System.Drawing.Point(25, 28);
						this.checkBoxDbImportNewOnly.Name = "checkBoxDbImportNewOnly";
						this.checkBoxDbImportNewOnly.Size = new System.Drawing.Size(100, 17);
						this.checkBoxDbImportNewOnly.TabIndex = 12;
						this.checkBoxDbImportNewOnly.Text = "Import new only";
						this.checkBoxDbImportNewOnly.UseVisualStyleBackColor = true;
						this.checkBoxDbImportNewOnly.CheckedChanged += new System.EventHandler(this.CheckBoxDbImportNewOnly_CheckedChanged);
						// checkBoxDbRemoveNotPresented
						this.checkBoxDbRemoveNotPresented.AutoSize = true;
						this.checkBoxDbRemoveNotPresented.Location = new System.Drawing.Point(25, 53);
						this.checkBoxDbRemoveNotPresented.Name = "checkBoxDbRemoveNotPresented";
						this.checkBoxDbRemoveNotPresented.Size = new System.Drawing.Size(134, 17);
						this.checkBoxDbRemoveNotPresented.TabIndex = 13;
						this.checkBoxDbRemoveNotPresented.Text = "Remove not presented";
						this.checkBoxDbRemoveNotPresented.UseVisualStyleBackColor = true;
						this.checkBoxDbRemoveNotPresented.CheckedChanged += new System.EventHandler(this.CheckBoxDbRemoveNotPresented_CheckedChanged);
						// groupBoxDbScheduler
						this.groupBoxDbScheduler.Controls.Add(this.comboBoxDbSchedulerHour);
						this.groupBoxDbScheduler.Controls.Add(this.checkBoxDbSchedulerSunday);
						this.groupBoxDbScheduler.Controls.Add(this.checkBoxDbSchedulerSaturday);
						this.groupBoxDbScheduler.Controls.Add(this.checkBoxDbSchedulerFriday);
						this.groupBoxDbScheduler.Controls.Add(this.checkBoxDbSchedulerThursday);
						this.groupBoxDbScheduler.Controls.Add(this.checkBoxDbSchedulerWednesday);
						this.groupBoxDbScheduler.Controls.Add(this.checkBoxDbSchedulerTuesday);
						this.groupBoxDbScheduler.Controls.Add(this.checkBoxDbSchedulerMonday);
						this.groupBoxDbScheduler.Controls.Add(this.labelDbScheduler);
						this.groupBoxDbScheduler.Location = new System.Drawing.Point(25, 542);
						this.groupBoxDbScheduler.Name = "groupBoxDbScheduler";
						this.groupBoxDbScheduler.Size = new System.Drawing.Size(497, 87);
						this.groupBoxDbScheduler.TabIndex = 82;
						this.groupBoxDbScheduler.TabStop = false;
						this.groupBoxDbScheduler.Text = "Scheduler";
						// comboBoxDbSchedulerHour
						this.comboBoxDbSchedulerHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
						this.comboBoxDbSchedulerHour.FormattingEnabled = true;
						this.comboBoxDbSchedulerHour.Location = new System.Drawing.Point(371, 47);
						this.comboBoxDbSchedulerHour.Name = "comboBoxDbSchedulerHour";
						this.comboBoxDbSchedulerHour.Size = new System.Drawing.Size(96, 21);
						this.comboBoxDbSchedulerHour.TabIndex = 22;
						// checkBoxDbSchedulerSunday
						this.checkBoxDbSchedulerSunday.AutoSize = true;
						this.checkBoxDbSchedulerSunday.Location = new System.Drawing.Point(307, 50);
						this.checkBoxDbSchedulerSunday.Name = "checkBoxDbSchedulerSunday";
						this.checkBoxDbSchedulerSunday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxDbSchedulerSunday.TabIndex = 21;
						this.checkBoxDbSchedulerSunday.Text = "Su";
						this.checkBoxDbSchedulerSunday.UseVisualStyleBackColor = true;
						this.checkBoxDbSchedulerSunday.CheckedChanged += new System.EventHandler(this.CheckBoxDbSchedulerSunday_CheckedChanged);
						// checkBoxDbSchedulerSaturday
						this.checkBoxDbSchedulerSaturday.AutoSize = true;
						this.checkBoxDbSchedulerSaturday.Location = new System.Drawing.Point(260, 50);
						this.checkBoxDbSchedulerSaturday.Name = "checkBoxDbSchedulerSaturday";
						this.checkBoxDbSchedulerSaturday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxDbSchedulerSaturday.TabIndex = 20;
						this.checkBoxDbSchedulerSaturday.Text = "Sa";
						this.checkBoxDbSchedulerSaturday.UseVisualStyleBackColor = true;
						this.checkBoxDbSchedulerSaturday.CheckedChanged += new System.EventHandler(this.CheckBoxDbSchedulerSaturday_CheckedChanged);
						// checkBoxDbSchedulerFriday
						this.checkBoxDbSchedulerFriday.AutoSize = true;
						this.checkBoxDbSchedulerFriday.Location = new System.Drawing.Point(213, 50);
						this.checkBoxDbSchedulerFriday.Name = "checkBoxDbSchedulerFriday";
						this.checkBoxDbSchedulerFriday.Size = new System.Drawing.Size(35, 17);
						this.checkBoxDbSchedulerFriday.TabIndex = 19;
						this.checkBoxDbSchedulerFriday.Text = "Fr";
						this.checkBoxDbSchedulerFriday.UseVisualStyleBackColor = true;
						this.checkBoxDbSchedulerFriday.CheckedChanged += new System.EventHandler(this.CheckBoxDbSchedulerFriday_CheckedChanged);
						// checkBoxDbSchedulerThursday
						this.checkBoxDbSchedulerThursday.AutoSize = true;
						this.checkBoxDbSchedulerThursday.Location = new System.Drawing.Point(166, 50);
						this.checkBoxDbSchedulerThursday.Name = "checkBoxDbSchedulerThursday";
						this.checkBoxDbSchedulerThursday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxDbSchedulerThursday.TabIndex = 18;
						this.checkBoxDbSchedulerThursday.Text = "Th";
						this.checkBoxDbSchedulerThursday.UseVisualStyleBackColor = true;
						this.checkBoxDbSchedulerThursday.CheckedChanged += new System.EventHandler(this.CheckBoxDbSchedulerThursday_CheckedChanged);
						// checkBoxDbSchedulerWednesday
						this.checkBoxDbSchedulerWednesday.AutoSize = true;
						this.checkBoxDbSchedulerWednesday.Location = new System.Drawing.Point(119, 50);
						this.checkBoxDbSchedulerWednesday.Name = "checkBoxDbSchedulerWednesday";
						this.checkBoxDbSchedulerWednesday.Size = new System.Drawing.Size(43, 17);
						this.checkBoxDbSchedulerWednesday.TabIndex = 17;
						this.checkBoxDbSchedulerWednesday.Text = "We";
						this.checkBoxDbSchedulerWednesday.UseVisualStyleBackColor = true;
						this.checkBoxDbSchedulerWednesday.CheckedChanged += new System.EventHandler(this.CheckBoxDbSchedulerWednesday_CheckedChanged);
						// checkBoxDbSchedulerTuesday
						this.checkBoxDbSchedulerTuesday.AutoSize = true;
						this.checkBoxDbSchedulerTuesday.Location = new System.Drawing.Point(72, 50);
						this.checkBoxDbSchedulerTuesday.Name = "checkBoxDbSchedulerTuesday";
						this.checkBoxDbSchedulerTuesday.Size = new System.Drawing.Size(39, 17);
						this.checkBoxDbSchedulerTuesday.TabIndex = 16;
						this.checkBoxDbSchedulerTuesday.Text = "Tu";
						this.checkBoxDbSchedulerTuesday.UseVisualStyleBackColor = true;
						this.checkBoxDbSchedulerTuesday.CheckedChanged += new System.EventHandler(this.CheckBoxDbSchedulerTuesday_CheckedChanged);
						// checkBoxDbSchedulerMonday
						this.checkBoxDbSchedulerMonday.AutoSize = true;
						this.checkBoxDbSchedulerMonday.Location = new System.Drawing.Point(25, 50);
						this.checkBoxDbSchedulerMonday.Name = "checkBoxDbSchedulerMonday";
						this.checkBoxDbSchedulerMonday.Size = new System.Drawing.Size(41, 17);
						this.checkBoxDbSchedulerMonday.TabIndex = 15;
						this.checkBoxDbSchedulerMonday.Text = "Mo";
						this.checkBoxDbSchedulerMonday.UseVisualStyleBackColor = true;
						this.checkBoxDbSchedulerMonday.CheckedChanged += new System.EventHandler(this.CheckBoxDbSchedulerMonday_CheckedChanged);
						// labelDbScheduler
						this.labelDbScheduler.AutoSize = true;
						this.labelDbScheduler.Location = new System.Drawing.Point(25, 24);
						this.labelDbScheduler.Name = "labelDbScheduler";
						this.labelDbScheduler.Size = new System.Drawing.Size(240, 13);
						this.labelDbScheduler.TabIndex = 0;
						this.labelDbScheduler.Text = "Select days and hour to perform automatic import:";
						// buttonDbTest
						this.buttonDbTest.Location = new System.Drawing.Point(25, 639);
						this.buttonDbTest.Name = "buttonDbTest";
						this.buttonDbTest.Size = new System.Drawing.Size(75, 23);
						this.buttonDbTest.TabIndex = 23;
						this.buttonDbTest.Text = "Check";
						this.buttonDbTest.UseVisualStyleBackColor = true;
						this.buttonDbTest.Click += new System.EventHandler(this.ButtonDbTest_Click);
						// labelDbDescription
						this.labelDbDescription.AutoSize = true;
						this.labelDbDescription.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
						this.labelDbDescription.Location = new System.Drawing.Point(22, 679);
						this.labelDbDescription.MaximumSize = new System.Drawing.Size(500, 70);
						this.labelDbDescription.MinimumSize = new System.Drawing.Size(500, 70);
						this.labelDbDescription.Name = "labelDbDescription";
						this.labelDbDescription.Size = new System.Drawing.Size(500, 70);
						this.labelDbDescription.TabIndex = 78;
						this.labelDbDescription.Text = "Description ...";
						// comboBoxDbProvider
						this.comboBoxDbProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
						this.comboBoxDbProvider.FormattingEnabled = true;
						this.comboBoxDbProvider.Location = new System.Drawing.Point(151, 55);
						this.comboBoxDbProvider.Name = "comboBoxDbProvider";
						this.comboBoxDbProvider.Size = new System.Drawing.Size(294, 21);
						this.comboBoxDbProvider.TabIndex = 1;
						// labelDbProvider
						this.labelDbProvider.AutoSize = true;
						this.labelDbProvider.Location = new System.Drawing.Point(22, 60);
						this.labelDbProvider.Name = "labelDbProvider";
						this.labelDbProvider.Size = new System.Drawing.Size(79, 13);
						this.labelDbProvider.TabIndex = 76;
						this.labelDbProvider.Text = "Database type:";
						// checkBoxDbRememberPassword
						this.checkBoxDbRememberPassword.AutoSize = true;
						this.checkBoxDbRememberPassword.Location = new System.Drawing.Point(151, 238);
						this.checkBoxDbRememberPassword.Name = "checkBoxDbRememberPassword";
						this.checkBoxDbRememberPassword.Size = new System.Drawing.Size(125, 17);
						this.checkBoxDbRememberPassword.TabIndex = 7;
						this.checkBoxDbRememberPassword.Text = "Remember password";
						this.checkBoxDbRememberPassword.UseVisualStyleBackColor = true;
						// buttonDbOptions
						this.buttonDbOptions.Location = new System.Drawing.Point(106, 639);
						this.buttonDbOptions.Name = "buttonDbOptions";
						this.buttonDbOptions.Size = new System.Drawing.Size(75, 23);
						this.buttonDbOptions.TabIndex = 24;
						this.buttonDbOptions.Text = "Options";
						this.buttonDbOptions.UseVisualStyleBackColor = true;
						this.buttonDbOptions.Click += new System.EventHandler(this.ButtonDbOptions_Click);
						// buttonDbImport
						this.buttonDbImport.Location = new System.Drawing.Point(187, 639);
						this.buttonDbImport.Name = "buttonDbImport";
						this.buttonDbImport.Size = new System.Drawing.Size(75, 23);
						this.buttonDbImport.TabIndex = 25;
						this.buttonDbImport.Text = "Import";
						this.buttonDbImport.UseVisualStyleBackColor = true;
						this.buttonDbImport.Click += new System.EventHandler(this.ButtonDbImport_Click);
						// textBoxDbPassword
						this.textBoxDbPassword.Location = new System.Drawing.Point(151, 210);
						this.textBoxDbPassword.MaxLength = 100;
						this.textBoxDbPassword.Name = "textBoxDbPassword";
						this.textBoxDbPassword.Size = new System.Drawing.Size(294, 20);
						this.textBoxDbPassword.TabIndex = 6;
						this.textBoxDbPassword.UseSystemPasswordChar = true;
						// labelDbPassword
						this.labelDbPassword.AutoSize = true;
						this.labelDbPassword.Location = new System.Drawing.Point(22, 213);
						this.labelDbPassword.Name = "labelDbPassword";
						this.labelDbPassword.Size = new System.Drawing.Size(56, 13);
						this.labelDbPassword.TabIndex = 75;
						this.labelDbPassword.Text = "Password:";
						// textBoxDbUsername
						this.textBoxDbUsername.Location = new System.Drawing.Point(151, 178);
						this.textBoxDbUsername.MaxLength = 100;
						this.textBoxDbUsername.Name = "textBoxDbUsername";
						this.textBoxDbUsername.Size = new System.Drawing.Size(294, 20);
						this.textBoxDbUsername.TabIndex = 5;
						// labelDbUsername
						this.labelDbUsername.AutoSize = true;
						this.labelDbUsername.Location = new System.Drawing.Point(22, 181);
						this.labelDbUsername.Name = "labelDbUsername";
						this.labelDbUsername.Size = new System.Drawing.Size(58, 13);
						this.labelDbUsername.TabIndex = 73;
						this.labelDbUsername.Text = "Username:";
						// checkBoxDbIntegratedSecurity
						this.checkBoxDbIntegratedSecurity.AutoSize = true;
						this.checkBoxDbIntegratedSecurity.Location = new System.Drawing.Point(151, 147);
						this.checkBoxDbIntegratedSecurity.Name = "checkBoxDbIntegratedSecurity";
						this.checkBoxDbIntegratedSecurity.Size = new System.Drawing.Size(113, 17);
						this.checkBoxDbIntegratedSecurity.TabIndex = 4;
						this.checkBoxDbIntegratedSecurity.Text = "Integrated security";
						this.checkBoxDbIntegratedSecurity.UseVisualStyleBackColor = true;
						this.checkBoxDbIntegratedSecurity.CheckedChanged += new System.EventHandler(this.CheckBoxDbIntegratedSecurity_CheckedChanged);
						// textBoxDbDatabase
						this.textBoxDbDatabase.Location = new System.Drawing.Point(151, 119);
						this.textBoxDbDatabase.MaxLength = 100;
						this.textBoxDbDatabase.Name = "textBoxDbDatabase";
						this.textBoxDbDatabase.Size = new System.Drawing.Size(294, 20);
						this.textBoxDbDatabase.TabIndex = 3;
						// labelDbDatabase
						this.labelDbDatabase.AutoSize = true;
						this.labelDbDatabase.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelDbDatabase.Location = new System.Drawing.Point(22, 124);
						this.labelDbDatabase.Name = "labelDbDatabase";
						this.labelDbDatabase.Size = new System.Drawing.Size(112, 13);
						this.labelDbDatabase.TabIndex = 69;
						this.labelDbDatabase.Text = "Database/service:";
						// textBoxDbServer
						this.textBoxDbServer.Location = new System.Drawing.Point(151, 87);
						this.textBoxDbServer.MaxLength = 100;
						this.textBoxDbServer.Name = "textBoxDbServer";
						this.textBoxDbServer.Size = new System.Drawing.Size(294, 20);
						this.textBoxDbServer.TabIndex = 2;
						// labelDbServer
						this.labelDbServer.AutoSize = true;
						this.labelDbServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelDbServer.Location = new System.Drawing.Point(22, 92);
						this.labelDbServer.Name = "labelDbServer";
						this.labelDbServer.Size = new System.Drawing.Size(82, 13);
						this.labelDbServer.TabIndex = 67;
						this.labelDbServer.Text = "Server name:";
						// labelDbTitle
						this.labelDbTitle.AutoSize = true;
						this.labelDbTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelDbTitle.Location = new System.Drawing.Point(22, 20);
						this.labelDbTitle.Name = "labelDbTitle";
						this.labelDbTitle.Size = new System.Drawing.Size(259, 16);
						this.labelDbTitle.TabIndex = 65;
						this.labelDbTitle.Text = "Import identifiers from SQL database";
						// labelTitle
						this.labelTitle.AutoSize = true;
						this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
						this.labelTitle.Location = new System.Drawing.Point(14, 15);
						this.labelTitle.Name = "labelTitle";
						this.labelTitle.Size = new System.Drawing.Size(220, 13);
						this.labelTitle.TabIndex = 7;
						this.labelTitle.Text = "Import identifiers from external source";
						// labelDbCsvDescription
						this.labelDbCsvDescription.AutoSize = true;
						this.labelDbCsvDescription.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
						this.labelDbCsvDescription.Location = new System.Drawing.Point(148, 430);
						this.labelDbCsvDescription.Name = "labelDbCsvDescription";
						this.labelDbCsvDescription.Size = new System.Drawing.Size(94, 13);
						this.labelDbCsvDescription.TabIndex = 93;
						this.labelDbCsvDescription.Text = "CSV description ...";
						// Hidden by default together with the other password CSV controls, so it
						// appears only when that password source is chosen.
						this.labelDbCsvDescription.Visible = false;
						// ImportForm
						this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
						this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
						// The client area is 583 by 851; with a fixed single border and no
						// maximize box the user cannot resize it, so the fixed positions above
						// keep their layout.
						this.ClientSize = new System.Drawing.Size(583, 851);
						this.Controls.Add(this.labelTitle);
						this.Controls.Add(this.tabControlImport);
						// FixedSingle stops resizing, which matters because no control sets Anchor
						// or Dock and all rely on absolute positions.
						this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
						this.MaximizeBox = false;
						this.Name = "ImportForm";
						this.Text = "ImportForm";
						// ResumeLayout(false) on each container skips an immediate layout pass,
						// and the PerformLayout that follows runs one pass per container, so each
						// page is laid out once after all children are set.
						this.tabControlImport.ResumeLayout(false);
						this.tabPage1.ResumeLayout(false);
						this.tabPage1.PerformLayout();
						this.groupBoxCsvSetting.ResumeLayout(false);
						this.groupBoxCsvSetting.PerformLayout();
						this.groupBoxCsvScheduler.ResumeLayout(false);
						this.groupBoxCsvScheduler.PerformLayout();
						this.tabPage2.ResumeLayout(false);
						this.tabPage2.PerformLayout();
						this.groupBoxAdSetting.ResumeLayout(false);
						this.groupBoxAdSetting.PerformLayout();
						this.groupBoxAdScheduler.ResumeLayout(false);
						this.groupBoxAdScheduler.PerformLayout();
						this.tabPage3.ResumeLayout(false);
						this.tabPage3.PerformLayout();
						this.groupBoxAdsSetting.ResumeLayout(false);
						this.groupBoxAdsSetting.PerformLayout();
						this.groupBoxAdsScheduler.ResumeLayout(false);
						this.groupBoxAdsScheduler.PerformLayout();
						this.tabPage4.ResumeLayout(false);
						this.tabPage4.PerformLayout();
						this.groupBoxDbSetting.ResumeLayout(false);
						this.groupBoxDbSetting.PerformLayout();
						this.groupBoxDbScheduler.ResumeLayout(false);
						this.groupBoxDbScheduler.PerformLayout();
						// The form is resumed last, after all its children, matching the order in
						// which they were suspended.
						this.ResumeLayout(false);
						this.PerformLayout();
		}
	}
}
