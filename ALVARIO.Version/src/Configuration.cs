/*
 * Fixed settings for version lookup: a one-day check interval plus the registry hive, subkeys and
 * value name that locate the installed version.
 */
namespace ALVARIO.Version
{
	using System;
	using Microsoft.Win32;

	internal class Configuration
	{
		#region Storage

		public static readonly TimeSpan CHECK_FOR_NEW_VERSION_DELAY = new TimeSpan( 1, 0, 0, 0 );

		public const RegistryHive REGISTRY_HIVE = RegistryHive.LocalMachine;
		public const string REGISTRY_ROOT_SUBKEY = @"SOFTWARE";
		public const string REGISTRY_BRARIBEX_SUBKEY = "Braribex";
		public const string REGISTRY_ALVARIO_SUBKEY = "ALVARIO";
		public const string REGISTRY_KEY_NAME_VERSION = "Version";

		/// <summary>
		/// Picks the registry view by operating-system bitness, not process bitness.
		/// </summary>
		public static RegistryView REGISTRY_VIEW
		{
			get
			{
				return Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
			}
		}

		#endregion Storage
	}
}
