/*
 * Reads the product version and PE build time of the service executable that sits beside this
 * assembly, caching each in static fields shared by all instances. The validity checks fetch these
 * values lazily and treat any missing or unusable input as valid, so they return false only when
 * both sides are known and fail the comparison.
 */
namespace ALVARIO.Version
{
	using System;
	using System.IO;
	using System.Reflection;
	using CYDAREL.Utils;

	internal class ServiceInfo : IServiceInfo
	{
		#region Storage

		private static string serviceVersion = null;
		private static DateTime? serviceBuildDateTimeUtc = null;
		private const string SERVICE_FILE = "ALVARIO.Reader.Service.exe";

		#endregion Storage

		#region IServiceInfo Members

		public DateTime? GetServiceBuildDateTimeUtc()
		{
			// A null result is not cached, so a missing or unreadable file is read again on every
			// call.
			if ( serviceBuildDateTimeUtc == null )
				serviceBuildDateTimeUtc = AssemblyHelper.GetBuildDateTimeUtc( GetServicePath() );

			return serviceBuildDateTimeUtc;
		}

		public string GetServiceVersion()
		{
			if ( string.IsNullOrEmpty( serviceVersion ) )
				serviceVersion = AssemblyHelper.GetVersion( GetServicePath() );

			return serviceVersion;
		}

		public bool IsValidServiceBuildDateTimeUtc( DateTime? maxVerDate )
		{
			if ( maxVerDate == null )
				return true;

			DateTime? serviceVersionDateTimeUtc = GetServiceBuildDateTimeUtc();

			if ( serviceVersionDateTimeUtc == null )
				return true;

			// Equal times count as valid.
			return maxVerDate.Value >= serviceVersionDateTimeUtc.Value;
		}

		public bool IsValidServiceVersion( string maxVer )
		{
			if ( string.IsNullOrEmpty( maxVer ) || !VersionHelper.IsValidVersion( maxVer ) )
				return true;

			string serviceVer = GetServiceVersion();
			if ( string.IsNullOrEmpty( serviceVer ) || !VersionHelper.IsValidVersion( serviceVer ) )
				return true;

			// True only when the comparer returns exactly 1 for the maximum against the service
			// version.
			return new VersionComparer().Compare( maxVer, serviceVer ) == 1;
		}

		/// <summary>
		/// Same rules as the one-argument overload, but checks a version supplied by the caller
		/// instead of the installed file.
		/// </summary>
		public bool IsValidServiceVersion( string maxVer, string serviceVer )
		{
			if ( string.IsNullOrEmpty( maxVer ) || !VersionHelper.IsValidVersion( maxVer ) )
				return true;

			if ( string.IsNullOrEmpty( serviceVer ) || !VersionHelper.IsValidVersion( serviceVer ) )
				return true;

			return new VersionComparer().Compare( maxVer, serviceVer ) == 1;
		}

		#endregion IServiceInfo Members

		#region Helpers

		private static string GetServicePath()
		{
			return AssemblyDirectory + "\\" + SERVICE_FILE;
		}

		private static string AssemblyDirectory
		{
			get
			{
				// The escaped code base is unescaped so that escaped characters in the folder name
				// come back literal.
				var codeBase = new UriBuilder( Assembly.GetAssembly( typeof( ServiceInfo ) ).EscapedCodeBase );
				return Path.GetDirectoryName( Uri.UnescapeDataString( codeBase.Path ) );
			}
		}

		#endregion Helpers
	}
}
