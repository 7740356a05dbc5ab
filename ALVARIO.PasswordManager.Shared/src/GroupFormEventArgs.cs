/*
 * Carries the group model that GroupForm has updated on save to the saved event handler.
 */
using ALVARIO.PasswordStorage.Entities.Interfaces;

namespace ALVARIO.PasswordManager.Shared
{
    internal class GroupFormEventArgs
    {
        public IPasswordGroupModel Group { get; set; }

        public GroupFormEventArgs()
        {
            // serialization
        }

        public GroupFormEventArgs(IPasswordGroupModel group)
        {
            Group = group;
        }
    }
}
