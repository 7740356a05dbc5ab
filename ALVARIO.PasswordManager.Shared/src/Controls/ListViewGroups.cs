/*
 * Turns user input on the group list into MenuTypes values and passes them to the one handler set
 * by SetMenuClick. Double-click, Enter, Delete and Ctrl+N go straight to that handler, and
 * right-click opens a reused context menu whose items call it too. Resize sets column widths from
 * percentages stored in each column's Tag. SetMenuClick must run before the user can act, because
 * the key and double-click paths call the handler directly.
 */
using ALVARIO.PasswordManager.Shared.Enums;
using ALVARIO.PasswordManager.Shared.Models;
using ALVARIO.PasswordManager.Shared.Resources;
using System;
using System.Windows.Forms;

namespace ALVARIO.PasswordManager.Shared.Controls
{
    /// <summary>
    /// Group list paired with ListViewEntries; it shares the same resize, key and context-menu
    /// rules, without header rows.
    /// </summary>
    internal class ListViewGroups : ListView
    {
        #region Fields

        /// <summary>
        /// Subtracted from the width in resize so percentage columns fit inside the control.
        /// </summary>
        private const int LIST_VIEW_PADDING = 4;

        /// <summary>
        /// The single receiver of every group action: sender is null for keyboard and double-click
        /// input, and the clicked menu item for context-menu picks.
        /// </summary>
        private EventHandler<MenuTypes> MenuClick;

        private ListViewEntries ViewEntries;

        /// <summary>
        /// One strip serves both menu layouts; each right-click clears it and refills it with the
        /// items that layout needs.
        /// </summary>
        private ContextMenuStrip contextMenuStrip;

        private ToolStripMenuItem groupAddMenu;

        private ToolStripMenuItem groupEditMenu;

        private ToolStripMenuItem groupDeleteMenu;

        /// <summary>
        /// Starts false, so the items built in the constructor stay disabled until
        /// AllowContextMenu(true) is called.
        /// </summary>
        private bool allowContextMenu;

        #endregion Fields

        #region Constructors

        public ListViewGroups()
        {
            contextMenuStrip = new ContextMenuStrip();

            // Menu items are built once; AllowContextMenu later switches them all on or off.
            BuildContextMenu();
        }

        #endregion Constructors

        #region Methods

        public void SetMenuClick(EventHandler<MenuTypes> menuClick)
        {
            MenuClick = menuClick;
        }

        public void SetEntriesView(ListViewEntries viewEntries)
        {
            ViewEntries = viewEntries;
        }

        /// <summary>
        /// Unlike the entry list, every group menu item follows this flag, so a locked list shows
        /// only disabled items.
        /// </summary>
        public void AllowContextMenu(bool allow)
        {
            allowContextMenu = allow;

            groupAddMenu.Enabled = allowContextMenu;
            groupEditMenu.Enabled = allowContextMenu;
            groupDeleteMenu.Enabled = allowContextMenu;
        }

        #endregion Methods

        #region Overrides

        protected override void OnResize(EventArgs e)
        {
            var width = Width - LIST_VIEW_PADDING;
            // Column.Tag is unboxed to int, so a Tag holding any other type throws
            // InvalidCastException here.
            foreach (ColumnHeader column in Columns)
            {
                if (column.Tag != null)
                {
                    // Column.Tag holds a percentage of the usable width. Example: Width 204 gives
                    // 200, a Tag of 50 gives 100 pixels.
                    int colWidth = (int)Math.Floor(width / 100d * (int)column.Tag);
                    column.Width = colWidth;
                }
            }
            base.OnResize(e);
        }

        /// <summary>
        /// No hit test is done, only the selection is checked, so the group that is already
        /// selected is the one sent for editing.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            if (SelectedItems.Count > 0)
            {
                // MenuClick is invoked without a null check, so SetMenuClick must come before any
                // user input.
                MenuClick(null, MenuTypes.GroupEdit);
            }

            base.OnDoubleClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // No row is exempt, unlike the entry list's header rows. Enter and Delete need a
            // selection, but Ctrl+N works with none.
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    if (SelectedItems.Count > 0)
                    {
                        MenuClick(null, MenuTypes.GroupEdit);
                    }
                    break;

                case Keys.Delete:
                    if (SelectedItems.Count > 0)
                    {
                        MenuClick(null, MenuTypes.GroupDelete);
                    }
                    break;

                case Keys.N:
                    if (e.Control)
                    {
                        MenuClick(null, MenuTypes.GroupAdd);
                    }
                    break;
            }

            // The base call runs after dispatch, so KeyDown subscribers still see every key,
            // including those already handled.
            base.OnKeyDown(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The test uses the focused row's bounds, not the row under the cursor.
                // Right-clicking a row other than the focused one therefore shows the add-only
                // menu.
                ListViewItem item = FocusedItem;
                // Right-click on the focused item offers add, edit and delete; anywhere else
                // offers only add, with no selection needed.
                if (item != null && item.Bounds.Contains(e.Location))
                {
                    ShowContextMenuItem();
                }
                else
                {
                    ShowContextMenuEmpty();
                }
            }

            base.OnMouseDown(e);
        }

        #endregion Overrides

        #region Private Methods

        /// <summary>
        /// Click handlers are attached only here, once per item, so refilling the strip never makes
        /// one click fire twice.
        /// </summary>
        private void BuildContextMenu()
        {
            groupAddMenu = new ToolStripMenuItem(Resources.Menu.GroupAdd);
            groupAddMenu.Image = Assets.GroupAdd;
            groupAddMenu.ShortcutKeyDisplayString = "Ctrl+N";
            groupAddMenu.Enabled = allowContextMenu;
            groupAddMenu.Click += GroupAddMenu_Click;

            groupEditMenu = new ToolStripMenuItem(Resources.Menu.GroupEdit);
            groupEditMenu.Image = Assets.GroupEdit;
            groupEditMenu.ShortcutKeyDisplayString = "Enter";
            groupEditMenu.Enabled = allowContextMenu;
            groupEditMenu.Click += GroupEditMenu_Click;

            groupDeleteMenu = new ToolStripMenuItem(Resources.Menu.GroupDelete);
            groupDeleteMenu.Image = Assets.GroupDelete;
            groupDeleteMenu.ShortcutKeyDisplayString = "Delete";
            groupDeleteMenu.Enabled = allowContextMenu;
            groupDeleteMenu.Click += GroupDeleteMenu_Click;
        }

        private void ShowContextMenuItem()
        {
            // Clear only detaches the items; the same item objects, with their Enabled state and
            // handlers, are added back each time.
            contextMenuStrip.Items.Clear();
            contextMenuStrip.Items.Add(groupAddMenu);
            contextMenuStrip.Items.Add(groupEditMenu);
            contextMenuStrip.Items.Add(groupDeleteMenu);
            contextMenuStrip.Show(Cursor.Position);
        }

        private void ShowContextMenuEmpty()
        {
            contextMenuStrip.Items.Clear();
            contextMenuStrip.Items.Add(groupAddMenu);
            contextMenuStrip.Show(Cursor.Position);
        }

        /// <summary>
        /// The menu handlers use a null-conditional call, so a menu pick made before SetMenuClick
        /// does nothing, while the key and double-click paths would throw NullReferenceException.
        /// </summary>
        private void GroupAddMenu_Click(object sender, EventArgs e)
        {
            MenuClick?.Invoke(sender, MenuTypes.GroupAdd);
        }

        private void GroupEditMenu_Click(object sender, EventArgs e)
        {
            MenuClick?.Invoke(sender, MenuTypes.GroupEdit);
        }

        private void GroupDeleteMenu_Click(object sender, EventArgs e)
        {
            MenuClick?.Invoke(sender, MenuTypes.GroupDelete);
        }

        #endregion Private Methods
    }
}
