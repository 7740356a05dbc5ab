/*
 * Plain, decrypted form of a password entry with typed fields. Mapper turns it into an
 * IPasswordEntryEntity and back. Uid has no counterpart in the entity, so Mapper neither stores
 * nor restores it, and Shared is stored as separator-joined names.
 */
using ALVARIO.PasswordStorage.Entities.Enums;
using System;
using System.Collections.Generic;

namespace ALVARIO.PasswordStorage.Entities.Interfaces
{
    internal interface IPasswordEntryModel
    {
        Guid Uid { get; set; }
        String Title { get; set; }
        String Username { get; set; }
        String Password { get; set; }
        String Notes { get; set; }
        Boolean AutoTypeEnable { get; set; }
        AutoTypeTypes AutoTypeType { get; set; }
        String AutoTypeWindow { get; set; }
        String AutoTypeSequence { get; set; }
        Boolean AutoTypeKeypress { get; set; }
        String AutoTypeRdpHost { get; set; }
        Boolean AutoTypeRdpWindowsCredentials { get; set; }
        Boolean AutoTypeRdpPasswordOnly { get; set; }
        List<String> Shared { get; set; }
        Boolean AllowClipboard { get; set; }
    }
}
