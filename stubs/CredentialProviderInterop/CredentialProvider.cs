// Stand-in: plain C# declarations of the Windows SDK's credential-provider interface (credentialprovider.h), the part
// that the logon plug-in (ALVARIO.CredentialProvider) and its host use. Interfaces keep the header's method order (the COM vtable); enums keep
// the header's values; only the members used are declared.
using System;
using System.Runtime.InteropServices;

namespace CredentialProvider.Interop
{
    public enum _CREDENTIAL_PROVIDER_USAGE_SCENARIO
    {
        CPUS_LOGON = 1,
        CPUS_UNLOCK_WORKSTATION = 2,
    }

    public enum _CREDENTIAL_PROVIDER_FIELD_TYPE
    {
        CPFT_LARGE_TEXT = 1,
        CPFT_SMALL_TEXT = 2,
        CPFT_PASSWORD_TEXT = 5,
        CPFT_TILE_IMAGE = 6,
        CPFT_CHECKBOX = 7,
        CPFT_COMBOBOX = 8,
        CPFT_SUBMIT_BUTTON = 9
    }

    public enum _CREDENTIAL_PROVIDER_FIELD_STATE
    {
        CPFS_DISPLAY_IN_BOTH = 3
    }

    public enum _CREDENTIAL_PROVIDER_FIELD_INTERACTIVE_STATE
    {
        CPFIS_NONE = 0,
        CPFIS_FOCUSED = 3
    }

    public enum _CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE
    {
        CPGSR_NO_CREDENTIAL_NOT_FINISHED = 0,
        CPGSR_RETURN_CREDENTIAL_FINISHED = 2,
    }

    public enum _CREDENTIAL_PROVIDER_STATUS_ICON
    {
        CPSI_NONE = 0,
        CPSI_ERROR = 1,
        CPSI_SUCCESS = 3
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR
    {
        public uint dwFieldID;
        public _CREDENTIAL_PROVIDER_FIELD_TYPE cpft;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszLabel;
        public Guid guidFieldType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _CREDENTIAL_PROVIDER_CREDENTIAL_SERIALIZATION
    {
        public uint ulAuthenticationPackage;
        public Guid clsidCredentialProvider;
        public uint cbSerialization;
        public IntPtr rgbSerialization;
    }

    [ComImport, Guid("D27C3481-5A1C-45B2-8AAA-C20EBBE8229E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICredentialProvider
    {
        [PreserveSig] int SetUsageScenario(_CREDENTIAL_PROVIDER_USAGE_SCENARIO cpus, uint dwFlags);
        [PreserveSig] int SetSerialization(ref _CREDENTIAL_PROVIDER_CREDENTIAL_SERIALIZATION pcpcs);
        [PreserveSig] int Advise(ICredentialProviderEvents pcpe, UIntPtr upAdviseContext);
        [PreserveSig] int UnAdvise();
        [PreserveSig] int GetFieldDescriptorCount(out uint pdwCount);
        [PreserveSig] int GetFieldDescriptorAt(uint dwIndex, out IntPtr ppcpfd);
        [PreserveSig] int GetCredentialCount(out uint pdwCount, out uint pdwDefault, out int pbAutoLogonWithDefault);
        [PreserveSig] int GetCredentialAt(uint dwIndex, out ICredentialProviderCredential ppcpc);
    }

    [ComImport, Guid("34201E5A-A787-41A3-A5A4-BD6DCF2A854E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICredentialProviderEvents
    {
        [PreserveSig] int CredentialsChanged(UIntPtr upAdviseContext);
    }

    [ComImport, Guid("63913A93-40C1-481A-818D-4072FF8C70CC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICredentialProviderCredential
    {
        [PreserveSig] int Advise(ICredentialProviderCredentialEvents pcpce);
        [PreserveSig] int UnAdvise();
        [PreserveSig] int SetSelected(out int pbAutoLogon);
        [PreserveSig] int SetDeselected();
        [PreserveSig] int GetFieldState(uint dwFieldID, out _CREDENTIAL_PROVIDER_FIELD_STATE pcpfs, out _CREDENTIAL_PROVIDER_FIELD_INTERACTIVE_STATE pcpfis);
        [PreserveSig] int GetStringValue(uint dwFieldID, [MarshalAs(UnmanagedType.LPWStr)] out string ppsz);
        [PreserveSig] int GetBitmapValue(uint dwFieldID, IntPtr phbmp);
        [PreserveSig] int GetCheckboxValue(uint dwFieldID, out int pbChecked, [MarshalAs(UnmanagedType.LPWStr)] out string ppszLabel);
        [PreserveSig] int GetSubmitButtonValue(uint dwFieldID, out uint pdwAdjacentTo);
        [PreserveSig] int GetComboBoxValueCount(uint dwFieldID, out uint pcItems, out uint pdwSelectedItem);
        [PreserveSig] int GetComboBoxValueAt(uint dwFieldID, uint dwItem, [MarshalAs(UnmanagedType.LPWStr)] out string ppszItem);
        [PreserveSig] int SetStringValue(uint dwFieldID, [MarshalAs(UnmanagedType.LPWStr)] string psz);
        [PreserveSig] int SetCheckboxValue(uint dwFieldID, int bChecked);
        [PreserveSig] int SetComboBoxSelectedValue(uint dwFieldID, uint dwSelectedItem);
        [PreserveSig] int CommandLinkClicked(uint dwFieldID);
        [PreserveSig] int GetSerialization(out _CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE pcpgsr, out _CREDENTIAL_PROVIDER_CREDENTIAL_SERIALIZATION pcpcs, [MarshalAs(UnmanagedType.LPWStr)] out string ppszOptionalStatusText, out _CREDENTIAL_PROVIDER_STATUS_ICON pcpsiOptionalStatusIcon);
        [PreserveSig] int ReportResult(int ntsStatus, int ntsSubstatus, [MarshalAs(UnmanagedType.LPWStr)] out string ppszOptionalStatusText, out _CREDENTIAL_PROVIDER_STATUS_ICON pcpsiOptionalStatusIcon);
    }

    /// <summary>
    /// COM interfaces do not inherit their base's vtable in .NET, so the base methods are declared again in order.
    /// </summary>
    [ComImport, Guid("FD672C54-40EA-4D6E-9B49-CFB1A7507BD7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICredentialProviderCredential2 : ICredentialProviderCredential
    {
        [PreserveSig] new int Advise(ICredentialProviderCredentialEvents pcpce);
        [PreserveSig] new int UnAdvise();
        [PreserveSig] new int SetSelected(out int pbAutoLogon);
        [PreserveSig] new int SetDeselected();
        [PreserveSig] new int GetFieldState(uint dwFieldID, out _CREDENTIAL_PROVIDER_FIELD_STATE pcpfs, out _CREDENTIAL_PROVIDER_FIELD_INTERACTIVE_STATE pcpfis);
        [PreserveSig] new int GetStringValue(uint dwFieldID, [MarshalAs(UnmanagedType.LPWStr)] out string ppsz);
        [PreserveSig] new int GetBitmapValue(uint dwFieldID, IntPtr phbmp);
        [PreserveSig] new int GetCheckboxValue(uint dwFieldID, out int pbChecked, [MarshalAs(UnmanagedType.LPWStr)] out string ppszLabel);
        [PreserveSig] new int GetSubmitButtonValue(uint dwFieldID, out uint pdwAdjacentTo);
        [PreserveSig] new int GetComboBoxValueCount(uint dwFieldID, out uint pcItems, out uint pdwSelectedItem);
        [PreserveSig] new int GetComboBoxValueAt(uint dwFieldID, uint dwItem, [MarshalAs(UnmanagedType.LPWStr)] out string ppszItem);
        [PreserveSig] new int SetStringValue(uint dwFieldID, [MarshalAs(UnmanagedType.LPWStr)] string psz);
        [PreserveSig] new int SetCheckboxValue(uint dwFieldID, int bChecked);
        [PreserveSig] new int SetComboBoxSelectedValue(uint dwFieldID, uint dwSelectedItem);
        [PreserveSig] new int CommandLinkClicked(uint dwFieldID);
        [PreserveSig] new int GetSerialization(out _CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE pcpgsr, out _CREDENTIAL_PROVIDER_CREDENTIAL_SERIALIZATION pcpcs, [MarshalAs(UnmanagedType.LPWStr)] out string ppszOptionalStatusText, out _CREDENTIAL_PROVIDER_STATUS_ICON pcpsiOptionalStatusIcon);
        [PreserveSig] new int ReportResult(int ntsStatus, int ntsSubstatus, [MarshalAs(UnmanagedType.LPWStr)] out string ppszOptionalStatusText, out _CREDENTIAL_PROVIDER_STATUS_ICON pcpsiOptionalStatusIcon);
        [PreserveSig] int GetUserSid([MarshalAs(UnmanagedType.LPWStr)] out string sid);
    }

    /// <summary>
    /// Declared up to SetFieldString, the one method the plug-in calls; the slots before it keep the header's order.
    /// </summary>
    [ComImport, Guid("FA6FA76B-66B7-4B11-95F1-86171118E816"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICredentialProviderCredentialEvents
    {
        [PreserveSig] int SetFieldState(ICredentialProviderCredential pcpc, uint dwFieldID, _CREDENTIAL_PROVIDER_FIELD_STATE cpfs);
        [PreserveSig] int SetFieldInteractiveState(ICredentialProviderCredential pcpc, uint dwFieldID, _CREDENTIAL_PROVIDER_FIELD_INTERACTIVE_STATE cpfis);
        [PreserveSig] int SetFieldString(ICredentialProviderCredential pcpc, uint dwFieldID, [MarshalAs(UnmanagedType.LPWStr)] string psz);
    }
}
