/*
 * Stored form of a password entry. Every field is a string holding either ciphertext from Mapper
 * or a hex flag such as 0x1, plus the password hash that is checked before decryption.
 */
namespace ALVARIO.PasswordStorage.Entities.Interfaces
{
    internal interface IPasswordEntryEntity
    {
        string Title { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        string Note { get; set; }
        string AutoTypeEnable { get; set; }
        string AutoTypeType { get; set; }
        string AutoTypeWindow { get; set; }
        string AutoTypeSequence { get; set; }
        string AutoTypeKeypress { get; set; }
        string AutoTypeRdpHost { get; set; }
        string AutoTypeRdpWindowsCredentials { get; set; }
        string AutoTypeRdpPasswordOnly { get; set; }
        string Shared { get; set; }
        string AllowClipboard { get; set; }
        string PasswordHash { get; set; }
    }
}
