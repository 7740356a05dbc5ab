// Stand-in for Windows LogonUI, the host that loads the logon plug-in (ALVARIO.CredentialProvider). It makes the host's calls in the host's
// order and prints what the plug-in answers: the provider, the logon scenario, the events sinks, the field
// descriptors, the tile's fields, selection and the serialization.
using System;
using System.Runtime.InteropServices;
using ALVARIO.CredentialProvider;
using CredentialProvider.Interop;

namespace LogonUIStandIn
{
    internal sealed class ProviderEvents : ICredentialProviderEvents
    {
        public int CredentialsChanged(UIntPtr upAdviseContext)
        {
            Console.WriteLine("CredentialsChanged(" + upAdviseContext + ")");
            return 0;
        }
    }

    internal sealed class CredentialEvents : ICredentialProviderCredentialEvents
    {
        public int SetFieldState(ICredentialProviderCredential pcpc, uint dwFieldID, _CREDENTIAL_PROVIDER_FIELD_STATE cpfs) => 0;

        public int SetFieldInteractiveState(ICredentialProviderCredential pcpc, uint dwFieldID, _CREDENTIAL_PROVIDER_FIELD_INTERACTIVE_STATE cpfis) => 0;

        public int SetFieldString(ICredentialProviderCredential pcpc, uint dwFieldID, string psz)
        {
            Console.WriteLine("SetFieldString(" + dwFieldID + ", \"" + psz + "\")");
            return 0;
        }
    }

    internal static class Program
    {
        private static int Main()
        {
            ICredentialProvider provider = new ALVARIOWindowsCredentialProvider();
            Console.WriteLine("SetUsageScenario: " + provider.SetUsageScenario(_CREDENTIAL_PROVIDER_USAGE_SCENARIO.CPUS_LOGON, 0));
            provider.Advise(new ProviderEvents(), new UIntPtr(1));

            provider.GetFieldDescriptorCount(out uint count);
            Console.WriteLine("Fields: " + count);
            var descriptors = new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR[count];
            for (uint i = 0; i < count; i++)
            {
                provider.GetFieldDescriptorAt(i, out IntPtr pointer);
                descriptors[i] = (_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR)Marshal.PtrToStructure(pointer, typeof(_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR));
                Marshal.DestroyStructure(pointer, typeof(_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR));
                Marshal.FreeCoTaskMem(pointer);
            }

            provider.GetCredentialCount(out uint credentials, out uint defaultCredential, out int autoLogonWithDefault);
            Console.WriteLine("Credentials: " + credentials + ", default " + defaultCredential + ", auto-logon " + autoLogonWithDefault);
            provider.GetCredentialAt(0, out ICredentialProviderCredential tile);
            tile.Advise(new CredentialEvents());

            // The tile may write its picture into the bitmap slot later, so the slot lives as long as the tile.
            IntPtr bitmapSlot = Marshal.AllocCoTaskMem(IntPtr.Size);
            Marshal.WriteIntPtr(bitmapSlot, IntPtr.Zero);
            foreach (var descriptor in descriptors)
            {
                tile.GetFieldState(descriptor.dwFieldID, out var state, out var interactiveState);
                string value;
                switch (descriptor.cpft)
                {
                    case _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_TILE_IMAGE:
                        tile.GetBitmapValue(descriptor.dwFieldID, bitmapSlot);
                        value = Marshal.ReadIntPtr(bitmapSlot) != IntPtr.Zero ? "bitmap" : "no bitmap";
                        break;
                    case _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_SMALL_TEXT:
                    case _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_LARGE_TEXT:
                        tile.GetStringValue(descriptor.dwFieldID, out value);
                        value = "\"" + value + "\"";
                        break;
                    case _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_SUBMIT_BUTTON:
                        tile.GetSubmitButtonValue(descriptor.dwFieldID, out uint adjacentTo);
                        value = "next to field " + adjacentTo;
                        break;
                    case _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_COMBOBOX:
                        tile.GetComboBoxValueCount(descriptor.dwFieldID, out uint items, out uint selected);
                        value = items + " items";
                        break;
                    default:
                        value = "";
                        break;
                }
                Console.WriteLine("Field " + descriptor.dwFieldID + " " + descriptor.cpft + " (" + state + ", " + interactiveState + "): " + value);
            }

            tile.SetSelected(out int autoLogon);
            Console.WriteLine("SetSelected: auto-logon " + autoLogon);
            int result = tile.GetSerialization(out var response, out var serialization, out string statusText, out var statusIcon);
            Console.WriteLine("GetSerialization: 0x" + result.ToString("X8") + " " + response + " " + statusIcon + " \"" + statusText + "\"");
            if (response == _CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE.CPGSR_RETURN_CREDENTIAL_FINISHED)
            {
                Console.WriteLine("Serialization: " + serialization.cbSerialization + " bytes for package " + serialization.ulAuthenticationPackage);
                Marshal.FreeCoTaskMem(serialization.rgbSerialization);
            }

            tile.SetDeselected();
            tile.UnAdvise();
            provider.UnAdvise();
            Marshal.FreeCoTaskMem(bitmapSlot);
            return 0;
        }
    }
}
