/*
 * Collects a file path and password on an export tab or an import tab, checks them, and hands them
 * to the export or import delegate carried by the config model, closing the form when the delegate
 * returns an empty result. Each input has its own ErrorProvider whose icon sits on the field's
 * label. The Validated handlers are called directly from the TextChanged handlers, the Validate*
 * form methods and the show-password toggle. TextChanged re-validates a field only while its error
 * is already showing, so errors appear on submit and clear as the user corrects them. Pressing
 * Return in any text box runs the same path as the tab's main button, and the field reset runs
 * only on the first activation.
 */
using ALVARIO.Forms.Enums;
using ALVARIO.Forms.Models;
using ALVARIO.Forms.Resources;
using System;
using System.Windows.Forms;

namespace ALVARIO.Forms
{
    /// <summary>
    /// Export/import form
    /// </summary>
    internal partial class ALVARIOExportImportForm : Form
    {
        /// <summary>
        /// Supplies captions, file filter, default extension, initial tab and the two delegates; it
        /// is read in the constructor and all the click handlers, so it must not be null.
        /// </summary>
        private ExportImportFormConfigModel config;
        /// <summary>
        /// Set after the first activation. OnActivated also runs whenever the form regains focus,
        /// for example after a file dialog or MessageBox closes, and without this flag every return
        /// to the form would wipe what the user typed.
        /// </summary>
        private bool activated;

        /// <summary>
        /// Export method delegate
        /// </summary>
        /// <param name="file">File</param>
        /// <param name="password">Password</param>
        public delegate string ExportDelegate(string file, string password);

        /// <summary>
        /// Import method delegate
        /// </summary>
        /// <param name="file">File</param>
        /// <param name="password">Password</param>
        public delegate string ImportDelegate(string file, string password);

        /// <summary>
        /// Export/import form
        /// </summary>
        /// <param name="config">Configuration</param>
        public ALVARIOExportImportForm(ExportImportFormConfigModel config)
        {
            // Stored before InitializeResources, which reads every caption and the icon from it.
            this.config = config;

            // InitializeComponent must run first because InitializeResources assigns text to
            // controls that it creates.
            InitializeComponent();
            InitializeResources();

            // KeyPreview lets the form see keys before the focused control, so Escape in
            // Form_KeyDown closes the form from any field.
            KeyPreview = true;
            KeyDown += Form_KeyDown;

            // The three export inputs share one Return handler that triggers export; their
            // TextChanged handlers keep the strength bar and any visible errors current.
            textBoxFileExport.KeyDown += TextBoxExport_KeyDown;
            textBoxFileExport.TextChanged += TextBoxFileExport_TextChanged;

            textBoxPasswordExport.KeyDown += TextBoxExport_KeyDown;
            textBoxPasswordExport.TextChanged += TextBoxPasswordExport_TextChanged;

            textBoxRepeatExport.KeyDown += TextBoxExport_KeyDown;
            textBoxRepeatExport.TextChanged += TextBoxRepeatExport_TextChanged;

            // The import inputs use their own Return handler, which triggers import instead of
            // export.
            textBoxFileImport.KeyDown += TextBoxImport_KeyDown;
            textBoxFileImport.TextChanged += TextBoxFileImport_TextChanged;

            textBoxPasswordImport.KeyDown += TextBoxImport_KeyDown;
            textBoxPasswordImport.TextChanged += TextBoxPasswordImport_TextChanged;
        }

        /// <summary>
        /// Activated
        /// </summary>
        /// <param name="e">Event</param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (!activated)
            {
                // Setting Text raises TextChanged only when the value actually changes, and no
                // errors are set yet at this point, so these assignments cause no validation
                // messages.
                textBoxFileExport.Text = string.Empty;
                textBoxPasswordExport.Text = string.Empty;
                textBoxRepeatExport.Text = string.Empty;
                textBoxFileImport.Text = string.Empty;
                textBoxPasswordImport.Text = string.Empty;

                // Called explicitly because clearing an already empty box raises no TextChanged;
                // this makes the strength bar and label show the result for an empty password
                // instead of the designer's default "Weak". The null sender is passed on to the
                // Validated handler, which ignores it.
                TextBoxPasswordExport_TextChanged(null, EventArgs.Empty);
                TextBoxPasswordImport_TextChanged(null, EventArgs.Empty);

                // Only ImportTab opens the import tab; any other value falls through to the export
                // tab.
                if (config.SelectedTab == ExportFormTabs.ImportTab)
                {
                    tabControl1.SelectedTab = tabImport;
                    textBoxFileImport.Focus();
                }
                else
                {
                    tabControl1.SelectedTab = tabExport;
                    textBoxFileExport.Focus();
                }

                activated = true;
            }
        }

        /// <summary>
        /// KeyDown event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Reached from any control because of KeyPreview set in the constructor.
                this.Close();
            }
        }

        /// <summary>
        /// TextBoxExport KeyDown event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxExport_KeyDown(object sender, KeyEventArgs e)
        {
            // Return key disable the default windows sound
            if (e.KeyCode == Keys.Return)
            {
                // Uses the same validation and export path as clicking the button, so a field left
                // invalid shows its error and nothing is exported.
                ButtonExport_Click(sender, EventArgs.Empty);

                // SuppressKeyPress also stops the Return character from reaching the text box.
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// TextBoxImport KeyDown event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxImport_KeyDown(object sender, KeyEventArgs e)
        {
            // Return key disable the default windows sound
            if (e.KeyCode == Keys.Return)
            {
                // Same contract as the export handler, but routes to ButtonImport_Click.
                ButtonImport_Click(sender, EventArgs.Empty);

                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Initialize resources
        /// </summary>
        private void InitializeResources()
        {
            // Tab-specific texts and the icon come from config, while the shared field labels and
            // button captions come from the resource classes, so one form serves different
            // callers.
            this.Icon = config.Icon;
            this.Text = config.FormCaption;

            labelFormTitle.Text = config.FormTitle;
            labelExportTitle.Text = config.TabExportTitle;
            labelImportTitle.Text = config.TabImportTitle;

            // Indexes rely on the designer adding tabExport first and tabImport second; reordering
            // the tabs would swap these captions.
            tabControl1.TabPages[0].Text = config.TabExport;
            tabControl1.TabPages[1].Text = config.TabImport;

            labelFileExport.Text = Labels.ToolsExportImportFile;
            labelPasswordExport.Text = Labels.ToolsExportImportPassword;
            labelRepeatExport.Text = Labels.ToolsExportImportRepeat;

            labelFileImport.Text = Labels.ToolsExportImportFile;
            labelPasswordImport.Text = Labels.ToolsExportImportPassword;

            buttonGeneratePassword.Image = Assets.PasswordGenerate;
            buttonShowPasswordExport.Image = Assets.Eye;
            buttonShowPasswordImport.Image = Assets.Eye;

            buttonFileExport.Text = Buttons.ToolsExportImportButtonSelectFile;
            buttonFileImport.Text = Buttons.ToolsExportImportButtonSelectFile;

            buttonExport.Text = config.ButtonExport;
            buttonImport.Text = config.ButtonImport;

            buttonCancelExport.Text = Buttons.Cancel;
            buttonCancelImport.Text = Buttons.Cancel;
        }

        #region Export

        /// <summary>
        /// Button "Select file" click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void ButtonFileExport_Click(object sender, EventArgs e)
        {
            // The dialog's overwrite prompt is turned off because ButtonExport_Click asks about an
            // existing file itself, which also covers paths typed by hand.
            saveFileDialog1.OverwritePrompt = false;
            saveFileDialog1.CheckFileExists = false;
            // Seeds the dialog with whatever path is already typed so the user can adjust it.
            saveFileDialog1.FileName = textBoxFileExport.Text;
            saveFileDialog1.Filter = config.FileFilter;
            saveFileDialog1.DefaultExt = config.FileExtension;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Assigning Text raises TextChanged, which re-validates the path if an error was
                // showing.
                textBoxFileExport.Text = saveFileDialog1.FileName;

                textBoxPasswordExport.Focus();
            }
        }

        /// <summary>
        /// Button "ShowPasswordExport" click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void ButtonShowPasswordExport_Click(object sender, EventArgs e)
        {
            // Revealing the password clears and disables the repeat box, because
            // ValidateRepeatExport_Match skips the comparison while the password is visible.
            if (textBoxPasswordExport.UseSystemPasswordChar)
            {
                textBoxPasswordExport.UseSystemPasswordChar = false;

                textBoxRepeatExport.Text = string.Empty;
                textBoxRepeatExport.Enabled = false;
            }
            else
            {
                // Hiding it again copies the password into the repeat box so the two already match
                // and the user does not have to retype.
                textBoxPasswordExport.UseSystemPasswordChar = true;

                textBoxRepeatExport.Text = textBoxPasswordExport.Text;
                textBoxRepeatExport.Enabled = true;
            }

            // In both branches the match check now passes, so this call clears any mismatch error
            // left from before the toggle.
            TextBoxRepeatExport_Validated(null, EventArgs.Empty);
        }

        /// <summary>
        /// Button "GeneratePasswordExport" click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void ButtonGeneratePasswordExport_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(textBoxPasswordExport.Text))
            {
                // Answering No keeps the current password, and the empty check below then skips
                // generation.
                var result = MessageBox.Show(Labels.GeneratePasswordExists, Labels.GeneratePassword, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (result == DialogResult.Yes)
                {
                    textBoxPasswordExport.Text = string.Empty;
                }
            }

            // Generation runs only when the box is empty, either from the start or after the user
            // agreed to replace the existing password.
            if (string.IsNullOrEmpty(textBoxPasswordExport.Text))
            {
                var pass = Utils.PasswordGenerator.GenerateStrongPassword(16);

                // Setting Text raises TextChanged, which updates the strength bar for the new
                // password.
                textBoxPasswordExport.Text = pass;

                // The repeat box is filled only while the password is masked; when it is visible
                // the repeat box is disabled and not compared.
                if (textBoxPasswordExport.UseSystemPasswordChar)
                {
                    textBoxRepeatExport.Text = pass;
                }
            }
        }

        /// <summary>
        /// TextBoxFileExport TextChanged event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxFileExport_TextChanged(object sender, EventArgs e)
        {
            // Re-validates only while an error is displayed, so a message never appears while the
            // user is still typing but disappears as soon as the input becomes valid.
            if (!string.IsNullOrEmpty(errorProviderFileExport.GetError(labelFileExport)))
            {
                TextBoxFileExport_Validated(sender, e);
            }
        }

        /// <summary>
        /// TextBoxFileExport Validated event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxFileExport_Validated(object sender, EventArgs e)
        {
            // Required is checked before validity, so an empty box reports the required message
            // rather than the invalid-path message; the first failure sets the error, moves focus
            // and stops.
            if (!ValidateFileExport_Required())
            {
                errorProviderFileExport.SetError(labelFileExport, Errors.FilePathRequired);
                textBoxFileExport.Focus();
                return;
            }

            if (!ValidateFileExport_Valid())
            {
                errorProviderFileExport.SetError(labelFileExport, Errors.FilePathInvalid);
                textBoxFileExport.Focus();
                return;
            }

            // An empty message removes the error icon, which also stops the TextChanged handler
            // from re-validating.
            errorProviderFileExport.SetError(labelFileExport, string.Empty);
        }

        /// <summary>
        /// PasswordExport TextChanged event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxPasswordExport_TextChanged(object sender, EventArgs e)
        {
            // The strength result is computed on every change, including the explicit call made on
            // first activation.
            var passwordStrength = Utils.PasswordGenerator.CheckPasswordStrength(textBoxPasswordExport.Text);

            // The enum's numeric value is used directly as the bar position; the designer sets the
            // bar's Maximum to 4.
            progressBarPasswordStrength.Value = (int)passwordStrength;

            // Each level picks a brush colour and a label text; a value matching no case leaves
            // the previous brush and text in place.
            switch (passwordStrength)
            {
                case Utils.Enums.PasswordStrength.VeryWeak:
                    progressBarPasswordStrength.ProgressBarBrush = System.Drawing.Brushes.Red;
                    labelPasswordStrength.Text = Labels.PasswordStrengthVeryWeak;
                    break;
                case Utils.Enums.PasswordStrength.Weak:
                    progressBarPasswordStrength.ProgressBarBrush = System.Drawing.Brushes.Orange;
                    labelPasswordStrength.Text = Labels.PasswordStrengthWeak;
                    break;
                case Utils.Enums.PasswordStrength.Moderate:
                    progressBarPasswordStrength.ProgressBarBrush = System.Drawing.Brushes.Yellow;
                    labelPasswordStrength.Text = Labels.PasswordStrengthModerate;
                    break;
                case Utils.Enums.PasswordStrength.Strong:
                    progressBarPasswordStrength.ProgressBarBrush = System.Drawing.Brushes.LightGreen;
                    labelPasswordStrength.Text = Labels.PasswordStrengthStrong;
                    break;
                case Utils.Enums.PasswordStrength.VeryStrong:
                    progressBarPasswordStrength.ProgressBarBrush = System.Drawing.Brushes.Green;
                    labelPasswordStrength.Text = Labels.PasswordStrengthVeryStrong;
                    break;
            }

            // Same lazy re-validation as the file box: only an already visible error is
            // re-checked.
            if (!string.IsNullOrEmpty(errorProviderPasswordExport.GetError(labelPasswordExport)))
            {
                TextBoxPasswordExport_Validated(sender, e);
            }
        }

        /// <summary>
        /// TextBoxPasswordExport Validated event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxPasswordExport_Validated(object sender, EventArgs e)
        {
            // Only emptiness is checked here; the strength level shown on the bar never blocks an
            // export.
            if (!ValidatePasswordExport_Required())
            {
                errorProviderPasswordExport.SetError(labelPasswordExport, Errors.PasswordRequired);
                textBoxPasswordExport.Focus();
                return;
            }

            errorProviderPasswordExport.SetError(labelPasswordExport, string.Empty);
        }

        /// <summary>
        /// RepeatExport TextChanged event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxRepeatExport_TextChanged(object sender, EventArgs e)
        {
            // Re-checks the match while a mismatch error is showing, so the error clears once the
            // repeat text equals the password.
            if (!string.IsNullOrEmpty(errorProviderRepeatExport.GetError(labelRepeatExport)))
            {
                TextBoxRepeatExport_Validated(sender, e);
            }
        }

        /// <summary>
        /// TextBoxRepeatExport Validated event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxRepeatExport_Validated(object sender, EventArgs e)
        {
            // Called from the show-password toggle and from ValidateFormExport as well as on text
            // changes.
            if (!ValidateRepeatExport_Match())
            {
                errorProviderRepeatExport.SetError(labelRepeatExport, Errors.RepeatPasswordDoesntMatch);
                textBoxRepeatExport.Focus();
                return;
            }

            errorProviderRepeatExport.SetError(labelRepeatExport, string.Empty);
        }

        /// <summary>
        /// Execute file export required field validation
        /// </summary>
        /// <returns>Valid flag</returns>
        private bool ValidateFileExport_Required()
        {
            return !string.IsNullOrEmpty(textBoxFileExport.Text);
        }

        /// <summary>
        /// Execute file export validation
        /// </summary>
        /// <returns>Valid flag</returns>
        private bool ValidateFileExport_Valid()
        {
            return IsValidFilePath(textBoxFileExport.Text);
        }

        /// <summary>
        /// Execute password export required field validation
        /// </summary>
        /// <returns>Valid flag</returns>
        private bool ValidatePasswordExport_Required()
        {
            return !string.IsNullOrEmpty(textBoxPasswordExport.Text);
        }

        /// <summary>
        /// Execute repeat export match field validation
        /// </summary>
        /// <returns>Valid flag</returns>
        private bool ValidateRepeatExport_Match()
        {
            // While the password is shown in clear, the repeat box is disabled and empty, so the
            // match always passes.
            if (!textBoxPasswordExport.UseSystemPasswordChar)
            {
                // No need to repeat.

                return true;
            }

            // String.Equals is an ordinal, case-sensitive comparison: "Abc" against "abc" fails.
            return textBoxPasswordExport.Text.Equals(textBoxRepeatExport.Text);
        }

        /// <summary>
        /// Execute form export validation
        /// </summary>
        private void ValidateFormExport()
        {
            // All three checks run so every failing field shows its icon. Each failure calls
            // Focus, so focus ends on the last failing field in this order: with an empty path and
            // a mismatched repeat, focus lands on the repeat box.
            TextBoxFileExport_Validated(null, EventArgs.Empty);
            TextBoxPasswordExport_Validated(null, EventArgs.Empty);
            TextBoxRepeatExport_Validated(null, EventArgs.Empty);
        }

        /// <summary>
        /// Check form is valid
        /// </summary>
        /// <returns>Valid flag</returns>
        private bool IsFormExportValid()
        {
            // Re-evaluates the predicates instead of reading the error providers, and
            // short-circuits at the first one that fails.
            return
                ValidateFileExport_Required() &&
                ValidateFileExport_Valid() &&
                ValidatePasswordExport_Required() &&
                ValidateRepeatExport_Match();
        }

        /// <summary>
        /// Button "Export" click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void ButtonExport_Click(object sender, EventArgs e)
        {
            ValidateFormExport();

            if (IsFormExportValid())
            {
                // This check replaces the dialog's overwrite prompt; answering anything but Yes
                // leaves the form open with its input intact.
                if (System.IO.File.Exists(textBoxFileExport.Text))
                {
                    var result = MessageBox.Show(Errors.FileAlreadyExistsOverride, config.TabExport, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (result != DialogResult.Yes)
                    {
                        return;
                    }
                }

                // Controls are disabled because the export delegate runs synchronously on the UI
                // thread and the form must not take new input meanwhile.
                tabControl1.Enabled = false;
                buttonExport.Enabled = false;
                buttonCancelExport.Enabled = false;

                Cursor.Current = Cursors.WaitCursor;

                // The delegate's return value is the whole result contract: null or empty means
                // success, and any other string is shown to the user as the error text.
                var error = config.ExportMethod(textBoxFileExport.Text, textBoxPasswordExport.Text);

                Cursor.Current = Cursors.Default;

                if (string.IsNullOrEmpty(error))
                {
                    // Closing on success also ends the dialog for the caller.
                    this.Close();
                }
                else
                {
                    MessageBox.Show(error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    // Re-enabled only on failure so the user can correct the path or password and
                    // retry.
                    tabControl1.Enabled = true;
                    buttonExport.Enabled = true;
                    buttonCancelExport.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Button "Cancel export" click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void ButtonCancelExport_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Import

        /// <summary>
        /// Button "Select file" click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void ButtonSelectFileImport_Click(object sender, EventArgs e)
        {
            // Existence is not enforced by the dialog; ButtonImport_Click checks it and shows its
            // own message, which also covers typed paths.
            openFileDialog1.CheckFileExists = false;
            openFileDialog1.FileName = textBoxFileImport.Text;
            openFileDialog1.Filter = config.FileFilter;
            openFileDialog1.DefaultExt = config.FileExtension;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Assigning Text raises TextChanged, which re-validates the path if an error was
                // showing.
                textBoxFileImport.Text = openFileDialog1.FileName;

                textBoxPasswordImport.Focus();
            }
        }

        /// <summary>
        /// Button "ShowPasswordImport" click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void ButtonShowPasswordImport_Click(object sender, EventArgs e)
        {
            // The import tab has no repeat field, so toggling only flips the masking.
            if (textBoxPasswordImport.UseSystemPasswordChar)
            {
                textBoxPasswordImport.UseSystemPasswordChar = false;

                return;
            }

            textBoxPasswordImport.UseSystemPasswordChar = true;
        }

        /// <summary>
        /// TextBoxFileImport TextChanged event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxFileImport_TextChanged(object sender, EventArgs e)
        {
            // Clears or updates the file error only while one is already showing.
            if (!string.IsNullOrEmpty(errorProviderFileImport.GetError(labelFileImport)))
            {
                TextBoxFileImport_Validated(sender, e);
            }
        }

        /// <summary>
        /// TextBoxFileImport Validated event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxFileImport_Validated(object sender, EventArgs e)
        {
            // Same order as the export path: the required message takes precedence over the
            // invalid-path message.
            if (!ValidateFileImport_Required())
            {
                errorProviderFileImport.SetError(labelFileImport, Errors.FilePathRequired);
                textBoxFileImport.Focus();
                return;
            }

            if (!ValidateFileImport_Valid())
            {
                errorProviderFileImport.SetError(labelFileImport, Errors.FilePathInvalid);
                textBoxFileImport.Focus();
                return;
            }

            errorProviderFileImport.SetError(labelFileImport, string.Empty);
        }

        /// <summary>
        /// PasswordImport TextChanged event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxPasswordImport_TextChanged(object sender, EventArgs e)
        {
            // Re-validates only while the password error is visible.
            if (!string.IsNullOrEmpty(errorProviderPasswordImport.GetError(labelPasswordImport)))
            {
                TextBoxPasswordImport_Validated(sender, e);
            }
        }

        /// <summary>
        /// TextBoxPasswordImport Validated event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TextBoxPasswordImport_Validated(object sender, EventArgs e)
        {
            // Only emptiness is required; the password is not checked for strength on import.
            if (!ValidatePasswordImport_Required())
            {
                errorProviderPasswordImport.SetError(labelPasswordImport, Errors.PasswordRequired);
                textBoxPasswordImport.Focus();
                return;
            }

            errorProviderPasswordImport.SetError(labelPasswordImport, string.Empty);
        }

        /// <summary>
        /// Execute file import required field validation
        /// </summary>
        /// <returns>Valid flag</returns>
        private bool ValidateFileImport_Required()
        {
            return !string.IsNullOrEmpty(textBoxFileImport.Text);
        }

        /// <summary>
        /// Execute file import validation
        /// </summary>
        /// <returns>Valid flag</returns>
        private bool ValidateFileImport_Valid()
        {
            return IsValidFilePath(textBoxFileImport.Text);
        }

        /// <summary>
        /// Execute password import required field validation
        /// </summary>
        /// <returns>Valid flag</returns>
        private bool ValidatePasswordImport_Required()
        {
            return !string.IsNullOrEmpty(textBoxPasswordImport.Text);
        }

        /// <summary>
        /// Execute form import validation
        /// </summary>
        private void ValidateFormImport()
        {
            // Both checks run so both icons can appear; with an empty path and an empty password,
            // focus ends on the password box.
            TextBoxFileImport_Validated(null, EventArgs.Empty);
            TextBoxPasswordImport_Validated(null, EventArgs.Empty);
        }

        /// <summary>
        /// Check form is valid
        /// </summary>
        /// <returns>Valid flag</returns>
        private bool IsFormImportValid()
        {
            // Short-circuits at the first failing predicate and does not read the error providers.
            return
                ValidateFileImport_Required() &&
                ValidateFileImport_Valid() &&
                ValidatePasswordImport_Required();
        }

        /// <summary>
        /// Button "Import" click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void ButtonImport_Click(object sender, EventArgs e)
        {
            ValidateFormImport();

            if (IsFormImportValid())
            {
                // A well-formed path that does not exist stops the import with a message; the form
                // stays open and the fields keep their values.
                if (!System.IO.File.Exists(textBoxFileImport.Text))
                {
                    MessageBox.Show(Errors.FileDoesNotExistsTitle, config.TabImport, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }

                // Disabled for the same reason as on export: the delegate blocks the UI thread
                // until it returns.
                tabControl1.Enabled = false;
                buttonImport.Enabled = false;
                buttonCancelImport.Enabled = false;

                Cursor.Current = Cursors.WaitCursor;

                // Same contract as export: an empty or null result closes the form, and any other
                // string is displayed as an error.
                var error = config.ImportMethod(textBoxFileImport.Text, textBoxPasswordImport.Text);

                Cursor.Current = Cursors.Default;

                if (string.IsNullOrEmpty(error))
                {
                    this.Close();
                }
                else
                {
                    MessageBox.Show(error, Errors.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    // Re-enabled after a failure so the user can retry with a different file or
                    // password.
                    tabControl1.Enabled = true;
                    buttonImport.Enabled = true;
                    buttonCancelImport.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Button "Cancel import" click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void ButtonCancelImport_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        /// <summary>
        /// Check path validation
        /// </summary>
        /// <param name="path">Path</param>
        /// <returns>True if is valid</returns>
        private static bool IsValidFilePath(string path)
        {
            // Whitespace-only input is rejected here, even though the required checks accept it,
            // so it ends up reported as an invalid path.
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            try
            {
                // GetFullPath resolves a relative path against the current directory; a malformed
                // path makes it throw, which the catch below turns into false.
                string fullPath = System.IO.Path.GetFullPath(path);

                // Rejects any path that names a directory or ends in a colon: "C:\data\" ends with
                // the separator and fails, while "backup.dat" resolves to a full file path and
                // passes.
                return
                    !(fullPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ||
                    fullPath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()) ||
                    fullPath.EndsWith(":"));
            }
            catch (Exception)
            {
                // Any exception from path resolution counts as an invalid path instead of reaching
                // the caller.
                return false;
            }
        }
    }
}
