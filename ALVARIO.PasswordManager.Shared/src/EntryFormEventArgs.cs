/*
 * Carries one password entry model as event data; the one-argument constructor stores it and the
 * parameterless one leaves it unset.
 */
using ALVARIO.PasswordStorage.Entities.Interfaces;

namespace ALVARIO.PasswordManager.Shared {
  internal class EntryFormEventArgs {
    #region Fields & Properties

    public IPasswordEntryModel Entry { get; set; }

    #endregion
    #region Constructors

    public EntryFormEventArgs() {
    }

    public EntryFormEventArgs(IPasswordEntryModel group) {
      Entry = group;
    }

    #endregion

  }

}
