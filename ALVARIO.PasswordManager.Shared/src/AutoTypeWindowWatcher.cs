/*
 * Keeps a cached list of open windows, sorted by title, and raises onChanged when a fresh scan
 * differs from it. A one-shot timer re-arms itself after each tick. It polls every 20 seconds, and
 * every 2 seconds while at least one handler is subscribed. GetWindows hands out clones under a
 * read lock, and Populate swaps the list under the write lock. The timer and the running flag are
 * guarded by watchTimerLock.
 */
using ALVARIO.PasswordManager.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ALVARIO.PasswordManager.Shared
{
	internal static class AutoTypeWindowWatcher
	{
		public static event EventHandler<EventArgs> OnChanged
		{
			add
			{
				onChanged += value;

				// The first subscriber switches to fast polling, and the last one to leave
				// switches back to slow.
				if (GetOnChangedSubscriberCount() == 1)
				{
					StartWatch(TIMER_DELAY_FAST);
				}
			}
			remove
			{
				onChanged -= value;

				if (GetOnChangedSubscriberCount() == 0)
				{
					StartWatch(TIMER_DELAY_SLOW);
				}
			}
		}

		public static List<WindowInfoModel> GetWindows()
		{
			windowsLock.EnterReadLock();

			try
			{
				return CloneWindowsList(windows);
			}
			finally
			{
				windowsLock.ExitReadLock();
			}
		}

		public static void StartWatch()
		{
			StartWatch(TIMER_DELAY_SLOW);
		}
		public static void StartWatch(int time)
		{
			Task.Run(() =>
			{
				currentDelay = time;

				lock (watchTimerLock)
				{
					watchTimer?.Dispose();
					watchTimer = null;
				}

				// The first start, or a switch to fast, scans at once (due time 0). Otherwise the
				// first tick waits currentDelay.
				if (!running || time == TIMER_DELAY_FAST)
				{
					// A period of Timeout.Infinite makes the timer one-shot. WatchTimer_Ended
					// re-arms it.
					watchTimer = new Timer(WatchTimer_Ended, null, 0, Timeout.Infinite);
				}
				else
				{
					watchTimer = new Timer(WatchTimer_Ended, null, currentDelay, Timeout.Infinite);
				}

				running = true;
			});
		}
		public static void StopWatch()
		{
			Task.Run(() =>
			{
				lock (watchTimerLock)
				{
					running = false;
					watchTimer?.Dispose();
					watchTimer = null;
				}
			});
		}

		public static void PopulateOnce()
		{
			Task.Run(() =>
			{
				bool changed = false;

				lock (watchTimerLock)
				{
					changed = Populate();
				}

				if (changed)
				{
					// The event is raised outside the lock, so handlers don't run while
					// watchTimerLock is held.
					onChanged?.Invoke(null, EventArgs.Empty);
				}
			});
		}
		private static bool Populate()
		{
			bool changed = false;

			List<WindowInfoModel> cloned = new List<WindowInfoModel>();

			windowsLock.EnterReadLock();

			try
			{
				cloned = CloneWindowsList(windows);
			}
			finally
			{ 
				windowsLock.ExitReadLock(); 
			}

			var tmpWindows = WindowsApi.GetWindows(cloned.Count == 0).OrderBy(x => x.Title).ToList();

			var hashDiscovered = GetWindowsHashCode(tmpWindows);
			var hashOriginal = GetWindowsHashCode(cloned);

			// The lists are compared through a combined hash that depends on item order, which the
			// title sort fixes.
			if (hashDiscovered != hashOriginal)
			{
				changed = true;

				windowsLock.EnterWriteLock();

				try
				{
					windows = tmpWindows;
				}
				finally
				{
					windowsLock.ExitWriteLock();
				}
			}

			return changed;
		}
		private static void WatchTimer_Ended(object state)
		{
			bool changed = false;

			lock (watchTimerLock)
			{
				if(running)
				{
					changed = Populate();
				}

				watchTimer?.Dispose();
				watchTimer = null;

				// Each tick re-arms with the current delay, so a changed delay takes effect at the
				// next arming.
				watchTimer = new Timer(WatchTimer_Ended, null, currentDelay, Timeout.Infinite);
			}

			if (changed)
			{
				onChanged?.Invoke(null, EventArgs.Empty);
			}
		}

		private static int GetWindowsHashCode(List<WindowInfoModel> list)
		{
			int hash = 19;

			foreach (WindowInfoModel item in list)
			{
				// Example: items hashing to a and b give (19*31+a)*31+b.
				hash = hash * 31 + (item != null ? item.GetHashCode() : 0);
			}

			return hash;
		}

		private static List<WindowInfoModel> CloneWindowsList(List<WindowInfoModel> originalList)
		{
			List<WindowInfoModel> clonedList = new List<WindowInfoModel>();

			foreach (WindowInfoModel item in originalList)
			{
				try
				{
					// Items whose Clone throws are skipped, and null items stay null.
					clonedList.Add(item?.Clone());
				}
				catch { }
			}

			return clonedList;
		}
		private static int GetOnChangedSubscriberCount()
		{
			// A handler added twice counts twice.
			return (onChanged?.GetInvocationList().Length) ?? 0;
		}

		private static System.Threading.ReaderWriterLockSlim windowsLock = new System.Threading.ReaderWriterLockSlim();
		private static List<WindowInfoModel> windows = new List<WindowInfoModel>();

		private static event EventHandler<EventArgs> onChanged;
		private static Timer watchTimer;
		private static object watchTimerLock = new object();

		private static bool running = false;
		private static int currentDelay = 0;

		/// <summary>
		/// Both delays are in milliseconds.
		/// </summary>
		private const int TIMER_DELAY_SLOW = 20000;
		private const int TIMER_DELAY_FAST = 2000;
	}
}
