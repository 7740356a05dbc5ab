/*
 * Stored form of a group: encrypted text, a hex group type and a password hash.
 */
namespace ALVARIO.PasswordStorage.Entities.Interfaces
{
    internal interface IPasswordGroupEntity
    {
        string GroupType { get; set; }
        string Name { get; set; }
        string Note { get; set; }
        string Shared { get; set; }
        string PasswordHash { get; set; }
    }
}
