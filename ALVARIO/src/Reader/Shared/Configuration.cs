using Microsoft.Win32;
using System;

namespace ALVARIO.Reader.Shared
{
	/// <summary>
	/// Store all configuation data
	/// </summary>
	internal class Configuration
	{
		/// <summary>
		/// All settings live under HKLM\SOFTWARE\Braribex\ALVARIO. Writing to HKLM normally needs
		/// administrative rights.
		/// </summary>
		public const RegistryHive REGISTRY_HIVE = RegistryHive.LocalMachine;
		public const string REGISTRY_ROOT_SUBKEY = @"SOFTWARE";
		public const string REGISTRY_BRARIBEX_SUBKEY = @"Braribex";
		public const string REGISTRY_ALVARIO_SUBKEY = @"ALVARIO";
		//values in HKLM/Braribex
		public const string REGISTRY_SETTINGS_SIGNIN_DEVICE = @"SignInDevice";
		public const string REGISTRY_SETTINGS_SIGNOUT_DEVICE = @"SignOutDevice";
		public const string REGISTRY_SETTINGS_SIGN_IDENTITY = @"SignIdentity";
		public const string REGISTRY_SETTINGS_POSTSIGNOUT_DEVICE = @"PostSignOutDevice";
		public const string REGISTRY_SETTINGS_POSTSIGNOUT_INFO = @"PostSignOutInfo";
		/// <summary>
		/// The value name is abbreviated. Readers and writers must use this exact string.
		/// </summary>
		public const string REGISTRY_SETTINGS_LOCK_SCREEN = @"LckScr";
		

		/// <summary>
		/// Forces the native registry view, so a 32-bit process reads the same keys as a 64-bit one
		/// rather than being redirected to WOW6432Node.
		/// </summary>
		public static RegistryView REGISTRY_VIEW => Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
	}
}
