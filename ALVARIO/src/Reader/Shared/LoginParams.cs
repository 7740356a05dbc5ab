/*
 * Stores the chosen sign-in, sign-out and post-sign-out devices, plus a post-sign-out info string,
 * as named string values under the ALVARIO subkey. Each public Set, Clear and Get goes through
 * SetDeviceValue or GetDeviceValue, which open the key anew on every call. The Braribex key opened
 * at construction only tells whether that path exists. If it could not be opened, every read
 * returns an empty string and every write returns false.
 */
using Microsoft.Win32;
using System;

namespace ALVARIO.Reader.Shared
{
	/// <summary>
	/// Reads and writes device choices for sign-in, sign-out and post-sign-out as string values
	/// under the ALVARIO registry key.
	/// </summary>
	internal class LoginParams
	{
		private readonly RegistryKey baseRegistryKey;

		public LoginParams()
		{
			try
			{
				//get the root key first
				baseRegistryKey = RegistryKey.OpenBaseKey(Configuration.REGISTRY_HIVE, Configuration.REGISTRY_VIEW)
					.OpenSubKey(Configuration.REGISTRY_ROOT_SUBKEY, false)
					.OpenSubKey(Configuration.REGISTRY_BRARIBEX_SUBKEY, false);
			}
			catch (Exception)
			{
				// A missing SOFTWARE key makes the chained OpenSubKey call throw on null. A
				// missing Braribex key returns null directly. Both cases leave no base key.
				baseRegistryKey = null;
			}
		}

		public bool SetSignInDevice(string deviceID)
		{
			return SetDeviceValue(Configuration.REGISTRY_SETTINGS_SIGNIN_DEVICE, deviceID);
		}

		public bool ClearSignInDevice()
		{
			// Clearing writes an empty string rather than deleting the value, so a later read
			// returns the same empty string as a value never set.
			return SetSignInDevice(string.Empty);
		}

		public string GetSignInDevice()
		{
			return GetDeviceValue(Configuration.REGISTRY_SETTINGS_SIGNIN_DEVICE);
		}

		public bool SetSignOutDevice(string deviceID)
		{
			return SetDeviceValue(Configuration.REGISTRY_SETTINGS_SIGNOUT_DEVICE, deviceID);
		}

		public bool ClearSignOutDevice()
		{
			return SetSignOutDevice(string.Empty);
		}

		public string GetSignOutDevice()
		{
			return GetDeviceValue(Configuration.REGISTRY_SETTINGS_SIGNOUT_DEVICE);
		}

		public bool SetPostSignOutDevice(string deviceID)
		{
			return SetDeviceValue(Configuration.REGISTRY_SETTINGS_POSTSIGNOUT_DEVICE, deviceID);
		}

		public bool ClearPostSignOutDevice()
		{
			return SetPostSignOutDevice(string.Empty);
		}

		public string GetPostSignOutDevice()
		{
			return GetDeviceValue(Configuration.REGISTRY_SETTINGS_POSTSIGNOUT_DEVICE);
		}

		public bool SetPostSignOutInfo(string info)
		{
			return SetDeviceValue(Configuration.REGISTRY_SETTINGS_POSTSIGNOUT_INFO, info);
		}

		public bool ClearPostSignOutInfo()
		{
			return SetPostSignOutInfo(string.Empty);
		}

		public string GetPostSignOutInfo()
		{
			return GetDeviceValue(Configuration.REGISTRY_SETTINGS_POSTSIGNOUT_INFO);
		}

		private bool SetDeviceValue(string valueName, string deviceID)
		{
			try
			{
				var key = GetRegistryKey(true);
				// If GetRegistryKey returned null, because the key is missing or could not be
				// opened writable, this call throws and the method returns false.
				key.SetValue(valueName, deviceID);
				return true;
			}
			catch
			{
				//noop
			}
			return false;
		}

		private string GetDeviceValue(string valueName)
		{
			try
			{
				string deviceID = string.Empty;
				var key = GetRegistryKey();
				if (key != null)
				{
					object od = key.GetValue(valueName);
					if (od != null)
					{
						deviceID = (string)od;
					}
				}
				return deviceID;
			}
			catch
			{
				//noop
			}
			return null;
		}

		private RegistryKey GetRegistryKey(bool writable = false)
		{
			RegistryKey key = null;
			if (baseRegistryKey != null)
			{
				try
				{
					// Opened afresh: on Mono, disposing another handle of the Braribex key drops the kept one.
					key = RegistryKey.OpenBaseKey(Configuration.REGISTRY_HIVE, Configuration.REGISTRY_VIEW)
						.OpenSubKey(Configuration.REGISTRY_ROOT_SUBKEY, false)
						.OpenSubKey(Configuration.REGISTRY_BRARIBEX_SUBKEY, false)
						.OpenSubKey(Configuration.REGISTRY_ALVARIO_SUBKEY, writable);
				}
				catch
				{
					//noop
				}
			}
			return key;
		}
	}
}
