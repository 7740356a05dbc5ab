/*
 * Group counterparts of the entry model classes. PasswordGroupModel, which Mapper creates when
 * decrypting, starts with an empty Shared list. PasswordGroupCompat's default constructor leaves
 * Shared null, and its other constructor copies all five interface properties from another group
 * model.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using System;
using System.Collections.Generic;

namespace ALVARIO.PasswordStorage.Entities
{
    internal class PasswordGroupCompat : IPasswordGroupModel
    {
        public PasswordGroupCompat()
        {
        }
        /// <summary>
        /// Shared stores whatever list the source's Shared returns; no new list is built here.
        /// </summary>
        public PasswordGroupCompat(IPasswordGroupModel passwordGroupModel)
        {
            this.Uid = passwordGroupModel.Uid;
            this.GroupType = passwordGroupModel.GroupType;
            this.Name = passwordGroupModel.Name;
            this.Notes = passwordGroupModel.Notes;
            this.Shared = passwordGroupModel.Shared;
        }

        public Guid Uid { get; set; }
        public GroupTypes GroupType { get; set; }
        public String Name { get; set; }
        public String Notes { get; set; }
        public List<String> Shared { get; set; }
    }

    internal class PasswordGroupModel : IPasswordGroupModel
    {
        /// <summary>
        /// Starting with an empty list means Shared is not null right after construction.
        /// </summary>
        public PasswordGroupModel()
        {
            this.Shared = new List<String>();
        }
        public Guid Uid { get; set; }
        public GroupTypes GroupType { get; set; }
        public String Name { get; set; }
        public String Notes { get; set; }
        public List<String> Shared { get; set; }
    }
}
