/*
 * Finds RSA keys on smart cards through the CryptoAPI and lets callers check or supply the PIN for
 * one of them. GetAllCertificates gets installed providers from ListAllProviders and keeps those
 * named in ALLOWED_PROVIDERS. For each of those it calls GetCertificates, which lists key
 * containers with GetKeyContainers and opens each container to read its public key.
 * HasPinForPrivateKey and SetPinForPrivateKey take the provider, container and key number of such
 * an item and return an opened RSACryptoServiceProvider. Most errors are swallowed, so an empty
 * list or false stands for failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using ALVARIO.Log;

namespace ALVARIO.Reader
{
    internal class SmartCardCryptoProvider
    {
        /// <summary>
        /// Names are matched exactly and case-sensitively by List.Contains. GetAllCertificates
        /// skips any provider with another name.
        /// </summary>
        internal static readonly List<String> ALLOWED_PROVIDERS = new List<String> { "eToken Base Cryptographic Provider", "Microsoft Base Smart Card Crypto Provider" };

        /// <summary>
        /// A failure for one provider drops only that provider's keys. A failure while listing
        /// providers leaves the list empty, so callers get a list rather than an exception.
        /// </summary>
        public static List<SmartCardCertificateItem> GetAllCertificates()
        {
            List<SmartCardCertificateItem> certificates = new List<SmartCardCertificateItem>();

            try
            {
                List<String> providersList = ListAllProviders();

                foreach (String prov in providersList)
                {
                    if (!ALLOWED_PROVIDERS.Contains(prov))
                        continue;

                    try
                    {
                        List<SmartCardCertificateItem> provCerts = GetCertificates(prov);
                        certificates.AddRange(provCerts);
                    }
                    catch
                    {}
                }
            }
            catch
            {}

            return certificates;
        }

        /// <summary>
        /// Uses two calls per index. The first passes a null buffer to learn the name size, and the
        /// second fills a buffer of that size. The loop ends when the first call fails, which
        /// happens once the index passes the last provider.
        /// </summary>
        public static List<String> ListAllProviders()
        {
            List<String> providers = new List<String>();

            // Passed by reference; each call writes the enumerated provider's type back into it.
            int providerType = 1;
            int providerIndex = 0;

            int pcbNameSize = 0;
            while (NativeMethods.CryptEnumProviders(providerIndex, IntPtr.Zero, 0, ref providerType, null, ref pcbNameSize))
            {
                StringBuilder sb = new StringBuilder(pcbNameSize);
                // The post-increment advances the index whether or not this call succeeds, so an
                // unreadable name is skipped and not retried.
                if (NativeMethods.CryptEnumProviders(providerIndex++, IntPtr.Zero, 0, ref providerType, sb, ref pcbNameSize))
                {
                    providers.Add(sb.ToString());
                }
            }

            return providers;
        }

        /// <summary>
        /// For each container it tries the exchange key, then the signature key, and leaves out a
        /// container that has neither. Exceptions while listing containers are swallowed, and
        /// whatever was gathered is returned.
        /// </summary>
        public static List<SmartCardCertificateItem> GetCertificates(String providerName)
        {
            List<SmartCardCertificateItem> certificates = new List<SmartCardCertificateItem>();
            
            try
            {
                List<String> containers = GetKeyContainers(providerName);
                foreach (String cont in containers)
                {
                    bool hasExchangeKey = false;
                    bool hasSignatureKey = false;

                    CspParameters cspParameters = new CspParameters((int)NativeMethods.PROV_RSA_FULL, providerName, cont);
                    // Opens only an existing key in the user's store; no new key pair is created.
                    cspParameters.Flags = CspProviderFlags.UseExistingKey;

                    String pkKeySign = null;
                    // Exchange is tried first, so a container holding both keys is reported once,
                    // as Exchange.
                    cspParameters.KeyNumber = (int)KeyNumber.Exchange;

                    try
                    {
                        using (RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider(cspParameters))
                        {
                            pkKeySign = rsaCsp.ToXmlString(false);
                        }
                        // This is reached only if the open and the export both succeed. Any
                        // exception leaves the flag false.
                        hasExchangeKey = true;
                    }
                    catch { }

                    if (!hasExchangeKey)
                    {
                        cspParameters.KeyNumber = (int)KeyNumber.Signature;

                        try
                        {
                            using (RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider(cspParameters))
                            {
                                pkKeySign = rsaCsp.ToXmlString(false);
                            }
                            hasSignatureKey = true;
                        }
                        catch { }
                    }

                    if (hasExchangeKey || hasSignatureKey)
                    {
                        KeyNumber keyNumber = hasExchangeKey ? KeyNumber.Exchange : KeyNumber.Signature;

                        SmartCardCertificateItem newCert = new SmartCardCertificateItem(providerName, cont, keyNumber, pkKeySign);

                        certificates.Add(newCert);
                    }
                }
            }
            catch
            {}

            return certificates;
        }

        /// <summary>
        /// Acquires a silent context for providerName with no container name, then sets the PIN on
        /// it for the chosen key slot. It then stores the context handle on the certificate as its
        /// provider-handle property. It returns true only if all three native calls succeed; each
        /// failure becomes a Win32Exception that is caught and turned into false.
        /// </summary>
        [Obsolete]
        public static bool _SetPinForPrivateKey(String providerName, X509Certificate2 certificate, KeyNumber keyNumber, String pin)
        {
            IntPtr intPtrProv = IntPtr.Zero;

            // produces ANSI/ASCII bytes, properly null-terminated
            byte[] bytesPin = Encoding.ASCII.GetBytes(pin + '\0');

            try
            {
                bool succeeded = NativeMethods.CryptAcquireContext(ref intPtrProv, null, providerName, NativeMethods.PROV_RSA_FULL, NativeMethods.CRYPT_SILENT);
                if (!succeeded)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                // Signature selects KeySignaturePin, and any other key number selects
                // KeyExchangePin.
                succeeded = NativeMethods.CryptSetProvParam(intPtrProv, keyNumber == KeyNumber.Signature ? NativeMethods.CryptParameter.KeySignaturePin : NativeMethods.CryptParameter.KeyExchangePin, bytesPin, 0);
                if (!succeeded)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                succeeded = NativeMethods.CertSetCertificateContextProperty(certificate.Handle, NativeMethods.CertificateProperty.CryptoProviderHandle, 0, intPtrProv);
                if (!succeeded)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Sets the PIN as the SmartCardPin property of the certificate's CNG private key. If that
        /// key is not an RSACng, rsaCng is null, the access fails inside the try, and the method
        /// returns false.
        /// </summary>
        [Obsolete]
        public static bool __SetPinForPrivateKey(String providerName, X509Certificate2 certificate, KeyNumber keyNumber, String pin)
        {
            // The appended '\0' makes the last character zero. For "1234" this gives 5 characters,
            // and Encoding.Unicode turns them into 10 bytes ending in a two-byte zero.
            String m_pin = pin + '\0';

            byte[] bytesPin;
            if ((m_pin)[(m_pin).Length - 1] == 0)
                bytesPin = Encoding.Unicode.GetBytes(m_pin);
            else
            {
                bytesPin = new byte[Encoding.Unicode.GetByteCount(m_pin) + 2];
                Encoding.Unicode.GetBytes(m_pin, 0, m_pin.Length, bytesPin, 0);
            }

            // value is a byte string that ends in a 0
            RSACng rsaCng = certificate.GetRSAPrivateKey() as RSACng;
            CngProperty cngProperty = new CngProperty("SmartCardPin", bytesPin, CngPropertyOptions.None);

            try
            {
                rsaCng.Key.SetProperty(cngProperty);
                return true;
            }
            catch (Exception)
            { 
            }

            return false;
        }

        /// <summary>
        /// NoPrompt forbids any UI, so signing a fixed test string with SHA-256 succeeds only if
        /// the key is usable right now without asking for a PIN. On true, rsaProvider holds the
        /// opened provider. On false it is null, unless construction succeeded and only the signing
        /// failed.
        /// </summary>
        public static bool HasPinForPrivateKey(String providerName, string container, KeyNumber keyNumber, out RSACryptoServiceProvider rsaProvider)
        {
            rsaProvider = null;

            CspParameters cspParameters = new CspParameters((int)NativeMethods.PROV_RSA_FULL, providerName, container);
            cspParameters.Flags = CspProviderFlags.NoPrompt;
            cspParameters.KeyNumber = (int)keyNumber;

            try
            {
                rsaProvider = new RSACryptoServiceProvider(cspParameters);
                byte[] data = Encoding.UTF8.GetBytes("Test data");
                rsaProvider.SignData(data, new SHA256CryptoServiceProvider());
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// A null or empty PIN returns false at once. The PIN reaches the CSP through KeyPassword
        /// with NoPrompt set. True means only that the provider was constructed, since no signing
        /// is done here.
        /// </summary>
        public static bool SetPinForPrivateKey(String providerName, string container, KeyNumber keyNumber, String pin, out RSACryptoServiceProvider rsaProvider)
        {
            rsaProvider = null;

            if (String.IsNullOrEmpty(pin))
                return false;

            CspParameters cspParameters = new CspParameters((int)NativeMethods.PROV_RSA_FULL, providerName, container);
            cspParameters.Flags = CspProviderFlags.NoPrompt;

            // KeyPassword takes a SecureString, so the PIN is copied in one character at a time.
            SecureString pinSecureString = new SecureString();

            for (int i = 0; i < pin.Length; i++)
            {
                char c = pin[i];
                pinSecureString.AppendChar(c);
            }

            cspParameters.KeyNumber = (int)keyNumber;
            cspParameters.KeyPassword = pinSecureString;

            try
            {
                rsaProvider = new RSACryptoServiceProvider(cspParameters);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Uses a verify-only context, which needs no private-key access. The first
        /// CryptGetProvParam call uses CRYPT_FIRST and no buffer to learn the size. The loop then
        /// reads one name per call and switches to CRYPT_NEXT after the first name. On an error or
        /// exception the context is released in the catch, and the names read so far are returned.
        /// </summary>
        private static List<String> GetKeyContainers(String providerName)
        {
            List<String> containers = new List<String>();
            IntPtr hProv = IntPtr.Zero; 

            try
            {
                // Acquire context
                bool succeeded = NativeMethods.CryptAcquireContext(ref hProv, null, providerName, NativeMethods.PROV_RSA_FULL, NativeMethods.CRYPT_VERIFYCONTEXT);
                if (!succeeded)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                uint pcbDataSize = 0;
                uint dwFlags = NativeMethods.CRYPT_FIRST;

                // Check buffer size required
                succeeded = NativeMethods.CryptGetProvParam(hProv, NativeMethods.PP_ENUMCONTAINERS, null, ref pcbDataSize, dwFlags);
                if (!succeeded)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                // Initialize StringBuilder with byte buffer
                StringBuilder pszData = new StringBuilder((int)pcbDataSize + 1);
                uint bufferSize = pcbDataSize;

                // Enumerate keyset names
                while (NativeMethods.CryptGetProvParam(hProv, NativeMethods.PP_ENUMCONTAINERS, pszData, ref pcbDataSize, dwFlags))
                {
                    dwFlags = NativeMethods.CRYPT_NEXT;
                    containers.Add(pszData.ToString());
                    // Each call overwrites pcbDataSize with the length it returned, so it is reset
                    // to the buffer capacity before the next call.
                    pcbDataSize = bufferSize;
                }
                // Check errors
                int error = Marshal.GetLastWin32Error();
                if (error != NativeMethods.ERROR_NO_MORE_ITEMS)
                    throw new Win32Exception(error);

                if (hProv != IntPtr.Zero)
                {
                    succeeded = NativeMethods.CryptReleaseContext(hProv, 0);
                    if (!succeeded)
                        throw new Win32Exception(Marshal.GetLastWin32Error());

                    hProv = IntPtr.Zero;
                }
            }
            catch
            {
                // If releasing the context fails here, the Win32Exception leaves the method.
                if (hProv != IntPtr.Zero)
                {
                    bool succeeded = NativeMethods.CryptReleaseContext(hProv, 0);
                    if (!succeeded)
                        throw new Win32Exception(Marshal.GetLastWin32Error());

                    hProv = IntPtr.Zero;
                }
            }

            return containers;
        }


        #region PInvoke (Native Methods)

        private static class NativeMethods
        {
            #region Constants

            internal const uint PROV_RSA_FULL = 1;
            internal const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
            internal const uint CRYPT_SILENT = 0x00000040;
            internal const uint CRYPT_FIRST = 1;
            internal const uint CRYPT_NEXT = 2;
            internal const uint ERROR_MORE_DATA = 234;
            internal const uint ERROR_NO_MORE_ITEMS = 259;
            internal const uint PP_ENUMCONTAINERS = 2;
            internal const uint CRYPT_MACHINE_KEYSET = 0x20;

            #endregion

            #region Enums

            /// <summary>
            /// These values are passed as dwParam to CryptSetProvParam, and _SetPinForPrivateKey
            /// picks one by key slot.
            /// </summary>
            internal enum CryptParameter : int
            {
                None = 0,
                KeyExchangePin = 32,
                KeySignaturePin = 33
            }

            internal enum CertificateProperty : int
            {
                None = 0,
                CryptoProviderHandle = 1
            }

            #endregion

            #region Advapi32 / Crypt32 Functions

            /// <summary>
            /// With BestFitMapping off and ThrowOnUnmappableChar on, a name containing characters
            /// with no ANSI form throws instead of being replaced.
            /// </summary>
            [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "CryptAcquireContext", BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern bool CryptAcquireContext(ref IntPtr phProv, [MarshalAs(UnmanagedType.LPStr)] String pszContainer, [MarshalAs(UnmanagedType.LPStr)] String pszProvider, uint dwProvType, uint dwFlags);

            /// <summary>
            /// pbData receives one ANSI container name per call. pdwDataLen carries the buffer size
            /// in and the data length out.
            /// </summary>
            [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "CryptGetProvParam", BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern bool CryptGetProvParam(IntPtr hProv, uint dwParam, [MarshalAs(UnmanagedType.LPStr)] StringBuilder pbData, ref uint pdwDataLen, uint dwFlags);

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "CryptSetProvParam")]
            public static extern bool CryptSetProvParam(IntPtr hProv, CryptParameter dwParam, [In] byte[] pbData, uint dwFlags);

            [DllImport("advapi32.dll", SetLastError = true)]
            internal static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

            /// <summary>
            /// No CharSet is given, so strings use the default ANSI marshaling. A null pszProvName
            /// asks only for the required size in pcbProvName.
            /// </summary>
            [DllImport("advapi32.dll", SetLastError = true)]
            internal static extern bool CryptEnumProviders(int dwIndex, IntPtr pdwReserved, int dwFlags, ref int pdwProvType, StringBuilder pszProvName, ref int pcbProvName);

            [DllImport("CRYPT32.DLL", SetLastError = true)]
            internal static extern bool CertSetCertificateContextProperty(IntPtr pCertContext, CertificateProperty propertyId, uint dwFlags, IntPtr pvData);

            #endregion
        }

        #endregion
    }
}
