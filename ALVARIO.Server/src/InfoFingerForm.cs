/*
 * Dialog for editing the display name of one fingerprint credential, with hand and finger picked
 * from two drop-down lists. The constructor selects the list entries from the credential's
 * FingerType flags and, if the credential has no name, writes a numbered default name into it.
 * Changing either list rewrites the hand-and-finger part of the name text, tracked through
 * originFingerName and originFullName. Saving checks that the name is non-empty and not in
 * existingNames, writes it onto the passed credential and raises the saved handler; an unchanged
 * name just closes the form.
 */
using ALVARIO.Biometrics;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Forms;
using ALVARIO.Server.Resources;
using ComboBoxItem = ALVARIO.PasswordManager.Shared.ComboBoxItem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

namespace ALVARIO.Server {
	internal class InfoFingerForm : ALVARIOForm {
		/// <summary>
		/// SAME OBJECT !!!
		/// </summary>
		private readonly IRDXCredentialsSimpleFinger alvarioCredentials;
		/// <summary>
		/// Names already taken by other credentials; used both to reject a duplicate on save and to
		/// pick the first free number for default names.
		/// </summary>
		private readonly IList<String> existingNames;
		/// <summary>
		/// Hand-and-finger text for the current list selection, kept so UpdateTextByComboBoxes can
		/// find and replace it inside the user's text.
		/// </summary>
		private String originFingerName;
		private String originFullName;
		private event EventHandler<InfoFingerEventArgs> savedHandler;

		#region MIS CONTROLES
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.ErrorProvider errorProviderName;
		private System.Windows.Forms.ComboBox comboBoxFingers;
		private System.Windows.Forms.ComboBox comboBoxHands;
		private System.Windows.Forms.Label labelFinger;
		#endregion

		/// <summary>
		/// The order matters: controls must exist before resources and items are set, and the
		/// SelectedIndexChanged handlers are attached only after BuildHands and BuildFingers, so
		/// the initial selection does not rewrite the name.
		/// </summary>
		public InfoFingerForm(IRDXCredentialsSimpleFinger alvarioCredentials, IList<String> existingNames, EventHandler<InfoFingerEventArgs> savedHandler) {
			this.alvarioCredentials = alvarioCredentials;
			this.existingNames = existingNames;
			this.savedHandler = savedHandler;
			InitializeComponent();
			InitializeResources();
			BuildHands();
			BuildFingers();
			originFingerName = GetFingerName(this.alvarioCredentials.FingerType);
			originFullName = GetDefaultFingerName(this.alvarioCredentials.FingerType, this.existingNames);
			if (String.IsNullOrEmpty(this.alvarioCredentials.Name)) {
				// The default name is stored on the caller's credential object itself, not only
				// shown in the text box.
				this.alvarioCredentials.Name = originFullName;
			}
			textBoxName.Text = this.alvarioCredentials.Name;
			textBoxName.TextChanged += TextBoxName_TextChanged;
			textBoxName.Validated += TextBoxName_Validated;
			comboBoxHands.SelectedIndexChanged += ComboBoxHands_SelectedIndexChanged;
			comboBoxFingers.SelectedIndexChanged += ComboBoxFingers_SelectedIndexChanged;
		}

		private void InitializeResources() {
			this.Icon = ALVARIO.Server.Resources.Assets.ALVARIO;
			this.Text = ALVARIO.Server.Resources.Global.AppTitle;
			this.labelFinger.Text = Fingers.Finger;
			this.labelName.Text = Labels.FingerName;
			this.buttonSave.Text = Buttons.Save;
			this.buttonCancel.Text = Buttons.Cancel;
		}

		/// <summary>
		/// Only the hand flags of FingerType are tested; Left wins if both bits are set, and with
		/// neither bit set no hand is selected.
		/// </summary>
		private void BuildHands() {
			ComboBoxItem left = new ComboBoxItem(ALVARIO.Server.Resources.Fingers.Left, FingerTypes.Left);
			ComboBoxItem right = new ComboBoxItem(ALVARIO.Server.Resources.Fingers.Right, FingerTypes.Right);
			comboBoxHands.Items.Add(left);
			comboBoxHands.Items.Add(right);
			if ((alvarioCredentials.FingerType & FingerTypes.Left) == FingerTypes.Left) {
				comboBoxHands.SelectedItem = left;
			} else if ((alvarioCredentials.FingerType & FingerTypes.Right) == FingerTypes.Right) {
				comboBoxHands.SelectedItem = right;
			}
		}

		/// <summary>
		/// Fingers are tested in thumb-to-little order, so the first matching flag decides the
		/// selection; with no finger bit set nothing is selected.
		/// </summary>
		private void BuildFingers() {
			ComboBoxItem thumb = new ComboBoxItem(ALVARIO.Server.Resources.Fingers.Thumb, FingerTypes.Thumb);
			ComboBoxItem index = new ComboBoxItem(ALVARIO.Server.Resources.Fingers.Index, FingerTypes.Index);
			ComboBoxItem middle = new ComboBoxItem(ALVARIO.Server.Resources.Fingers.Middle, FingerTypes.Middle);
			ComboBoxItem ring = new ComboBoxItem(ALVARIO.Server.Resources.Fingers.Ring, FingerTypes.Ring);
			ComboBoxItem little = new ComboBoxItem(ALVARIO.Server.Resources.Fingers.Little, FingerTypes.Little);
			comboBoxFingers.Items.Add(thumb);
			comboBoxFingers.Items.Add(index);
			comboBoxFingers.Items.Add(middle);
			comboBoxFingers.Items.Add(ring);
			comboBoxFingers.Items.Add(little);
			if ((alvarioCredentials.FingerType & FingerTypes.Thumb) == FingerTypes.Thumb) {
				comboBoxFingers.SelectedItem = thumb;
			} else if ((alvarioCredentials.FingerType & FingerTypes.Index) == FingerTypes.Index) {
				comboBoxFingers.SelectedItem = index;
			} else if ((alvarioCredentials.FingerType & FingerTypes.Middle) == FingerTypes.Middle) {
				comboBoxFingers.SelectedItem = middle;
			} else if ((alvarioCredentials.FingerType & FingerTypes.Ring) == FingerTypes.Ring) {
				comboBoxFingers.SelectedItem = ring;
			} else if ((alvarioCredentials.FingerType & FingerTypes.Little) == FingerTypes.Little) {
				comboBoxFingers.SelectedItem = little;
			}
		}

		/// <summary>
		/// With a new valid name the credential is updated and the handler gets it, but the form is
		/// not closed here; only the unchanged-name path calls Close.
		/// </summary>
		private void ButtonSave_Click(object sender, EventArgs e) {
			ValidateForm();
			if (IsFormValid()) {
				String newName = textBoxName.Text;
				if (alvarioCredentials.Name != newName) {
					alvarioCredentials.Name = newName;
					InfoFingerEventArgs ea = new InfoFingerEventArgs(alvarioCredentials);
					savedHandler ?.Invoke(sender, ea);
				} else {
					Close();
				}
			}
		}

		private void ButtonCancel_Click(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// Revalidates while typing only when an error is already shown, so the error clears as
		/// soon as the text becomes acceptable.
		/// </summary>
		private void TextBoxName_TextChanged(object sender, EventArgs e) {
			if (!String.IsNullOrEmpty(errorProviderName.GetError(labelName))) {
				TextBoxName_Validated(sender, e);
			}
		}

		/// <summary>
		/// Empty text is reported before duplication, and an empty error string clears the icon;
		/// errors are attached to labelName rather than the text box.
		/// </summary>
		private void TextBoxName_Validated(object sender, EventArgs e) {
			if (!IsValidName()) {
				errorProviderName.SetError(labelName, Errors.FingerNameRequired);
			} else if (!IsUniqueName()) {
				errorProviderName.SetError(labelName, Errors.FingerNameAlreadyExists);
			} else {
				errorProviderName.SetError(labelName, String.Empty);
			}
		}

		private void ComboBoxHands_SelectedIndexChanged(object sender, EventArgs e) {
			UpdateTextByComboBoxes();
		}

		private void ComboBoxFingers_SelectedIndexChanged(object sender, EventArgs e) {
			UpdateTextByComboBoxes();
		}

		/// <summary>
		/// TextChanged is detached during the rewrite, so the programmatic text change does not
		/// rerun validation. The full default name is tried first, then the bare hand-and-finger
		/// text; if the user replaced both, the text is left alone. Example: the text holds the
		/// default for "Left Thumb" and Index is picked, so it becomes the default for "Left
		/// Index". The origins are updated in every case, so the next change looks for the new
		/// names.
		/// </summary>
		private void UpdateTextByComboBoxes() {
			textBoxName.TextChanged -= TextBoxName_TextChanged;
			FingerTypes fingerType = GetFingerTypeByComboBoxes();
			String currentText = textBoxName.Text;
			String newFingerName = GetFingerName(fingerType);
			String newFullName = GetDefaultFingerName(fingerType, existingNames);
			if (currentText.Contains(originFullName)) {
				textBoxName.Text = currentText.Replace(originFullName, newFullName);
			} else if (currentText.Contains(originFingerName)) {
				textBoxName.Text = currentText.Replace(originFingerName, newFingerName);
			}
			originFingerName = newFingerName;
			originFullName = newFullName;
			textBoxName.TextChanged += TextBoxName_TextChanged;
		}

		private Boolean IsValidName() {
			return !String.IsNullOrEmpty(textBoxName.Text);
		}

		private Boolean IsUniqueName() {
			// A comparison by the list's Contains against the current text.
			return !existingNames.Contains(textBoxName.Text);
		}

		private void ValidateForm() {
			TextBoxName_Validated(null, EventArgs.Empty);
		}

		private Boolean IsFormValid() {
			return IsValidName() && IsUniqueName();
		}

		/// <summary>
		/// An unselected list contributes 0, so the result can carry only a hand bit, only a finger
		/// bit, or none.
		/// </summary>
		private FingerTypes GetFingerTypeByComboBoxes() {
			FingerTypes handType = comboBoxHands.SelectedItem != null ? (FingerTypes)((ComboBoxItem)comboBoxHands.SelectedItem).Value : 0;
			FingerTypes type = comboBoxFingers.SelectedItem != null ? (FingerTypes)((ComboBoxItem)comboBoxFingers.SelectedItem).Value : 0;
			return handType | type;
		}

		private String GetDefaultFingerName(FingerTypes fingerType, IList<String> existingNames) {
			String fingerName = GetFingerName(fingerType);
			return GetDefaultFingerName(fingerName, existingNames);
		}

		/// <summary>
		/// Tries order 1, 2, 3 and so on in the Labels.DefaultFingerName format with the finger
		/// name. Example: if the names for 1 and 2 are taken, the loop returns the name for 3.
		/// </summary>
		private String GetDefaultFingerName(String fingerName, IList<String> existingNames) {
			String name = String.Empty;
			Int32 order = 1;
			while (String.IsNullOrEmpty(name)) {
				name = String.Format(Labels.DefaultFingerName, order.ToString(), fingerName);
				if (existingNames.Contains(name)) {
					name = String.Empty;
					order++;
				}
			}
			return name;
		}

		/// <summary>
		/// Builds "hand finger" from the flags, with Left checked before Right and fingers in
		/// thumb-to-little order. The space is added only after a hand word, and a value of 0
		/// yields an empty string.
		/// </summary>
		private String GetFingerName(FingerTypes fingerType) {
			StringBuilder sb = new StringBuilder();
			if ((fingerType & FingerTypes.Left) == FingerTypes.Left) {
				sb.Append(ALVARIO.Server.Resources.Fingers.Left);
			} else if ((fingerType & FingerTypes.Right) == FingerTypes.Right) {
				sb.Append(ALVARIO.Server.Resources.Fingers.Right);
			}
			if (sb.Length > 0) {
				sb.Append(" ");
			}
			if ((fingerType & FingerTypes.Thumb) == FingerTypes.Thumb) {
				sb.Append(ALVARIO.Server.Resources.Fingers.Thumb);
			} else if ((fingerType & FingerTypes.Index) == FingerTypes.Index) {
				sb.Append(ALVARIO.Server.Resources.Fingers.Index);
			} else if ((fingerType & FingerTypes.Middle) == FingerTypes.Middle) {
				sb.Append(ALVARIO.Server.Resources.Fingers.Middle);
			} else if ((fingerType & FingerTypes.Ring) == FingerTypes.Ring) {
				sb.Append(ALVARIO.Server.Resources.Fingers.Ring);
			} else if ((fingerType & FingerTypes.Little) == FingerTypes.Little) {
				sb.Append(ALVARIO.Server.Resources.Fingers.Little);
			}
			return sb.ToString();
		}

		/// <summary>
		/// components owns the ErrorProvider created in InitializeComponent, so disposing it
		/// releases that provider too.
		/// </summary>
		protected override void Dispose(Boolean disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The Text values set here are replaced by InitializeResources. Cancel
		/// has CausesValidation off so leaving the text box through it does not show a name error,
		/// and Enter and Esc map to Save and Cancel through AcceptButton and CancelButton.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.errorProviderName = new System.Windows.Forms.ErrorProvider(this.components);
			this.labelFinger = new System.Windows.Forms.Label();
			this.comboBoxHands = new System.Windows.Forms.ComboBox();
			this.comboBoxFingers = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.errorProviderName)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point(23, 144);
			this.buttonSave.Margin = new System.Windows.Forms.Padding(4);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(160, 37);
			this.buttonSave.TabIndex = 4;
			this.buttonSave.Text = "Save";
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.CausesValidation = false;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(191, 144);
			this.buttonCancel.Margin = new System.Windows.Forms.Padding(4);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(160, 37);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// labelName
			// 
			this.labelName.AutoSize = true;
			this.labelName.Location = new System.Drawing.Point(23, 80);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(197, 17);
			this.labelName.TabIndex = 0;
			this.labelName.Text = "Enter name of your fingerprint";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(23, 108);
			this.textBoxName.MaxLength = 255;
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(328, 22);
			this.textBoxName.TabIndex = 3;
			// 
			// errorProviderName
			// 
			this.errorProviderName.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProviderName.ContainerControl = this;
			// 
			// labelFinger
			// 
			this.labelFinger.AutoSize = true;
			this.labelFinger.Location = new System.Drawing.Point(23, 11);
			this.labelFinger.Name = "labelFinger";
			this.labelFinger.Size = new System.Drawing.Size(48, 17);
			this.labelFinger.TabIndex = 0;
			this.labelFinger.Text = "Finger";
			// 
			// comboBoxHands
			// 
			this.comboBoxHands.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxHands.FormattingEnabled = true;
			this.comboBoxHands.Location = new System.Drawing.Point(23, 38);
			this.comboBoxHands.Name = "comboBoxHands";
			this.comboBoxHands.Size = new System.Drawing.Size(160, 24);
			this.comboBoxHands.TabIndex = 1;
			// 
			// comboBoxFingers
			// 
			this.comboBoxFingers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFingers.FormattingEnabled = true;
			this.comboBoxFingers.Location = new System.Drawing.Point(191, 38);
			this.comboBoxFingers.Name = "comboBoxFingers";
			this.comboBoxFingers.Size = new System.Drawing.Size(160, 24);
			this.comboBoxFingers.TabIndex = 2;
			// 
			// InfoFingerForm
			// 
			this.AcceptButton = this.buttonSave;
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(372, 200);
			this.Controls.Add(this.comboBoxFingers);
			this.Controls.Add(this.comboBoxHands);
			this.Controls.Add(this.labelFinger);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonSave);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "InfoFingerForm";
			this.Text = "InfoFingerForm";
			((System.ComponentModel.ISupportInitialize)(this.errorProviderName)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
