using System;
using System.Runtime.InteropServices;
using System.Text;
using CredentialProvider.Interop;

namespace ALVARIO.CredentialProvider.CredPackProviders
{
    /// <summary>
    /// Packs a domain, user and password as the KERB_INTERACTIVE_UNLOCK_LOGON buffer LogonUI hands to the LSA: the
    /// structure first, then the three strings, each UNICODE_STRING's Buffer holding the string's offset from the
    /// start of the buffer. The buffer is CoTaskMem; LogonUI frees it.
    /// </summary>
    internal sealed class KerbPackUnlockLogonBufferProvider
    {
        private const int KerbInteractiveLogon = 2;
        private const int KerbWorkstationUnlockLogon = 7;
        private const uint E_FAIL = 0x80004005;
        private const string NEGOSSP_NAME = "Negotiate";
        /// <summary>
        /// Off Windows there is no LSA to ask: Negotiate stands at 0, the first package the LSA loads.
        /// </summary>
        private const uint NEGOTIATE_PACKAGE_ID = 0;

        [StructLayout(LayoutKind.Sequential)]
        private struct UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct KERB_INTERACTIVE_UNLOCK_LOGON
        {
            public int MessageType;
            public UNICODE_STRING LogonDomainName;
            public UNICODE_STRING UserName;
            public UNICODE_STRING Password;
            public uint LogonIdLowPart;
            public int LogonIdHighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            [MarshalAs(UnmanagedType.LPStr)]
            public string Buffer;
        }

        [DllImport("secur32.dll")]
        private static extern uint LsaConnectUntrusted(out IntPtr lsaHandle);

        [DllImport("secur32.dll")]
        private static extern uint LsaLookupAuthenticationPackage(IntPtr lsaHandle, ref LSA_STRING packageName, out uint authenticationPackage);

        [DllImport("secur32.dll")]
        private static extern uint LsaDeregisterLogonProcess(IntPtr lsaHandle);

        /// <summary>
        /// Returns 0 and the buffer, its size and the Negotiate package id; otherwise the failing status and nothing.
        /// </summary>
        public uint CredPack(string domain, string user, string password, _CREDENTIAL_PROVIDER_USAGE_SCENARIO cpus, ref IntPtr rgbSerialization, ref uint cbSerialization, ref uint ulAuthenticationPackage)
        {
            int messageType;
            switch (cpus)
            {
                case _CREDENTIAL_PROVIDER_USAGE_SCENARIO.CPUS_LOGON:
                    messageType = KerbInteractiveLogon;
                    break;
                case _CREDENTIAL_PROVIDER_USAGE_SCENARIO.CPUS_UNLOCK_WORKSTATION:
                    messageType = KerbWorkstationUnlockLogon;
                    break;
                default:
                    return E_FAIL;
            }

            uint status = LookupNegotiatePackage(out uint authenticationPackage);
            if (status != 0)
                return status;

            byte[] domainBytes = Encoding.Unicode.GetBytes(domain ?? string.Empty);
            byte[] userBytes = Encoding.Unicode.GetBytes(user ?? string.Empty);
            byte[] passwordBytes = Encoding.Unicode.GetBytes(password ?? string.Empty);
            int headerSize = Marshal.SizeOf(typeof(KERB_INTERACTIVE_UNLOCK_LOGON));
            int size = headerSize + domainBytes.Length + userBytes.Length + passwordBytes.Length;

            IntPtr buffer = Marshal.AllocCoTaskMem(size);
            int offset = headerSize;
            KERB_INTERACTIVE_UNLOCK_LOGON logon = new KERB_INTERACTIVE_UNLOCK_LOGON()
            {
                MessageType = messageType,
                LogonDomainName = PackString(buffer, domainBytes, ref offset),
                UserName = PackString(buffer, userBytes, ref offset),
                Password = PackString(buffer, passwordBytes, ref offset)
            };
            Marshal.StructureToPtr(logon, buffer, false);

            rgbSerialization = buffer;
            cbSerialization = (uint)size;
            ulAuthenticationPackage = authenticationPackage;
            return 0;
        }

        private static UNICODE_STRING PackString(IntPtr buffer, byte[] bytes, ref int offset)
        {
            Marshal.Copy(bytes, 0, buffer + offset, bytes.Length);
            UNICODE_STRING packed = new UNICODE_STRING()
            {
                Length = (ushort)bytes.Length,
                MaximumLength = (ushort)bytes.Length,
                Buffer = new IntPtr(offset)
            };
            offset += bytes.Length;
            return packed;
        }

        private static uint LookupNegotiatePackage(out uint authenticationPackage)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                authenticationPackage = NEGOTIATE_PACKAGE_ID;
                return 0;
            }

            authenticationPackage = 0;
            uint status = LsaConnectUntrusted(out IntPtr lsaHandle);
            if (status != 0)
                return status;
            try
            {
                LSA_STRING packageName = new LSA_STRING()
                {
                    Length = (ushort)NEGOSSP_NAME.Length,
                    MaximumLength = (ushort)(NEGOSSP_NAME.Length + 1),
                    Buffer = NEGOSSP_NAME
                };
                return LsaLookupAuthenticationPackage(lsaHandle, ref packageName, out authenticationPackage);
            }
            finally
            {
                LsaDeregisterLogonProcess(lsaHandle);
            }
        }
    }
}
