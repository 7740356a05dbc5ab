using ALVARIO.Forms.Controls;
using ALVARIO.PasswordManager.Shared.Enums;
using ALVARIO.PasswordManager.Shared.Resources;
using ALVARIO.PasswordStorage.Entities.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ALVARIO.PasswordManager.Shared
{
	/// <summary>
	/// The main window's Group, Entry and Tools menus and toolbar, the group-type selector, the
	/// search box and the countdown after a copy to the clipboard. Every action is raised as a
	/// MenuTypes value through the click handler.
	/// </summary>
	internal class MainMenu
	{
		/// <summary>
		/// The clipboard is cleared this many milliseconds after a copy.
		/// </summary>
		private const int COPY_PROGRESS_DURATION = 10000;
		private const int COPY_PROGRESS_INTERVAL = 100;

		private readonly PasswordAppTypes passwordAppType;
		private readonly EventHandler<MenuTypes> menuClick;
		private readonly EventHandler<EventArgs> copyFinished;

		private readonly List<ToolStripItem> groupItems = new List<ToolStripItem>();
		private readonly List<ToolStripItem> entryItems = new List<ToolStripItem>();
		private ToolStripItem entryAddMenu;
		private ToolStripItem entryAddButton;

		private ToolStripComboBox groupTypeComboBox;
		private ToolStripComboBoxWithPlaceholder searchComboBox;
		private ToolStripLabel copyProgressLabel;
		private ToolStripProgressBar copyProgressBar;
		private Timer copyProgressTimer;
		private int copyProgressElapsed;

		private bool remoteTypesEnabled;
		private bool suppressEvents;

		public MainMenu(PasswordAppTypes passwordAppType, MenuStrip menuStrip, ToolStrip toolStrip, EventHandler<MenuTypes> menuClick, EventHandler<EventArgs> copyFinished)
		{
			this.passwordAppType = passwordAppType;
			this.menuClick = menuClick;
			this.copyFinished = copyFinished;

			BuildMenu(menuStrip);
			BuildToolbar(toolStrip);

			copyProgressTimer = new Timer() { Interval = COPY_PROGRESS_INTERVAL };
			copyProgressTimer.Tick += CopyProgressTimer_Tick;

			BuildGroupTypes(passwordAppType == PasswordAppTypes.Server ? GroupTypes.Server : GroupTypes.Local);
			SetSelectedItems(false, false);
		}

		#region Public

		public string SearchText
		{
			get
			{
				return searchComboBox.Text;
			}
			set
			{
				// Set by the window, not typed: no search is raised.
				suppressEvents = true;
				try
				{
					searchComboBox.Text = value;
				}
				finally
				{
					suppressEvents = false;
				}
			}
		}

		/// <summary>
		/// Enables (and selects) or disables a group type. The server edition shows only
		/// ServerTheme. In the client, Online and ServerTheme come from the server and are
		/// enabled together. A disabled type that was selected falls back to Local. The
		/// selection change is raised as MenuTypes.GroupType only when notify is set.
		/// </summary>
		public void SetGroupType(GroupTypes groupType, bool enabled, bool notify)
		{
			GroupTypes previous = GetGroupType();
			GroupTypes selected = previous;

			if (passwordAppType == PasswordAppTypes.Server)
			{
				selected = GroupTypes.Server;
			}
			else
			{
				if (groupType != GroupTypes.Local)
				{
					remoteTypesEnabled = enabled;
				}

				if (enabled)
				{
					selected = groupType;
				}
				else if (!remoteTypesEnabled && selected != GroupTypes.Local)
				{
					selected = GroupTypes.Local;
				}
			}

			BuildGroupTypes(selected);

			if (notify && selected != previous)
			{
				menuClick?.Invoke(this, MenuTypes.GroupType);
			}
		}

		public GroupTypes GetGroupType()
		{
			if (groupTypeComboBox.SelectedItem is ComboBoxItem item)
			{
				return (GroupTypes)item.Value;
			}
			return passwordAppType == PasswordAppTypes.Server ? GroupTypes.Server : GroupTypes.Local;
		}

		/// <summary>
		/// Group actions need a selected group, entry actions a selected entry; adding an entry
		/// needs a group.
		/// </summary>
		public void SetSelectedItems(bool groupSelected, bool entrySelected = false)
		{
			foreach (ToolStripItem item in groupItems)
			{
				item.Enabled = groupSelected;
			}
			foreach (ToolStripItem item in entryItems)
			{
				item.Enabled = entrySelected;
			}
			entryAddMenu.Enabled = groupSelected;
			entryAddButton.Enabled = groupSelected;
		}

		public void StartCopyProgressUsername()
		{
			StartCopyProgress(Resources.Menu.CopyProgressUsername);
		}

		public void StartCopyProgressPassword()
		{
			StartCopyProgress(Resources.Menu.CopyProgressPassword);
		}

		public void ClearTimers()
		{
			copyProgressTimer.Stop();
			copyProgressLabel.Visible = false;
			copyProgressBar.Visible = false;
		}

		#endregion

		#region Build

		private void BuildMenu(MenuStrip menuStrip)
		{
			ToolStripMenuItem groupMenu = new ToolStripMenuItem(Resources.Menu.Group);
			groupMenu.DropDownItems.Add(CreateMenuItem(Resources.Menu.GroupAdd, Assets.GroupAdd, MenuTypes.GroupAdd));
			groupItems.Add(AddTo(groupMenu, CreateMenuItem(Resources.Menu.GroupEdit, Assets.GroupEdit, MenuTypes.GroupEdit)));
			groupItems.Add(AddTo(groupMenu, CreateMenuItem(Resources.Menu.GroupDelete, Assets.GroupDelete, MenuTypes.GroupDelete)));

			ToolStripMenuItem entryMenu = new ToolStripMenuItem(Resources.Menu.Entry);
			entryAddMenu = CreateMenuItem(Resources.Menu.EntryAdd, Assets.EntryAdd, MenuTypes.EntryAdd);
			entryMenu.DropDownItems.Add(entryAddMenu);
			entryItems.Add(AddTo(entryMenu, CreateMenuItem(Resources.Menu.EntryEdit, Assets.EntryEdit, MenuTypes.EntryEdit)));
			entryItems.Add(AddTo(entryMenu, CreateMenuItem(Resources.Menu.EntryDelete, Assets.EntryDelete, MenuTypes.EntryDelete)));
			entryMenu.DropDownItems.Add(new ToolStripSeparator());
			ToolStripMenuItem copyUsername = CreateMenuItem(Resources.Menu.EntryCopyUsername, Assets.CopyUsername, MenuTypes.EntryCopyUsername);
			copyUsername.ShortcutKeys = Keys.Control | Keys.U;
			entryItems.Add(AddTo(entryMenu, copyUsername));
			ToolStripMenuItem copyPassword = CreateMenuItem(Resources.Menu.EntryCopyPassword, Assets.CopyPassword, MenuTypes.EntryCopyPassword);
			copyPassword.ShortcutKeys = Keys.Control | Keys.P;
			entryItems.Add(AddTo(entryMenu, copyPassword));

			ToolStripMenuItem toolsMenu = new ToolStripMenuItem(Resources.Menu.Tools);
			toolsMenu.DropDownItems.Add(CreateMenuItem(Resources.Menu.ToolsExport, null, MenuTypes.ToolsExport));
			toolsMenu.DropDownItems.Add(CreateMenuItem(Resources.Menu.ToolsImport, null, MenuTypes.ToolsImport));

			menuStrip.Items.Add(groupMenu);
			menuStrip.Items.Add(entryMenu);
			menuStrip.Items.Add(toolsMenu);
		}

		private void BuildToolbar(ToolStrip toolStrip)
		{
			toolStrip.Items.Add(CreateButton(Resources.Menu.GroupAdd, Assets.GroupAdd, MenuTypes.GroupAdd));
			groupItems.Add(AddTo(toolStrip, CreateButton(Resources.Menu.GroupEdit, Assets.GroupEdit, MenuTypes.GroupEdit)));
			groupItems.Add(AddTo(toolStrip, CreateButton(Resources.Menu.GroupDelete, Assets.GroupDelete, MenuTypes.GroupDelete)));
			toolStrip.Items.Add(new ToolStripSeparator());
			entryAddButton = AddTo(toolStrip, CreateButton(Resources.Menu.EntryAdd, Assets.EntryAdd, MenuTypes.EntryAdd));
			entryItems.Add(AddTo(toolStrip, CreateButton(Resources.Menu.EntryEdit, Assets.EntryEdit, MenuTypes.EntryEdit)));
			entryItems.Add(AddTo(toolStrip, CreateButton(Resources.Menu.EntryDelete, Assets.EntryDelete, MenuTypes.EntryDelete)));
			toolStrip.Items.Add(new ToolStripSeparator());
			entryItems.Add(AddTo(toolStrip, CreateButton(Resources.Menu.EntryCopyUsername, Assets.CopyUsername, MenuTypes.EntryCopyUsername)));
			entryItems.Add(AddTo(toolStrip, CreateButton(Resources.Menu.EntryCopyPassword, Assets.CopyPassword, MenuTypes.EntryCopyPassword)));
			toolStrip.Items.Add(new ToolStripSeparator());

			groupTypeComboBox = new ToolStripComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, AutoSize = false, Width = 130, ToolTipText = Resources.Menu.GroupType };
			groupTypeComboBox.SelectedIndexChanged += GroupTypeComboBox_SelectedIndexChanged;
			toolStrip.Items.Add(groupTypeComboBox);

			searchComboBox = new ToolStripComboBoxWithPlaceholder() { AutoSize = false, Width = 180, ToolTipText = Resources.Menu.Search };
			searchComboBox.Placeholder = Resources.Menu.Search;
			searchComboBox.TextChanged += SearchComboBox_TextChanged;
			toolStrip.Items.Add(searchComboBox);

			copyProgressLabel = new ToolStripLabel() { Visible = false };
			copyProgressBar = new ToolStripProgressBar() { Visible = false, Maximum = COPY_PROGRESS_DURATION, Width = 100 };
			toolStrip.Items.Add(copyProgressLabel);
			toolStrip.Items.Add(copyProgressBar);
		}

		private ToolStripMenuItem CreateMenuItem(string text, Image image, MenuTypes menuType)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text, image);
			item.Click += (sender, e) => menuClick?.Invoke(sender, menuType);
			return item;
		}

		private ToolStripButton CreateButton(string text, Image image, MenuTypes menuType)
		{
			ToolStripButton button = new ToolStripButton(text, image) { DisplayStyle = ToolStripItemDisplayStyle.Image, ToolTipText = text };
			button.Click += (sender, e) => menuClick?.Invoke(sender, menuType);
			return button;
		}

		private static ToolStripItem AddTo(ToolStripMenuItem menu, ToolStripItem item)
		{
			menu.DropDownItems.Add(item);
			return item;
		}

		private static ToolStripItem AddTo(ToolStrip toolStrip, ToolStripItem item)
		{
			toolStrip.Items.Add(item);
			return item;
		}

		/// <summary>
		/// Fills the selector with the types this edition may show now and selects one, without
		/// raising an event.
		/// </summary>
		private void BuildGroupTypes(GroupTypes selected)
		{
			List<GroupTypes> types = new List<GroupTypes>();
			if (passwordAppType == PasswordAppTypes.Server)
			{
				types.Add(GroupTypes.Server);
			}
			else
			{
				types.Add(GroupTypes.Local);
				if (remoteTypesEnabled)
				{
					types.Add(GroupTypes.Remote);
					types.Add(GroupTypes.Server);
				}
			}

			suppressEvents = true;
			try
			{
				groupTypeComboBox.Items.Clear();
				foreach (GroupTypes type in types)
				{
					groupTypeComboBox.Items.Add(new ComboBoxItem(GroupHelpers.GetGroupName(type), type));
				}
				int index = types.IndexOf(selected);
				groupTypeComboBox.SelectedIndex = index >= 0 ? index : 0;
				groupTypeComboBox.Enabled = types.Count > 1;
			}
			finally
			{
				suppressEvents = false;
			}
		}

		#endregion

		#region Events

		private void GroupTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!suppressEvents)
			{
				menuClick?.Invoke(sender, MenuTypes.GroupType);
			}
		}

		private void SearchComboBox_TextChanged(object sender, EventArgs e)
		{
			if (!suppressEvents)
			{
				menuClick?.Invoke(sender, MenuTypes.Search);
			}
		}

		private void StartCopyProgress(string text)
		{
			copyProgressElapsed = 0;
			copyProgressLabel.Text = text;
			copyProgressBar.Value = COPY_PROGRESS_DURATION;
			copyProgressLabel.Visible = true;
			copyProgressBar.Visible = true;
			copyProgressTimer.Stop();
			copyProgressTimer.Start();
		}

		/// <summary>
		/// Counts down; at the end the bar hides and copyFinished clears the clipboard.
		/// </summary>
		private void CopyProgressTimer_Tick(object sender, EventArgs e)
		{
			copyProgressElapsed += COPY_PROGRESS_INTERVAL;
			copyProgressBar.Value = Math.Max(0, COPY_PROGRESS_DURATION - copyProgressElapsed);
			if (copyProgressElapsed >= COPY_PROGRESS_DURATION)
			{
				ClearTimers();
				copyFinished?.Invoke(this, EventArgs.Empty);
			}
		}

		#endregion
	}
}
