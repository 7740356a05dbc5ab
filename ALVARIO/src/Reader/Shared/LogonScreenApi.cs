/*
 * Marks the workstation as locked by writing the current UTC tick count, in hex, to the LckScr
 * value, and treats that mark as valid only while it is under 2.5 seconds old.
 * StartLockedAutoRenew keeps the mark fresh by rewriting it about once a second through a one-shot
 * timer that reschedules itself. Dispose sets the flag that stops that chain and releases the
 * timer and the Braribex key.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Threading;

namespace ALVARIO.Reader.Shared
{
	internal class LogonScreenApi : IDisposable
	{
		private readonly RegistryKey baseRegistryKey;

		public const int TIMESTAMP_RENEW_DELAY = 1000;
		/// <summary>
		/// Counted in DateTime ticks of 100 ns, so 25,000,000 ticks is 2.5 s. At the one-second
		/// renew pace, one late renewal still leaves the mark valid.
		/// </summary>
		private const int TIMESTAMP_EXPIRE_DELAY = 25000000; //2.5sec
		
		private Timer renewTimer;

		private bool disposed;

		public LogonScreenApi()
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
				baseRegistryKey = null;
			}
		}

		public bool IsWorkstationLocked()
		{
			var lck = ReadLocked();
			if (lck.HasValue)
			{
				if (lck.Value > 0)
				{
					//test if timestamp has expired
					return DateTime.UtcNow.Ticks - lck.Value < TIMESTAMP_EXPIRE_DELAY;
				}
				else
				{
					return false;
				}
			}
			return false;
		}

		public void SetLocked()
		{
			SetLocked(DateTime.UtcNow.Ticks);
		}

		public void SetLocked(long timestamp)
		{
			try
			{
				var key = GetRegistryKey(true);
				// Stored as text such as 0x1f for 31, which ReadLocked lowercases, strips and
				// parses back as hex.
				key.SetValue(Configuration.REGISTRY_SETTINGS_LOCK_SCREEN, $"0x{Convert.ToString(timestamp, 16)}");
			}
			catch
			{
				//noop
			}
		}

		/// <summary>
		/// Get the timestamp value (hex)
		/// </summary>
		/// <returns>long converted from the hex value. return null if not exists or cant be read</returns>
		public long? ReadLocked()
		{
			try
			{
				var key = GetRegistryKey();
				if (key != null)
				{
					object ol = key.GetValue(Configuration.REGISTRY_SETTINGS_LOCK_SCREEN);
					if (ol != null)
					{
						var value = ol.ToString().ToLower().Replace("0x", "");
						return long.Parse(value, NumberStyles.HexNumber);
					}
				}
			}
			catch
			{
				//noop
			}

			//cant be read, assume we are not locked
			return null;
		}

		public void StartLockedAutoRenew()
		{
			renewTimer?.Dispose();
			renewTimer = null;

			renewTimer = new Timer(RenewTimer_Tick, null, TIMESTAMP_RENEW_DELAY, Timeout.Infinite);
		}

		private void RenewTimer_Tick(object state)
		{
			renewTimer?.Dispose();
			renewTimer = null;

			if (!disposed)
			{
				SetLocked();
				StartLockedAutoRenew();
			}
		}

		private RegistryKey GetRegistryKey(bool writable = false)
		{
			RegistryKey key = null;
			if (baseRegistryKey != null)
			{
				try
				{
					key = baseRegistryKey.OpenSubKey(Configuration.REGISTRY_ALVARIO_SUBKEY, writable);
				}
				catch
				{
					//noop
				}
			}
			return key;
		}

		public void Dispose()
		{
			disposed = true;

			//close connections
			baseRegistryKey?.Dispose();
			renewTimer?.Dispose();
			renewTimer = null;
		}
	}
}
