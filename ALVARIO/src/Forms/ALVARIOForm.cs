namespace ALVARIO.Forms
{
    using System.Windows.Forms;

    /// <summary>
    /// Common base of the suite's forms; the derived forms use only the members of <see cref="Form"/>.
    /// </summary>
    internal class ALVARIOForm : Form
    {
    }
}
