/*
 * Runs scheduled imports of external identifiers from four configured sources: CSV, Ad, Ads and
 * Db. A one-shot timer fires about once a minute and checks each source's day mask and hour. For
 * each source that is due, it converts the source's data into identifiers, imports them and
 * appends a report to a log file. A file watcher on the import config file reloads the config at
 * once and again ten seconds after the last change. One lock guards the timers, the watcher and
 * the loaded config.
 */
using ALVARIO.Server.Utils;
using ALVARIO.Server.Utils.Helpers;
using ALVARIO.Server.Utils.Models;
using ALVARIO.Log;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Reader.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace ALVARIO.Server.Service
{
	class ImportServiceProvider : IDisposable
	{
		#region Private members
		/// <summary>
		/// Static fields are shared by every instance, so constructing a second provider replaces
		/// the first one's watcher, config and last-run store.
		/// </summary>
		private static ImportConfig importConfig;
		private Timer importTimer;
		private Timer configTimer;
		private static FileSystemWatcher watcher;
		/// <summary>
		/// Null before loading and after Dispose; the callbacks check it and do nothing when it is
		/// null.
		/// </summary>
		private static ImportConfigModel config;
		/// <summary>
		/// Monitor locks are re-entrant, so callbacks that hold this lock can call
		/// LoadImportConfig, which enters ImportTimer_Ended and takes the lock again.
		/// </summary>
		private static readonly object importLock = new object();

		/// <summary>
		/// Delays in milliseconds: the config reloads 10 s after a file event, and the import check
		/// runs every 60 s.
		/// </summary>
		private const int CONFIG_TIMER_DELAY = 10000;
		private const int IMPORT_TIMER_DELAY = 60000;
		#endregion

		#region Public members
		public ImportServiceProvider()
		{
			importConfig = new ImportConfig();
			// Loading also runs a schedule check right away, so a source that is due at start-up
			// is imported without waiting for the first tick.
			LoadImportConfig();

			// Watches only the config file name, in the directory that holds the executing
			// assembly.
			watcher = new FileSystemWatcher(AssemblyDirectory, ImportConfig.IMPORT_CONFIG_FILENAME);
			watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;

			watcher.Created += OnImportConfigFileChanged;
			watcher.Changed += OnImportConfigFileChanged;
			watcher.Renamed += OnImportConfigFileChanged;
			watcher.Deleted += OnImportConfigFileChanged;

			watcher.EnableRaisingEvents = true;

			lock (importLock) {
				importTimer?.Dispose();
				// A period of Timeout.Infinite makes the timer one-shot; ImportTimer_Ended re-arms
				// it itself.
				importTimer = new Timer(ImportTimer_Ended, this, IMPORT_TIMER_DELAY, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Every create, change, rename or delete event restarts both timers, so a burst of events
		/// pushes the delayed reload back to 10 s after the last event; the config is also reloaded
		/// at once.
		/// </summary>
		private void OnImportConfigFileChanged(object source, FileSystemEventArgs e)
		{
			lock (importLock) {
			// Reset timer
			configTimer?.Dispose();
			importTimer?.Dispose();
			configTimer = new Timer(ConfigTimer_Ended, this, CONFIG_TIMER_DELAY, Timeout.Infinite);
			importTimer = new Timer(ImportTimer_Ended, this, IMPORT_TIMER_DELAY, Timeout.Infinite);

			LoadImportConfig();
			}
		}

		private void ConfigTimer_Ended(Object state)
		{
			lock (importLock) {
			// A tick that was already queued when the provider was disposed does nothing.
			if (config == null) return;
			configTimer?.Dispose();
			configTimer = null;

			// Reads the file again once events have stopped for 10 s.
			LoadImportConfig();
			}
		}

		private void LoadImportConfig()
		{
			config = ImportConfigModel.LoadFromXml(ImportConfig.IMPORT_CONFIG_FILENAME);
			// Runs a schedule check at once with the new config; that check re-arms the import
			// timer.
			ImportTimer_Ended(null);
		}

		private void ImportTimer_Ended(Object state)
		{
			lock (importLock) {
			// After Dispose this returns without re-arming, which stops the minute ticks.
			if (config == null) return;
			importTimer?.Dispose();

			#region Scheduled imports
			// The day and hour compared against the schedules are in local time.
			DateTime now = DateTime.Now.ToLocalTime();
			int hour = now.Hour;
			DayOfWeek dayOfWeek = now.DayOfWeek;

			// Check CSV Schedule
			if (DayHelpers.IsDayOfWeekInMask(config.Csv.ScheduleDays, dayOfWeek) && hour == config.Csv.ScheduleHour) {
				DateTime? csvLastRun = importConfig.GetLastRunCsv();
				// Skips if the last run is less than an hour before now (compared in UTC). With
				// one-minute ticks and schedule hour 3, the tick just after 03:00 runs, and the
				// ticks up to 03:59 skip.
				if (!csvLastRun.HasValue || csvLastRun.Value < now.AddHours(-1).ToUniversalTime()) {
					// The run is recorded before importing, so the hour counts as done even if the
					// import then fails.
					importConfig.SetLastRunCsv(now);

					// The conversion options are read again for each run, so edits to them apply
					// without a restart.
					MediaIdConvertorModel mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);

					List<string> report = new List<string>();
					List<ALVARIO.Server.Utils.Models.ExternalIdentifierModel> externalIdentifiers = new List<ALVARIO.Server.Utils.Models.ExternalIdentifierModel>();

					// Each raw id is passed through ConvertMediaId with those options before it
					// becomes an identifier.
					ImportProvider.CsvToExternalIdentifiers(config.Csv, report, ref externalIdentifiers, (string id) => id.ConvertMediaId(mediaIdConvertOptions));
					ImportExternalIdentifiers(report, externalIdentifiers, config.Csv.ImportNewOnly, config.Csv.RemoveNotPresented, config.Csv.OverwriteActivated);
				}
			}
 
			// Check Ad Schedule
			if (DayHelpers.IsDayOfWeekInMask(config.Ad.ScheduleDays, dayOfWeek) && hour == config.Ad.ScheduleHour) {
				DateTime? adLastRun = importConfig.GetLastRunAd();
				if (!adLastRun.HasValue || adLastRun.Value < now.AddHours(-1).ToUniversalTime()) {
					importConfig.SetLastRunAd(now);

					MediaIdConvertorModel mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);

					List<string> report = new List<string>();
					List<ALVARIO.Server.Utils.Models.ExternalIdentifierModel> externalIdentifiers = new List<ALVARIO.Server.Utils.Models.ExternalIdentifierModel>();

					ImportProvider.AdToExternalIdentifiers(config.Ad, report, ref externalIdentifiers, (string id) => id.ConvertMediaId(mediaIdConvertOptions));
					ImportExternalIdentifiers(report, externalIdentifiers, config.Ad.ImportNewOnly, config.Ad.RemoveNotPresented, config.Ad.OverwriteActivated);
				}
			}

			// Check Ads Schedule
			if (DayHelpers.IsDayOfWeekInMask(config.Ads.ScheduleDays, dayOfWeek) && hour == config.Ads.ScheduleHour) {
				DateTime? adsLastRun = importConfig.GetLastRunAds();
				if (!adsLastRun.HasValue || adsLastRun.Value < now.AddHours(-1).ToUniversalTime()) {
					importConfig.SetLastRunAds(now);

					MediaIdConvertorModel mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);

					List<string> report = new List<string>();
					List<ALVARIO.Server.Utils.Models.ExternalIdentifierModel> externalIdentifiers = new List<ALVARIO.Server.Utils.Models.ExternalIdentifierModel>();

					ImportProvider.AdsToExternalIdentifiers(config.Ads, report, ref externalIdentifiers, (string id) => id.ConvertMediaId(mediaIdConvertOptions));
					ImportExternalIdentifiers(report, externalIdentifiers, config.Ads.ImportNewOnly, config.Ads.RemoveNotPresented, config.Ads.OverwriteActivated);
				}
			}

			// Check DB Schedule
			if (DayHelpers.IsDayOfWeekInMask(config.Db.ScheduleDays, dayOfWeek) && hour == config.Db.ScheduleHour) {
				DateTime? dbLastRun = importConfig.GetLastRunDb();
				if (!dbLastRun.HasValue || dbLastRun.Value < now.AddHours(-1).ToUniversalTime()) {
					importConfig.SetLastRunDb(now);

					MediaIdConvertorModel mediaIdConvertOptions = MediaIdConvertorModel.LoadFromXml(ImportConfig.IMPORT_OPTIONS_FILENAME);

					List<string> report = new List<string>();
					List<ALVARIO.Server.Utils.Models.ExternalIdentifierModel> externalIdentifiers = new List<ALVARIO.Server.Utils.Models.ExternalIdentifierModel>();

					ImportProvider.DbToExternalIdentifiers(config.Db, report, ref externalIdentifiers, (string id) => id.ConvertMediaId(mediaIdConvertOptions));
					ImportExternalIdentifiers(report, externalIdentifiers, config.Db.ImportNewOnly, config.Db.RemoveNotPresented, config.Db.OverwriteActivated);
				}
			}
			#endregion  Scheduled imports

			// The timer is re-armed only after all checks finish, so a long import delays the next
			// tick and never runs alongside it.
			importTimer = new Timer(ImportTimer_Ended, this, IMPORT_TIMER_DELAY, Timeout.Infinite);
			}
		}

		private void ImportExternalIdentifiers(List<string> report, List<ALVARIO.Server.Utils.Models.ExternalIdentifierModel> externalIdentifiers, bool importNewOnly, bool removeNotPresented, bool overrideActivated)
		{
			// importNewOnly is inverted into overwrite. The callee takes overwrite,
			// overrideActivated and removeNotPresented, an order that differs from this method's
			// parameters.
			bool overwrite = !importNewOnly;

			ImportProvider.ImportExternalIdentifiers(report, externalIdentifiers, overwrite, overrideActivated, removeNotPresented);
			DateTime now = DateTime.Now;
			// Appends a header with the local date and time, then the report lines, then a blank
			// separator line.
			Logs.LogToFile(Logs.LOG_FILE_IMPORT_REPORT, "--- " + string.Format(Resources.Import.ReportAutoImport, now.ToShortDateString(), now.ToShortTimeString()) + " -------------------------");
			Logs.LogToFile(Logs.LOG_FILE_IMPORT_REPORT, report);
			Logs.LogToFile(Logs.LOG_FILE_IMPORT_REPORT, string.Empty);
		}

		private static string AssemblyDirectory
		{
			get
			{
				// EscapedCodeBase is a file URI; its path is unescaped so that escaped characters
				// become a plain file-system path.
				UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().EscapedCodeBase);
				string path = Uri.UnescapeDataString(uri.Path);
				return Path.GetDirectoryName(path);
			}
		}

		public void Dispose()
		{
			// Taken under the lock so it cannot interleave with a running callback; clearing
			// config makes any callback that was already queued return.
			lock (importLock) {
			watcher?.Dispose();
			configTimer?.Dispose();
			importTimer?.Dispose();
			config = null;
			}
		}

		#endregion Public members
	}
}
