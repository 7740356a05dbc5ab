/*
 * Carries an auto-type sequence as event data; the builder form fills it with the line-break-free,
 * length-capped text on save.
 */
namespace ALVARIO.PasswordManager.Shared {
  internal class EntrySequenceBuilderFormEventArgs {
    #region Fields & Properties

    public string Sequence { get; set; }

    #endregion
    #region Constructors

    public EntrySequenceBuilderFormEventArgs() {
    }

    public EntrySequenceBuilderFormEventArgs(string sequence) {
      Sequence = sequence;
    }

    #endregion

  }

}
