using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    // Code taken from IWshRuntimeLibraryTyped.dll because version 10 (.NET v4.0) has wrong GUID references.
    // https://stackoverflow.com/questions/12582553/wshshell-sendkeyskeys-bstr-consolecancelkeypress-invalidcastexception
    // Because of two properties with ID=0 the call to IWshShell2::SendKeys(Keys, Wait) will be resolved to to SpecialFolders::MyDocuments!!!
    //
    // Another example of this bug: https://www.codeproject.com/Tips/1042332/Programmatically-Quitting-Apps-in-a-Restart-Requir

    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090"), TypeIdentifier]
    public interface IWshShell3 : IWshShell2
    {
        /// <summary>
        /// DispId 3011 binds SendKeys by its dispatch id so the call does not resolve to another
        /// member with the same id.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3011)]
        void SendKeys([In, MarshalAs(UnmanagedType.BStr)] string Keys, [Optional, In, MarshalAs(UnmanagedType.Struct)] ref object Wait);
    }
}
