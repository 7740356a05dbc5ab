using ALVARIO.PasswordManager.Shared;
using ALVARIO.PasswordManager.Shared.Enums;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.Tests.Forms;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using SharedResources = ALVARIO.PasswordManager.Shared.Resources;

namespace ALVARIO.Tests.PasswordManager
{
    /// <summary>
    /// The entry form of the shared screens under Xvfb, driven through its own controls.
    /// </summary>
    [Collection("password-manager")]
    public class EntryFormTests
    {
        public EntryFormTests()
        {
            TestHost.Ready();
        }

        static void Handler(object form, string name, params object[] args) =>
            form.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);

        [Fact]
        public void EntryFormRequiresTitleRatesAndGeneratesPasswords()
        {
            using (var ui = new UiThread())
            {
                EntryFormEventArgs saved = null;
                var form = ui.Show(() => new EntryForm(PasswordAppTypes.Client, new PasswordGroupModel { Name = "Mail" }, new PasswordEntryModel(), null, (sender, e) => saved = e));
                // A new entry starts with the first offered sequence.
                Assert.True(ui.WaitUntil(() => UiThread.Field<ComboBox>(form, "comboBoxAutoTypeSequence").Text == SequenceCommands.DEFAULT_COMBOBOX_SEQUENCES.First()));

                ui.Click(form, "buttonSave");
                Assert.Null(saved);
                Assert.Equal(SharedResources.Errors.EntryTitleRequired, ui.Invoke(() => UiThread.Field<ErrorProvider>(form, "errorProviderTitle").GetError(UiThread.Field<Label>(form, "labelTitle"))));

                ui.Invoke(() => UiThread.Field<TextBox>(form, "textBoxPassword").Text = "abc");
                Assert.Equal(SharedResources.Labels.PasswordStrengthVeryWeak, ui.Invoke(() => UiThread.Field<Label>(form, "labelPasswordStrength").Text));

                // The generator asks before it replaces a typed password.
                ui.Answer = "Yes";
                ui.Click(form, "buttonGeneratePassword");
                Assert.StartsWith(SharedResources.Labels.GeneratePassword + ":", ui.NextDialog());
                var generated = ui.Invoke(() => UiThread.Field<TextBox>(form, "textBoxPassword").Text);
                Assert.Equal(16, generated.Length);
                Assert.Equal(generated, ui.Invoke(() => UiThread.Field<TextBox>(form, "textBoxRepeat").Text));
                Assert.Equal(SharedResources.Labels.PasswordStrengthVeryStrong, ui.Invoke(() => UiThread.Field<Label>(form, "labelPasswordStrength").Text));

                ui.Invoke(() => UiThread.Field<TextBox>(form, "textBoxTitle").Text = "Webmail");
                ui.Click(form, "buttonSave");
                Assert.NotNull(saved);
                Assert.Equal("Webmail", saved.Entry.Title);
                Assert.Equal(generated, saved.Entry.Password);
            }
        }

        [Fact]
        public void SequenceBuilderInsertsTheClickedCommandAtTheCaret()
        {
            using (var ui = new UiThread())
            {
                string sequence = null;
                var form = ui.Show(() => new EntrySequenceBuilderForm("{USERNAME}{PASSWORD}", (sender, e) => sequence = e.Sequence));
                var text = UiThread.Field<TextBox>(form, "textBoxAutoTypeSequence");
                Assert.True(ui.WaitUntil(() => text.Text == "{USERNAME}{PASSWORD}"));

                // The caret after {USERNAME} when the user clicks into the command list.
                ui.Invoke(() =>
                {
                    text.Select("{USERNAME}".Length, 0);
                    Handler(form, "TextBoxAutoTypeSequence_LostFocus", text, EventArgs.Empty);
                    Handler(form, "Command_LinkClicked", null, new LinkClickedEventArgs("{TAB}"));
                });
                Assert.Equal("{USERNAME}{TAB}{PASSWORD}", ui.Invoke(() => text.Text));

                ui.Invoke(() => text.Text += "\r\n{ENTER}");
                ui.Click(form, "buttonSave");
                Assert.Equal("{USERNAME}{TAB}{PASSWORD}{ENTER}", sequence);
            }
        }
    }
}
