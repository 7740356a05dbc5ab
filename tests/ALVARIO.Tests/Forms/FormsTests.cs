using ALVARIO.Forms;
using ALVARIO.Forms.Enums;
using ALVARIO.Forms.Models;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Version;
using Microsoft.CSharp;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ALVARIO.Tests.Forms
{
    /// <summary>
    /// The shared screens of ALVARIO.Forms under Xvfb, shown non-modally and driven through their own buttons. Mono's
    /// WinForms takes one UI thread at a time, so these share the collection of the device windows.
    /// </summary>
    [Collection("Registry")]
    public class FormsTests
    {
        [Fact]
        public void MessageBoxShowsOnlyTheGivenButtonsAndReturnsThePressedOne()
        {
            using (var ui = new UiThread())
            {
                var box = ui.Show(() => new ALVARIOMessageBox(new ALVARIOMessageBoxContent
                {
                    Icon = ALVARIO.Forms.Resources.Assets.ALVARIO,
                    Caption = "Restore",
                    Description = "Overwrite the entry?",
                    Checkbox = "For all",
                    MiddleButton = "Overwrite",
                    RightButton = "Skip"
                }));
                Assert.True(ui.WaitUntil(() => UiThread.Field<Button>(box, "buttonMiddle").Text == "Overwrite"), "content not applied");
                Assert.False(ui.Invoke(() => UiThread.Field<Button>(box, "buttonLeft").Visible));
                Assert.Equal("Restore", ui.Invoke(() => box.Text));

                ui.Invoke(() => UiThread.Field<CheckBox>(box, "checkBox1").Checked = true);
                ui.Click(box, "buttonRight");

                Assert.True(ui.WaitUntil(() => box.IsDisposed || !box.Visible));
                Assert.Equal(ALVARIOMessageBoxResults.RightButton, box.MessageBoxResult);
                Assert.True(box.MessageCheckboxChecked);
            }
        }

        [Fact]
        public void MessageBoxKeepsItsCheckboxBelowADescriptionOfSeveralLines()
        {
            using (var ui = new UiThread())
            {
                var box = ui.Show(() => new ALVARIOMessageBox(new ALVARIOMessageBoxContent
                {
                    Icon = ALVARIO.Forms.Resources.Assets.ALVARIO,
                    Caption = "Restore",
                    Title = "Restore",
                    Description = string.Join(" ", Enumerable.Repeat("The credential of this name is stored already and would be overwritten.", 6)),
                    Checkbox = "For all",
                    RightButton = "Skip"
                }));
                Assert.True(ui.WaitUntil(() => UiThread.Field<Button>(box, "buttonRight").Text == "Skip"), "content not applied");
                var description = ui.Invoke(() => UiThread.Field<Control>(box, "linkLabelDescription").Bounds);
                Assert.True(description.Height > 40, "the description did not wrap");
                Assert.True(ui.Invoke(() => UiThread.Field<CheckBox>(box, "checkBox1").Top) >= description.Bottom, "the checkbox lies over the description");
                ui.Invoke(() => box.Dispose());
            }
        }

        [Fact]
        public void TimedMessageBoxCountsDownAndClosesWhenItsCallbackSaysSo()
        {
            using (var ui = new UiThread())
            {
                var close = false;
                var box = ui.Show(() => new ALVARIOMessageBoxTimed("Update in {0}", "Restarting in {0}", "OK ({0})", 60, () => close));
                Assert.True(ui.WaitUntil(() => box.Text == "Update in 1:00" || box.Text == "Update in 0:59"), "countdown not shown");
                Assert.True(ui.Invoke(() => box.Visible));

                close = true;
                Assert.True(ui.WaitUntil(() => box.IsDisposed || !box.Visible), "callback did not close the box");
            }
        }

        [Fact]
        public void ExportImportFormHandsFileAndPasswordToItsMethods()
        {
            var dir = Path.Combine(Path.GetTempPath(), "alvario-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var calls = new List<string>();
                var file = Path.Combine(dir, "backup.dat");
                ExportImportFormConfigModel Config(ExportFormTabs tab) => new ExportImportFormConfigModel
                {
                    Icon = ALVARIO.Forms.Resources.Assets.ALVARIO,
                    FormCaption = "Backup",
                    FormTitle = "Backup",
                    SelectedTab = tab,
                    TabExport = "Export",
                    TabImport = "Import",
                    TabExportTitle = "Export",
                    TabImportTitle = "Import",
                    ButtonExport = "Export",
                    ButtonImport = "Import",
                    FileFilter = "Backup (*.dat)|*.dat",
                    FileExtension = "dat",
                    ExportMethod = (f, p) => { calls.Add("export " + f + " " + p); File.WriteAllText(f, "x"); return null; },
                    ImportMethod = (f, p) => { calls.Add("import " + f + " " + p); return p == "s3cret!Pw" ? null : "Wrong password."; }
                };

                using (var ui = new UiThread())
                {
                    var export = ui.Show(() => new ALVARIOExportImportForm(Config(ExportFormTabs.ExportTab)));
                    ui.Invoke(() =>
                    {
                        UiThread.Field<TextBox>(export, "textBoxFileExport").Text = file;
                        UiThread.Field<TextBox>(export, "textBoxPasswordExport").Text = "s3cret!Pw";
                        UiThread.Field<TextBox>(export, "textBoxRepeatExport").Text = "other";
                    });
                    // A repeated password that differs stops the export.
                    ui.Click(export, "buttonExport");
                    Assert.Empty(calls);

                    ui.Invoke(() => UiThread.Field<TextBox>(export, "textBoxRepeatExport").Text = "s3cret!Pw");
                    ui.Click(export, "buttonExport");
                    Assert.Equal(new[] { "export " + file + " s3cret!Pw" }, calls);
                    Assert.True(ui.WaitUntil(() => export.IsDisposed || !export.Visible));

                    var import = ui.Show(() => new ALVARIOExportImportForm(Config(ExportFormTabs.ImportTab)));
                    ui.Invoke(() =>
                    {
                        UiThread.Field<TextBox>(import, "textBoxFileImport").Text = file;
                        UiThread.Field<TextBox>(import, "textBoxPasswordImport").Text = "wrong";
                    });
                    // The method's error is shown and the form stays open for another try.
                    ui.Click(import, "buttonImport");
                    Assert.Equal("Error: Wrong password.", ui.NextDialog());
                    Assert.False(ui.Invoke(() => import.IsDisposed));

                    ui.Invoke(() => UiThread.Field<TextBox>(import, "textBoxPasswordImport").Text = "s3cret!Pw");
                    ui.Click(import, "buttonImport");
                    Assert.Equal(new[] { "export " + file + " s3cret!Pw", "import " + file + " wrong", "import " + file + " s3cret!Pw" }, calls);
                    Assert.True(ui.WaitUntil(() => import.IsDisposed || !import.Visible));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CardNumberConversionFormSavesItsXmlAndResetDeletesIt()
        {
            // The form keeps its file beside the program (the assembly folder).
            var file = "alvario-mediaid-" + Guid.NewGuid().ToString("N") + ".xml";
            try
            {
                using (var ui = new UiThread())
                {
                    var saved = 0;
                    var form = ui.Show(() => new MediaIdConvertorForm(ALVARIO.Forms.Resources.Assets.ALVARIO, "Card number", file, (s, e) => saved++));
                    ui.Invoke(() =>
                    {
                        UiThread.Field<CheckBox>(form, "checkBoxReverseBits").Checked = true;
                        UiThread.Field<ComboBox>(form, "comboBoxFormat").SelectedIndex = (int)MediaIdOutputFormats.DEC;
                        UiThread.Field<TextBox>(form, "textBoxPrefix").Text = "ID-";
                    });
                    ui.Click(form, "buttonSave");
                    Assert.Equal(1, saved);
                    var model = BaseXmlSerializable<MediaIdConvertorModel>.LoadFromXml(file);
                    Assert.True(model.ReverseBits);
                    Assert.Equal(MediaIdOutputFormats.DEC, model.Format);
                    Assert.Equal("ID-", model.Prefix);

                    // A new form starts from the saved file; Reset (answered Yes) deletes it and shows the defaults.
                    form = ui.Show(() => new MediaIdConvertorForm(ALVARIO.Forms.Resources.Assets.ALVARIO, "Card number", file));
                    Assert.Equal("ID-", ui.Invoke(() => UiThread.Field<TextBox>(form, "textBoxPrefix").Text));
                    ui.Answer = "Yes";
                    ui.Click(form, "buttonReset");
                    Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(MediaIdConvertorForm).Assembly.Location), file)));
                    Assert.False(ui.Invoke(() => UiThread.Field<CheckBox>(form, "checkBoxReverseBits").Checked));
                    Assert.Equal(1, saved);
                }
            }
            finally
            {
                BaseXmlSerializable<MediaIdConvertorModel>.DeleteXml(file);
            }
        }

        /// <summary>
        /// The status bar names its licence module after the program that hosts it (the entry assembly), so it runs
        /// in a small program of its own, here a keyboard-like window that holds only the status bar. The button is set on
        /// the UI thread, once the window is there.
        /// </summary>
        [Fact]
        public void StatusBarShowsTheLicenceAsOff()
        {
            const string host = @"
using System; using System.Reflection; using System.Windows.Forms;
static class Program {
    [STAThread] static void Main() {
        var alvario = Assembly.Load(""ALVARIO"");
        var form = new Form();
        var bar = (Control)Activator.CreateInstance(alvario.GetType(""ALVARIO.Forms.ALVARIOStatusBar""), true);
        form.Controls.Add(bar);
        var licence = (ToolStripItem)bar.GetType().GetField(""toolStripButtonLicense"", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bar);
        var detect = (string)alvario.GetType(""ALVARIO.Forms.Resources.StatusBar"").GetProperty(""LicenseDetect"", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        // While the window is built, before it is shown, nothing of the UI thread sets the button.
        System.Threading.Thread.Sleep(500);
        Console.WriteLine(""set before the window was shown: "" + (licence.Text != detect));
        var start = DateTime.Now;
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) => {
            if (licence.Text != detect || (DateTime.Now - start).TotalSeconds > 20) {
                timer.Stop();
                Console.WriteLine(licence.Text + ""|"" + licence.ToolTipText);
                form.Close();
            }
        };
        form.Shown += (s, e) => timer.Start();
        Application.Run(form);
    }
}";
            // The library with its stand-ins for Windows calls (dllmap in ALVARIO.dll.config, native lib*.so).
            var files = new[] { "*.dll", "*.dll.config", "*.so" }.SelectMany(x => Directory.GetFiles(ProgramRunner.BinDirectory, x));
            var dir = ProgramRunner.CopyToTempFolder(files.Select(Path.GetFileName).ToArray());
            try
            {
                var exe = Path.Combine(dir, "ALVARIO.Keyboard.exe");
                var options = new CompilerParameters(new[] { "System.dll", "System.Drawing.dll", "System.Windows.Forms.dll" }, exe) { GenerateExecutable = true };
                var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options, host);
                Assert.False(compiled.Errors.HasErrors, string.Join("\n", compiled.Errors.Cast<CompilerError>()));

                // The program prints the licence button's text and tooltip (Mono may add its own messages).
                var output = ProgramRunner.Run(exe, dir).Split('\n').Select(x => x.Trim());
                Assert.Contains(string.Join("|", ALVARIO.Forms.Resources.StatusBar.LicenseOff, ALVARIO.Forms.Resources.StatusBar.LicenseOffTooltip), output);
                // Set from the licence check's pool thread, the button would lay the form out there while the UI thread shows it.
                Assert.Contains("set before the window was shown: False", output);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Without a licence file the check refuses with its box, on the thread that started it (the programs' UI thread:
        /// Mono's drawing is not safe from a second thread), and reports the refusal once the box is closed.
        /// </summary>
        [Fact]
        public void LicenceCheckShowsItsRefusalOnTheCallersThreadAndThenReportsIt()
        {
            using (var ui = new UiThread())
            {
                var reported = new System.Collections.Concurrent.BlockingCollection<bool>();
                ui.Invoke(() => LicenseCheck.Perform("Login", (sender, valid) => reported.Add(valid)));
                // The UI thread answers only the boxes of its own thread.
                var box = ui.NextDialog();
                Assert.StartsWith(ALVARIO.Forms.Resources.StatusBar.LicenseOff + ": ", box);
                Assert.Contains(ALVARIO.Forms.Resources.StatusBar.LicenseOffTooltip, box);
                Assert.True(reported.TryTake(out var valid, 10000) && !valid);
            }
        }

        [Fact]
        public void AboutFormShowsTheVersion()
        {
            using (var ui = new UiThread())
            {
                var about = ui.Show(() => new AboutForm());
                var text = ui.Invoke(() => UiThread.Field<Label>(about, "labelApplication").Text);
                Assert.StartsWith("ALVARIO v" + new VersionInfo().CurrentVersion + " (", text);
            }
        }
    }
}
