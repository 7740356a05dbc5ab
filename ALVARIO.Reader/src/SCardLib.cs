using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ALVARIO.Reader
{
    /// <summary>
    /// Return values of the PC/SC calls that the readers test by name.
    /// </summary>
    internal enum SCardRetValue
    {
        SCARD_S_SUCCESS = 0,
        SCARD_E_UNKNOWN_READER = unchecked((int)0x80100009)
    }

    /// <summary>
    /// PC/SC (smart card subsystem) calls used by the MIFARE, smart card and combined readers.
    /// On Windows they go to winscard.dll. Elsewhere they go to pcsc-lite (libpcsclite.so.1, served by
    /// pcscd), whose DWORD and handle types are as wide as a pointer, and whose reader names
    /// ("Name 00 00") are given the Windows form ("Name 0") so that they match the device names.
    /// </summary>
    internal static class SCardLib
    {
        public const int SCARD_S_SUCCESS = 0;
        public const int SCARD_SCOPE_SYSTEM = 2;
        public const int SCARD_SHARE_SHARED = 2;
        public const int SCARD_PROTOCOL_T0 = 1;
        public const int SCARD_PROTOCOL_T1 = 2;
        public const int SCARD_RESET_CARD = 1;

        private const int SCARD_E_INSUFFICIENT_BUFFER = unchecked((int)0x80100008);
        private const int SCARD_E_NO_SERVICE = unchecked((int)0x8010001D);

        [StructLayout(LayoutKind.Sequential)]
        public struct SCARD_IO_REQUEST
        {
            public int dwProtocol;
            public int cbPciLength;
        }

        private static readonly bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Windows-form reader name → pcsc-lite reader name, filled by SCardListReaders.
        /// </summary>
        private static readonly Dictionary<string, string> unixReaderNames = new Dictionary<string, string>();

        public static int SCardEstablishContext(int dwScope, int pvReserved1, int pvReserved2, ref IntPtr phContext)
        {
            if (isWindows)
                return Windows.SCardEstablishContext(dwScope, IntPtr.Zero, IntPtr.Zero, ref phContext);

            try
            {
                return ToInt(Unix.SCardEstablishContext((IntPtr)dwScope, IntPtr.Zero, IntPtr.Zero, ref phContext));
            }
            catch (DllNotFoundException)
            {
                // no pcsc-lite on this machine: no reader is ever found
                return SCARD_E_NO_SERVICE;
            }
        }

        public static int SCardListReaders(IntPtr hContext, string mszGroups, byte[] mszReaders, ref int pcchReaders)
        {
            if (isWindows)
                return Windows.SCardListReadersA(hContext, mszGroups, mszReaders, ref pcchReaders);

            IntPtr size = IntPtr.Zero;
            int ret = ToInt(Unix.SCardListReaders(hContext, mszGroups, null, ref size));
            if (ret != SCARD_S_SUCCESS)
                return ret;

            byte[] buffer = new byte[size.ToInt64()];
            ret = ToInt(Unix.SCardListReaders(hContext, mszGroups, buffer, ref size));
            if (ret != SCARD_S_SUCCESS)
                return ret;

            byte[] names = Encoding.UTF8.GetBytes(string.Join("\0", NormalizeReaderNames(Encoding.UTF8.GetString(buffer, 0, (int)size.ToInt64()).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries))) + "\0\0");
            if (mszReaders != null)
            {
                if (mszReaders.Length < names.Length)
                    return SCARD_E_INSUFFICIENT_BUFFER;
                Buffer.BlockCopy(names, 0, mszReaders, 0, names.Length);
            }
            pcchReaders = names.Length;
            return SCARD_S_SUCCESS;
        }

        public static int SCardConnect(IntPtr hContext, string szReader, int dwShareMode, int dwPreferredProtocols, ref IntPtr phCard, ref int pdwActiveProtocol)
        {
            if (isWindows)
                return Windows.SCardConnectA(hContext, szReader, dwShareMode, dwPreferredProtocols, ref phCard, ref pdwActiveProtocol);

            string reader;
            lock (unixReaderNames)
            {
                if (szReader == null || !unixReaderNames.TryGetValue(szReader, out reader))
                    reader = szReader;
            }
            IntPtr protocol = IntPtr.Zero;
            int ret = ToInt(Unix.SCardConnect(hContext, reader, (IntPtr)dwShareMode, (IntPtr)dwPreferredProtocols, ref phCard, ref protocol));
            pdwActiveProtocol = (int)protocol.ToInt64();
            return ret;
        }

        /// <summary>
        /// Tells whether the card is still present. The reader name and ATR are not returned: the
        /// callers pass no room for them.
        /// </summary>
        public static int SCardStatus(IntPtr hCard, string szReaderName, ref int pcchReaderLen, ref int pdwState, ref int pdwProtocol, ref byte pbAtr, ref int pcbAtrLen)
        {
            if (isWindows)
                return Windows.SCardStatusA(hCard, IntPtr.Zero, ref pcchReaderLen, ref pdwState, ref pdwProtocol, IntPtr.Zero, ref pcbAtrLen);

            IntPtr readerLen = IntPtr.Zero, state = IntPtr.Zero, protocol = IntPtr.Zero, atrLen = IntPtr.Zero;
            int ret = ToInt(Unix.SCardStatus(hCard, IntPtr.Zero, ref readerLen, ref state, ref protocol, IntPtr.Zero, ref atrLen));
            pcchReaderLen = (int)readerLen.ToInt64();
            pdwState = (int)state.ToInt64();
            pdwProtocol = (int)protocol.ToInt64();
            pcbAtrLen = (int)atrLen.ToInt64();
            return ret;
        }

        public static int SCardTransmit(IntPtr hCard, ref SCARD_IO_REQUEST pioSendRequest, ref byte pbSendBuffer, int cbSendLength, ref SCARD_IO_REQUEST pioRecvRequest, ref byte pbRecvBuffer, ref int pcbRecvLength)
        {
            if (isWindows)
                return Windows.SCardTransmit(hCard, ref pioSendRequest, ref pbSendBuffer, cbSendLength, ref pioRecvRequest, ref pbRecvBuffer, ref pcbRecvLength);

            var sendPci = new UnixIoRequest { dwProtocol = (IntPtr)pioSendRequest.dwProtocol, cbPciLength = (IntPtr)Marshal.SizeOf(typeof(UnixIoRequest)) };
            var recvPci = new UnixIoRequest { dwProtocol = (IntPtr)pioRecvRequest.dwProtocol, cbPciLength = sendPci.cbPciLength };
            IntPtr recvLength = (IntPtr)pcbRecvLength;
            int ret = ToInt(Unix.SCardTransmit(hCard, ref sendPci, ref pbSendBuffer, (IntPtr)cbSendLength, ref recvPci, ref pbRecvBuffer, ref recvLength));
            pcbRecvLength = (int)recvLength.ToInt64();
            return ret;
        }

        public static int SCardDisconnect(IntPtr hCard, int dwDisposition)
        {
            if (isWindows)
                return Windows.SCardDisconnect(hCard, dwDisposition);

            return ToInt(Unix.SCardDisconnect(hCard, (IntPtr)dwDisposition));
        }

        public static int SCardReleaseContext(IntPtr hContext)
        {
            if (isWindows)
                return Windows.SCardReleaseContext(hContext);

            return ToInt(Unix.SCardReleaseContext(hContext));
        }

        /// <summary>
        /// "Name 00 00", "Name 01 00" → "Name 0", "Name 1": readers of one name are numbered in list
        /// order, as Windows numbers them.
        /// </summary>
        private static List<string> NormalizeReaderNames(string[] readers)
        {
            var result = new List<string>();
            var counts = new Dictionary<string, int>();
            lock (unixReaderNames)
            {
                foreach (string reader in readers)
                {
                    string name = System.Text.RegularExpressions.Regex.Replace(reader, @" [0-9A-Fa-f]{2} [0-9A-Fa-f]{2}$", string.Empty);
                    counts.TryGetValue(name, out int index);
                    counts[name] = index + 1;
                    name = name + " " + index;

                    unixReaderNames[name] = reader;
                    result.Add(name);
                }
            }
            return result;
        }

        private static int ToInt(IntPtr value)
        {
            return unchecked((int)value.ToInt64());
        }

        private static class Windows
        {
            [DllImport("winscard.dll")]
            public static extern int SCardEstablishContext(int dwScope, IntPtr pvReserved1, IntPtr pvReserved2, ref IntPtr phContext);

            [DllImport("winscard.dll", CharSet = CharSet.Ansi)]
            public static extern int SCardListReadersA(IntPtr hContext, string mszGroups, byte[] mszReaders, ref int pcchReaders);

            [DllImport("winscard.dll", CharSet = CharSet.Ansi)]
            public static extern int SCardConnectA(IntPtr hContext, string szReader, int dwShareMode, int dwPreferredProtocols, ref IntPtr phCard, ref int pdwActiveProtocol);

            [DllImport("winscard.dll")]
            public static extern int SCardStatusA(IntPtr hCard, IntPtr szReaderName, ref int pcchReaderLen, ref int pdwState, ref int pdwProtocol, IntPtr pbAtr, ref int pcbAtrLen);

            [DllImport("winscard.dll")]
            public static extern int SCardTransmit(IntPtr hCard, ref SCARD_IO_REQUEST pioSendRequest, ref byte pbSendBuffer, int cbSendLength, ref SCARD_IO_REQUEST pioRecvRequest, ref byte pbRecvBuffer, ref int pcbRecvLength);

            [DllImport("winscard.dll")]
            public static extern int SCardDisconnect(IntPtr hCard, int dwDisposition);

            [DllImport("winscard.dll")]
            public static extern int SCardReleaseContext(IntPtr hContext);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct UnixIoRequest
        {
            public IntPtr dwProtocol;
            public IntPtr cbPciLength;
        }

        private static class Unix
        {
            private const string Lib = "libpcsclite.so.1";

            [DllImport(Lib)]
            public static extern IntPtr SCardEstablishContext(IntPtr dwScope, IntPtr pvReserved1, IntPtr pvReserved2, ref IntPtr phContext);

            [DllImport(Lib, CharSet = CharSet.Ansi)]
            public static extern IntPtr SCardListReaders(IntPtr hContext, string mszGroups, byte[] mszReaders, ref IntPtr pcchReaders);

            [DllImport(Lib, CharSet = CharSet.Ansi)]
            public static extern IntPtr SCardConnect(IntPtr hContext, string szReader, IntPtr dwShareMode, IntPtr dwPreferredProtocols, ref IntPtr phCard, ref IntPtr pdwActiveProtocol);

            [DllImport(Lib)]
            public static extern IntPtr SCardStatus(IntPtr hCard, IntPtr szReaderName, ref IntPtr pcchReaderLen, ref IntPtr pdwState, ref IntPtr pdwProtocol, IntPtr pbAtr, ref IntPtr pcbAtrLen);

            [DllImport(Lib)]
            public static extern IntPtr SCardTransmit(IntPtr hCard, ref UnixIoRequest pioSendPci, ref byte pbSendBuffer, IntPtr cbSendLength, ref UnixIoRequest pioRecvPci, ref byte pbRecvBuffer, ref IntPtr pcbRecvLength);

            [DllImport(Lib)]
            public static extern IntPtr SCardDisconnect(IntPtr hCard, IntPtr dwDisposition);

            [DllImport(Lib)]
            public static extern IntPtr SCardReleaseContext(IntPtr hContext);
        }
    }
}
