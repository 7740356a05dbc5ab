// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary): the base interface that the
// project's IWshShell3 declaration extends. None of its members is called, so it declares none.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport, Guid("24BE5A30-EDFE-11D2-B933-00104B365C9F")]
    public interface IWshShell2
    {
    }
}
