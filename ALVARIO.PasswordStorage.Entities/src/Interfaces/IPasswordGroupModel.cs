/*
 * Decrypted form of a group. Mapper converts it to IPasswordGroupEntity and back, without setting
 * Uid.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using System;
using System.Collections.Generic;

namespace ALVARIO.PasswordStorage.Entities.Interfaces
{
    internal interface IPasswordGroupModel
    {
        Guid Uid { get; set; }
        GroupTypes GroupType { get; set; }
        String Name { get; set; }
        String Notes { get; set; }
        List<String> Shared { get; set; }
    }
}
