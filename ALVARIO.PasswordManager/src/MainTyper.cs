/*
 * Turns credentials read from card readers into auto-typed logins. CredentialsReceived routes each
 * reader event either to a one-time path or to a persistent path. The one-time path looks up a
 * single entry for the window in focus and types it. The persistent path loads every auto-type
 * entry for the card's user into one of three per-reader slots and starts a timer whose ticks
 * match the foreground window title against those entries and type the first match. Lookups use
 * local storage first, and also the remote and server groups when the configured storage type is
 * Network; persistentLock guards the slots and oneTimeLock guards the window claimed by a one-time
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.PasswordManager.Enums;
using ALVARIO.PasswordManager.Shared;
using ALVARIO.PasswordManager.Shared.Models;
using ALVARIO.PasswordStorage;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.PasswordStorage.Results;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Results;


namespace ALVARIO.PasswordManager
{

	/// <summary>
	/// All state lives in instance fields, so the locks only coordinate callers that share this
	/// instance.
	/// </summary>
	class MainTyper
	{

// Constants ------------------------------------------------------------------------------------
		private const int PERSISTENT_TIMER_DELAY = 1000;
		/// <summary>
		/// In milliseconds, counted from the end of a one-time lookup; a second one-time read
		/// within this time is dropped by OneTimeWindowHandle_CheckAndAssign.
		/// </summary>
		private const int RELEASE_ONE_TIME_WINDOW_HANDLE_DELAY = 2000;  // this is needed to allow all window events to be processed first
// Variables ------------------------------------------------------------------------------------
		private StorageClientConfig storageClientConfig;
		/// <summary>
		/// Device ID of the card held in each slot; null means the slot is empty, and the Removed
		/// methods read it before clearing.
		/// </summary>
		private string persistentMifareDeviceID;
		private string persistentSmartcardDeviceID;
		private string persistentRfidDeviceID;
		/// <summary>
		/// Title of the window last handled by PersistentTimer_Tick; any change to a slot sets it
		/// to null so the next tick re-checks even an unchanged window.
		/// </summary>
		private string persistentWindow;
		/// <summary>
		/// Credentials of the card held in each slot; their Domain\User string must equal the user
		/// passed to SavePersistentEntry or DeletePersistentEntry for those edits to touch that
		/// slot.
		/// </summary>
		private IRDXCredentialsBase persistentMifareCredentials;
		private IRDXCredentialsBase persistentSmartcardCredentials;
		private IRDXCredentialsBase persistentRfidCredentials;
		/// <summary>
		/// Auto-type entries per storage group for each slot; only groups whose fetch succeeded are
		/// keys, and only entries with auto-typing enabled and a non-empty sequence are kept.
		/// </summary>
		private Dictionary<GroupTypes, IList<IPasswordEntryModel>> persistentMifareEntries;
		private Dictionary<GroupTypes, IList<IPasswordEntryModel>> persistentSmartcardEntries;
		private Dictionary<GroupTypes, IList<IPasswordEntryModel>> persistentRfidEntries;
		/// <summary>
		/// Null while no persistent check runs; replaced by StartPersistentCheck and disposed by
		/// StopPersistentCheck.
		/// </summary>
		private Timer persistentTimer;
		/// <summary>
		/// Guards the device ID, credentials and entries fields of all three slots.
		/// </summary>
		private ReaderWriterLockSlim persistentLock = new ReaderWriterLockSlim();
		/// <summary>
		/// IntPtr.Zero means no one-time lookup is running; otherwise it is the handle of the
		/// window that lookup will type into.
		/// </summary>
		private IntPtr oneTimeWindowHandle = IntPtr.Zero;
		private ReaderWriterLockSlim oneTimeLock = new ReaderWriterLockSlim();
// Functions ------------------------------------------------------------------------------------
		public MainTyper()
		{
			storageClientConfig = new StorageClientConfig();
		}

		/// <summary>
		/// Mirrors a saved entry into any loaded slot so the timer sees the change without
		/// rereading storage. The old copy is removed by Uid first, so an edited entry replaces
		/// rather than duplicates itself. The new copy is then added only to a slot whose
		/// Domain\User matches user and whose group key already exists, and only if the entry has
		/// auto-typing enabled with a sequence. Example: turning auto-type off on an entry removes
		/// it from the slot and adds nothing back.
		/// </summary>
		public void SavePersistentEntry(
			string user,
			IPasswordEntryModel passwordEntryModel,
			GroupTypes groupType
		)
		{ // persistent; local or remote (cloud)
			DeletePersistentEntry(user, passwordEntryModel.Uid, groupType);

			// The upgradeable read lock lets the condition be checked while plain readers
			// continue; only one thread may hold it, and it is upgraded to the write lock just for
			// the change.
			persistentLock.EnterUpgradeableReadLock();
			try
			{
				IList<IPasswordEntryModel> entries;
				if ((persistentMifareCredentials != null) && (persistentMifareEntries != null) && ((persistentMifareCredentials.Domain + @"\" + persistentMifareCredentials.User) == user) && passwordEntryModel.AutoTypeEnable && !string.IsNullOrEmpty(passwordEntryModel.AutoTypeSequence) && persistentMifareEntries.TryGetValue(groupType, out entries))
				{
					persistentLock.EnterWriteLock();
					try
					{
						entries.Add(passwordEntryModel);
						// entries is the list already stored under groupType, so Add has changed
						// it in place and this assignment stores the same list again.
						persistentMifareEntries[groupType] = entries;
					}
					finally
					{
						persistentLock.ExitWriteLock();
					}
				}
			}
			finally
			{
				persistentLock.ExitUpgradeableReadLock();
			}

			persistentLock.EnterUpgradeableReadLock();
			try
			{
				IList<IPasswordEntryModel> entries;
				if ((persistentSmartcardCredentials != null) && (persistentSmartcardEntries != null) && ((persistentSmartcardCredentials.Domain + @"\" + persistentSmartcardCredentials.User) == user) && passwordEntryModel.AutoTypeEnable && !string.IsNullOrEmpty(passwordEntryModel.AutoTypeSequence) && persistentSmartcardEntries.TryGetValue(groupType, out entries))
				{
					persistentLock.EnterWriteLock();
					try
					{
						entries.Add(passwordEntryModel);
						persistentSmartcardEntries[groupType] = entries;
					}
					finally
					{
						persistentLock.ExitWriteLock();
					}
				}
			}
			finally
			{
				persistentLock.ExitUpgradeableReadLock();
			}

			persistentLock.EnterUpgradeableReadLock();
			try
			{
				IList<IPasswordEntryModel> entries;
				if ((persistentRfidCredentials != null) && (persistentRfidEntries != null) && ((persistentRfidCredentials.Domain + @"\" + persistentRfidCredentials.User) == user) && passwordEntryModel.AutoTypeEnable && !string.IsNullOrEmpty(passwordEntryModel.AutoTypeSequence) && persistentRfidEntries.TryGetValue(groupType, out entries))
				{
					persistentLock.EnterWriteLock();
					try
					{
						entries.Add(passwordEntryModel);
						persistentRfidEntries[groupType] = entries;
					}
					finally
					{
						persistentLock.ExitWriteLock();
					}
				}
			}
			finally
			{
				persistentLock.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// For each loaded slot whose user matches and whose group holds an entry with entryUid,
		/// replaces that group's list with one that leaves the entry out. Slots without the group
		/// or without that Uid, and all other groups, are left as they are.
		/// </summary>
		public void DeletePersistentEntry(
			string user,
			Guid entryUid,
			GroupTypes groupType
		)
		{ // persistent; local or remote (cloud)
			persistentLock.EnterUpgradeableReadLock();
			try
			{
				IList<IPasswordEntryModel> entries;
				if ((persistentMifareCredentials != null) && (persistentMifareEntries != null) && ((persistentMifareCredentials.Domain + @"\" + persistentMifareCredentials.User) == user) && persistentMifareEntries.TryGetValue(groupType, out entries) && entries.Where(x => (x.Uid == entryUid)).Any())
				{
					persistentLock.EnterWriteLock();
					try
					{
						// ToList builds a new list without the Uid and the dictionary is pointed
						// at it; the old list object is not modified.
						entries = entries.Where(x => (x.Uid != entryUid)).ToList();
						persistentMifareEntries[groupType] = entries;
					}
					finally
					{
						persistentLock.ExitWriteLock();
					}
				}
			}
			finally
			{
				persistentLock.ExitUpgradeableReadLock();
			}

			persistentLock.EnterUpgradeableReadLock();
			try
			{
				IList<IPasswordEntryModel> entries;
				if ((persistentSmartcardCredentials != null) && (persistentSmartcardEntries != null) && ((persistentSmartcardCredentials.Domain + @"\" + persistentSmartcardCredentials.User) == user) && persistentSmartcardEntries.TryGetValue(groupType, out entries) && entries.Where(x => (x.Uid == entryUid)).Any())
				{
					persistentLock.EnterWriteLock();
					try
					{
						entries = entries.Where(x => (x.Uid != entryUid)).ToList();
						persistentSmartcardEntries[groupType] = entries;
					}
					finally
					{
						persistentLock.ExitWriteLock();
					}
				}
			}
			finally
			{
				persistentLock.ExitUpgradeableReadLock();
			}

			persistentLock.EnterUpgradeableReadLock();
			try
			{
				IList<IPasswordEntryModel> entries;
				if ((persistentRfidCredentials != null) && (persistentRfidEntries != null) && ((persistentRfidCredentials.Domain + @"\" + persistentRfidCredentials.User) == user) && persistentRfidEntries.TryGetValue(groupType, out entries) && entries.Where(x => (x.Uid == entryUid)).Any())
				{
					persistentLock.EnterWriteLock();
					try
					{
						entries = entries.Where(x => (x.Uid != entryUid)).ToList();
						persistentRfidEntries[groupType] = entries;
					}
					finally
					{
						persistentLock.ExitWriteLock();
					}
				}
			}
			finally
			{
				persistentLock.ExitUpgradeableReadLock();
			}
		}
		
		/// <summary>
		/// Events whose credential type matches none of the cases below are ignored.
		/// </summary>
		public void CredentialsReceived(
			object sender,
			MainReaderEventArgs args
		)
		{ // this is an event handler, so it has to be multithreaded precise
			switch (args.ReaderCredentialsType)
			{
				case ReaderCredentialsTypes.OneTime:
					OneTime(args.Credentials, args.DeviceID);
					break;

				case ReaderCredentialsTypes.PersistentMifare:
					PersistentMifare(args.Credentials, args.DeviceID);
					break;

				case ReaderCredentialsTypes.PersistentSmartcard:
					PersistentSmartcard(args.Credentials, args.DeviceID);
					break;

				case ReaderCredentialsTypes.PersistentRfid:
					PersistentRfid(args.Credentials, args.DeviceID);
					break;

				case ReaderCredentialsTypes.PersistentMifareRemoved:
					PersistentMifareRemoved(args.Credentials, args.DeviceID);
					break;

				case ReaderCredentialsTypes.PersistentSmartcardRemoved:
					PersistentSmartcardRemoved(args.Credentials, args.DeviceID);
					break;

				case ReaderCredentialsTypes.PersistentRfidRemoved:
					PersistentRfidRemoved(args.Credentials, args.DeviceID);
					break;
			}
		}

		/// <summary>
		/// Claims the one-time window slot. When a lookup already holds it, returns true and
		/// changes nothing; otherwise stores handle and returns false. The upgradeable lock keeps
		/// the check and the assignment in one step against other claimers. Example: two reads in
		/// quick succession: the first gets false and proceeds, the second gets true and OneTime
		/// returns at once.
		/// </summary>
		private bool OneTimeWindowHandle_CheckAndAssign(
			IntPtr handle
		)
		{
			oneTimeLock.EnterUpgradeableReadLock();
			try
			{
				if (oneTimeWindowHandle != IntPtr.Zero)
				{
					return true;
				}
				oneTimeLock.EnterWriteLock();
				try
				{
					oneTimeWindowHandle = handle;
				}
				finally
				{
					oneTimeLock.ExitWriteLock();
				}
				return false;
			}
			finally
			{
				oneTimeLock.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Frees the claim so the next one-time read can take it.
		/// </summary>
		private void OneTimeWindowHandle_Release(
			)
		{
			oneTimeLock.EnterWriteLock();
			try
			{
				oneTimeWindowHandle = IntPtr.Zero;
			}
			finally
			{
				oneTimeLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// True only when handle equals the claimed one; after a release this is false for any
		/// handle other than IntPtr.Zero.
		/// </summary>
		private bool OneTimeWindowHandle_Match(
			IntPtr handle
		)
		{
			oneTimeLock.EnterReadLock();
			try
			{
				return (oneTimeWindowHandle == handle);
			}
			finally
			{
				oneTimeLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Checks the window in the foreground now, so typing is skipped if focus moved away while
		/// storage was being queried.
		/// </summary>
		private bool OneTimeWindowHandle_Match(
			)
		{
			IntPtr handle = WindowsApi.GetForegroundWindow();

			return OneTimeWindowHandle_Match(handle);
		}
		
		/// <summary>
		/// Looks up the single entry for the current window and types it. It tries local storage,
		/// then the remote group, then the server group, and stops at the first success. The window
		/// is captured before the async work, and each typing call is guarded by a foreground
		/// check.
		/// </summary>
		private void OneTime(
			IRDXCredentialsBase credentials,
			string deviceID
		)
		{
			WindowInfoModel currentWindow = WindowsApi.GetCurrentWindow();
			TargetWindowModel currentWindowModel = new TargetWindowModel(currentWindow.Title, currentWindow.ProcessName, currentWindow.AdditionalInfo);
			if (string.IsNullOrEmpty(credentials.Domain) || (credentials.Domain == @"*"))
			{
				string currentUsername = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
				if (currentUsername.Contains(@"\"))
				{
					string[] currUserParsed = currentUsername.Split(new char[] { '\\' });
					credentials.Domain = currUserParsed[0];
				}
			}
			// Storage is queried with the user in Domain\User form.
			string user = credentials.Domain + @"\" + credentials.User;

			// Returning here drops this read entirely while another one-time lookup still holds
			// its window.
			if (OneTimeWindowHandle_CheckAndAssign(currentWindow.Handle))
			{
				return;
			}

			// The lookup runs on the thread pool so the event handler returns at once; the window
			// stays claimed until this task ends.
			Task.Run(async () =>
			{
				bool matchingEntryFound = false;

				using (StorageLocal storage = new StorageLocal())
				{
					ResultGetEntry result = await storage.GetEntryAsync(user, currentWindowModel, GroupTypes.Local, credentials.Password);
					// matchingEntryFound is set even when focus has moved and nothing was typed,
					// so a found entry still stops the remote and server lookups.
					if (result.Success && (result.PasswordEntry != null))
					{
						AutoTypeModel typerData = BuildAutoTypeModel(currentWindow.Handle, credentials, result.PasswordEntry);
						if (OneTimeWindowHandle_Match())
						{
							AutoType.Perform(typerData);
						}
						matchingEntryFound = true;
					}
				}

				// One StorageRemote instance serves the Remote group and then the Server group.
				if (!matchingEntryFound && (storageClientConfig.GetStorageType() == StorageTypes.Network))
				{
					using (StorageRemote storage = new StorageRemote())
					{
						ResultGetEntry result = await storage.GetEntryAsync(user, currentWindowModel, GroupTypes.Remote, credentials.Password);
						if (result.Success && (result.PasswordEntry != null))
						{
							AutoTypeModel typerData = BuildAutoTypeModel(currentWindow.Handle, credentials, result.PasswordEntry);
							if (OneTimeWindowHandle_Match())
							{
								AutoType.Perform(typerData);
							}
							matchingEntryFound = true;
						}

						if (!matchingEntryFound)
						{
							result = await storage.GetEntryAsync(user, currentWindowModel, GroupTypes.Server, credentials.Password);
							if (result.Success && (result.PasswordEntry != null))
							{
								AutoTypeModel typerData = BuildAutoTypeModel(currentWindow.Handle, credentials, result.PasswordEntry);
								if (OneTimeWindowHandle_Match())
								{
									AutoType.Perform(typerData);
								}
								matchingEntryFound = true;
							}
						}
					}
				}

				// Holding the claim for this delay after the lookup means reads arriving right
				// after typing are ignored.
				await Task.Delay(RELEASE_ONE_TIME_WINDOW_HANDLE_DELAY);
				OneTimeWindowHandle_Release();
			});
		}
		
		/// <summary>
		/// Clears all three slots, so a new card of any reader kind replaces whatever card was
		/// held. It then loads entries in the background and hands the result to persistentMethod,
		/// which stores it in one slot. The timer is started only if some group has at least one
		/// entry; otherwise the slot is still stored, but with empty lists.
		/// </summary>
		private void Persistent(
			IRDXCredentialsBase credentials,
			string deviceID,
			Action<IRDXCredentialsBase, string, Dictionary<GroupTypes, IList<IPasswordEntryModel>>> persistentMethod
		)
		{ // this is an event handler, so it has to be multithreaded precise
			// Each Removed call nulls its slot and resets persistentWindow; whether it also stops
			// the timer depends on the device ID that slot held.
			PersistentSmartcardRemoved(credentials, deviceID);
			PersistentMifareRemoved(credentials, deviceID);
			PersistentRfidRemoved(credentials, deviceID);

			if (string.IsNullOrEmpty(credentials.Domain) || (credentials.Domain == @"*"))
			{
				string currentUsername = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
				if (currentUsername.Contains(@"\"))
				{
					string[] currUserParsed = currentUsername.Split(new char[] { '\\' });
					credentials.Domain = currUserParsed[0];
				}
			}
			string user = credentials.Domain + @"\" + credentials.User;

			// Keys are added only for groups whose fetch succeeded, so after a failed Remote fetch
			// there is no Remote key and SavePersistentEntry never adds to that group.
			Dictionary<GroupTypes, IList<IPasswordEntryModel>> entriesPersistent = new Dictionary<GroupTypes, IList<IPasswordEntryModel>>();
			Task.Run(async () =>
			{
				using (StorageLocal storage = new StorageLocal())
				{
					ResultGetGroupsAndEntries result = await storage.GetGroupsAndEntriesAsync(user, GroupTypes.Local, credentials.Password);
					if (result.Success)
					{
						List<IPasswordEntryModel> autoTypeEntries = new List<IPasswordEntryModel>();
						// Entries from every group in the result are flattened into one list,
						// keeping only those with auto-typing on and a sequence set.
						foreach (List<IPasswordEntryModel> entries in result.PasswordEntriesByGroups.Values)
						{
							foreach (IPasswordEntryModel entry in entries)
							{
								if (entry.AutoTypeEnable && !string.IsNullOrEmpty(entry.AutoTypeSequence))
								{
									autoTypeEntries.Add(entry);
								}
							}
						}
						entriesPersistent.Add(GroupTypes.Local, autoTypeEntries);
					}
				}

				if (storageClientConfig.GetStorageType() == StorageTypes.Network)
				{
					using (StorageRemote storage = new StorageRemote())
					{
						ResultGetGroupsAndEntries result = await storage.GetGroupsAndEntriesAsync(user, GroupTypes.Remote, credentials.Password);
						if (result.Success)
						{
							List<IPasswordEntryModel> autoTypeEntries = new List<IPasswordEntryModel>();
							foreach (List<IPasswordEntryModel> entries in result.PasswordEntriesByGroups.Values)
							{
								foreach (IPasswordEntryModel entry in entries)
								{
									if (entry.AutoTypeEnable && !string.IsNullOrEmpty(entry.AutoTypeSequence))
									{
										autoTypeEntries.Add(entry);
									}
								}
							}
							entriesPersistent.Add(GroupTypes.Remote, autoTypeEntries);
						}

						// The Server group is fetched even when the Remote fetch failed.
						result = await storage.GetGroupsAndEntriesAsync(user, GroupTypes.Server, credentials.Password);
						if (result.Success)
						{
							List<IPasswordEntryModel> autoTypeEntries = new List<IPasswordEntryModel>();
							foreach (List<IPasswordEntryModel> entries in result.PasswordEntriesByGroups.Values)
							{
								foreach (IPasswordEntryModel entry in entries)
								{
									if (entry.AutoTypeEnable && !string.IsNullOrEmpty(entry.AutoTypeSequence))
									{
										autoTypeEntries.Add(entry);
									}
								}
							}
							entriesPersistent.Add(GroupTypes.Server, autoTypeEntries);
						}
					}
				}

				// Example: a Server list with three entries and empty Local and Remote lists still
				// sets anyEntriesFound.
				bool anyEntriesFound = false;
				foreach (KeyValuePair<GroupTypes, IList<IPasswordEntryModel>> kvPair in entriesPersistent)
				{
					if (kvPair.Value.Count > 0)
					{
						anyEntriesFound = true;
						break;
					}
				}

				// persistentMethod stores the dictionary under the write lock, so a tick never
				// sees a partly filled slot.
				persistentMethod(credentials, deviceID, entriesPersistent);

				if (anyEntriesFound)
				{
					StartPersistentCheck();
				}
			});
		}

		private void PersistentMifare(
			IRDXCredentialsBase credentials,
			string deviceID
		)
		{
			Persistent(credentials, deviceID, PersistentMifareMethod);
		}

		/// <summary>
		/// Publishes the Mifare slot and clears persistentWindow so the next tick re-matches the
		/// current window against the new entries.
		/// </summary>
		private void PersistentMifareMethod(
			IRDXCredentialsBase credentials,
			string deviceID,
			Dictionary<GroupTypes, IList<IPasswordEntryModel>> entriesPersistent
		)
		{
			persistentLock.EnterWriteLock();
			try
			{
				persistentMifareEntries = entriesPersistent;
				persistentMifareCredentials = credentials;
				persistentMifareDeviceID = deviceID;
				persistentWindow = null;
			}
			finally
			{
				persistentLock.ExitWriteLock();
			}
		}

		private void PersistentSmartcard(
			IRDXCredentialsBase credentials,
			string deviceID
		)
		{
			Persistent(credentials, deviceID, PersistentSmartcardMethod);
		}

		/// <summary>
		/// Publishes the smartcard slot in the same way as PersistentMifareMethod.
		/// </summary>
		private void PersistentSmartcardMethod(
			IRDXCredentialsBase credentials,
			string deviceID,
			Dictionary<GroupTypes, IList<IPasswordEntryModel>> entriesPersistent
		)
		{
			persistentLock.EnterWriteLock();
			try
			{
				persistentSmartcardEntries = entriesPersistent;
				persistentSmartcardCredentials = credentials;
				persistentSmartcardDeviceID = deviceID;
				persistentWindow = null;
			}
			finally
			{
				persistentLock.ExitWriteLock();
			}
		}

		private void PersistentRfid(
			IRDXCredentialsBase credentials,
			string deviceID
		)
		{
			Persistent(credentials, deviceID, PersistentRfidMethod);
		}

		/// <summary>
		/// Publishes the RFID slot in the same way as PersistentMifareMethod.
		/// </summary>
		private void PersistentRfidMethod(
			IRDXCredentialsBase credentials,
			string deviceID,
			Dictionary<GroupTypes, IList<IPasswordEntryModel>> entriesPersistent
		)
		{
			persistentLock.EnterWriteLock();
			try
			{
				persistentRfidEntries = entriesPersistent;
				persistentRfidCredentials = credentials;
				persistentRfidDeviceID = deviceID;
				persistentWindow = null;
			}
			finally
			{
				persistentLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Reads the stored device ID under the read lock and stops the timer when that ID is null
		/// or empty. It then clears the whole slot and persistentWindow under the write lock.
		/// </summary>
		private void PersistentMifareRemoved(
			IRDXCredentialsBase credentials,
			string deviceID
		)
		{
			string currentPersistentMifareDeviceID = null;
			persistentLock.EnterReadLock();
			try
			{
				currentPersistentMifareDeviceID = persistentMifareDeviceID;
			}
			finally
			{
				persistentLock.ExitReadLock();
			}

			// With a device ID present the timer keeps running, and later ticks find this slot's
			// entries null and skip it.
			if (string.IsNullOrEmpty(currentPersistentMifareDeviceID))
			{
				StopPersistentCheck();
			}

			persistentLock.EnterWriteLock();
			try
			{
				persistentWindow = null;
				persistentMifareCredentials = null;
				persistentMifareDeviceID = null;
				persistentMifareEntries = null;
			}
			finally
			{
				persistentLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Same steps as PersistentMifareRemoved, for the smartcard slot.
		/// </summary>
		private void PersistentSmartcardRemoved(
			IRDXCredentialsBase credentials,
			string deviceID
		)
		{
			string currentPersistentSmartcardDeviceID = null;
			persistentLock.EnterReadLock();
			try
			{
				currentPersistentSmartcardDeviceID = persistentSmartcardDeviceID;
			}
			finally
			{
				persistentLock.ExitReadLock();
			}

			if (string.IsNullOrEmpty(currentPersistentSmartcardDeviceID))
			{
				StopPersistentCheck();
			}

			persistentLock.EnterWriteLock();
			try
			{
				persistentWindow = null;
				persistentSmartcardCredentials = null;
				persistentSmartcardDeviceID = null;
				persistentSmartcardEntries = null;
			}
			finally
			{
				persistentLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Same steps as PersistentMifareRemoved, for the RFID slot.
		/// </summary>
		private void PersistentRfidRemoved(
			IRDXCredentialsBase credentials,
			string deviceID
		)
		{
			string currentPersistentRfidDeviceID = null;
			persistentLock.EnterReadLock();
			try
			{
				currentPersistentRfidDeviceID = persistentRfidDeviceID;
			}
			finally
			{
				persistentLock.ExitReadLock();
			}

			if (string.IsNullOrEmpty(currentPersistentRfidDeviceID))
			{
				StopPersistentCheck();
			}

			persistentLock.EnterWriteLock();
			try
			{
				persistentWindow = null;
				persistentRfidCredentials = null;
				persistentRfidDeviceID = null;
				persistentRfidEntries = null;
			}
			finally
			{
				persistentLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Disposes any previous timer so only one runs. It checks the current window once on the
		/// calling thread, then polls every PERSISTENT_TIMER_DELAY milliseconds.
		/// </summary>
		private void StartPersistentCheck(
		)
		{
			StopPersistentCheck();
			PersistentTimer_Tick(null);
			persistentTimer = new Timer(PersistentTimer_Tick, null, PERSISTENT_TIMER_DELAY, PERSISTENT_TIMER_DELAY);
		}
		
		/// <summary>
		/// Types at most once per change of foreground title. Slots are searched in the order
		/// smartcard, Mifare, RFID; within a slot the groups go Local, Remote, Server. The first
		/// entry whose AutoTypeWindow wildcard matches the title wins, and typing happens after the
		/// read lock is released.
		/// </summary>
		private void PersistentTimer_Tick(
			object state
		)
		{
			WindowInfoModel currentWindow = WindowsApi.GetCurrentWindow();
			string currentWindowTitle = currentWindow.Title;
			// The same title as the last tick means this window was already handled; nothing more
			// is typed until the title changes or a slot change resets persistentWindow.
			if ((persistentWindow != null) && (persistentWindow == currentWindowTitle))
			{
				return;
			}
			// The title is recorded before matching, so a window with no matching entry is not
			// rechecked until its title changes.
			persistentWindow = currentWindowTitle;

			AutoTypeModel typerData = null;

			persistentLock.EnterReadLock();
			try
			{
				if (persistentSmartcardEntries != null)
				{
					List<GroupTypes> groups = new List<GroupTypes>();
					groups.Add(GroupTypes.Local);
					groups.Add(GroupTypes.Remote);
					groups.Add(GroupTypes.Server);

					foreach (GroupTypes group in groups)
					{
						IList<IPasswordEntryModel> entries;
						// The group loop ends at the first group missing from the dictionary, so
						// Remote is searched only when Local is present and Server only when both
						// are; it also ends once typerData is set.
						if ((typerData != null) || !persistentSmartcardEntries.TryGetValue(group, out entries))
						{
							break;
						}
						foreach (IPasswordEntryModel entry in entries)
						{
							if (StorageLocal.CompareWildcardString(currentWindowTitle, entry.AutoTypeWindow))
							{
								typerData = BuildAutoTypeModel(currentWindow.Handle, persistentSmartcardCredentials, entry);
								// This break leaves only the entry loop; the typerData check at
								// the top of the group loop ends the rest.
								break;
							}
						}
					}
				}
			}
			finally
			{
				persistentLock.ExitReadLock();
			}
			if (typerData != null)
			{
				// A smartcard match ends the tick here, so the Mifare and RFID slots are not
				// searched.
				AutoType.Perform(typerData);
				return;
			}

			persistentLock.EnterReadLock();
			try
			{
				if (persistentMifareEntries != null)
				{
					List<GroupTypes> groups = new List<GroupTypes>();
					groups.Add(GroupTypes.Local);
					groups.Add(GroupTypes.Remote);
					groups.Add(GroupTypes.Server);

					foreach (GroupTypes group in groups)
					{
						IList<IPasswordEntryModel> entries;
						if ((typerData != null) || !persistentMifareEntries.TryGetValue(group, out entries))
						{
							break;
						}
						foreach (IPasswordEntryModel entry in entries)
						{
							if (StorageLocal.CompareWildcardString(currentWindowTitle, entry.AutoTypeWindow))
							{
								typerData = BuildAutoTypeModel(currentWindow.Handle, persistentMifareCredentials, entry);
								break;
							}
						}
					}
				}
			}
			finally
			{
				persistentLock.ExitReadLock();
			}
			if (typerData != null)
			{
				// A Mifare match ends the tick before the RFID slot is searched.
				AutoType.Perform(typerData);
				return;
			}

			persistentLock.EnterReadLock();
			try
			{
				if (persistentRfidEntries != null)
				{
					List<GroupTypes> groups = new List<GroupTypes>();
					groups.Add(GroupTypes.Local);
					groups.Add(GroupTypes.Remote);
					groups.Add(GroupTypes.Server);

					foreach (GroupTypes group in groups)
					{
						IList<IPasswordEntryModel> entries;
						if ((typerData != null) || !persistentRfidEntries.TryGetValue(group, out entries))
						{
							break;
						}
						foreach (IPasswordEntryModel entry in entries)
						{
							if (StorageLocal.CompareWildcardString(currentWindowTitle, entry.AutoTypeWindow))
							{
								typerData = BuildAutoTypeModel(currentWindow.Handle, persistentRfidCredentials, entry);
								break;
							}
						}
					}
				}
			}
			finally
			{
				persistentLock.ExitReadLock();
			}
			if (typerData != null)
			{
				AutoType.Perform(typerData);
				return;
			}
		}

		private void StopPersistentCheck(
		)
		{
			// Timer.Dispose does not wait for a callback already running, so one last tick may
			// still finish after this.
			persistentTimer?.Dispose();
			persistentTimer = null;
		}

		/// <summary>
		/// Combines the card's Windows credentials with the entry's data into what AutoType.Perform
		/// types into windowHandle. Window-type entries use their own sequence and Keypress flag;
		/// any other type gets a generated remote-desktop sequence with Keypress off.
		/// </summary>
		private AutoTypeModel BuildAutoTypeModel(
			IntPtr windowHandle,
			IRDXCredentialsBase credentials,
			IPasswordEntryModel passwordEntry
		)
		{
			if (passwordEntry.AutoTypeType == AutoTypeTypes.Window)
			{ /* just use the entry data and autotype sequence */
				return new AutoTypeModel()
				{
					WindowHandle = windowHandle,
					WinDomain = credentials.Domain,
					WinUsername = credentials.User,
					WinPassword = credentials.Password,
					Username = passwordEntry.Username,
					Password = passwordEntry.Password,
					Sequence = passwordEntry.AutoTypeSequence,
					Keypress = passwordEntry.AutoTypeKeypress
				};
			}
			else
			{ /* RDEntry */
				// Example: with password-only off and Windows credentials on, the sequence is
				// "{WINDOWS-USERNAME}{TAB}{WINDOWS-PASSWORD}{ENTER}"; with password-only on and
				// entry credentials, it is "{PASSWORD}{ENTER}".
				StringBuilder sbSequence = new StringBuilder();
				if (!passwordEntry.AutoTypeRdpPasswordOnly)
				{
					sbSequence.Append(passwordEntry.AutoTypeRdpWindowsCredentials ? @"{WINDOWS-USERNAME}" : @"{USERNAME}");
					sbSequence.Append(@"{TAB}");
				}
				sbSequence.Append(passwordEntry.AutoTypeRdpWindowsCredentials ? @"{WINDOWS-PASSWORD}" : @"{PASSWORD}");
				sbSequence.Append(@"{ENTER}");
				string sequence = sbSequence.ToString();

				return new AutoTypeModel()
				{
					WindowHandle = windowHandle,
					WinDomain = credentials.Domain,
					WinUsername = credentials.User,
					WinPassword = credentials.Password,
					Username = passwordEntry.Username,
					Password = passwordEntry.Password,
					Sequence = sequence,
					Keypress = false
				};
			}
		}

	}

}
