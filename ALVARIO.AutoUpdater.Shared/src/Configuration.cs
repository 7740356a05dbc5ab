using Microsoft.Win32;
using System;

namespace ALVARIO.AutoUpdater.Shared
{
    internal class Configuration
    {
        public static RegistryView REGISTRY_VIEW
        {
            get
            {
                // On a 64-bit OS the 64-bit view is forced so a 32-bit process reads the same key
                // as 64-bit tools instead of the redirected one.
                return Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            }
        }

        public const RegistryHive REGISTRY_HIVE = RegistryHive.LocalMachine;
        public const string REGISTRY_ROOT_SUBKEY = @"SOFTWARE";
        public const string REGISTRY_BRARIBEX_SUBKEY = @"Braribex";
        public const string REGISTRY_ALVARIO_SUBKEY = @"ALVARIO";
        public const string REGISTRY_ALLOW_BETA_UPDATES_KEY = "AllowBetaUpdates";
        public const string REGISTRY_AUTO_UPDATES_KEY = "DisableAutoUpdates";

        private readonly RegistryKey baseRegistryKey;

        public Configuration()
        {
            // Any failure along the chain, including a missing SOFTWARE or Braribex key, leaves
            // the base key null so every getter returns its default.
            try
            {
                // Open LOCAL_MACHINE\SOFTWARE\Braribex
                baseRegistryKey = RegistryKey.OpenBaseKey(REGISTRY_HIVE, REGISTRY_VIEW)
                    .OpenSubKey(REGISTRY_ROOT_SUBKEY, false)
                    .OpenSubKey(REGISTRY_BRARIBEX_SUBKEY, false);
            } catch(Exception)
            {
                baseRegistryKey = null;
            }
        }

        /// <summary>
        /// Returns null when the base key is missing, the ALVARIO subkey does not exist, or opening it
        /// throws; callers treat null as defaults or a failed write.
        /// </summary>
        private RegistryKey GetRegistryKey(bool writable = false)
        {
            RegistryKey key = null;

            if (baseRegistryKey != null)
            {
                try
                {
                    key = baseRegistryKey.OpenSubKey(REGISTRY_ALVARIO_SUBKEY, writable);
                } catch (Exception)
                {

                }
            }

            return key;
        }

        public bool GetAllowBetaUpdates()
        {
            RegistryKey key = GetRegistryKey();

            if (key != null)
            {
                object value = key.GetValue(REGISTRY_ALLOW_BETA_UPDATES_KEY);

                if (value != null)
                {
                    try
                    {
                        // A value that is not a boxed int, such as a string or QWORD, makes the
                        // cast throw and falls back to false.
                        return ((int)value) == 1;
                    } catch
                    {
                        // Do nothing, try falling through
                    }
                }

                return false;
            }

            // Default value, not beta users
            return false;
        }

        /// <summary>
        /// Returns false when the ALVARIO key cannot be opened for writing or SetValue throws; the key
        /// is never created here.
        /// </summary>
        public bool SetAllowBetaUpdates(bool allowBetaUpdates)
        {
            RegistryKey key = GetRegistryKey(true);

            bool success;

            if (key != null)
            {
                try
                {
                    // Stored as an int, which SetValue writes as a DWORD, the type the getter's
                    // cast expects.
                    key.SetValue(REGISTRY_ALLOW_BETA_UPDATES_KEY, allowBetaUpdates ? 1 : 0);
                    success = true;
                } catch
                {
                    success = false;
                }
            } else
            {
                return false;
            }

            return success;
        }

        public bool GetAllowAutoUpdates()
        {
            RegistryKey key = GetRegistryKey();

            if (key != null)
            {
                object value = key.GetValue(REGISTRY_AUTO_UPDATES_KEY);

                if (value != null)
                {
                    try
                    {
                        // Notice the negation here; we use a different name for the key 
                        // so that a non-existant or invalid DWORD value has auto updating
                        // allowed by default.
                        return ((int)value) != 1;
                    }
                    catch
                    {
                        // Do nothing, try falling through
                    }
                }

                // Value missing or corrupt, auto updates allowed
                return true;
            }

            // Default value, auto updates allowed
            return true;
        }

        public bool SetAllowAutoUpdates(bool allowAutoUpdates)
        {
            RegistryKey key = GetRegistryKey(true);

            bool success;

            if (key != null)
            {
                try
                {
                    // Inverted on write to match the DisableAutoUpdates meaning: allowing stores
                    // 0, disabling stores 1.
                    key.SetValue(REGISTRY_AUTO_UPDATES_KEY, allowAutoUpdates ? 0 : 1);
                    success = true;
                }
                catch
                {
                    success = false;
                }
            }
            else
            {
                return false;
            }

            return success;
        }
    }
}
