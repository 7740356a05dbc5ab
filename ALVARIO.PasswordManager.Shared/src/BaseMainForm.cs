/*
 * Main window shared by the client and server password apps: groups appear in the left list, the
 * selected group's entries or search hits in the right one, and every command from the menu, the
 * toolbar or the list context menus arrives in MenuClick. Data is loaded lazily through IStorage
 * and kept in two caches, groups by group type and entries by group uid, which the save and delete
 * handlers patch in place before the lists are rebuilt. The constructor builds the UI and leaves
 * the form signed out. Init must then supply credentials before any load, DeInit undoes it, and a
 * timer polls the storage setting in between. Every storage call blocks the UI thread until its
 * task completes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using ALVARIO.Forms;
using ALVARIO.Forms.Enums;
using ALVARIO.Forms.Models;
using ALVARIO.PasswordManager.Shared.Controls;
using ALVARIO.PasswordManager.Shared.Enums;
using ALVARIO.PasswordManager.Shared.Helpers;
using ALVARIO.PasswordManager.Shared.Models;
using ALVARIO.PasswordManager.Shared.Resources;
using ALVARIO.PasswordStorage;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.PasswordStorage.Interfaces;
using ALVARIO.PasswordStorage.Results;
using ALVARIO.Reader.Shared;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;

namespace ALVARIO.PasswordManager.Shared
{
	/// <summary>
	/// Derived apps add their own menu items and react to entry saves and deletions through the
	/// three abstract members.
	/// </summary>
	internal abstract class BaseMainForm : ALVARIOForm
	{
		/// <summary>
		/// Chooses the status bar license module and the storage instance. It also decides whether
		/// the Server group type may be edited, which only the server app may do.
		/// </summary>
		private PasswordAppTypes passwordAppType;
		/// <summary>
		/// Passed as is to every group and entry dialog, so it should be set before any of them
		/// opens.
		/// </summary>
		private Func<IDictionary<string, bool>> getAvailableUsersMethod;
		/// <summary>
		/// Set by Init and cleared by DeInit. Every storage call builds its user as
		/// Domain\UserName, e.g. "CORP" and "jdoe" give "CORP\jdoe", so it must be set before any
		/// load.
		/// </summary>
		private NetworkCredential credentials;
		/// <summary>
		/// A key is present only once that type's groups were loaded, and a missing key triggers a
		/// load. DeInit and Refresh replace it with an empty dictionary.
		/// </summary>
		private Dictionary<GroupTypes, List<IPasswordGroupModel>> groups;
		/// <summary>
		/// Keyed only by group uid, so groups of every type share this one cache. A key means that
		/// group's entries were loaded.
		/// </summary>
		private Dictionary<Guid, List<IPasswordEntryModel>> entries;
		private StorageClientConfig storageClientConfig;
		private IStorage passwordStorageLocal;
		private IStorage passwordStorageRemote;
		private ImageList imageListGroups;
		private ImageList imageListEntries;
		private EntryListTypes entryListType;
		internal MainMenu mainMenu;
		private Timer storageCheckTimer;
		private const int STORAGE_CHECK_TIMER_DELAY = 2000;
		/// <summary>
		/// The storage type seen at the last check. The timer compares it with the current setting
		/// so it only reacts to a change.
		/// </summary>
		private StorageTypes currentStorageType;
		/// <summary>
		/// Starts false, so until LicenseStatus(true) arrives, CheckLicense blocks the licensed
		/// command range.
		/// </summary>
		private bool licenseValid;

		private System.ComponentModel.IContainer components;
		internal MenuStrip menuStrip;
		internal ToolStrip toolStrip;
		private SplitContainer splitContainer1;
		private ListViewGroups listViewGroups;
		private ListViewEntries listViewEntries;
		internal ALVARIOStatusBar alvarioStatusBar1;

		/// <summary>
		/// Called once from Build, right after mainMenu exists. Because this runs inside the base
		/// constructor, fields set in a derived constructor body are not yet assigned when it
		/// executes.
		/// </summary>
		internal abstract void BuildAdditionalMenu(MenuStrip menuStrip, ToolStrip toolStrip);
		/// <summary>
		/// Runs only after a successful save, once the cache and list are updated. The user is in
		/// Domain\UserName form.
		/// </summary>
		internal abstract void EntrySaved(string user, IPasswordEntryModel entryModel, GroupTypes groupType);
		/// <summary>
		/// Runs only after a successful delete and after the entry list has been rebuilt.
		/// </summary>
		internal abstract void EntryDeleted(string user, Guid entryUid, GroupTypes groupType);

		/// <summary>
		/// Order matters here. InitializeComponent creates the controls that PrepareLists and Build
		/// wire up, and Build's DeInit call creates the empty caches that later loads rely on.
		/// </summary>
		public BaseMainForm(PasswordAppTypes passwordAppType)
		{
			this.passwordAppType = passwordAppType;

			InitializeComponent();
			InitializeResources();
			PrepareLists();
			Build();
			BuildHotKeys();

			this.alvarioStatusBar1.AppType = AppTypes.PasswordManager;
			switch (this.passwordAppType)
			{
				case PasswordAppTypes.Client:
					this.alvarioStatusBar1.LicenseModule = Licensing.LICENSE_MODULE_CLIENT;
					break;

				case PasswordAppTypes.Server:
					this.alvarioStatusBar1.LicenseModule = Licensing.LICENSE_MODULE_SERVER;
					break;
			}
			// Any app type other than Server ends up with the client license module.
			alvarioStatusBar1.LicenseModule = passwordAppType == PasswordAppTypes.Server ? Licensing.LICENSE_MODULE_SERVER : Licensing.LICENSE_MODULE_CLIENT;

			// Prepared once per form; watching itself starts in Init and stops in DeInit.
			AutoTypeWindowWatcher.PopulateOnce();
		}

		internal void SetAvailableUsersMethod(Func<IDictionary<string, bool>> getAvailableUsersMethod)
		{
			this.getAvailableUsersMethod = getAvailableUsersMethod;
		}

		internal void LicenseStatus(bool isLicenseValid)
		{
			if (licenseValid != isLicenseValid)
			{
				licenseValid = isLicenseValid;
			}
		}

		/// <summary>
		/// Signs the form in. It disposes and recreates the storages, picks the group type for the
		/// app, loads that type's groups and restarts the storage polling timer. The storage type
		/// is read here, so the timer only reacts to later changes.
		/// </summary>
		internal void Init(NetworkCredential networkCredentials)
		{
			
			storageClientConfig = new StorageClientConfig();
			currentStorageType = storageClientConfig.GetStorageType();
			// Must be assigned before BuildGroupList below, which reads it to build the storage
			// user.
			credentials = networkCredentials;

			passwordStorageLocal?.Dispose();
			passwordStorageLocal = new StorageLocal();
			if (passwordAppType == PasswordAppTypes.Server)
			{
				// The server app always works on the Server group type.
				mainMenu.SetGroupType(GroupTypes.Server, false, false);
			}
			else
			{
				// A client on local storage keeps a null remote storage and leaves the menu's
				// group type as it is.
				if (currentStorageType == StorageTypes.Network)
				{
					passwordStorageRemote?.Dispose();
					passwordStorageRemote = new StorageRemote();
					mainMenu.SetGroupType(GroupTypes.Remote, true, false);
				}
			}

			BuildGroupList();

			// Stopping and disposing the previous timer first means a repeated Init leaves only
			// one Tick handler running.
			storageCheckTimer?.Stop();
			storageCheckTimer?.Dispose();
			storageCheckTimer = null;
			storageCheckTimer = new Timer()
			{
				Interval = STORAGE_CHECK_TIMER_DELAY,
				Enabled = true
			};
			storageCheckTimer.Tick += StorageCheckTimer_Tick;
			storageCheckTimer.Start();

			// Context menus open on sign-in. Choosing a group type later narrows them in
			// MenuClick.
			listViewGroups.AllowContextMenu(true);
			listViewEntries.AllowContextMenu(true);

			AutoTypeWindowWatcher.StartWatch();
		}

		/// <summary>
		/// Returns the form to its signed-out state: no watcher, timer, storages or credentials,
		/// and empty caches so the next Init reloads everything. Build also calls it during
		/// construction, when the storages and timer are still null, hence the null-conditional
		/// calls.
		/// </summary>
		internal void DeInit()
		{
			AutoTypeWindowWatcher.StopWatch();

			storageCheckTimer?.Stop();
			storageCheckTimer?.Dispose();
			storageCheckTimer = null;

			mainMenu.SetGroupType(GroupTypes.Remote, false, false);
			mainMenu.SetSelectedItems(false, false);
			listViewGroups.Items.Clear();
			listViewEntries.Items.Clear();

			passwordStorageLocal?.Dispose();
			passwordStorageLocal = null;
			passwordStorageRemote?.Dispose();
			passwordStorageRemote = null;

			credentials = null;
			groups = new Dictionary<GroupTypes, List<IPasswordGroupModel>>();
			entries = new Dictionary<Guid, List<IPasswordEntryModel>>();
		}

		/// <summary>
		/// Drops both caches and reloads only the current type's groups. Entries are fetched again
		/// when a group is selected or a search runs.
		/// </summary>
		internal void Refresh()
		{
			listViewGroups.Items.Clear();
			listViewEntries.Items.Clear();
			mainMenu.SetSelectedItems(false, false);

			groups = new Dictionary<GroupTypes, List<IPasswordGroupModel>>();
			entries = new Dictionary<Guid, List<IPasswordEntryModel>>();
			BuildGroupList();
		}

		/// <summary>
		/// Fires every 2000 ms. Switching to Local disposes the remote storage and moves the menu
		/// off Remote; switching to Network creates a new remote storage and selects Remote.
		/// </summary>
		private void StorageCheckTimer_Tick(object sender, EventArgs e)
		{
			var storageType = storageClientConfig.GetStorageType();
			if (currentStorageType != storageType)
			{
				currentStorageType = storageType;
				switch (currentStorageType)
				{
					case StorageTypes.Local:
						passwordStorageRemote?.Dispose();
						mainMenu.SetGroupType(GroupTypes.Remote, false, true);
						break;

					case StorageTypes.Network:
						passwordStorageRemote?.Dispose();
						passwordStorageRemote = new StorageRemote();
						mainMenu.SetGroupType(GroupTypes.Remote, true, false);
						break;
				}
			}
		}

		private void Form_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			}
		}

		/// <summary>
		/// KeyPreview makes the form receive KeyDown before the focused control, so Form_KeyDown
		/// also sees keys pressed inside the lists.
		/// </summary>
		private void BuildHotKeys()
		{
			this.KeyPreview = true;
			this.KeyDown += Form_KeyDown;
		}

		/// <summary>
		/// Image index 0 is the group icon in the groups list. In the entries list, 0 is a plain
		/// entry and 1 an entry with auto-type. The entry column Tag values 45, 35 and 20 add up to
		/// 100, the group column's value. Both lists send their commands to MenuClick and know each
		/// other.
		/// </summary>
		private void PrepareLists()
		{
			imageListGroups = new ImageList()
			{
				ImageSize = new Size(16, 16)
			};
			imageListGroups.Images.Add(ALVARIO.PasswordManager.Shared.Resources.Assets.Group);
			listViewGroups.SetMenuClick(MenuClick);
			listViewGroups.SetEntriesView(listViewEntries);
			listViewGroups.SmallImageList = imageListGroups;
			listViewGroups.HeaderStyle = ColumnHeaderStyle.None;
			listViewGroups.Columns.Add(new ColumnHeader()
			{
				Text = Labels.GroupListName,
				Tag = 100
			});

			imageListEntries = new ImageList()
			{
				ImageSize = new Size(16, 16)
			};
			imageListEntries.Images.Add(ALVARIO.PasswordManager.Shared.Resources.Assets.Entry);
			imageListEntries.Images.Add(ALVARIO.PasswordManager.Shared.Resources.Assets.EntryActive);
			listViewEntries.SetMenuClick(MenuClick);
			listViewEntries.SetGroupsView(listViewGroups);
			listViewEntries.SmallImageList = imageListEntries;
			listViewEntries.HeaderStyle = ColumnHeaderStyle.Clickable;
			listViewEntries.Columns.Add(new ColumnHeader()
			{
				Text = Labels.EntryListTitle,
				Tag = 45
			});
			listViewEntries.Columns.Add(new ColumnHeader()
			{
				Text = Labels.EntryListUsername,
				Tag = 35
			});
			listViewEntries.Columns.Add(new ColumnHeader()
			{
				Text = Labels.EntryListPassword,
				Tag = 20
			});
		}

		/// <summary>
		/// Picks the local or remote storage for the app type and group type, from this form's own
		/// instances.
		/// </summary>
		private IStorage GetStorageInstanceByType(GroupTypes groupType)
		{
			return StorageHelpers.GetStorageInstanceByType(passwordAppType, groupType, passwordStorageLocal, passwordStorageRemote);
		}

		/// <summary>
		/// Returns null when the type is already cached and nothing is called, true when groups
		/// were loaded and cached, and false after an error box. Task.Run lets the storage's awaits
		/// continue off the UI thread, which is blocked on Result.
		/// </summary>
		private bool? LoadGroups(GroupTypes groupType)
		{
			if (!groups.ContainsKey(groupType))
			{
				// Load from Data Source
				var storage = GetStorageInstanceByType(groupType);
				Cursor.Current = Cursors.WaitCursor;
				var user = credentials.Domain + "\\" + credentials.UserName;
				var password = credentials.Password;
				ResultGetGroups resultGroups = Task.Run(async () => await storage.GetGroupsAsync(user, groupType, password)).Result;
				Cursor.Current = Cursors.Default;
				if (resultGroups.Success)
				{
					// After the password dialog closes, groups are read again with the same
					// password. Only that second result is cached, and a failure leaves the type
					// uncached.
					if (resultGroups.InvalidPasswordExists)
					{
						using (var form = new PasswordChangedForm(storage, credentials, groupType))
						{
							form.ShowDialog();
						}
						resultGroups = Task.Run(async () => await storage.GetGroupsAsync(user, groupType, password)).Result;
						if (!resultGroups.Success)
						{
							MessageBox.Show(resultGroups.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
							return false;
						}
					}

					groups.Add(groupType, resultGroups.PasswordGroups);
					return true;
				}
				else
				{
					MessageBox.Show(resultGroups.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}

			return null;
		}

		/// <summary>
		/// Only loads when the group's type is already cached and its entries are not; otherwise it
		/// returns null without a call. On failure nothing is cached, so the next selection
		/// retries.
		/// </summary>
		private bool? LoadEntries(GroupTypes groupType, Guid groupUid)
		{
			if (groups.ContainsKey(groupType) && !entries.ContainsKey(groupUid))
			{
				// Load from Data Source
				var storage = GetStorageInstanceByType(groupType);
				Cursor.Current = Cursors.WaitCursor;
				var user = credentials.Domain + "\\" + credentials.UserName;
				var password = credentials.Password;
				ResultGetEntries resultEntries = Task.Run(async() => await storage.GetEntriesAsync(user, groupUid, groupType, password)).Result;
				Cursor.Current = Cursors.Default;
				if (resultEntries.Success)
				{
					entries.Add(groupUid, resultEntries.PasswordEntries);
					return true;
				}
				else
				{
					MessageBox.Show(resultEntries.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}

			return null;
		}

		/// <summary>
		/// Fetches every cached group of the type whose entries are missing in one batch call.
		/// Example: groups A, B and C with B cached requests A and C. Returns null when nothing is
		/// missing, including when the type's groups aren't loaded.
		/// </summary>
		private bool? LoadEntries(GroupTypes groupType)
		{
			List<Guid> groupUids = new List<Guid>();
			if (groups.ContainsKey(groupType))
			{
				foreach (var pg in groups[groupType])
				{
					if (!entries.ContainsKey(pg.Uid))
					{
						groupUids.Add(pg.Uid);
					}
				}
			}

			if (groupUids.Count > 0)
			{
				// Load from Data Source
				var storage = GetStorageInstanceByType(groupType);
				Cursor.Current = Cursors.WaitCursor;
				var user = credentials.Domain + "\\" + credentials.UserName;
				var password = credentials.Password;
				ResultGetEntriesByGroups resultEntries = Task.Run(async () => await storage.GetEntriesByGroupsAsync(user, groupUids, groupType, password)).Result;
				Cursor.Current = Cursors.Default;
				if (resultEntries.Success)
				{
					foreach (var item in resultEntries.PasswordEntriesByGroups)
					{
						// The batch result is keyed by strings, so each key is parsed back into a
						// Guid. A key that isn't a Guid string makes the Guid constructor throw.
						entries.Add(new Guid(item.Key), item.Value);
					}
					return true;
				}
				else
				{
					MessageBox.Show(resultEntries.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}

			return null;
		}

		/// <summary>
		/// Loads if needed, then clears both lists and refills the groups sorted by name. The
		/// entries list stays empty until a group is selected. The given uid is selected again, as
		/// after a save. Returns LoadGroups' tri-state result.
		/// </summary>
		private bool? BuildGroupList(Guid? selectedGroupUid = null)
		{
			GroupTypes currentType = mainMenu.GetGroupType();
			var loadResult = LoadGroups(currentType);
			listViewGroups.Items.Clear();
			listViewEntries.Items.Clear();

			if (groups.ContainsKey(currentType))
			{
				foreach (var gp in groups[currentType].OrderBy(x => x.Name))
				{
					ListViewItem itemGroup = new ListViewItem(gp.Name);
					itemGroup.Tag = new GroupItemTag(currentType, gp.Uid);
					itemGroup.ImageIndex = 0;
					itemGroup.Selected = selectedGroupUid != null && selectedGroupUid == gp.Uid;
					listViewGroups.Items.Add(itemGroup);
				}
			}

			return loadResult;
		}

		/// <summary>
		/// Lists the group's entries sorted by title, with the password column always six asterisks
		/// whatever the real length. The mode becomes Group even when the load failed and the list
		/// stays empty.
		/// </summary>
		private void BuildEntryList(Guid groupUid, Guid? selectedEntryUid = null)
		{
			GroupTypes currentType = mainMenu.GetGroupType();
			LoadEntries(currentType, groupUid);
			listViewEntries.Items.Clear();

			if (groups.ContainsKey(currentType) && entries.ContainsKey(groupUid))
			{
				foreach (var entry in entries[groupUid].OrderBy(x => x.Title))
				{
					ListViewItem itemEntry = new ListViewItem(entry.Title);
					itemEntry.Tag = new EntryItemTag(currentType, groupUid, entry.Uid);
					// Shows the auto-type icon unless AutoTypeEnable is false.
					itemEntry.ImageIndex = entry.AutoTypeEnable != false ? 1 : 0;
					itemEntry.Selected = selectedEntryUid != null && selectedEntryUid == entry.Uid;
					ListViewItem.ListViewSubItem itemName = new ListViewItem.ListViewSubItem(itemEntry, entry.Username);
					ListViewItem.ListViewSubItem itemPassword = new ListViewItem.ListViewSubItem(itemEntry, "******");
					itemEntry.SubItems.Add(itemName);
					itemEntry.SubItems.Add(itemPassword);
					listViewEntries.Items.Add(itemEntry);
				}
			}

			entryListType = EntryListTypes.Group;
		}

		/// <summary>
		/// Loads all the type's groups and their missing entries, then matches the trimmed,
		/// lower-cased text as a substring of each title only. Text that is blank after trimming
		/// matches every title, because Contains("") is true. Example: " Mail " finds "Gmail" and
		/// "Mail server".
		/// </summary>
		private void BuildEntrySearchList(string searchText, Guid? selectedEntryUid = null)
		{
			// Prepare source
			GroupTypes currentType = mainMenu.GetGroupType();
			LoadGroups(currentType);
			LoadEntries(currentType);

			var st = searchText.Trim().ToLower();
			Dictionary<Guid, List<IPasswordEntryModel>> searchResult = new Dictionary<Guid, List<IPasswordEntryModel>>();
			if (groups.ContainsKey(currentType))
			{
				foreach (var gp in groups[currentType])
				{
					if (entries.TryGetValue(gp.Uid, out var entriesByGroup))
					{
						foreach (var en in entriesByGroup)
						{
							if (en.Title.ToLower().Contains(st))
							{
								if (!searchResult.ContainsKey(gp.Uid))
								{
									searchResult.Add(gp.Uid, new List<IPasswordEntryModel>());
								}
								searchResult[gp.Uid].Add(en);
							}
						}
					}
				}
			}

			// Fill list
			listViewEntries.Items.Clear();
			if (groups.ContainsKey(currentType) && searchResult.Count > 0)
			{
				// Each group with hits gets a header row with its name and a Guid.Empty entry uid,
				// followed by its hits in title order. The empty uid is how the selection and copy
				// code recognise headers.
				foreach (var gp in groups[currentType].Where(x => searchResult.ContainsKey(x.Uid)).ToList().OrderBy(x => x.Name))
				{
					ListViewItem itemEntry = new ListViewItem(gp.Name);
					itemEntry.Tag = new EntryItemTag(currentType, gp.Uid, Guid.Empty);
					listViewEntries.Items.Add(itemEntry);
					foreach (var en in searchResult[gp.Uid].OrderBy(x => x.Title))
					{
						ListViewItem itemSubEntry = new ListViewItem(en.Title);
						itemSubEntry.Tag = new EntryItemTag(currentType, gp.Uid, en.Uid);
						itemSubEntry.ImageIndex = en.AutoTypeEnable != false ? 1 : 0;
						itemSubEntry.Selected = selectedEntryUid != null && selectedEntryUid == en.Uid;
						ListViewItem.ListViewSubItem itemName = new ListViewItem.ListViewSubItem(itemSubEntry, en.Username);
						ListViewItem.ListViewSubItem itemPassword = new ListViewItem.ListViewSubItem(itemSubEntry, "******");
						itemSubEntry.SubItems.Add(itemName);
						itemSubEntry.SubItems.Add(itemPassword);
						listViewEntries.Items.Add(itemSubEntry);
					}
				}
			}

			entryListType = EntryListTypes.Search;
		}

		private void BuildEntryEmptyList()
		{
			listViewEntries.Items.Clear();
		}

		private void InitializeResources()
		{
			this.Icon = ALVARIO.PasswordManager.Shared.Resources.Assets.ALVARIO;
			this.Text = Global.AppTitle;
		}

		/// <summary>
		/// Hands the menu the command and copy-finished callbacks, lets the derived app add items,
		/// then resets to signed-out through DeInit.
		/// </summary>
		private void Build()
		{
			mainMenu = new MainMenu(passwordAppType, menuStrip, toolStrip, MenuClick, CopyProgressFinished);
			BuildAdditionalMenu(menuStrip, toolStrip);
			DeInit();
		}

		/// <summary>
		/// Linear search of the cached groups. Returns null when the type isn't loaded or the uid
		/// isn't in it.
		/// </summary>
		private IPasswordGroupModel GetGroup(GroupTypes groupType, Guid groupUid)
		{
			if (groups.TryGetValue(groupType, out var groupsByType))
			{
				foreach (var item in groupsByType)
				{
					if (item.Uid == groupUid)
					{
						return item;
					}
				}
			}
			return null;
		}

		private IPasswordGroupModel GetGroup(GroupItemTag groupItemTag)
		{
			return GetGroup(groupItemTag.GroupType, groupItemTag.GroupUid);
		}

		/// <summary>
		/// Looks only in the cached list of the given group uid and returns null when that group
		/// isn't cached.
		/// </summary>
		private IPasswordEntryModel GetEntry(GroupTypes groupType, Guid groupUid, Guid entryUid)
		{
			if (entries.TryGetValue(groupUid, out var enrtiesByGroup))
			{
				foreach (var item in enrtiesByGroup)
				{
					if (item.Uid == entryUid)
					{
						return item;
					}
				}
			}
			return null;
		}

		private IPasswordEntryModel GetEntry(EntryItemTag entryItemTag)
		{
			return GetEntry(entryItemTag.GroupType, entryItemTag.GroupUid, entryItemTag.EntryUid);
		}

		/// <summary>
		/// Scans every cached group, of any type, and returns the first entry with the uid. The
		/// copy commands use it, since search rows and group rows carry the same tag type.
		/// </summary>
		private IPasswordEntryModel GetEntry(Guid entryUid)
		{
			foreach (var item in entries)
			{
				IPasswordEntryModel entryByUid = entries[item.Key].Where(x => x.Uid == entryUid).FirstOrDefault();
				if (entryByUid != null)
				{
					return entryByUid;
				}
			}
			return null;
		}

		/// <summary>
		/// Relies on the declaration order of MenuTypes. Without a valid license, every value whose
		/// number lies from GroupAdd to ToolsImport inclusive is refused, including any value later
		/// declared inside that range.
		/// </summary>
		private bool CheckLicense(MenuTypes menuType)
		{
			if (!licenseValid)
			{
				if ((int)menuType >= (int)MenuTypes.GroupAdd && (int)menuType <= (int)MenuTypes.ToolsImport)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The listed editing, export and import commands are refused while the Server group type
		/// is shown, unless this is the server app. Example: a client viewing Server groups gets
		/// false for EntryEdit, and MenuClick then returns without a message.
		/// </summary>
		private bool CheckAllowedMethod(MenuTypes menuType)
		{
			bool result = true;

			switch (menuType)
			{
				case MenuTypes.EntryAdd:
				case MenuTypes.EntryEdit:
				case MenuTypes.EntryDelete:
				case MenuTypes.GroupAdd:
				case MenuTypes.GroupEdit:
				case MenuTypes.GroupDelete:
				case MenuTypes.ToolsExport:
				case MenuTypes.ToolsImport:
					result = mainMenu.GetGroupType() != GroupTypes.Server || passwordAppType == PasswordAppTypes.Server;
					break;
			}

			return result;
		}

		/// <summary>
		/// Reads the selected group and entry tags before the license and permission checks. Both
		/// lists are filled only with GroupItemTag and EntryItemTag tags respectively, which the
		/// casts depend on.
		/// </summary>
		private void MenuClick(object sender, MenuTypes menuType)
		{
			GroupTypes groupType = mainMenu.GetGroupType();
			GroupItemTag groupTag = listViewGroups.SelectedItems.Count > 0 ? (GroupItemTag)listViewGroups.SelectedItems[0].Tag : null;
			EntryItemTag entryTag = listViewEntries.SelectedItems.Count > 0 ? (EntryItemTag)listViewEntries.SelectedItems[0].Tag : null;

			if (!CheckLicense(menuType))
			{
				MessageBox.Show(Errors.LicenseErrorDescription, Errors.LicenseErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if (!CheckAllowedMethod(menuType))
			{
				return;
			}

			switch (menuType)
			{
				// Reloads the list for the newly chosen type. If loading it failed and that type
				// isn't Remote, the menu is switched to Remote. An active search with text is
				// rerun for the new type.
				case MenuTypes.GroupType:
					listViewGroups.Items.Clear();
					listViewEntries.Items.Clear();
					mainMenu.SetSelectedItems(false, false);
					var loadResult = BuildGroupList();
					if (loadResult == null || (bool)loadResult)
					{
						if (entryListType == EntryListTypes.Search && !string.IsNullOrEmpty(mainMenu.SearchText))
						{
							BuildEntrySearchList(mainMenu.SearchText);
						}
					}
					else
					{
						if (mainMenu.GetGroupType() != GroupTypes.Remote)
						{
							mainMenu.SetGroupType(GroupTypes.Remote, true, true);
						}
					}
					// Context menus, like the edit commands, are available on the Server type only
					// in the server app.
					bool isEditingAllowedOnServerTheme = mainMenu.GetGroupType() != GroupTypes.Server || passwordAppType == PasswordAppTypes.Server;
					listViewGroups.AllowContextMenu(isEditingAllowedOnServerTheme);
					listViewEntries.AllowContextMenu(isEditingAllowedOnServerTheme);
					break;

				case MenuTypes.GroupAdd:
					// A new model has no uid yet, which GroupSave uses to tell an insert from an
					// update.
					using (var groupForm = new GroupForm(passwordAppType, new PasswordGroupModel(), getAvailableUsersMethod, GroupSave))
					{
						groupForm.ShowDialog();
					}
					break;

				case MenuTypes.GroupEdit:
					if (groupTag != null)
					{
						var item = GetGroup(groupTag);
						if (item != null)
						{
							using (var groupForm = new GroupForm(passwordAppType, item, getAvailableUsersMethod, GroupSave))
							{
								groupForm.ShowDialog();
							}
						}
					}
					break;

				case MenuTypes.GroupDelete:
					if (groupTag != null)
					{
						var item = GetGroup(groupTag);
						if (item != null)
						{
							GroupDelete(item);
						}
					}
					break;

				// A new entry needs a selected group, since EntrySave saves into it.
				case MenuTypes.EntryAdd:
					if (groupTag != null)
					{
						var item = GetGroup(groupTag);
						if (item != null)
						{
							using (var entryForm = new EntryForm(passwordAppType, item, new PasswordEntryModel(), getAvailableUsersMethod, EntrySave))
							{
								entryForm.ShowDialog();
							}
						}
					}
					break;

				case MenuTypes.EntryEdit:
					if ((groupTag != null) && (entryTag != null))
					{
						var item = GetGroup(groupTag);
						if (item != null)
						{
							var itemEntry = GetEntry(entryTag);
							if (itemEntry != null)
							{
								using (var entryForm = new EntryForm(passwordAppType, item, itemEntry, getAvailableUsersMethod, EntrySave))
								{
									entryForm.ShowDialog();
								}
							}
						}
					}
					break;

				case MenuTypes.EntryDelete:
					if (entryTag != null)
					{
						var item = GetEntry(entryTag);
						if (item != null)
						{
							EntryDelete(item);
						}
					}
					break;

				// Clearing the search text while in search mode goes back to the selected group's
				// entries, or to an empty list. Clearing it in group mode changes nothing.
				case MenuTypes.Search:
					if (string.IsNullOrEmpty(mainMenu.SearchText))
					{
						if (entryListType == EntryListTypes.Search)
						{
							if (listViewGroups.SelectedItems.Count > 0)
							{
								Guid groupUid = ((GroupItemTag)listViewGroups.SelectedItems[0].Tag).GroupUid;
								BuildEntryList(groupUid);
							}
							else
							{
								BuildEntryEmptyList();
							}
						}
					}
					else
					{
						BuildEntrySearchList(mainMenu.SearchText);
					}
					break;

				case MenuTypes.EntryCopyUsername:
					// The copy progress starts only when something was copied. When it ends,
					// CopyProgressFinished clears the clipboard.
					if (CopyClipboardUsername())
					{
						mainMenu.StartCopyProgressUsername();
					}
					break;

				case MenuTypes.EntryCopyPassword:
					if (CopyClipboardPassword())
					{
						mainMenu.StartCopyProgressPassword();
					}
					break;

				case MenuTypes.ToolsExport:
					ExportImport(ExportFormTabs.ExportTab, groupType, credentials.Domain + "\\" + credentials.UserName, credentials.Password);
					break;

				case MenuTypes.ToolsImport:
					ExportImport(ExportFormTabs.ImportTab, groupType, credentials.Domain + "\\" + credentials.UserName, credentials.Password);
					break;
			}
		}

		/// <summary>
		/// Each tab's callback captures the group type and user. It returns null for success or an
		/// error text for the dialog to handle.
		/// </summary>
		private void ExportImport(ExportFormTabs selectedTab, GroupTypes groupType, string user, string userPassword)
		{
			using (var eiForm = new ALVARIOExportImportForm(new ExportImportFormConfigModel()
			{
				SelectedTab = selectedTab,
				Icon = ALVARIO.PasswordManager.Shared.Resources.Assets.ALVARIO,
				FormCaption = Global.AppTitle,
				FormTitle = Labels.ToolsExportImportTitle,
				TabExportTitle = string.Format(Labels.ToolsExportTitle, GroupHelpers.GetGroupName(groupType)),
				TabImportTitle = string.Format(Labels.ToolsImportTitle, GroupHelpers.GetGroupName(groupType)),
				TabExport = ALVARIO.PasswordManager.Shared.Resources.Menu.ToolsExport,
				TabImport = ALVARIO.PasswordManager.Shared.Resources.Menu.ToolsImport,
				ButtonExport = Buttons.Export,
				ButtonImport = Buttons.Import,
				FileFilter = $"{Labels.FileDialogAlvarioBackup} (*.rpb)|*.rpb|{Labels.FileDialogAllFiles} (*.*)|*.*",
				FileExtension = ALVARIO.PasswordStorage.Configuration.EXPORT_EXTENSION,
				ExportMethod = (file, password) =>
				{
					return ExportMethod(groupType, user, userPassword, file, password);
				},
				ImportMethod = (file, password) =>
				{
					return ImportMethod(groupType, user, userPassword, file, password);
				}
			}))
			{
				eiForm.ShowDialog();
			}
		}

		/// <summary>
		/// Gets its storage through the overload that isn't given this form's instances. It reads
		/// all groups and entries of the type and casts them to the concrete models BackupV1
		/// stores. The file is written with the password entered in the dialog.
		/// </summary>
		private string ExportMethod(GroupTypes groupType, string user, string userPassword, string file, string password)
		{
			IStorage storage = StorageHelpers.GetStorageInstanceByType(passwordAppType, groupType);
			ResultGetGroupsAndEntries result = Task.Run(async () => await storage.GetGroupsAndEntriesAsync(user, groupType, userPassword)).Result;
			if (result.Success)
			{
				string error;
				if (ALVARIO.PasswordStorage.BackupV1.Export(new ALVARIO.PasswordStorage.BackupV1()
				{
					PasswordGroups = result.PasswordGroups?.Select(x => (PasswordGroupModel)x).ToList(),
					PasswordEntriesByGroups = result.PasswordEntriesByGroups?.ToDictionary(k => k.Key, v => v.Value?.Select(x => (PasswordEntryModel)x).ToList())
				}, file, password, out error))
				{
					MessageBox.Show(Labels.ExportResultSuccess, ALVARIO.PasswordManager.Shared.Resources.Menu.ToolsExport, MessageBoxButtons.OK, MessageBoxIcon.Information);
					return null;
				}
				else
				{
					return error;
				}
			}
			else
			{
				return result.Error;
			}
		}

		/// <summary>
		/// Reads the current data first so it can detect uid clashes. A clash is any group uid in
		/// both sets, or any entry uid present under the same group key in both. On a clash the
		/// user confirms; answering No returns null and saves nothing. After a successful save,
		/// Refresh reloads from storage.
		/// </summary>
		private string ImportMethod(GroupTypes groupType, string user, string userPassword, string file, string password)
		{
			IStorage storage = StorageHelpers.GetStorageInstanceByType(passwordAppType, groupType);
			ResultGetGroupsAndEntries result = Task.Run(async () => await storage.GetGroupsAndEntriesAsync(user, groupType, userPassword)).Result;
			if (result.Success)
			{
				string error;
				var backup = ALVARIO.PasswordStorage.BackupV1.Import(file, password, out error);
				if (backup != null)
				{
					var passwordGroups = backup.PasswordGroups?.Select(x => (IPasswordGroupModel)x).ToList();
					var passwordEntriesByGroups = backup.PasswordEntriesByGroups?.ToDictionary(k => k.Key, v => v.Value?.Select(x => (IPasswordEntryModel)x).ToList());

					bool containsConflict = false;
					if (!containsConflict && result.PasswordGroups != null && passwordGroups != null)
					{
						containsConflict = result.PasswordGroups.Where(x => x != null && passwordGroups.Where(z => z != null && z.Uid == x.Uid).Any()).Any();
					}
					if (!containsConflict && result.PasswordEntriesByGroups != null && passwordEntriesByGroups != null)
					{
						foreach (var item in result.PasswordEntriesByGroups)
						{
							var importedEntries = default(List<IPasswordEntryModel>);
							if (!containsConflict && passwordEntriesByGroups.TryGetValue(item.Key, out importedEntries))
							{
								containsConflict = item.Value.Where(x => x != null && importedEntries.Where(z => z != null && z.Uid == x.Uid).Any()).Any();
							}
							if (containsConflict)
							{
								break;
							}
						}
					}
					if (!containsConflict || MessageBox.Show(Labels.ImportConfirmConflict, ALVARIO.PasswordManager.Shared.Resources.Menu.ToolsImport, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
					{
						var resultSaveImport = Task.Run(async () => await storage.SaveGroupsAndEntriesAsync(user, passwordGroups, passwordEntriesByGroups, groupType, userPassword)).Result;
						if (resultSaveImport.Success)
						{
							Refresh();
							MessageBox.Show(Labels.ImportResultSuccess, ALVARIO.PasswordManager.Shared.Resources.Menu.ToolsImport, MessageBoxButtons.OK, MessageBoxIcon.Information);
							return null;
						}
						else
						{
							return resultSaveImport.Error;
						}
					}
					else
					{
						return null;
					}
				}
				else
				{
					return error;
				}
			}
			else
			{
				return result.Error;
			}
		}

		/// <summary>
		/// An empty uid marks an insert. The dialog closes only on success, so a failed save leaves
		/// it open with the input. The cache is patched only if the type is loaded: an insert is
		/// appended with the storage's new uid, and an update replaces the cached item that has the
		/// same uid. Then the list is rebuilt with the saved group selected.
		/// </summary>
		private void GroupSave(object sender, GroupFormEventArgs e)
		{
			GroupTypes groupType = mainMenu.GetGroupType();
			IStorage storage = GetStorageInstanceByType(groupType);
			bool isInsert = e.Group.Uid == Guid.Empty;

			Cursor.Current = Cursors.WaitCursor;
			var user = credentials.Domain + "\\" + credentials.UserName;
			var password = credentials.Password;
			ResultSaveGroup resultSave = Task.Run(async () => await storage.SaveGroupAsync(user, e.Group, groupType, password)).Result;
			Cursor.Current = Cursors.Default;
			if (resultSave.Success)
			{
				((Form)sender).Close();

				if (isInsert)
				{
					if (groups.TryGetValue(groupType, out var groupsByType))
					{
						e.Group.Uid = resultSave.Uid;
						groupsByType.Add(e.Group);
					}
				}
				else
				{
					if (groups.TryGetValue(groupType, out var groupsByType))
					{
						groupsByType = groupsByType.Where(x => x.Uid != resultSave.Uid).ToList();
						groupsByType.Add(e.Group);
						groups[groupType] = groupsByType;
					}
				}

				BuildGroupList(resultSave.Uid);
			}
			else
			{
				MessageBox.Show(resultSave.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Removes the model from the cache by reference after the storage delete succeeds. The
		/// rebuilt list has no selection, so the selection handler is called directly to update the
		/// menu and clear the entries list.
		/// </summary>
		private void GroupDelete(IPasswordGroupModel model)
		{
			if (MessageBox.Show(string.Format(Labels.GroupDeleteText, model.Name), Labels.GroupDelete, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
			{
				GroupTypes groupType = mainMenu.GetGroupType();
				IStorage storage = GetStorageInstanceByType(groupType);

				Cursor.Current = Cursors.WaitCursor;
				var user = credentials.Domain + "\\" + credentials.UserName;
				ResultDeleteGroup resultDelete = Task.Run(async () => await storage.DeleteGroupAsync(user, model.Uid, groupType)).Result;
				Cursor.Current = Cursors.Default;
				if (resultDelete.Success)
				{
					groups[groupType].Remove(model);

					BuildGroupList();
					ListViewGroups_SelectedIndexChanged(null, EventArgs.Empty);
				}
				else
				{
					MessageBox.Show(resultDelete.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// A new entry is saved into the group selected in the list, and an edited entry stays in
		/// the group it belongs to. Nothing happens when no group is selected.
		/// </summary>
		private void EntrySave(object sender, EntryFormEventArgs e)
		{
			if (listViewGroups.SelectedItems.Count == 0) return;

			GroupTypes groupType = mainMenu.GetGroupType();
			GroupItemTag groupTag = (GroupItemTag)listViewGroups.SelectedItems[0].Tag;
			IStorage storage = GetStorageInstanceByType(groupType);
			bool isInsert = e.Entry.Uid == Guid.Empty;
			if (!isInsert)
			{
				// An edited entry may come from search results while another group is selected on
				// the left. Scanning the cache finds the group that actually owns it, and if none
				// is found the selected group is kept.
				Guid ownerGroupUid = entries.Where(x => x.Value.Any(z => z.Uid == e.Entry.Uid)).Select(x => x.Key).FirstOrDefault();
				if (ownerGroupUid != Guid.Empty)
				{
					groupTag = new GroupItemTag(groupType, ownerGroupUid);
				}
			}

			Cursor.Current = Cursors.WaitCursor;
			var user = credentials.Domain + "\\" + credentials.UserName;
			var password = credentials.Password;
			ResultSaveEntry resultSave = Task.Run(async () => await storage.SaveEntryAsync(user, e.Entry, groupTag.GroupUid, groupType, password)).Result;
			Cursor.Current = Cursors.Default;
			if (resultSave.Success)
			{
				((Form)sender).Close();

				if (isInsert)
				{
					if (entries.TryGetValue(groupTag.GroupUid, out var entriesByGroup))
					{
						e.Entry.Uid = resultSave.Uid;
						entriesByGroup.Add(e.Entry);
					}
				}
				else
				{
					if (entries.TryGetValue(groupTag.GroupUid, out var entriesByGroup))
					{
						entriesByGroup = entriesByGroup.Where(x => x.Uid != resultSave.Uid).ToList();
						entriesByGroup.Add(e.Entry);
						entries[groupTag.GroupUid] = entriesByGroup;
					}
				}

				// In search mode the hit list is rebuilt, otherwise the group's list, with the
				// saved entry selected in either case.
				if (entryListType == EntryListTypes.Search)
				{
					BuildEntrySearchList(mainMenu.SearchText, resultSave.Uid);
				}
				else
				{
					BuildEntryList(groupTag.GroupUid, resultSave.Uid);
				}

				EntrySaved(user, e.Entry, groupType);
			}
			else
			{
				MessageBox.Show(resultSave.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The owning group is looked up in the cache, and the delete is abandoned when no cached
		/// group holds the entry. After a successful delete, the entry is removed by reference, the
		/// current view is rebuilt, and the menu state is updated as if the selection had changed.
		/// </summary>
		private void EntryDelete(IPasswordEntryModel model)
		{
			if (MessageBox.Show(string.Format(Labels.EntryDeleteText, model.Title), Labels.EntryDelete, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
			{
				Guid ownerGroupUid = entries.Where(x => x.Value.Any(z => z.Uid == model.Uid)).Select(x => x.Key).FirstOrDefault();
				if (ownerGroupUid == Guid.Empty) return;

				GroupItemTag groupTag = new GroupItemTag(mainMenu.GetGroupType(), ownerGroupUid);
				GroupTypes groupType = mainMenu.GetGroupType();
				IStorage storage = GetStorageInstanceByType(groupType);

				Cursor.Current = Cursors.WaitCursor;
				var user = credentials.Domain + "\\" + credentials.UserName;
				ResultDeleteEntry resultDelete = Task.Run(async () => await storage.DeleteEntryAsync(user, model.Uid, groupTag.GroupUid, groupType)).Result;
				Cursor.Current = Cursors.Default;
				if (resultDelete.Success)
				{
					entries[groupTag.GroupUid].Remove(model);

					if (entryListType == EntryListTypes.Search)
					{
						BuildEntrySearchList(mainMenu.SearchText);
					}
					else
					{
						BuildEntryList(groupTag.GroupUid);
					}

					EntryDeleted(user, model.Uid, groupType);
					ListViewEntries_SelectedIndexChanged(null, EventArgs.Empty);
				}
				else
				{
					MessageBox.Show(resultDelete.Error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Copies only for a selected real entry (not a search header) with a non-empty username.
		/// Returning false means no copy progress starts and the clipboard is not cleared later.
		/// </summary>
		private bool CopyClipboardUsername()
		{
			if (listViewEntries.SelectedItems.Count > 0)
			{
				EntryItemTag entryTag = (EntryItemTag)listViewEntries.SelectedItems[0].Tag;
				if (entryTag != null)
				{
					if (entryTag.EntryUid != Guid.Empty)
					{
						IPasswordEntryModel entry = GetEntry(entryTag.EntryUid);
						if (entry != null)
						{
							if (!string.IsNullOrEmpty(entry.Username))
							{
								Clipboard.SetText(entry.Username);
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		private bool CopyClipboardPassword()
		{
			if (listViewEntries.SelectedItems.Count > 0)
			{
				EntryItemTag entryTag = (EntryItemTag)listViewEntries.SelectedItems[0].Tag;
				if (entryTag != null)
				{
					if (entryTag.EntryUid != Guid.Empty)
					{
						IPasswordEntryModel entry = GetEntry(entryTag.EntryUid);
						if (entry != null)
						{
							// A client viewing Server groups must obey the entry's AllowClipboard
							// flag. The server app and other group types ignore it.
							if (mainMenu.GetGroupType() == GroupTypes.Server && passwordAppType == PasswordAppTypes.Client && !entry.AllowClipboard)
							{
								MessageBox.Show(Errors.ClipboardNotAllowedDescription, Errors.ClipboardNotAllowedTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return false;
							}

							if (!string.IsNullOrEmpty(entry.Password))
							{
								Clipboard.SetText(entry.Password);
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		private void ClearClipboard()
		{
			Clipboard.Clear();
		}

		/// <summary>
		/// Clipboard.Clear empties the whole clipboard, whatever it holds by the time the progress
		/// ends.
		/// </summary>
		private void CopyProgressFinished(object sender, EventArgs e)
		{
			ClearClipboard();
		}

		/// <summary>
		/// Picking a group while search results are shown clears the search text and switches back
		/// to that group's entries.
		/// </summary>
		private void ListViewGroups_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool isGroupItemSelected = listViewGroups.SelectedItems.Count > 0;
			mainMenu.SetSelectedItems(isGroupItemSelected);

			if (isGroupItemSelected)
			{
				if (entryListType == EntryListTypes.Search)
				{
					mainMenu.SearchText = string.Empty;
				}

				GroupItemTag groupTag = (GroupItemTag)listViewGroups.SelectedItems[0].Tag;
				BuildEntryList(groupTag.GroupUid);
			}
			else
			{
				BuildEntryEmptyList();
			}
		}

		/// <summary>
		/// A selected row without a tag, or a search header with a Guid.Empty uid, counts as no
		/// entry, so the entry commands stay disabled.
		/// </summary>
		private void ListViewEntries_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool isGroupItemSelected = listViewGroups.SelectedItems.Count > 0;
			bool isEntryItemSelected = listViewEntries.SelectedItems.Count > 0;
			if (isEntryItemSelected)
			{
				if (listViewEntries.SelectedItems[0].Tag == null || ((EntryItemTag)listViewEntries.SelectedItems[0].Tag).EntryUid == Guid.Empty)
				{
					isEntryItemSelected = false;
				}
			}

			mainMenu.SetSelectedItems(isGroupItemSelected, isEntryItemSelected);
		}

		/// <summary>
		/// Stops the menu's timers and disposes both storages as the window closes.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			mainMenu?.ClearTimers();
			passwordStorageLocal?.Dispose();
			passwordStorageRemote?.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The split container is added first, so it is docked last and fills the
		/// space the tool strip, status bar and menu leave. Both lists' selection handlers are
		/// attached here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.alvarioStatusBar1 = new ALVARIOStatusBar();
			this.menuStrip = new MenuStrip();
			this.toolStrip = new ToolStrip();
			this.splitContainer1 = new SplitContainer();
			this.listViewGroups = new ListViewGroups();
			this.listViewEntries = new ListViewEntries();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// alvarioStatusBar1
			// 
			this.alvarioStatusBar1.BackColor = SystemColors.Control;
			this.alvarioStatusBar1.Dock = DockStyle.Bottom;
			this.alvarioStatusBar1.GripStyle = ToolStripGripStyle.Hidden;
			this.alvarioStatusBar1.Location = new Point(0, 425);
			this.alvarioStatusBar1.Name = "alvarioStatusBar1";
			this.alvarioStatusBar1.Padding = new Padding(3, 1, 3, 1);
			this.alvarioStatusBar1.ShowLicenseStatus = true;
			this.alvarioStatusBar1.ShowReaderStatus = true;
			this.alvarioStatusBar1.ShowServiceStatus = true;
			this.alvarioStatusBar1.Size = new Size(800, 25);
			this.alvarioStatusBar1.TabIndex = 5;
			this.alvarioStatusBar1.Text = "alvarioStatusBar1";
			// 
			// menuStrip
			// 
			this.menuStrip.Location = new Point(0, 0);
			this.menuStrip.Name = "menuStrip1";
			this.menuStrip.Size = new Size(800, 24);
			this.menuStrip.TabIndex = 1;
			this.menuStrip.Text = "menuStrip1";
			// 
			// toolStrip
			// 
			this.toolStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
			this.toolStrip.Location = new Point(0, 24);
			this.toolStrip.Name = "toolStrip1";
			this.toolStrip.Size = new Size(800, 0);
			this.toolStrip.TabIndex = 2;
			this.toolStrip.Text = "toolStrip1";
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.Location = new Point(0, 24);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add(this.listViewGroups);
			this.splitContainer1.Panel2.Controls.Add(this.listViewEntries);
			this.splitContainer1.Size = new Size(800, 401);
			this.splitContainer1.SplitterDistance = 266;
			this.splitContainer1.TabIndex = 12;
			// 
			// listViewGroups
			// 
			this.listViewGroups.Dock = DockStyle.Fill;
			this.listViewGroups.HideSelection = false;
			this.listViewGroups.Location = new Point(0, 0);
			this.listViewGroups.MultiSelect = false;
			this.listViewGroups.Name = "listViewGroups";
			this.listViewGroups.Size = new Size(266, 401);
			this.listViewGroups.TabIndex = 3;
			this.listViewGroups.UseCompatibleStateImageBehavior = false;
			this.listViewGroups.View = View.Details;
			this.listViewGroups.SelectedIndexChanged += new EventHandler(this.ListViewGroups_SelectedIndexChanged);
			// 
			// listViewEntries
			// 
			this.listViewEntries.Dock = DockStyle.Fill;
			this.listViewEntries.FullRowSelect = true;
			this.listViewEntries.HideSelection = false;
			this.listViewEntries.Location = new Point(0, 0);
			this.listViewEntries.Name = "listViewEntries";
			this.listViewEntries.OwnerDraw = true;
			this.listViewEntries.Size = new Size(530, 401);
			this.listViewEntries.TabIndex = 4;
			this.listViewEntries.UseCompatibleStateImageBehavior = false;
			this.listViewEntries.View = View.Details;
			this.listViewEntries.SelectedIndexChanged += new EventHandler(this.ListViewEntries_SelectedIndexChanged);
			// 
			// BaseMainForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(800, 450);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.toolStrip);
			this.Controls.Add(this.alvarioStatusBar1);
			this.Controls.Add(this.menuStrip);
			this.Icon = ALVARIO.PasswordManager.Shared.Resources.Assets.ALVARIO;
			this.MainMenuStrip = this.menuStrip;
			this.MinimumSize = new Size(500, 240);
			this.Name = "BaseMainForm";
			this.ShowInTaskbar = false;
			this.Text = "ALVARIO Password Manager";
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
