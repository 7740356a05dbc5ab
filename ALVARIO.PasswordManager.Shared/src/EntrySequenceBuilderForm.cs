/*
 * Edits an auto-type sequence in a dialog: a text box holds the sequence, and a read-only rich
 * text box lists clickable command links by category. The text box is filled on first activation,
 * and its selection is saved whenever it loses focus. Clicking a command splices it over that
 * saved selection, or appends it if none is saved. Save, by button or Enter, strips line breaks,
 * caps the length and hands the text to the constructor's callback; ButtonSave_Click does not
 * close the form.
 */
using ALVARIO.Forms.Controls;
using ALVARIO.PasswordManager.Shared.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using GlobResources = ALVARIO.PasswordManager.Shared.Resources.Global;

namespace ALVARIO.PasswordManager.Shared {
  internal class EntrySequenceBuilderForm : Form {
    #region Events - Requests

    /// <summary>
    /// Callback from the constructor, invoked with the cleaned sequence on every save; nothing
    /// happens when it is null.
    /// </summary>
    private event EventHandler<EntrySequenceBuilderFormEventArgs> savedHandler;

    #endregion

    #region Fields & Properties

    private string sequence;
    private bool activated;
    /// <summary>
    /// Caret position and selection length saved on LostFocus; -1 in selectionStart marks them as
    /// already used by a command insert.
    /// </summary>
    private int selectionStart;
    private int selectionLength;

    #endregion
    #region Constructors

    public EntrySequenceBuilderForm(string sequence,
                                    EventHandler<EntrySequenceBuilderFormEventArgs> onSaved) {
      this.sequence = sequence;
      savedHandler = onSaved;
      InitializeComponent();
      InitializeResources();

      // Populate controls.
      textBoxAutoTypeSequence.Text = string.Empty;
      textBoxAutoTypeSequence.KeyDown += new KeyEventHandler(TextBox_KeyDown);
      textBoxAutoTypeSequence.LostFocus += new EventHandler(TextBoxAutoTypeSequence_LostFocus);
      richTextBoxCommands.MouseUp += new MouseEventHandler(RichTextBoxCommands_MouseEvent);
      richTextBoxCommands.MouseDown += new MouseEventHandler(RichTextBoxCommands_MouseEvent);
      PopulateCommands(richTextBoxCommands, SequenceCommands.COMMANDS);
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Fires on both mouse down and mouse up over the command list. Unless the saved selection was
    /// used up, it returns focus to the text box and restores that selection.
    /// </summary>
    private void RichTextBoxCommands_MouseEvent(object sender, MouseEventArgs e) {
      if(selectionStart != -1) {
        textBoxAutoTypeSequence.Focus();
        textBoxAutoTypeSequence.Select(selectionStart, selectionLength);
      }
    }

    private void TextBoxAutoTypeSequence_LostFocus(object sender, EventArgs e) {
      selectionStart = textBoxAutoTypeSequence.SelectionStart;
      selectionLength = textBoxAutoTypeSequence.SelectionLength;
    }

    protected override void OnActivated(EventArgs e) {
      base.OnActivated(e);

      // Runs only once, so reactivating the form keeps the user's edits; the caret starts at the
      // end of the loaded sequence.
      if(!activated) {
        textBoxAutoTypeSequence.Text = sequence;
        textBoxAutoTypeSequence.Focus();
        textBoxAutoTypeSequence.Select(sequence.Length, 0);
        activated = true;
      }
    }

    #endregion

    #region Methods

    private void InitializeResources() {
      Icon = Assets.ALVARIO;
      Text = Resources.Global.EntrySequenceBuilderFormTitle;
      labelAutoTypeSequence.Text = Labels.EntryAutoTypeSequence;
      buttonSave.Text = Buttons.Save;
      buttonCancel.Text = Buttons.Cancel;
    }

    private void PopulateCommands(RichTextBoxWithLinks richTextBox, Dictionary<string, IList<string>> commands) {
      richTextBox.Clear();
      richTextBox.DetectUrls = false;
      richTextBox.LinkClicked += new LinkClickedEventHandler(Command_LinkClicked);

      // Each category becomes a "Name:" line, then its commands as space-separated links, then a
      // blank line; category X with A and B gives "X:", "A B ", "".
      foreach(var category in commands) {
        richTextBox.AppendText(category.Key + ":" + Environment.NewLine);

        foreach(var command in category.Value) {
          richTextBox.InsertLink(command);
          richTextBox.AppendText(" ");
        }

        richTextBox.AppendText(Environment.NewLine + Environment.NewLine);
      }
    }

    #endregion

    #region Event Handlers

    private void Command_LinkClicked(object sender, LinkClickedEventArgs e) {
      // Get command.
      string command = e.LinkText;

      // Insert it into sequence.
      if(selectionStart != -1) {
        // Example: text "abc", selectionStart 1, selectionLength 1, command "{X}" gives "a{X}c".
        string leftPart = textBoxAutoTypeSequence.Text.Substring(0, selectionStart);
        string rightPart = textBoxAutoTypeSequence.Text.Substring(selectionStart + selectionLength);
        textBoxAutoTypeSequence.Text = leftPart + command + rightPart;
        textBoxAutoTypeSequence.Focus();

        // A replaced selection becomes a selection of the inserted command (start 1, length 3
        // above); with no selection the caret lands just after it.
        if(selectionLength > 0) {
          textBoxAutoTypeSequence.Select(selectionStart, command.Length);
        } else {
          textBoxAutoTypeSequence.Select(selectionStart + command.Length, 0);
        }

        // Marks the saved selection as used, so mouse events stop restoring it until the text box
        // loses focus again.
        selectionStart = -1;
      } else {
        textBoxAutoTypeSequence.Text += command;
      }

      // Constrain the length of the sequence.
      if(textBoxAutoTypeSequence.Text.Length > textBoxAutoTypeSequence.MaxLength) {
        textBoxAutoTypeSequence.Text = textBoxAutoTypeSequence.Text.Substring(0, textBoxAutoTypeSequence.MaxLength);
      }
    }

    private void TextBox_KeyDown(object sender, KeyEventArgs e) {
      // KeyCode ignores modifiers, so Enter saves with or without Shift, and suppressing the key
      // press stops the multiline box from adding a line break.
      if(e.KeyCode == Keys.Return) {
        // SHIFT + ENTER inserts new line in password entry which is not supported.
        ButtonSave_Click(sender, EventArgs.Empty);
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
    }

    private void ButtonSave_Click(object sender, EventArgs e) {
      // Constrain the length of the sequence.
      string sequence = textBoxAutoTypeSequence.Text;
      // Pasted text can still bring line breaks into the multiline box, so they are removed before
      // the length cap.
      sequence = sequence.Replace("\r", "").Replace("\n", "");

      if(sequence.Length > textBoxAutoTypeSequence.MaxLength) {
        sequence = sequence.Substring(0, textBoxAutoTypeSequence.MaxLength);
      }

      EntrySequenceBuilderFormEventArgs args =
        new EntrySequenceBuilderFormEventArgs(sequence);
      savedHandler?.Invoke(this, args);
    }

    /// <summary>
    /// Closes without invoking savedHandler, so edits are not passed on.
    /// </summary>
    private void ButtonCancel_Click(object sender, EventArgs e) {
      Close();
    }

    #endregion
    #region Designer Methods

    protected override void Dispose(bool disposing) {
      if(disposing && components != null) {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      textBoxAutoTypeSequence = new TextBox();
      labelAutoTypeSequence = new Label();
      richTextBoxCommands = new RichTextBoxWithLinks();
      buttonCancel = new Button();
      buttonSave = new Button();
      SuspendLayout();
      // 
      // textBoxAutoTypeSequence
      // 
      textBoxAutoTypeSequence.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
      textBoxAutoTypeSequence.Location = new System.Drawing.Point(11, 37);
      textBoxAutoTypeSequence.Margin = new Padding(2);
      textBoxAutoTypeSequence.MaxLength = 255;
      textBoxAutoTypeSequence.Multiline = true;
      textBoxAutoTypeSequence.Name = "textBoxAutoTypeSequence";
      textBoxAutoTypeSequence.Size = new System.Drawing.Size(418, 64);
      textBoxAutoTypeSequence.TabIndex = 3;
      // 
      // labelAutoTypeSequence
      // 
      labelAutoTypeSequence.AutoSize = true;
      labelAutoTypeSequence.Location = new System.Drawing.Point(12, 21);
      labelAutoTypeSequence.Name = "labelAutoTypeSequence";
      labelAutoTypeSequence.Size = new System.Drawing.Size(105, 13);
      labelAutoTypeSequence.TabIndex = 4;
      labelAutoTypeSequence.Text = "Auto-type sequence:";
      // 
      // richTextBoxCommands
      // 
      richTextBoxCommands.BackColor = System.Drawing.SystemColors.ButtonFace;
      richTextBoxCommands.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
      richTextBoxCommands.Location = new System.Drawing.Point(11, 109);
      richTextBoxCommands.Name = "richTextBoxCommands";
      richTextBoxCommands.ReadOnly = true;
      richTextBoxCommands.Size = new System.Drawing.Size(418, 175);
      richTextBoxCommands.TabIndex = 5;
      richTextBoxCommands.Text = "";
      // 
      // buttonCancel
      // 
      buttonCancel.CausesValidation = false;
      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.Location = new System.Drawing.Point(226, 294);
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Size = new System.Drawing.Size(120, 30);
      buttonCancel.TabIndex = 16;
      buttonCancel.Text = "Cancel";
      buttonCancel.UseVisualStyleBackColor = true;
      buttonCancel.Click += new EventHandler(ButtonCancel_Click);
      // 
      // buttonSave
      // 
      buttonSave.Location = new System.Drawing.Point(100, 294);
      buttonSave.Name = "buttonSave";
      buttonSave.Size = new System.Drawing.Size(120, 30);
      buttonSave.TabIndex = 15;
      buttonSave.Text = "Save";
      buttonSave.UseVisualStyleBackColor = true;
      buttonSave.Click += new EventHandler(ButtonSave_Click);
      // 
      // EntrySequenceBuilderForm
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(443, 340);
      Controls.Add(buttonCancel);
      Controls.Add(buttonSave);
      Controls.Add(richTextBoxCommands);
      Controls.Add(labelAutoTypeSequence);
      Controls.Add(textBoxAutoTypeSequence);
      FormBorderStyle = FormBorderStyle.FixedSingle;
      MaximizeBox = false;
      Name = "EntrySequenceBuilderForm";
      Text = "EntrySequenceBuilderForm";
      ResumeLayout(false);
      PerformLayout();
    }

    private IContainer components;

    private TextBox textBoxAutoTypeSequence;
    private Label labelAutoTypeSequence;
    private RichTextBoxWithLinks richTextBoxCommands;
    private Button buttonCancel;
    private Button buttonSave;

    #endregion

  }
}
