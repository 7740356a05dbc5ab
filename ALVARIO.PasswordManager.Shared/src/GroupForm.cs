/*
 * Edits a password group's name, notes and, unless the app type is Private, the list of users it
 * is shared with, then hands the updated model to the caller's saved handler. The constructor
 * loads the known users from a callback and copies the model's shared list into a working list;
 * the Add and Remove buttons change only that list, the list view and the combo box suggestions.
 * The name and notes fields are filled on first activation. Save validates the name, writes name,
 * notes and a sorted copy of the working list back to the model, and raises the saved event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ALVARIO.PasswordManager.Shared.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.Utils;
using ALVARIO.PasswordManager.Shared.Resources;
using ALVARIO.Forms;

namespace ALVARIO.PasswordManager.Shared
{
    internal partial class GroupForm : ALVARIOForm
    {
        private PasswordAppTypes passwordAppType;
        private readonly IPasswordGroupModel groupModel;
        /// <summary>
        /// Working copy of the shared user names; the model is only updated from it on save.
        /// </summary>
        private List<string> sharingUsers;
        /// <summary>
        /// Known user names mapped to whether each user is enabled; this picks item colours and
        /// combo box suggestions.
        /// </summary>
        private IDictionary<string, bool> availableUsers;
        private event EventHandler<GroupFormEventArgs> savedHandler;
        /// <summary>
        /// Set after the first activation so the fields are filled only once.
        /// </summary>
        private bool activated;

        public GroupForm(PasswordAppTypes passwordAppType, IPasswordGroupModel groupModel, Func<IDictionary<string, bool>> getAvailableUsersMethod, EventHandler<GroupFormEventArgs> savedHandler)
        {
            this.passwordAppType = passwordAppType;
            this.groupModel = groupModel;
            this.savedHandler = savedHandler;

            InitializeComponent();
            InitializeResources();

            // Without a callback the form still works, with no known users to suggest.
            if (getAvailableUsersMethod != null)
            {
                availableUsers = getAvailableUsersMethod.Invoke();
            }
            else
            {
                availableUsers = new Dictionary<string, bool>();
            }

            // KeyPreview lets the form see Escape before the focused control does.
            KeyPreview = true;
            this.KeyDown += GroupForm_KeyDown;
            textBoxName.KeyDown += TextBox_KeyDown;

            // OrderBy plus ToList builds a new sorted list, so Add and Remove do not touch the
            // model's own list before save.
            sharingUsers = groupModel.Shared.OrderBy(x => x).ToList();
            listViewSharing.OwnerDraw = true;
            listViewSharing.SelectedIndexChanged += ListViewSharing_SelectedIndexChanged;
            listViewSharing.DrawItem += ListViewSharing_DrawItem;

            comboBoxUsers.DrawMode = DrawMode.OwnerDrawVariable;
            comboBoxUsers.DrawItem += ComboBoxUsers_DrawItem;
            comboBoxUsers.KeyDown += ComboBoxUsers_KeyDown;

            // Private groups have no sharing, so the tab is removed and its list and combo box are
            // never filled.
            if (passwordAppType == PasswordAppTypes.Private)
            {
                tabMain.TabPages.Remove(tabPageSharing);
            }
            else
            {
                PopulateListViewUsers();
                PopulateComboBoxUsers();
            }
        }

        private void GroupForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Enter in the name box acts like Save; SuppressKeyPress stops the key reaching
                // the text box.
                ButtonSave_Click(sender, EventArgs.Empty);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Activated is raised each time the form regains focus, so without this flag returning
            // to the window would overwrite the user's edits with the model's values.
            if (!activated)
            {
                textBoxName.Text = groupModel.Name;
                textBoxNotes.Text = groupModel.Notes;
                textBoxName.Focus();

                activated = true;
            }
        }

        private void InitializeResources()
        {
            // Window
            Icon = Assets.ALVARIO;
            Text = Global.GroupFormTitle;

            // Labels
            labelName.Text = Labels.GroupName;
            labelNotes.Text = Labels.GroupNotes;
            // Tab pages are read by position, General then Sharing as added in the designer; this
            // runs before the constructor may remove the Sharing tab, so index 1 still exists.
            tabMain.Controls[0].Text = Labels.GroupTabGeneral;
            tabMain.Controls[1].Text = Labels.GroupTabSharing;
            labelSharingTitle.Text = Labels.GroupSharingTitle;

            // Buttons
            buttonUserAdd.Text = Buttons.SharingAdd;
            buttonUserRemove.Text = Buttons.SharingRemove;

            // An empty Uid selects the create title and Create button text; any other Uid selects
            // the edit ones.
            labelFormTitle.Text = groupModel.Uid == Guid.Empty ? Labels.GroupCreateTitle : Labels.GroupEditTitle;
            buttonSave.Text = groupModel.Uid == Guid.Empty ? Buttons.Create : Buttons.Save;
            buttonCancel.Text = Buttons.Cancel;
        }

        private void TextBoxTitle_TextChanged(object sender, EventArgs e)
        {
            // Revalidates only while an error is shown, so the error clears as the user types but
            // never appears before the first save attempt.
            if (!string.IsNullOrEmpty(errorProviderName.GetError(labelName)))
            {
                TextBoxName_Validated(sender, e);
            }
        }

        private void TextBoxName_Validated(object sender, EventArgs e)
        {
            if (!IsValidName())
            {
                errorProviderName.SetError(labelName, Errors.GroupNameRequired);
                // Switches back to the General tab so the user sees the flagged field even when
                // saving from the Sharing tab.
                tabMain.SelectedIndex = 0;
                textBoxName.Focus();
            }
            else
            {
                errorProviderName.SetError(labelName, string.Empty);
            }
        }

        /// <summary>
        /// Only null or empty text fails; a name of spaces passes.
        /// </summary>
        private bool IsValidName()
        {
            return !String.IsNullOrEmpty(textBoxName.Text);
        }

        private void ValidateForm()
        {
            TextBoxName_Validated(null, EventArgs.Empty);
        }

        private bool IsFormValid()
        {
            return IsValidName();
        }

        private void ButtonUserAdd_Click(object sender, EventArgs e)
        {
            // Pipe characters are stripped from the typed name before it is used.
            if(comboBoxUsers.Text.Contains('|'.ToString()))
            {
                comboBoxUsers.Text = comboBoxUsers.Text.Replace('|'.ToString(), string.Empty);
            }

            string userName = comboBoxUsers.Text;

            if (!string.IsNullOrWhiteSpace(userName))
            {
                sharingUsers.Add(userName);

                ListViewItem listViewItem = new ListViewItem(userName);

                // Known users take the enabled or disabled colour; this colour later also chooses
                // the icon in ListViewSharing_DrawItem.
                if (availableUsers.TryGetValue(userName, out bool isEnabled))
                {
                    listViewItem.ForeColor = isEnabled ? Consts.COLOR_USER_ENABLED : Consts.COLOR_USER_DISABLED;
                    
                }
                else
                {
                    // An unknown name starting or ending with "*", such as "*" or "CORP\*", is
                    // shown as a group of users; any other unknown name gets the disabled colour.
                    listViewItem.ForeColor = (userName.StartsWith("*") || userName.EndsWith("*")) ? Consts.COLOR_GROUP_OF_USERS: Consts.COLOR_USER_DISABLED;
                }
                listViewSharing.Items.Add(listViewItem);
                comboBoxUsers.Text = string.Empty;

                // Rebuilding the suggestions drops the name just added; clearing the text above
                // also disables Add through ComboBoxUsers_TextChanged.
                PopulateComboBoxUsers();
            }

            // focus combobox
            comboBoxUsers.Focus();
        }

        private void ButtonUserRemove_Click(object sender, EventArgs e)
        {
            if (listViewSharing.SelectedItems.Count > 0)
            {
                foreach (ListViewItem listViewSelectedItem in listViewSharing.SelectedItems)
                {
                    sharingUsers.Remove(listViewSelectedItem.Text);
                    listViewSharing.Items.Remove(listViewSelectedItem);
                }
                PopulateComboBoxUsers();
            }

            // focus combobox
            comboBoxUsers.Focus();
        }

        /// <summary>
        /// Adds the column on every call, so it is run once, from the constructor; the header is
        /// hidden and the single column is 280 wide.
        /// </summary>
        private void PopulateListViewUsers()
        {
            listViewSharing.HeaderStyle = ColumnHeaderStyle.None;
            listViewSharing.Columns.Add("User", 280);
            listViewSharing.Items.Clear();

            foreach (string user in sharingUsers)
            {
                ListViewItem listViewItem = new ListViewItem(user);

                if (availableUsers.TryGetValue(user, out bool isEnabled))
                {
                    listViewItem.ForeColor = isEnabled ? Consts.COLOR_USER_ENABLED : Consts.COLOR_USER_DISABLED;
                }
                else
                {
                    listViewItem.ForeColor = (user.StartsWith("*") || user.EndsWith("*")) ? Consts.COLOR_GROUP_OF_USERS : Consts.COLOR_USER_DISABLED;
                }

                listViewSharing.Items.Add(listViewItem);
            }
        }

        private void PopulateComboBoxUsers()
        {
            comboBoxUsers.Items.Clear();

            // wildcard
            string wildcardItem = "*";
            // Comparison ignores case, so a shared "*" in any form hides the wildcard suggestion.
            if (!sharingUsers.Where(x => x.ToLowerInvariant() == wildcardItem.ToLowerInvariant()).Any())
            {
                DropDownItem item = new DropDownItem(wildcardItem, wildcardItem, Assets.GroupOfUsers, Consts.COLOR_GROUP_OF_USERS);
                comboBoxUsers.Items.Add(item);
            }

            // domain
            if (!(new Server.Shared.ServerSetting().GetServerIgnoreDomain()))
            {
                // For example a domain of CORP gives "CORP\*"; the entry is skipped when the
                // server setting says to ignore the domain.
                string domainItem = Environment.UserDomainName + @"\*";
                if (!sharingUsers.Where(x => x.ToLowerInvariant() == domainItem.ToLowerInvariant()).Any())
                {
                    DropDownItem item = new DropDownItem(domainItem, domainItem, Assets.GroupOfUsers, Consts.COLOR_GROUP_OF_USERS);
                    comboBoxUsers.Items.Add(item);
                }
            }

            // users
            foreach (var user in availableUsers)
            {
                // Each known user not already shared is offered, with an icon and its enabled or
                // disabled colour.
                if (!sharingUsers.Where(x => x.ToLowerInvariant() == user.Key.ToLowerInvariant()).Any())
                {
                    Color itemColor = user.Value ? Consts.COLOR_USER_ENABLED : Consts.COLOR_USER_DISABLED;
                    DropDownItem userItem = new DropDownItem(user.Key, user.Key, Assets.User, itemColor);
                    comboBoxUsers.Items.Add(userItem);
                }
            }
        }

        private void ListViewSharing_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Deselecting an item below raises this event again, so the handler is detached for
            // its run and reattached at the end.
            listViewSharing.SelectedIndexChanged -= ListViewSharing_SelectedIndexChanged;

            foreach (ListViewItem listViewSelectedItem in listViewSharing.SelectedItems)
            {
                // Inherited group entries cannot stay selected, which also keeps them out of
                // Remove.
                if (listViewSelectedItem.ForeColor == Consts.COLOR_GROUP_INHERITED)
                {
                    listViewSelectedItem.Selected = false;
                }
            }

            // Remove is enabled only while some removable item is still selected.
            buttonUserRemove.Enabled = (listViewSharing.SelectedItems.Count > 0);

            listViewSharing.SelectedIndexChanged += ListViewSharing_SelectedIndexChanged;
        }

        private void ListViewSharing_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            if(e.Item == null)
            {
                e.DrawDefault = true;
                return;
            }

            // The icon is chosen from the item's colour; an item of any other colour is drawn as
            // text only.
            Bitmap icon = null;

            if (e.Item.ForeColor == Consts.COLOR_USER_ENABLED)
            {
                icon = Assets.User;
            }
            else if (e.Item.ForeColor == Consts.COLOR_USER_DISABLED)
            {
                icon = Assets.User;
            }
            else if (e.Item.ForeColor == Consts.COLOR_GROUP_INHERITED)
            {
                icon = Assets.Group;
            }
            else if (e.Item.ForeColor == Consts.COLOR_GROUP_OF_USERS)
            {
                icon = Assets.GroupOfUsers;
            }


            // Inherited entries never get the selection highlight, matching the deselection in
            // ListViewSharing_SelectedIndexChanged.
            if (e.Item.Selected && (e.Item.ForeColor != Consts.COLOR_GROUP_INHERITED))
            {
                Size size = TextRenderer.MeasureText(e.Graphics, e.Item.Text, e.Item.Font);

                if(icon != null)
                {
                    size.Width += 22;
                }

                int margin = 1;

                // Highlight spans text plus 22 pixels for the icon and 1 pixel margin each side;
                // text 60 by 13 with an icon gives width 60 + 22 - 1 + 2 = 83 and height 15.
                Rectangle rect = new Rectangle(e.Bounds.X + 1, e.Bounds.Y, size.Width - 1 + (margin * 2), size.Height + (margin * 2));
                e.Graphics.FillRectangle(new SolidBrush(Consts.COLOR_SELECTION), rect);
            }

            // The icon is drawn at 16 by 16 and the text starts 22 pixels in, inside the
            // highlighted area.
            if (icon != null)
            {                e.Graphics.DrawImage(icon, e.Bounds.X + 4, e.Bounds.Y - 1, 16, 16);
                e.Graphics.DrawString(e.Item.Text, e.Item.Font, new SolidBrush(e.Item.ForeColor), new Rectangle(e.Bounds.X + 16 + 6, e.Bounds.Y + 1, e.Bounds.Width, e.Bounds.Height));
            }
            else
            {
                e.Graphics.DrawString(e.Item.Text, e.Item.Font, new SolidBrush(e.Item.ForeColor), e.Bounds.Left, e.Bounds.Top);
            }
        }

        private void ComboBoxUsers_TextChanged(object sender, EventArgs e)
        {
            // Setting Text raises this handler again; the second pass finds no pipe and stops,
            // then Add follows whether any non-blank text remains.
            if (comboBoxUsers.Text.Contains('|'.ToString()))
            {
                comboBoxUsers.Text = comboBoxUsers.Text.Replace('|'.ToString(), string.Empty);
            }
            buttonUserAdd.Enabled = !string.IsNullOrWhiteSpace(comboBoxUsers.Text);
        }

        private void ComboBoxUsers_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            ComboBox owner = (ComboBox)sender;

            // An index of -1 is possible, so anything outside the item list gets only the
            // background and focus rectangle.
            if (e.Index >= 0 && e.Index < owner.Items.Count)
            {
                // PopulateComboBoxUsers adds only DropDownItem objects, which this cast relies on.
                DropDownItem item = (DropDownItem)owner.Items[e.Index];

                // icon and text or text
                if (item.Image != null)
                {
                    e.Graphics.DrawImage(item.Image, e.Bounds.X + 2, e.Bounds.Y + 1, 12, 12);
                    e.Graphics.DrawString(item.Text, e.Font, new SolidBrush(item.Color), new Rectangle(e.Bounds.X + 12 + 2, e.Bounds.Y + 1, e.Bounds.Width, e.Bounds.Height));
                }
                else
                {
                    e.Graphics.DrawString(item.Text, e.Font, new SolidBrush(item.Color), e.Bounds.Left, e.Bounds.Top);
                }
            }
        }

        private void ComboBoxUsers_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                ButtonUserAdd_Click(sender, EventArgs.Empty);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// The form is not closed here; Save only raises the saved event.
        /// </summary>
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            ValidateForm();

            if (IsFormValid())
            {
                groupModel.Name = textBoxName.Text;
                groupModel.Notes = textBoxNotes.Text;
                // Stored sorted, matching the order the constructor builds the list in.
                groupModel.Shared = sharingUsers.OrderBy(x => x).ToList();

                GroupFormEventArgs groupFormEventArgs = new GroupFormEventArgs(groupModel);
                savedHandler?.Invoke(this, groupFormEventArgs);
            }
        }

        /// <summary>
        /// The designer gives this button CausesValidation false and a Cancel dialog result, so it
        /// closes even while the name is invalid.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
