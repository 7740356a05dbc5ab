using ALVARIO.Biometrics;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ALVARIO.CredentialManager
{
    /// <summary>
    /// Form for credentials/fingerprint details view and editing: the hand and finger choose the
    /// default name, which the user may change.
    /// </summary>
    internal class InfoFingerForm : InfoNameForm
    {
        private readonly IRDXCredentialsFinger alvarioCredentials;
        private string originFingerName;
        private string originFullName;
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
            : base(create, existingNames, Resources.Labels.FingerName, Resources.Errors.FingerNameRequired, Resources.Errors.FingerNameAlreadyExists, 63)
        {
            this.alvarioCredentials = alvarioCredentials;
            this.savedHandler = savedHandler;
            InitializeComponent();
            labelFinger.Text = Resources.Fingers.Finger;
            BuildHands();
            BuildFingers();

            originFingerName = GetFingerName(this.alvarioCredentials.FingerType);
            originFullName = GetDefaultFingerName(originFingerName, this.existingNames);
            // The caller's credentials object is changed here, before the user saves or cancels.
            if (string.IsNullOrEmpty(this.alvarioCredentials.Name))
            {
                this.alvarioCredentials.Name = originFullName;
            }

            ShowName();
            // Attached only after the initial selection, so setting it up does not rewrite the name.
            comboBoxHands.SelectedIndexChanged += ComboBoxes_SelectedIndexChanged;
            comboBoxFingers.SelectedIndexChanged += ComboBoxes_SelectedIndexChanged;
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

        protected override string CredentialsName => alvarioCredentials.Name;

        protected override void Saved(object sender, string name)
        {
            alvarioCredentials.Name = name;
            if (comboBoxHands.SelectedItem != null && comboBoxFingers.SelectedItem != null)
            {
                alvarioCredentials.FingerType = GetFingerTypeByComboBoxes();
            }

            this.savedHandler?.Invoke(sender, new InfoFingerEventArgs(alvarioCredentials));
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

        /// <summary>The hand and finger choice above the name that InfoNameForm lays out.</summary>
        private void InitializeComponent()
        {
            this.labelFinger = new Label();
            this.comboBoxHands = new ComboBox();
            this.comboBoxFingers = new ComboBox();
            this.SuspendLayout();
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
            this.Controls.Add(this.comboBoxFingers);
            this.Controls.Add(this.comboBoxHands);
            this.Controls.Add(this.labelFinger);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
