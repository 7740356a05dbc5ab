/*
 * Two implementations of IPasswordEntryModel with the same properties. PasswordEntryModel starts
 * with an empty Shared list, so Shared can be added to right after construction.
 * PasswordEntryCompat's default constructor leaves Shared null, and its second constructor copies
 * every interface property from another model, including Uid.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using System;
using System.Collections.Generic;

namespace ALVARIO.PasswordStorage.Entities
{
    /// <summary>
    /// Mapper's to-entity direction accepts a null Shared, so a default-built instance of this
    /// class still maps.
    /// </summary>
    internal class PasswordEntryCompat : IPasswordEntryModel
    {
        public PasswordEntryCompat()
        {
        }
        /// <summary>
        /// Field-by-field copy. Shared stores whatever list the source's Shared returns; no new
        /// list is built here.
        /// </summary>
        public PasswordEntryCompat(IPasswordEntryModel passwordEntryModel)
        {
            this.Uid = passwordEntryModel.Uid;
            this.Title = passwordEntryModel.Title;
            this.Username = passwordEntryModel.Username;
            this.Password = passwordEntryModel.Password;
            this.Notes = passwordEntryModel.Notes;
            this.AutoTypeEnable = passwordEntryModel.AutoTypeEnable;
            this.AutoTypeType = passwordEntryModel.AutoTypeType;
            this.AutoTypeWindow = passwordEntryModel.AutoTypeWindow;
            this.AutoTypeSequence = passwordEntryModel.AutoTypeSequence;
            this.AutoTypeKeypress = passwordEntryModel.AutoTypeKeypress;
            this.AutoTypeRdpHost = passwordEntryModel.AutoTypeRdpHost;
            this.AutoTypeRdpWindowsCredentials = passwordEntryModel.AutoTypeRdpWindowsCredentials;
            this.AutoTypeRdpPasswordOnly = passwordEntryModel.AutoTypeRdpPasswordOnly;
            this.Shared = passwordEntryModel.Shared;
            this.AllowClipboard = passwordEntryModel.AllowClipboard;
        }

        /// <summary>
        /// Mapper neither reads nor sets Uid.
        /// </summary>
        public Guid Uid { get; set; }
        public String Title { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public String Notes { get; set; }
        public Boolean AutoTypeEnable { get; set; }
        public AutoTypeTypes AutoTypeType { get; set; }
        public String AutoTypeWindow { get; set; }
        public String AutoTypeSequence { get; set; }
        public Boolean AutoTypeKeypress { get; set; }
        public String AutoTypeRdpHost { get; set; }
        public Boolean AutoTypeRdpWindowsCredentials { get; set; }
        public Boolean AutoTypeRdpPasswordOnly { get; set; }
        public List<String> Shared { get; set; }
        public Boolean AllowClipboard { get; set; }
    }

    /// <summary>
    /// The model that Mapper builds when decrypting an entry.
    /// </summary>
    internal class PasswordEntryModel : IPasswordEntryModel
    {
        /// <summary>
        /// Shared starts as an empty list rather than null.
        /// </summary>
        public PasswordEntryModel()
        {
            this.Shared = new List<String>();
        }

        public Guid Uid { get; set; }
        public String Title { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public String Notes { get; set; }
        public Boolean AutoTypeEnable { get; set; }
        public AutoTypeTypes AutoTypeType { get; set; }
        public String AutoTypeWindow { get; set; }
        public String AutoTypeSequence { get; set; }
        public Boolean AutoTypeKeypress { get; set; }
        public String AutoTypeRdpHost { get; set; }
        public Boolean AutoTypeRdpWindowsCredentials { get; set; }
        public Boolean AutoTypeRdpPasswordOnly { get; set; }
        public List<String> Shared { get; set; }
        public Boolean AllowClipboard { get; set; }
    }
}
