using ALVARIO.Biometrics;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ALVARIO.CredentialManager
{
    /// <summary>
    /// Form for credentials/fingerprint details view and editing: the hand and finger choose the
    /// default name, which the user may change.
    /// </summary>
    internal class InfoFingerForm : ALVARIOForm
    {
        /// <summary>
        /// Fixed at construction: true means every valid Save raises the saved event, even if the
        /// name is unchanged.
        /// </summary>
        private readonly bool create;
        private readonly IRDXCredentialsFinger alvarioCredentials;
        private readonly IList<string> existingNames;
        private string originFingerName;
        private string originFullName;
        private IContainer components;
        private Button buttonSave;
        private Button buttonCancel;
        private Label labelName;
        private TextBox textBoxName;
        private ErrorProvider errorProviderName;
        private ComboBox comboBoxFingers;
        private ComboBox comboBoxHands;
        private Label labelFinger;
        private event EventHandler<InfoFingerEventArgs> savedHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoFingerForm"/> class
        /// </summary>
        /// <param name="create">Set to <c>True<c/> if new fingerprint is being created</param>
        /// <param name="alvarioCredentials">ALVARIO credentials data (from the reader/database)</param>
        /// <param name="existingNames">List of all credentials names, used for uniqueness validation.</param>
        /// <param name="savedHandler">Eventhandler to be called on <c>Save</c> button click</param>
        public InfoFingerForm(bool create, IRDXCredentialsFinger alvarioCredentials, IList<string> existingNames, EventHandler<InfoFingerEventArgs> savedHandler)
        {
            this.create = create;
            this.alvarioCredentials = alvarioCredentials;
            this.existingNames = existingNames;
            this.savedHandler = savedHandler;
            InitializeComponent();
            InitializeResources();
            BuildHands();
            BuildFingers();

            originFingerName = GetFingerName(this.alvarioCredentials.FingerType);
            originFullName = GetDefaultFingerName(originFingerName, this.existingNames);
            // The caller's credentials object is changed here, before the user saves or cancels.
            if (string.IsNullOrEmpty(this.alvarioCredentials.Name))
            {
                this.alvarioCredentials.Name = originFullName;
            }

            textBoxName.Text = this.alvarioCredentials.Name;
            textBoxName.TextChanged += TextBoxName_TextChanged;
            textBoxName.Validated += TextBoxName_Validated;
            // Attached only after the initial selection, so setting it up does not rewrite the name.
            comboBoxHands.SelectedIndexChanged += ComboBoxes_SelectedIndexChanged;
            comboBoxFingers.SelectedIndexChanged += ComboBoxes_SelectedIndexChanged;
        }

        private void InitializeResources()
        {
            Icon = Resources.Assets.ALVARIO;
            Text = Resources.Global.AppTitleCredential;

            labelFinger.Text = Resources.Fingers.Finger;
            labelName.Text = Resources.Labels.FingerName;
            buttonSave.Text = Resources.Buttons.Save;
            buttonCancel.Text = Resources.Buttons.Cancel;
        }

        private void BuildHands()
        {
            AddItem(comboBoxHands, Resources.Fingers.Left, FingerTypes.Left);
            AddItem(comboBoxHands, Resources.Fingers.Right, FingerTypes.Right);
        }

        private void BuildFingers()
        {
            AddItem(comboBoxFingers, Resources.Fingers.Thumb, FingerTypes.Thumb);
            AddItem(comboBoxFingers, Resources.Fingers.Index, FingerTypes.Index);
            AddItem(comboBoxFingers, Resources.Fingers.Middle, FingerTypes.Middle);
            AddItem(comboBoxFingers, Resources.Fingers.Ring, FingerTypes.Ring);
            AddItem(comboBoxFingers, Resources.Fingers.Little, FingerTypes.Little);
        }

        /// <summary>
        /// Adds the item and selects it when the credential's finger type holds its bit; the first
        /// matching item stays selected.
        /// </summary>
        private void AddItem(ComboBox comboBox, string text, FingerTypes fingerType)
        {
            var item = new ComboBoxItem(((int)fingerType).ToString(), text);
            comboBox.Items.Add(item);
            if (comboBox.SelectedItem == null && (alvarioCredentials.FingerType & fingerType) == fingerType)
            {
                comboBox.SelectedItem = item;
            }
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            ValidateForm();

            if (IsFormValid())
            {
                string name = textBoxName.Text;

                // When editing with the name unchanged, the form just closes without raising the
                // event. On the event path the form is not closed here.
                if (create || alvarioCredentials.Name != name)
                {
                    alvarioCredentials.Name = name;
                    if (comboBoxHands.SelectedItem != null && comboBoxFingers.SelectedItem != null)
                    {
                        alvarioCredentials.FingerType = GetFingerTypeByComboBoxes();
                    }

                    InfoFingerEventArgs ea = new InfoFingerEventArgs(alvarioCredentials);
                    this.savedHandler?.Invoke(sender, ea);
                }
                else
                {
                    Close();
                }
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void TextBoxName_TextChanged(object sender, EventArgs e)
        {
            // Re-validates while typing only once an error is showing.
            if (!string.IsNullOrEmpty(errorProviderName.GetError(labelName)))
            {
                TextBoxName_Validated(sender, e);
            }
        }

        private void TextBoxName_Validated(object sender, EventArgs e)
        {
            if (!IsValidName())
            {
                errorProviderName.SetError(labelName, Resources.Errors.FingerNameRequired);
            }
            else if (!IsUniqueName())
            {
                errorProviderName.SetError(labelName, Resources.Errors.FingerNameAlreadyExists);
            }
            else
            {
                errorProviderName.SetError(labelName, string.Empty);
            }
        }

        private void ComboBoxes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxHands.SelectedItem == null || comboBoxFingers.SelectedItem == null)
            {
                return;
            }

            // The suggested name follows the hand and finger; a text holding neither the full
            // suggestion nor the finger name is the user's own and stays.
            FingerTypes fingerType = GetFingerTypeByComboBoxes();
            string currentText = textBoxName.Text;
            string newFingerName = GetFingerName(fingerType);
            string newFullName = GetDefaultFingerName(newFingerName, existingNames);

            if (!string.IsNullOrEmpty(originFullName) && currentText.Contains(originFullName))
            {
                textBoxName.Text = currentText.Replace(originFullName, newFullName);
            }
            else if (!string.IsNullOrEmpty(originFingerName) && currentText.Contains(originFingerName))
            {
                textBoxName.Text = currentText.Replace(originFingerName, newFingerName);
            }

            originFingerName = newFingerName;
            originFullName = newFullName;
        }

        private bool IsValidName()
        {
            return !string.IsNullOrEmpty(textBoxName.Text);
        }

        private bool IsUniqueName()
        {
            return !existingNames.Contains(textBoxName.Text);
        }

        private void ValidateForm()
        {
            TextBoxName_Validated(null, EventArgs.Empty);
        }

        private bool IsFormValid()
        {
            return IsValidName() && IsUniqueName();
        }

        private FingerTypes GetFingerTypeByComboBoxes()
        {
            var hand = (FingerTypes)int.Parse(((ComboBoxItem)comboBoxHands.SelectedItem).Value);
            var finger = (FingerTypes)int.Parse(((ComboBoxItem)comboBoxFingers.SelectedItem).Value);
            return hand | finger;
        }

        /// <summary>
        /// Counts up from 1 until the formatted name is not in the list.
        /// </summary>
        private string GetDefaultFingerName(string fingerName, IList<string> existingNames)
        {
            var result = string.Empty;
            var count = 1;
            while (string.IsNullOrEmpty(result))
            {
                result = string.Format(Resources.Labels.DefaultFingerName, count.ToString(), fingerName).Trim();

                if (existingNames.Contains(result))
                {
                    result = string.Empty;
                    count++;
                }
            }
            return result;
        }

        /// <summary>
        /// The hand text, a space, then the finger text; either part is left out when its bit is
        /// not set.
        /// </summary>
        private string GetFingerName(FingerTypes fingerType)
        {
            var sb = new StringBuilder();
            if ((fingerType & FingerTypes.Left) == FingerTypes.Left)
                sb.Append(Resources.Fingers.Left);
            else if ((fingerType & FingerTypes.Right) == FingerTypes.Right)
                sb.Append(Resources.Fingers.Right);

            string finger = null;
            if ((fingerType & FingerTypes.Thumb) == FingerTypes.Thumb)
                finger = Resources.Fingers.Thumb;
            else if ((fingerType & FingerTypes.Index) == FingerTypes.Index)
                finger = Resources.Fingers.Index;
            else if ((fingerType & FingerTypes.Middle) == FingerTypes.Middle)
                finger = Resources.Fingers.Middle;
            else if ((fingerType & FingerTypes.Ring) == FingerTypes.Ring)
                finger = Resources.Fingers.Ring;
            else if ((fingerType & FingerTypes.Little) == FingerTypes.Little)
                finger = Resources.Fingers.Little;

            if (finger == null)
                return sb.Length > 0 ? sb.ToString() : Resources.Fingers.Finger;
            if (sb.Length > 0)
                sb.Append(" ");
            return sb.Append(finger).ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.buttonSave = new Button();
            this.buttonCancel = new Button();
            this.labelName = new Label();
            this.textBoxName = new TextBox();
            this.errorProviderName = new ErrorProvider(this.components);
            this.labelFinger = new Label();
            this.comboBoxHands = new ComboBox();
            this.comboBoxFingers = new ComboBox();
            ((ISupportInitialize)(this.errorProviderName)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new Point(23, 144);
            this.buttonSave.Margin = new Padding(4);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(160, 37);
            this.buttonSave.TabIndex = 4;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.ButtonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(191, 144);
            this.buttonCancel.Margin = new Padding(4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(160, 37);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(23, 80);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(197, 17);
            this.labelName.TabIndex = 0;
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new Point(23, 108);
            this.textBoxName.MaxLength = 255;
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new Size(328, 22);
            this.textBoxName.TabIndex = 3;
            // 
            // errorProviderName
            // 
            this.errorProviderName.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProviderName.ContainerControl = this;
            // 
            // labelFinger
            // 
            this.labelFinger.AutoSize = true;
            this.labelFinger.Location = new Point(23, 11);
            this.labelFinger.Name = "labelFinger";
            this.labelFinger.Size = new Size(48, 17);
            this.labelFinger.TabIndex = 0;
            // 
            // comboBoxHands
            // 
            this.comboBoxHands.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxHands.Location = new Point(23, 38);
            this.comboBoxHands.Name = "comboBoxHands";
            this.comboBoxHands.Size = new Size(160, 24);
            this.comboBoxHands.TabIndex = 1;
            // 
            // comboBoxFingers
            // 
            this.comboBoxFingers.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxFingers.Location = new Point(191, 38);
            this.comboBoxFingers.Name = "comboBoxFingers";
            this.comboBoxFingers.Size = new Size(160, 24);
            this.comboBoxFingers.TabIndex = 2;
            // 
            // InfoFingerForm
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(372, 200);
            this.Controls.Add(this.comboBoxFingers);
            this.Controls.Add(this.comboBoxHands);
            this.Controls.Add(this.labelFinger);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "InfoFingerForm";
            ((ISupportInitialize)(this.errorProviderName)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
