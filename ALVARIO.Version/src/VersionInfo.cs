/*
 * Reports the installed product version from the registry and the latest version known from a
 * remote check. The constructor opens the base registry key once, and CurrentVersion reopens the
 * product subkey on every read, falling back to "0.0.0". CheckForLatestVersionAsync writes its
 * result into static fields, so every instance sees the same latest version, download location and
 * check time until Reset clears them.
 */
namespace ALVARIO.Version
{
	using System;
	using System.Diagnostics;
	using System.Threading.Tasks;
	using Microsoft.Win32;
	using ALVARIO.Log;
	using CYDAREL.Client;
	using CYDAREL.Enums;
	using CYDAREL.Models;
	using CYDAREL.Utils;

	internal class VersionInfo : IVersionInfo
	{
		#region Storage

		public const string PRODUCT_KEY_PREFIX = @"ALVARIO";

		public const string UNKNOWN_VERSION = "0.0.0";

		/// <summary>
		/// Static, so shared across instances and written only by CheckForLatestVersionAsync and
		/// Reset.
		/// </summary>
		private static string latestVersion = null;
		private static long latestVersionCreation;
		private static string downloadUrl = null;
		private static DateTime? lastCheck = null;

		private readonly ALVARIOEventLog eventLog = new ALVARIOEventLog();
		private readonly RegistryKey baseRegistryKey;

		#endregion Storage

		#region Ctor

		public VersionInfo()
		{
			try
			{
				// If SOFTWARE cannot be opened, root is null and the next call throws into the
				// catch; a missing Braribex subkey leaves baseRegistryKey null without a log
				// entry.
				RegistryKey localMachine = RegistryKey.OpenBaseKey( Configuration.REGISTRY_HIVE, Configuration.REGISTRY_VIEW );
				RegistryKey root = localMachine.OpenSubKey( Configuration.REGISTRY_ROOT_SUBKEY, false );
				RegistryKey braribex = root.OpenSubKey( Configuration.REGISTRY_BRARIBEX_SUBKEY, false );
				baseRegistryKey = braribex;
			}
			catch ( Exception ex )
			{
				baseRegistryKey = null;
				eventLog?.LogEntry( "Failed to open registry.\n" + ex, EventLogEntryType.Error );
			}
		}

		#endregion Ctor

		#region Helpers

		static public string ProductKey
		{
			get
			{
				// E.g. "ALVARIOx64" on a 64-bit OS, "ALVARIOx86" otherwise.
				return PRODUCT_KEY_PREFIX + ( Environment.Is64BitOperatingSystem ? "x64" : "x86" );
			}
		}

		static public string ProductKeyMsi
		{
			get
			{
				return ProductKey + ".msi";
			}
		}

		#endregion Helpers

		#region IVersionInfo Members

		public string CurrentVersion
		{
			get { return GetCurrentVersion(); }
		}

		public string LatestVersion
		{
			get { return latestVersion; }
		}

		public long LatestVersionCreation
		{
			get { return latestVersionCreation; }
		}

		public string DownloadUrl
		{
			get { return downloadUrl; }
		}

		public bool? IsLatestVersion
		{
			get
			{
				// Null means no successful check has stored a version yet.
				if ( string.IsNullOrEmpty( latestVersion ) )
					return null;

				VersionComparer versionComparer = new VersionComparer();

				if ( versionComparer.Compare( LatestVersion, CurrentVersion ) == 0 )
					return true;

				if ( versionComparer.Compare( LatestVersion, CurrentVersion ) == 1 )
					return false;

				// Any comparer result other than 0 or 1 also counts as up to date.
				return true;
			}
		}

		public DateTime? LastCheck
		{
			get { return lastCheck; }
		}

		public static async Task<IServiceResponse> CheckForLatestVersionAsync( string productKey, string remoteAddress = null )
		{
			IServiceResponse response;
			// A null or empty address selects the overload without an address.
			if ( string.IsNullOrEmpty( remoteAddress ) )
				response = await Api.GetLatestVersionAsync( productKey );
			else
				response = await Api.GetLatestVersionAsync( productKey, remoteAddress );

			// Only a successful response updates the cache; lastCheck is stamped even when the
			// payload is null, which keeps the previous latest version.
			if ( response.Status == ResponseStatus.Success )
			{
				if ( response.Response != null )
				{
					latestVersion = response.Response.Version;
					latestVersionCreation = response.Response.Creation;
					downloadUrl = response.Response.Location;
				}

				lastCheck = DateTime.UtcNow;
			}

			return response;
		}

		public void Reset()
		{
			latestVersion = null;
			latestVersionCreation = 0;
			downloadUrl = null;
			lastCheck = null;
		}

		#endregion IVersionInfo Members

		#region Helpers

		private string GetCurrentVersion()
		{
			// The key is opened read-only; a null key or a missing value both lead to
			// UNKNOWN_VERSION.
			RegistryKey key = GetRegistryKey( false );
			if ( key != null )
			{
				object ver = key.GetValue( Configuration.REGISTRY_KEY_NAME_VERSION );
				if ( ver != null )
					return ver.ToString();
			}

			return UNKNOWN_VERSION;
		}

		private RegistryKey GetRegistryKey( bool writable = false )
		{
			RegistryKey key = null;

			if ( baseRegistryKey != null )
			{
				// Failures are logged and yield null rather than throwing, so callers fall back to
				// defaults.
				try
				{
					key = baseRegistryKey.OpenSubKey( PRODUCT_KEY_PREFIX, writable );
					if ( key == null )
						eventLog?.LogEntry( "Failed to open ALVARIO registry key.\n", EventLogEntryType.Error );
				}
				catch ( Exception ex )
				{
					eventLog?.LogEntry( "Failed to open ALVARIO registry key.\n" + ex, EventLogEntryType.Error );
				}
			}

			return key;
		}

		public bool IsCurrentVersionGreater( string versionToCompare )
		{
			// Reads the registry afresh through CurrentVersion; true only when the comparer
			// returns exactly 1.
			return new VersionComparer().Compare( CurrentVersion, versionToCompare ) == 1;
		}

		#endregion Helpers
	}
}
