/*
 * Shows password entries in an owner-drawn list and turns mouse, keyboard and context-menu actions
 * into MenuTypes values passed to one handler set through SetMenuClick. Rows whose tag carries an
 * empty EntryUid are treated as group rows: they are drawn grayed with a group icon, and clicks,
 * double-clicks, activation and key presses on them are swallowed. Columns with a percentage in
 * their Tag are resized with the control. SetGroupsView and SetMenuClick must be called before the
 * user interacts, since the right-click, key and double-click paths use those fields.
 */
using ALVARIO.PasswordManager.Shared.Enums;
using ALVARIO.PasswordManager.Shared.Models;
using ALVARIO.PasswordManager.Shared.Resources;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ALVARIO.PasswordManager.Shared.Controls
{
    internal class ListViewEntries : ListView
    {
        #region Fields

        /// <summary>
        /// Pixels taken off the control width before column percentages are applied, and the left
        /// inset of the group icon in drawn group rows.
        /// </summary>
        private const int LIST_VIEW_PADDING = 4;

        /// <summary>
        /// Single receiver of every action; SetMenuClick replaces any earlier handler instead of
        /// adding to it.
        /// </summary>
        private EventHandler<MenuTypes> MenuClick;

        /// <summary>
        /// Consulted only on right-click, to decide whether the add-only menu may appear when no
        /// entry is under the cursor.
        /// </summary>
        private ListViewGroups ViewGroups;

        /// <summary>
        /// One strip reused for both menu layouts; its items are cleared and re-added each time it
        /// opens.
        /// </summary>
        private ContextMenuStrip contextMenuStrip;

        private ToolStripMenuItem entryAddMenu;

        private ToolStripMenuItem entryEditMenu;

        private ToolStripMenuItem entryDeleteMenu;

        private ToolStripMenuItem entryCopyUsernameMenu;

        private ToolStripMenuItem entryCopyPasswordMenu;

        /// <summary>
        /// Starts false, so add, edit and delete stay disabled until AllowContextMenu(true) is
        /// called.
        /// </summary>
        private bool allowContextMenu;

        #endregion Fields

        #region Constructors

        public ListViewEntries()
        {
            // With owner drawing on, every row passes through OnDrawItem, which draws group rows
            // itself and leaves the rest to default drawing.
            OwnerDraw = true;

            contextMenuStrip = new ContextMenuStrip();

            // Must follow creation of the strip and runs while allowContextMenu is still false, so
            // the three editing items start disabled.
            BuildContextMenu();
        }

        #endregion Constructors

        #region Methods

        public void SetMenuClick(EventHandler<MenuTypes> menuClick)
        {
            MenuClick = menuClick;
        }

        public void SetGroupsView(ListViewGroups viewGroups)
        {
            ViewGroups = viewGroups;
        }

        public void AllowContextMenu(bool allow)
        {
            allowContextMenu = allow;

            // Only the editing items follow the flag; the two copy items are always enabled.
            entryAddMenu.Enabled = allowContextMenu;
            entryEditMenu.Enabled = allowContextMenu;
            entryDeleteMenu.Enabled = allowContextMenu;
        }

        #endregion Methods

        #region Overrides

        protected override void OnResize(EventArgs e)
        {
            // Example: Width 404 leaves 400; a column tagged 30 gets Floor(400 / 100 * 30) = 120.
            // Columns without a Tag keep their width, and the tag must be an int or the cast
            // throws.
            var width = Width - LIST_VIEW_PADDING;
            foreach (ColumnHeader column in Columns)
            {
                if (column.Tag != null)
                {
                    int colWidth = (int)Math.Floor(width / 100d * (int)column.Tag);
                    column.Width = colWidth;
                }
            }
            base.OnResize(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            // A double-click on a selected group row does nothing, not even the base handling.
            if (SelectedItems.Count > 0 && SelectedItems[0].Tag != null && ((EntryItemTag)SelectedItems[0].Tag).EntryUid == Guid.Empty)
            {
                return;
            }

            if (SelectedItems.Count > 0 && HitTest(e.Location).Item != null)
            {
                // The clicked column is found by adding up column widths from the left until they
                // pass e.X. Example: widths 150, 120, 130 and e.X 200 give totals 150 and then
                // 270, so index 1 and the username is copied. A click past the last column matches
                // no column and raises nothing.
                int index = 0;
                int minX = 0;
                foreach (ColumnHeader column in Columns)
                {
                    minX += column.Width;
                    if (e.X < minX)
                    {
                        switch (index)
                        {
                            // Columns beyond the third match no case, so a double-click there only
                            // ends the search.
                            case 0: // Title
                                MenuClick(null, MenuTypes.EntryEdit);
                                break;

                            case 1: // Username
                                MenuClick(null, MenuTypes.EntryCopyUsername);
                                break;

                            case 2: // Password
                                MenuClick(null, MenuTypes.EntryCopyPassword);
                                break;
                        }
                        break;
                    }
                    index++;
                }
            }

            base.OnMouseDoubleClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (SelectedItems.Count > 0)
            {
                // With a selection, a row with no tag or a group tag swallows the key entirely.
                // With nothing selected, only Ctrl+N can raise an action.
                if (SelectedItems[0].Tag == null || ((EntryItemTag)SelectedItems[0].Tag).EntryUid == Guid.Empty)
                {
                    return;
                }
            }

            switch (e.KeyCode)
            {
                case Keys.Enter:
                    if (SelectedItems.Count > 0)
                    {
                        MenuClick(null, MenuTypes.EntryEdit);
                    }
                    break;

                case Keys.Delete:
                    if (SelectedItems.Count > 0)
                    {
                        MenuClick(null, MenuTypes.EntryDelete);
                    }
                    break;

                // Ctrl+N is handled here even without a selection, which is what makes adding
                // possible in an empty list.
                case Keys.N:
                    if (e.Control)
                    {
                        MenuClick(null, MenuTypes.EntryAdd);
                    }
                    break;
            }

            base.OnKeyDown(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            if (e.Item != null && e.Item.Tag != null && ((EntryItemTag)e.Item.Tag).EntryUid == Guid.Empty)
            {
                // The icon is converted again on every draw of a group row.
                Image img = ConvertToGrayscale(Assets.Group);

                e.Graphics.DrawImage(img, e.Bounds.X + LIST_VIEW_PADDING, e.Bounds.Y - 1, 16, 16);
                // Text starts 22 pixels in, 16 for the icon and 6 of gap, and is drawn in gray.
                e.Graphics.DrawString(e.Item.Text, e.Item.Font, Brushes.Gray, new Rectangle(e.Bounds.X + 16 + 6, e.Bounds.Y + 1, e.Bounds.Width, e.Bounds.Height));
            }
            else
            {
                e.DrawDefault = true;
            }

            base.OnDrawItem(e);
        }

        protected override void OnItemActivate(EventArgs e)
        {
            // Activating a focused group row is stopped here, so ItemActivate listeners never see
            // it.
            if (FocusedItem.Index >= 0 && Items[FocusedItem.Index].Tag != null && ((EntryItemTag)Items[FocusedItem.Index].Tag).EntryUid == Guid.Empty)
            {
                return;
            }

            base.OnItemActivate(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            ListViewItem item = GetItemAt(e.X, e.Y);

            if (item != null && item.Tag != null && ((EntryItemTag)item.Tag).EntryUid == Guid.Empty)
            {
                return;
            }


            base.OnMouseClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The full menu is chosen by whether the cursor is over the focused item, not by
                // hit-testing the row under the cursor.
                ListViewItem item = FocusedItem;
                if (item != null && item.Bounds.Contains(e.Location))
                {
                    ShowContextMenuItem();
                }
                else if (ViewGroups.SelectedItems.Count > 0)
                {
                    // Away from the focused item, only Add is offered, and only when a group is
                    // selected in ViewGroups; otherwise no menu opens.
                    ShowContextMenuEmpty();
                }
            }

            base.OnMouseDown(e);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;

            base.OnDrawColumnHeader(e);
        }

        #endregion Overrides

        #region Private Methods

        private void BuildContextMenu()
        {
            entryAddMenu = new ToolStripMenuItem(Resources.Menu.EntryAdd);
            entryAddMenu.Image = Assets.EntryAdd;
            // These strings are only display text. The keys actually handled in OnKeyDown are
            // Enter, Delete and Ctrl+N.
            entryAddMenu.ShortcutKeyDisplayString = "Ctrl+N";
            entryAddMenu.Enabled = allowContextMenu;
            entryAddMenu.Click += EntryAddMenu_Click;

            entryEditMenu = new ToolStripMenuItem(Resources.Menu.EntryEdit);
            entryEditMenu.Image = Assets.EntryEdit;
            entryEditMenu.ShortcutKeyDisplayString = "Enter";
            entryEditMenu.Enabled = allowContextMenu;
            entryEditMenu.Click += EntryEditMenu_Click;

            entryDeleteMenu = new ToolStripMenuItem(Resources.Menu.EntryDelete);
            entryDeleteMenu.Image = Assets.EntryDelete;
            entryDeleteMenu.ShortcutKeyDisplayString = "Delete";
            entryDeleteMenu.Enabled = allowContextMenu;
            entryDeleteMenu.Click += EntryDeleteMenu_Click;

            entryCopyUsernameMenu = new ToolStripMenuItem(Resources.Menu.EntryCopyUsername);
            entryCopyUsernameMenu.Image = Assets.CopyUsername;
            entryCopyUsernameMenu.ShortcutKeyDisplayString = "Ctrl+U";
            entryCopyUsernameMenu.Enabled = true;
            entryCopyUsernameMenu.Click += EntryCopyUsernameMenu_Click;

            entryCopyPasswordMenu = new ToolStripMenuItem(Resources.Menu.EntryCopyPassword);
            entryCopyPasswordMenu.Image = Assets.CopyPassword;
            entryCopyPasswordMenu.ShortcutKeyDisplayString = "Ctrl+P";
            entryCopyPasswordMenu.Enabled = true;
            entryCopyPasswordMenu.Click += EntryCopyPasswordMenu_Click;
        }

        private void ShowContextMenuItem()
        {
            // Clearing first keeps earlier items and separators from piling up when the menu opens
            // again.
            contextMenuStrip.Items.Clear();
            contextMenuStrip.Items.Add(entryAddMenu);
            contextMenuStrip.Items.Add(entryEditMenu);
            contextMenuStrip.Items.Add(entryDeleteMenu);
            contextMenuStrip.Items.Add(new ToolStripSeparator());
            contextMenuStrip.Items.Add(entryCopyUsernameMenu);
            contextMenuStrip.Items.Add(entryCopyPasswordMenu);
            // Cursor.Position is in screen coordinates, which is what this Show overload takes.
            contextMenuStrip.Show(Cursor.Position);
        }

        private void ShowContextMenuEmpty()
        {
            contextMenuStrip.Items.Clear();
            contextMenuStrip.Items.Add(entryAddMenu);
            contextMenuStrip.Show(Cursor.Position);
        }

        private void EntryAddMenu_Click(object sender, EventArgs e)
        {
            // The menu item itself is passed as sender, unlike the key and double-click paths,
            // which pass null.
            MenuClick?.Invoke(sender, MenuTypes.EntryAdd);
        }

        private void EntryEditMenu_Click(object sender, EventArgs e)
        {
            MenuClick?.Invoke(sender, MenuTypes.EntryEdit);
        }

        private void EntryDeleteMenu_Click(object sender, EventArgs e)
        {
            MenuClick?.Invoke(sender, MenuTypes.EntryDelete);
        }

        private void EntryCopyUsernameMenu_Click(object sender, EventArgs e)
        {
            MenuClick?.Invoke(sender, MenuTypes.EntryCopyUsername);
        }

        private void EntryCopyPasswordMenu_Click(object sender, EventArgs e)
        {
            MenuClick?.Invoke(sender, MenuTypes.EntryCopyPassword);
        }

        /// <summary>
        /// Draws the original onto a new bitmap of the same size through a color matrix.
        /// </summary>
        private Image ConvertToGrayscale(Image original)
        {
            Bitmap bmap = new Bitmap(original.Width, original.Height);
            using (Graphics gr = Graphics.FromImage(bmap))
            {
                // Each output red, green and blue becomes 0.3R + 0.59G + 0.11B, and alpha passes
                // through. Example: a pixel (200, 100, 50) becomes about 124.5 in every channel.
                ColorMatrix colorMatrix = new ColorMatrix(
                    new float[][]
                    {
                        new float[] {0.3f, 0.3f, 0.3f, 0, 0},
                        new float[] {0.59f, 0.59f, 0.59f, 0, 0},
                        new float[] {0.11f, 0.11f, 0.11f, 0, 0},
                        new float[] {0, 0, 0, 1, 0},
                        new float[] {0, 0, 0, 0, 1}
                    });

                ImageAttributes attributes = new ImageAttributes();
                attributes.SetColorMatrix(colorMatrix);
                gr.DrawImage(
                    original,
                    new Rectangle(0, 0, original.Width, original.Height),
                    0, 0, original.Width, original.Height,
                    GraphicsUnit.Pixel,
                    attributes);
            }
            return bmap;
        }

        #endregion Private Methods
    }
}
