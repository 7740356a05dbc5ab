/*
 * Edits one password entry in a dialog. The constructor stores the group and entry models,
 * localizes the controls, loads the users that can be shared with, and hooks up the key and
 * drawing handlers. The first activation copies the entry model into the controls.
 * ButtonSave_Click validates the title, writes every control back into that same model and hands
 * it to savedHandler; it does not close the form itself. On the sharing tab, sharingUsers,
 * listViewSharing and comboBoxUsers are kept in step. Each list item's ForeColor serves as its
 * type tag (inherited, enabled or disabled user, group of users), and both drawing and selection
 * depend on it.
 */
using ALVARIO.PasswordManager.Shared.Enums;
using ALVARIO.PasswordManager.Shared.EntryFormMethods;
using ALVARIO.PasswordManager.Shared.Resources;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.Server.Shared;
using ALVARIO.Utils.Enums;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ALVARIO.PasswordStorage.Entities;

namespace ALVARIO.PasswordManager.Shared {
    internal partial class EntryForm : ALVARIO.Forms.ALVARIOForm {
        #region Fields, Ctor

        /// <summary>
        /// Client hides the sharing tab in the constructor. Server is the only mode in which
        /// ButtonSave_Click can ask for confirmation.
        /// </summary>
        private PasswordAppTypes passwordAppType;
        /// <summary>
        /// Supplies the inherited shared names shown at the top of the sharing list, and the
        /// GroupType checked on save.
        /// </summary>
        private readonly IPasswordGroupModel groupModel;
        /// <summary>
        /// Read once in OnActivated and overwritten in place by ButtonSave_Click, so the caller
        /// sees the edits on the instance it passed in.
        /// </summary>
        private readonly IPasswordEntryModel entryModel;

        /// <summary>
        /// Working list of the entry's own shared names, excluding those inherited from the group.
        /// Add and Remove update it together with listViewSharing, and save copies it back sorted.
        /// </summary>
        private List<string> sharingUsers;
        /// <summary>
        /// Maps a user name to whether that user is enabled. The constructor guarantees it is never
        /// null, falling back to an empty dictionary.
        /// </summary>
        private IDictionary<string, bool> availableUsers;
        /// <summary>
        /// Makes OnActivated fill the controls only once. Without it, every time the window
        /// regained focus the model values would overwrite the user's unsaved edits.
        /// </summary>
        private bool activated = false;
        /// <summary>
        /// Kept in a field so OnEntrySequenceBuilderSaved can close the dialog that raised the
        /// callback.
        /// </summary>
        private EntrySequenceBuilderForm sequenceBuilderForm;
        /// <summary>
        /// Created in the constructor and disposed in OnFormClosing.
        /// </summary>
        private AutoTypeWindow autoTypeWindow;
        /// <summary>
        /// Holds the caller's handler. It is invoked only after a successful save.
        /// </summary>
        private event EventHandler<EntryFormEventArgs> savedHandler;

        /// <summary>
        /// Order matters here. entryModel must be assigned before InitializeResources, which reads
        /// entryModel.Uid. InitializeComponent must run first, because InitializeResources sets
        /// text on the controls it creates.
        /// </summary>
        public EntryForm(
            PasswordAppTypes passwordAppType, IPasswordGroupModel groupModel, IPasswordEntryModel entryModel, Func<IDictionary<string, bool>> getAvailableUsersMethod, EventHandler<EntryFormEventArgs> savedHandler) {
            this.passwordAppType = passwordAppType;
            this.groupModel = groupModel;
            this.entryModel = entryModel;
            this.savedHandler = savedHandler;

            this.InitializeComponent();
            this.InitializeResources();

            // A null provider leaves the combo with only the wildcard entries and makes every
            // typed user name draw in the disabled colour.
            if (getAvailableUsersMethod != null) {
                availableUsers = getAvailableUsersMethod();
            }
            else {
                availableUsers = new Dictionary<string, bool>();
            }

            this.BuildSequences();

            // KeyPreview lets the form see KeyDown before the focused control does, so Escape
            // closes the dialog from any field.
            this.KeyPreview = true;
            this.KeyDown += EntryForm_KeyDown;

            // Enter in these single-line fields triggers a save. The notes box is not hooked up.
            this.textBoxTitle.KeyDown += TextBox_KeyDown;
            this.textBoxUsername.KeyDown += TextBox_KeyDown;
            this.textBoxPassword.KeyDown += TextBox_KeyDown;
            // Updates the strength meter as the user types. OnActivated also calls it directly,
            // for the initial value.
            this.textBoxPassword.TextChanged += this.TextBoxPassword_TextChanged;
            this.comboBoxAutoTypeWindow.KeyDown += TextBox_KeyDown;
            this.comboBoxAutoTypeSequence.KeyDown += TextBox_KeyDown;
            this.comboBoxAutoTypeRdpHost.KeyDown += TextBox_KeyDown;

            this.autoTypeWindow = new AutoTypeWindow();
            // Receives both loading labels and the window and RDP host combo boxes that it is to
            // fill.
            this.autoTypeWindow.PopulateAutoTypeBoxes(this.labelTargetWindowLoading, this.labelRdpHostLoading, this.comboBoxAutoTypeWindow, this.comboBoxAutoTypeRdpHost);

            // ToList makes a new sorted list, so add and remove never touch the model's own
            // collection until save replaces it.
            this.sharingUsers = this.entryModel.Shared.OrderBy(x => x).ToList();

            // With OwnerDraw on, ListViewSharing_DrawItem paints every row's icon and colour.
            this.listViewSharing.OwnerDraw = true;
            this.listViewSharing.SelectedIndexChanged += this.ListViewSharing_SelectedIndexChanged;
            this.listViewSharing.DrawItem += this.ListViewSharing_DrawItem;

            // Every item added to this combo must be a DropDownItem, because
            // ComboBoxUsers_DrawItem casts to that type.
            this.comboBoxUsers.DrawMode = DrawMode.OwnerDrawVariable;
            this.comboBoxUsers.DrawItem += this.ComboBoxUsers_DrawItem;
            this.comboBoxUsers.KeyDown += ComboBoxUsers_KeyDown;

            // Hide sharing tabs on client
            if (passwordAppType == PasswordAppTypes.Client) {
                // The sharing tab is removed only after InitializeResources has already set its
                // text through tabMain.Controls[2]. Removing it earlier would leave index 2 out of
                // range on a client.
                this.tabMain.TabPages.Remove(this.tabPageSharing);
            }
            else {
                this.PopulateListViewUsers();
                this.PopulateComboBoxUsers();
            }
        }

        #endregion

        private void EntryForm_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Escape) {
                this.Close();
            }
        }

        /// <summary>
        /// Saves with the text box as sender. Setting both Handled and SuppressKeyPress keeps the
        /// Enter key from reaching the control itself.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Enter) {
                ButtonSave_Click(sender, EventArgs.Empty);
                e.Handled = e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Filling the controls here rather than in the constructor means it happens once the form
        /// is actually shown; the activated flag limits it to the first activation.
        /// </summary>
        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);

            if (!activated) {
                this.textBoxTitle.Text = this.entryModel.Title;
                this.textBoxNotes.Text = this.entryModel.Notes;
                this.textBoxUsername.Text = this.entryModel.Username;
                this.textBoxPassword.Text = this.entryModel.Password;
                this.textBoxRepeat.Text = this.entryModel.Password;

                this.checkBoxAutoTypeEnabled.Checked = this.entryModel.AutoTypeEnable;
                // A new entry (Uid empty) starts with the first preset sequence. An existing entry
                // keeps its stored sequence, even an empty one.
                this.comboBoxAutoTypeSequence.Text = this.entryModel.Uid == Guid.Empty ? SequenceCommands.DEFAULT_COMBOBOX_SEQUENCES.First() : this.entryModel.AutoTypeSequence;
                this.comboBoxAutoTypeWindow.Text = this.entryModel.AutoTypeWindow;
                this.comboBoxAutoTypeRdpHost.Text = this.entryModel.AutoTypeRdpHost;
                this.checkBoxAutoTypeKeypress.Checked = this.entryModel.AutoTypeKeypress;
                this.checkBoxAllowClipboard.Checked = this.entryModel.AllowClipboard;
                this.checkBoxRdpPasswordOnly.Checked = this.entryModel.AutoTypeRdpPasswordOnly;
                this.checkBoxRdpWindowsCredentials.Checked = this.entryModel.AutoTypeRdpWindowsCredentials;

                // Any other AutoTypeType leaves both radios unchecked, and save then leaves the
                // model's AutoTypeType unchanged. Checking a radio also selects the matching
                // sub-tab through its CheckedChanged handler.
                switch (this.entryModel.AutoTypeType) {
                    case AutoTypeTypes.Window:
                        this.radioButtonAutoTypeWindow.Checked = true;
                        break;
                    case AutoTypeTypes.RDP:
                        this.radioButtonAutoTypeRDP.Checked = true;
                        break;
                }

                // Setting Text raises TextChanged only when the text actually changes. For an
                // empty password no event fires, so the meter is initialized explicitly.
                this.TextBoxPassword_TextChanged(null, EventArgs.Empty);

                // activated is set last, so the fields are filled completely before further
                // activations are ignored.
                this.textBoxTitle.Focus();
                activated = true;
            }
        }

        /// <summary>
        /// Replaces the designer placeholder texts with localized resources.
        /// </summary>
        private void InitializeResources() {
            this.Icon = ALVARIO.PasswordManager.Shared.Resources.Assets.ALVARIO;
            this.Text = global::ALVARIO.PasswordManager.Shared.Resources.Global.EntryFormTitle;

            this.labelTitle.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryTitle;
            this.labelNotes.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryNotes;
            this.labelUsername.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryUsername;
            this.labelPassword.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryPassword;
            this.labelRepeat.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryRepeat;
            this.checkBoxAutoTypeEnabled.Text = global::ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeEnabled;
            this.labelTargetWindow.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeTargetWindow;
            this.labelTargetWindowHelp.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeWindowHelp;
            this.comboBoxAutoTypeWindow.Placeholder = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeWindowPlaceholder;
            this.labelAutoTypeSequence.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeSequence;
            this.comboBoxAutoTypeSequence.Placeholder = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeSequencePlaceholder;
            this.checkBoxAutoTypeKeypress.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeKeypress;
            this.labelSimulatedKeypressHelp.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeKeypressHelp;
            this.labelTargetWindowLoading.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryTargetWindowLoading;
            this.labelRdpHostLoading.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryRdpHostLoading;
            this.comboBoxAutoTypeRdpHost.Placeholder = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeRdpHostPlaceholder;

            this.buttonGeneratePassword.Image = Assets.PasswordGenerate;
            this.buttonShowPassword.Image = Assets.Eye;

            // The indexes follow the order the designer adds the pages to tabMain: General,
            // Auto-Type, Sharing.
            this.tabMain.Controls[0].Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryTabGeneral;
            this.tabMain.Controls[1].Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryTabAutoType;
            this.tabMain.Controls[2].Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryTabSharing;

            this.tabAutoType.Controls[0].Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeTabWindow;
            this.tabAutoType.Controls[1].Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeTabRdp;
            this.radioButtonAutoTypeWindow.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeTabWindow;
            this.radioButtonAutoTypeRDP.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeTabRdp;
            this.labelRdpHost.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeRdpHost;
            this.checkBoxRdpPasswordOnly.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeRdpPasswordOnly;
            this.labelRdpPasswordOnlyHelp.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeRdpPasswordOnlyHelp;
            this.checkBoxRdpWindowsCredentials.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntryAutoTypeRdpWindowsCredentials;

            this.labelSharingTitle.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.EntrySharingTitle;
            this.buttonUserAdd.Text = ALVARIO.PasswordManager.Shared.Resources.Buttons.SharingAdd;
            this.buttonUserRemove.Text = ALVARIO.PasswordManager.Shared.Resources.Buttons.SharingRemove;

            this.checkBoxAllowClipboard.Text = Resources.Labels.AllowClipboard;

            // An empty Uid marks a new entry, which selects the create wording for both the
            // heading and the save button.
            this.labelFormTitle.Text = (this.entryModel.Uid == Guid.Empty ? Resources.Labels.EntryCreateTitle : Resources.Labels.EntryEditTitle);
            this.buttonSave.Text = (this.entryModel.Uid == Guid.Empty ? Resources.Buttons.Create : Resources.Buttons.Save);
            this.buttonCancel.Text = global::ALVARIO.PasswordManager.Shared.Resources.Buttons.Cancel;
        }

        /// <summary>
        /// Revealing the password empties and disables the repeat box. Masking it again copies the
        /// visible password into the repeat box so the two match.
        /// </summary>
        private void ButtonShowPassword_Click(object sender, EventArgs e) {
            if (this.textBoxPassword.UseSystemPasswordChar) {
                this.textBoxPassword.UseSystemPasswordChar = false;

                this.textBoxRepeat.Text = string.Empty;
                this.textBoxRepeat.Enabled = false;
            }
            else {
                this.textBoxPassword.UseSystemPasswordChar = true;

                this.textBoxRepeat.Text = this.textBoxPassword.Text;
                this.textBoxRepeat.Enabled = true;
            }
        }

        /// <summary>
        /// A non-blank password is replaced only after the user answers Yes. Answering No leaves
        /// the text non-empty, so the generation step below is skipped.
        /// </summary>
        private void ButtonGeneratePassword_Click(object sender, EventArgs e) {
            if (!string.IsNullOrWhiteSpace(this.textBoxPassword.Text)) {
                if (MessageBox.Show(Labels.GeneratePasswordExists, Labels.GeneratePassword, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) {
                    this.textBoxPassword.Text = string.Empty;
                }
            }

            if (string.IsNullOrEmpty(this.textBoxPassword.Text)) {
                // Requests a 16-character password from the shared generator.
                string generatedPassword = Utils.PasswordGenerator.GenerateStrongPassword(16);
                this.textBoxPassword.Text = generatedPassword;

                // While the password is revealed, the repeat box stays empty and disabled, so it
                // is filled only in masked mode.
                if (this.textBoxPassword.UseSystemPasswordChar) {
                    this.textBoxRepeat.Text = generatedPassword;
                }
            }
        }

        /// <summary>
        /// The enum's numeric value becomes the progress value, so it has to stay within the bar's
        /// range, whose Maximum the designer sets to 4. Each level gets its own brush colour and
        /// label text.
        /// </summary>
        private void TextBoxPassword_TextChanged(object sender, EventArgs e) {
            PasswordStrength passwordStrength = Utils.PasswordGenerator.CheckPasswordStrength(this.textBoxPassword.Text);
            this.progressBarPasswordStrength.Value = (int)passwordStrength;
            switch (passwordStrength) {
                case PasswordStrength.VeryWeak:
                    this.progressBarPasswordStrength.ProgressBarBrush = Brushes.Red;
                    this.labelPasswordStrength.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.PasswordStrengthVeryWeak;
                    break;
                case PasswordStrength.Weak:
                    this.progressBarPasswordStrength.ProgressBarBrush = Brushes.Orange;
                    this.labelPasswordStrength.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.PasswordStrengthWeak;
                    break;
                case PasswordStrength.Moderate:
                    this.progressBarPasswordStrength.ProgressBarBrush = Brushes.Yellow;
                    this.labelPasswordStrength.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.PasswordStrengthModerate;
                    break;
                case PasswordStrength.Strong:
                    this.progressBarPasswordStrength.ProgressBarBrush = Brushes.LightGreen;
                    this.labelPasswordStrength.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.PasswordStrengthStrong;
                    break;
                case PasswordStrength.VeryStrong:
                    this.progressBarPasswordStrength.ProgressBarBrush = Brushes.Green;
                    this.labelPasswordStrength.Text = ALVARIO.PasswordManager.Shared.Resources.Labels.PasswordStrengthVeryStrong;
                    break;
            }
        }

        /// <summary>
        /// Clears before adding, so calling it again would not duplicate the preset sequences.
        /// </summary>
        private void BuildSequences() {
            this.comboBoxAutoTypeSequence.Items.Clear();
            this.comboBoxAutoTypeSequence.Items.AddRange(SequenceCommands.DEFAULT_COMBOBOX_SEQUENCES.ToArray());
        }

        /// <summary>
        /// Opens the builder modally with the current sequence. Its result comes back through
        /// OnEntrySequenceBuilderSaved.
        /// </summary>
        private void LinkSequenceBuilder_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            this.sequenceBuilderForm = new EntrySequenceBuilderForm(this.comboBoxAutoTypeSequence.Text, OnEntrySequenceBuilderSaved);
            this.sequenceBuilderForm.ShowDialog();
        }

        /// <summary>
        /// Closes the builder dialog first, then copies the chosen sequence into the combo box.
        /// </summary>
        private void OnEntrySequenceBuilderSaved(object sender, EntrySequenceBuilderFormEventArgs e) {
            this.sequenceBuilderForm.Close();
            this.comboBoxAutoTypeSequence.Text = e.Sequence;
        }

        /// <summary>
        /// Re-validates only while an error is showing. This way the error icon clears as soon as
        /// the user types, but no error appears before the first save attempt.
        /// </summary>
        private void TextBoxTitle_TextChanged(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(this.errorProviderTitle.GetError(this.labelTitle))) {
                this.TextBoxTitle_Validated(sender, e);
            }
        }
        /// <summary>
        /// The error icon is attached to labelTitle, so clearing it also has to target labelTitle.
        /// Calls come from the title TextChanged handler and from ValidateForm.
        /// </summary>
        private void TextBoxTitle_Validated(object sender, EventArgs e) {
            if (!this.IsValidTitle()) {
                this.errorProviderTitle.SetError(this.labelTitle, Errors.EntryTitleRequired);

                // Goto tab, allow to see the error
                this.tabMain.SelectedIndex = 0;
                this.textBoxTitle.Focus();
            }
            else {
                this.errorProviderTitle.SetError(this.labelTitle, string.Empty);
            }
        }
        /// <summary>
        /// Only an empty title fails; a title of spaces counts as valid.
        /// </summary>
        private bool IsValidTitle() {
            return !string.IsNullOrEmpty(this.textBoxTitle.Text);
        }
        /// <summary>
        /// Shows or clears the error icon. IsFormValid below performs the same check without
        /// touching the UI, and save calls both.
        /// </summary>
        private void ValidateForm() {
            this.TextBoxTitle_Validated(null, EventArgs.Empty);
        }
        private bool IsFormValid() {
            return this.IsValidTitle();
        }

        /// <summary>
        /// Strips '|' from the typed name before adding it. Add and Enter in the combo both end up
        /// here.
        /// </summary>
        private void ButtonUserAdd_Click(object sender, EventArgs e) {
            if (this.comboBoxUsers.Text.Contains("|")) {
                this.comboBoxUsers.Text = this.comboBoxUsers.Text.Replace("|", string.Empty);
            }

            string username = this.comboBoxUsers.Text;

            if (!string.IsNullOrWhiteSpace(username)) {
                this.sharingUsers.Add(username);

                ListViewItem userItem = new ListViewItem(username);

                if (this.availableUsers.TryGetValue(username, out bool isAvailable)) {
                    userItem.ForeColor = isAvailable ? Consts.COLOR_USER_ENABLED : Consts.COLOR_USER_DISABLED;
                }
                else {
                    // Names not in availableUsers that start or end with '*' are treated as user
                    // groups. For example, "*" or a domain name followed by "\*" gets the
                    // group-of-users colour, while an unknown "bob" gets the disabled colour.
                    userItem.ForeColor = username.StartsWith("*") || username.EndsWith("*") ? Consts.COLOR_GROUP_OF_USERS : Consts.COLOR_USER_DISABLED;
                }

                this.listViewSharing.Items.Add(userItem);

                this.comboBoxUsers.Text = string.Empty;

                // Rebuilds the suggestions so the name just added is dropped from them.
                this.PopulateComboBoxUsers();
            }

            this.comboBoxUsers.Focus();
        }

        private void ButtonUserRemove_Click(object sender, EventArgs e) {
            // Inherited rows cannot remain selected (see ListViewSharing_SelectedIndexChanged), so
            // only the entry's own names are removed here. List.Remove deletes the first matching
            // name from sharingUsers.
            if (this.listViewSharing.SelectedItems.Count > 0) {
                foreach (ListViewItem item in this.listViewSharing.SelectedItems) {
                    this.sharingUsers.Remove(item.Text);
                    this.listViewSharing.Items.Remove(item);
                }

                this.PopulateComboBoxUsers();
            }

            this.comboBoxUsers.Focus();
        }

        /// <summary>
        /// Inherited names are drawn as rows but never go into sharingUsers, so save never writes
        /// them into the entry.
        /// </summary>
        private void PopulateListViewUsers() {
            this.listViewSharing.HeaderStyle = ColumnHeaderStyle.None;
            this.listViewSharing.Columns.Add("User", 280);
            this.listViewSharing.Items.Clear();

            foreach (string inheritedUser in this.groupModel.Shared) {
                ListViewItem userItem = new ListViewItem(inheritedUser);
                userItem.ForeColor = Consts.COLOR_GROUP_INHERITED;
                this.listViewSharing.Items.Add(userItem);
            }

            foreach (string username in this.sharingUsers) {
                ListViewItem userItem = new ListViewItem(username);

                if (this.availableUsers.TryGetValue(username, out bool isAvailable)) {
                    userItem.ForeColor = isAvailable ? Consts.COLOR_USER_ENABLED : Consts.COLOR_USER_DISABLED;
                }
                else {
                    userItem.ForeColor = username.StartsWith("*") || username.EndsWith("*") ? Consts.COLOR_GROUP_OF_USERS : Consts.COLOR_USER_DISABLED;
                }

                this.listViewSharing.Items.Add(userItem);
            }
        }

        /// <summary>
        /// Suggests the "*" wildcard, a "&lt;current user domain&gt;\*" wildcard unless the server
        /// setting ignores domains, and each available user. A suggestion is left out when it is
        /// already shared, compared case-insensitively, so a shared "Bob" hides "bob".
        /// </summary>
        private void PopulateComboBoxUsers() {
            this.comboBoxUsers.Items.Clear();

            string wildcardItem = "*";
            if (!this.sharingUsers.Where(x => x.ToLowerInvariant() == wildcardItem.ToLowerInvariant()).Any()) {
                DropDownItem wildcardDropDownItem = new DropDownItem(wildcardItem, wildcardItem, Assets.GroupOfUsers, Consts.COLOR_GROUP_OF_USERS);
                this.comboBoxUsers.Items.Add(wildcardDropDownItem);
            }

            // A new ServerSetting is read on every rebuild, so the domain option follows the
            // current setting each time.
            ServerSetting serverSetting = new ServerSetting();
            if (!serverSetting.GetServerIgnoreDomain()) {
                string domainItem = Environment.UserDomainName + "\\" + wildcardItem;
                if (!this.sharingUsers.Where(x => x.ToLowerInvariant() == domainItem.ToLowerInvariant()).Any()) {
                    DropDownItem domainDropDownItem = new DropDownItem(domainItem, domainItem, Assets.GroupOfUsers, Consts.COLOR_GROUP_OF_USERS);
                    this.comboBoxUsers.Items.Add(domainDropDownItem);
                }
            }

            foreach (KeyValuePair<string, bool> user in this.availableUsers) {
                if (!this.sharingUsers.Where(x => x.ToLowerInvariant() == user.Key.ToLowerInvariant()).Any()) {
                    Color userColor = user.Value ? Consts.COLOR_USER_ENABLED : Consts.COLOR_USER_DISABLED;
                    DropDownItem userDropDownItem = new DropDownItem(user.Key, user.Key, Assets.User, userColor);
                    this.comboBoxUsers.Items.Add(userDropDownItem);
                }
            }
        }

        /// <summary>
        /// Unsubscribes while clearing the selection of inherited rows, so that setting Selected =
        /// false does not re-enter this handler, then resubscribes. Remove is enabled only if a
        /// non-inherited row is still selected.
        /// </summary>
        private void ListViewSharing_SelectedIndexChanged(object sender, EventArgs e) {
            this.listViewSharing.SelectedIndexChanged -= this.ListViewSharing_SelectedIndexChanged;

            foreach (ListViewItem item in this.listViewSharing.SelectedItems) {
                if (item.ForeColor == Consts.COLOR_GROUP_INHERITED) {
                    item.Selected = false;
                }
            }

            this.buttonUserRemove.Enabled = this.listViewSharing.SelectedItems.Count > 0;

            this.listViewSharing.SelectedIndexChanged += this.ListViewSharing_SelectedIndexChanged;
        }

        /// <summary>
        /// Icons are picked by comparing ForeColor with the Consts colours, so those colours must
        /// stay distinct. If two were equal, the first matching branch would win and the selection
        /// and drawing rules would mix.
        /// </summary>
        private void ListViewSharing_DrawItem(object sender, DrawListViewItemEventArgs e) {
            if (e.Item != null) {
                Bitmap bitmap = null;
                if (e.Item.ForeColor == Consts.COLOR_USER_ENABLED) {
                    bitmap = Assets.User;
                }
                else if (e.Item.ForeColor == Consts.COLOR_USER_DISABLED) {
                    bitmap = Assets.User;
                }
                else if (e.Item.ForeColor == Consts.COLOR_GROUP_INHERITED) {
                    bitmap = Assets.Group;
                }
                else if (e.Item.ForeColor == Consts.COLOR_GROUP_OF_USERS) {
                    bitmap = Assets.GroupOfUsers;
                }

                // The highlight covers only the text, plus 22 px when an icon is present. For 50
                // px of text with an icon the width is 72, and the rectangle is 72 - 1 + 2 = 73 px
                // wide and two pixels taller than the text. Inherited rows are never highlighted.
                if (e.Item.Selected && e.Item.ForeColor != Consts.COLOR_GROUP_INHERITED) {
                    Size size = TextRenderer.MeasureText(e.Graphics, e.Item.Text, e.Item.Font);

                    if (bitmap != null) {
                        size.Width += 22;
                    }

                    int margin = 1;
                    Rectangle rect = new Rectangle(e.Bounds.X + 1, e.Bounds.Y, size.Width - 1 + margin * 2, size.Height + margin * 2);
                    e.Graphics.FillRectangle(new SolidBrush(Consts.COLOR_SELECTION), rect);
                }

                if (bitmap != null) {
                    e.Graphics.DrawImage(bitmap, e.Bounds.X + 4, e.Bounds.Y - 1, 16, 16);
                    e.Graphics.DrawString(e.Item.Text, e.Item.Font, new SolidBrush(e.Item.ForeColor), new Rectangle(e.Bounds.X + 16 + 6, e.Bounds.Y + 1, e.Bounds.Width, e.Bounds.Height));
                }
                else {
                    e.Graphics.DrawString(e.Item.Text, e.Item.Font, new SolidBrush(e.Item.ForeColor), e.Bounds.Left, e.Bounds.Top);
                }
            }
            else {
                // With no item, the list view falls back to its default drawing.
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// Assigning Text raises this handler again, but that second pass finds no '|' and only
        /// updates the Add button.
        /// </summary>
        private void ComboBoxUsers_TextChanged(object sender, EventArgs e) {
            if (this.comboBoxUsers.Text.Contains("|")) {
                this.comboBoxUsers.Text = this.comboBoxUsers.Text.Replace("|", string.Empty);
            }
            this.buttonUserAdd.Enabled = !string.IsNullOrWhiteSpace(this.comboBoxUsers.Text);
        }

        /// <summary>
        /// The index check skips drawing for -1, which is passed when there is no item to paint,
        /// and for anything outside the item list.
        /// </summary>
        private void ComboBoxUsers_DrawItem(object sender, DrawItemEventArgs e) {
            e.DrawBackground();
            e.DrawFocusRectangle();

            ComboBox combo = (ComboBox)sender;

            if ((e.Index >= 0) && (e.Index < combo.Items.Count)) {
                DropDownItem item = (DropDownItem)combo.Items[e.Index];

                if (item.Image != null) {
                    e.Graphics.DrawImage(item.Image, e.Bounds.X + 2, e.Bounds.Y + 1, 12, 12);
                    e.Graphics.DrawString(item.Text, e.Font, new SolidBrush(item.Color), new Rectangle(e.Bounds.X + 12 + 2, e.Bounds.Y + 1, e.Bounds.Width, e.Bounds.Height));
                }
                else {
                    e.Graphics.DrawString(item.Text, e.Font, new SolidBrush(item.Color), e.Bounds.Left, e.Bounds.Top);
                }
            }
        }

        /// <summary>
        /// Enter in the user combo adds the typed name instead of saving the form. The combo does
        /// not use the TextBox_KeyDown handler.
        /// </summary>
        private void ComboBoxUsers_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Enter) {
                ButtonUserAdd_Click(sender, EventArgs.Empty);
                e.Handled = e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// If the title is invalid, nothing is written and the handler is not called.
        /// </summary>
        private void ButtonSave_Click(object sender, EventArgs e) {
            this.ValidateForm();

            if (this.IsFormValid()) {
                this.entryModel.Title = this.textBoxTitle.Text;
                this.entryModel.Notes = this.textBoxNotes.Text;
                this.entryModel.Username = this.textBoxUsername.Text;
                this.entryModel.Password = this.textBoxPassword.Text;

                this.entryModel.AutoTypeEnable = this.checkBoxAutoTypeEnabled.Checked;
                this.entryModel.AutoTypeSequence = this.comboBoxAutoTypeSequence.Text;
                this.entryModel.AutoTypeWindow = this.comboBoxAutoTypeWindow.Text;
                this.entryModel.AutoTypeKeypress = this.checkBoxAutoTypeKeypress.Checked;
                this.entryModel.AutoTypeRdpHost = this.comboBoxAutoTypeRdpHost.Text;
                this.entryModel.AutoTypeRdpPasswordOnly = this.checkBoxRdpPasswordOnly.Checked;
                this.entryModel.AutoTypeRdpWindowsCredentials = this.checkBoxRdpWindowsCredentials.Checked;

                this.entryModel.Shared = this.sharingUsers.OrderBy(x => x).ToList();

                this.entryModel.AllowClipboard = this.checkBoxAllowClipboard.Checked;

                // If neither radio is checked, the model keeps its previous AutoTypeType.
                if (this.radioButtonAutoTypeWindow.Checked) {
                    this.entryModel.AutoTypeType = AutoTypeTypes.Window;
                }
                else if (this.radioButtonAutoTypeRDP.Checked) {
                    this.entryModel.AutoTypeType = AutoTypeTypes.RDP;
                }

                // Asks for confirmation only on the server, for an entry in a local group that it
                // or its group shares, when neither auto-type nor clipboard is allowed. By this
                // point the model fields have already been written.
                if (this.groupModel.GroupType == GroupTypes.Local) {
                    if (this.passwordAppType == PasswordAppTypes.Server) {
                        if (this.groupModel.Shared.Count > 0 || this.entryModel.Shared.Count > 0) {
                            if (!this.entryModel.AutoTypeEnable && !this.entryModel.AllowClipboard) {
                                if (MessageBox.Show(Errors.EntryInvalidSettingDescription, Errors.EntryInvalidSettingTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes) {
                                    return;
                                }
                            }
                        }
                    }
                }

                // The handler receives the same model instance that was passed to the constructor.
                var eventArgs = new EntryFormEventArgs(this.entryModel);

                this.savedHandler?.Invoke(this, eventArgs);
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Disposes the auto-type helper as the form closes. Nulling the field makes a second
        /// closing pass harmless.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            this.autoTypeWindow?.Dispose();
            this.autoTypeWindow = null;

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Checking a radio switches the borderless sub-tab to the matching page. An unchecking
        /// event does nothing here.
        /// </summary>
        private void RadioButtonAutoTypeWindow_CheckedChanged(object sender, EventArgs e) {
            if (this.radioButtonAutoTypeWindow.Checked) {
                this.tabAutoType.SelectedTab = this.tabAutoTypeWindow;
                this.radioButtonAutoTypeRDP.Checked = false;
            }
        }

        private void RadioButtonAutoTypeRDP_CheckedChanged(object sender, EventArgs e) {
            if (this.radioButtonAutoTypeRDP.Checked) {
                this.tabAutoType.SelectedTab = this.tabAutoTypeRDP;
                this.radioButtonAutoTypeWindow.Checked = false;
            }
        }
    }
}
