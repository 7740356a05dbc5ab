/*
 * Converts between plain models and stored entities in both directions, using a password for
 * encryption and for hash checks.
 */
namespace ALVARIO.PasswordStorage.Entities.Interfaces
{
    internal interface IMapper
    {
        IPasswordGroupEntity Map(IPasswordGroupModel groupModel, string password);
        IPasswordEntryEntity Map(IPasswordEntryModel entryModel, string password);

        IPasswordGroupModel Map(IPasswordGroupEntity groupEntity, string password);
        IPasswordEntryModel Map(IPasswordEntryEntity entryEntity, string password);
    }
}
